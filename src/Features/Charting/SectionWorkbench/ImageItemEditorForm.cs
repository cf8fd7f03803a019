/*
 * Edits an image section node in a dialog. The constructor builds a three-column grid with
 * caption, path, size, fit-mode and caption-visibility inputs, plus a preview column spanning
 * every row, and then loads the node's JSON data into those inputs. Choosing a file with the
 * browse button, or leaving the path box, reloads the image. That fills the size boxes from the
 * image's physical size and replaces the preview bitmap. Caption, checkbox and fit-mode changes
 * rebuild the preview text and reload the image. OK writes a fresh JSON object built from the
 * inputs back to the node, and Data exposes the same shape.
 */
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Text.Json.Nodes;
using CallaRio.Localization;
using CallaRio.Models.SectionWorkbench;

namespace CallaRio.Features.Charting.SectionWorkbench
{
    /// <summary>
    /// 图片项编辑窗体，带缩略图预览和原始尺寸实时显示
    /// </summary>
    internal sealed class ImageItemEditorForm : AntdUI.BorderlessForm, ISectionNodeEditDialog
    {
        /// <summary>
        /// Node being edited. Only BtnOk_Click assigns its Data in this class, so Cancel leaves it
        /// as it was.
        /// </summary>
        private readonly ReportSectionNode _node;
        private readonly AntdUI.Input _txtCaption = new();
        private readonly AntdUI.Input _txtPath = new();
        private readonly NumericUpDown _nudWidth = new();
        private readonly NumericUpDown _nudHeight = new();
        private readonly ComboBox _cboFitMode = new();
        private readonly CheckBox _chkCaptionVisible = new();
        /// <summary>
        /// Shows the pixel and millimetre size of the loaded image, or the not-selected or
        /// read-failed text set by RefreshImageState.
        /// </summary>
        private readonly AntdUI.Label _lblImageInfo = new();
        private readonly AntdUI.Label _lblPreviewCaption = new();
        private readonly AntdUI.Label _lblPreviewMeta = new();
        /// <summary>
        /// Only UpdatePreviewImage sets its Image, either to null or to a Bitmap copy, and it
        /// disposes the image it replaces.
        /// </summary>
        private readonly PictureBox _previewBox = new();
        private readonly AntdUI.Button _btnBrowse = new();
        private readonly AntdUI.Button _btnOk = new();
        private readonly AntdUI.Button _btnCancel = new();

        public ImageItemEditorForm(ReportSectionNode node)
        {
            _node = node ?? throw new ArgumentNullException(nameof(node));
            // Window title comes from the node type, name and a one-based position. Order is
            // shifted by one and floored at 1, so Order 0 gives 1 and a negative Order also gives
            // 1.
            Text = SectionNodeLocalization.ResolveDisplayName(node.Type, node.DisplayName, Math.Max(1, node.Order + 1));
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(1040, 430);

            // 图片信息区
            var infoPanel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 3,
                RowCount = 7,
                Padding = new Padding(16)
            };
            // 第一列：固定宽度，搭配右侧标签

            infoPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110F));
            // The middle column takes all width left after the 110-pixel label column and the
            // 260-pixel preview column.
            infoPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            infoPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 260F));

            // 所有行高度不变
            infoPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 72F));  // 标题
            infoPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 38F));  // 路径
            infoPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 44F));  // 信息
            infoPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 38F));  // 宽度
            infoPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 38F));  // 高度
            infoPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 38F));  // 模式
            infoPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 38F));  // 是否有标题

            // ==================
            // 预览面板
            // ==================
            var previewPanel = new Panel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(8),
                BackColor = Color.WhiteSmoke,
            };

            // 核心：预览内部独立布局
            var previewLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 3
            };
            // 行1：预览标题
            previewLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
            // 行2：图片（弹性）
            previewLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            // 行3：标题 + 标签（固定48）
            previewLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 48F));

            // 预览标题
            previewLayout.Controls.Add(new AntdUI.Label
            {
                Text = LocalizationProvider.T("ImageThumbnailPreview"),
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
            }, 0, 0);

            // 图片框
            _previewBox.Dock = DockStyle.Fill;
            // Zoom scales the thumbnail to fit while keeping its aspect ratio, whatever fit mode
            // is selected.
            _previewBox.SizeMode = PictureBoxSizeMode.Zoom;
            _previewBox.BackColor = Color.White;
            _previewBox.BorderStyle = BorderStyle.FixedSingle;
            previewLayout.Controls.Add(_previewBox, 0, 1);

            // 标题 + 标签容器
            var previewTextPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                Margin = new Padding(0),
                Padding = new Padding(0)
            };

            // 靠左、停靠顶部
            _lblPreviewCaption.Dock = DockStyle.Top;
            _lblPreviewCaption.TextAlign = ContentAlignment.MiddleLeft;
            _lblPreviewCaption.AutoSize = false;
            _lblPreviewCaption.Height = 24;

            _lblPreviewMeta.Dock = DockStyle.Top;
            _lblPreviewMeta.TextAlign = ContentAlignment.MiddleLeft;
            _lblPreviewMeta.AutoSize = false;
            _lblPreviewMeta.Height = 20;

            previewTextPanel.Controls.Add(_lblPreviewCaption);
            previewTextPanel.Controls.Add(_lblPreviewMeta);

            previewLayout.Controls.Add(previewTextPanel, 0, 2);

            // 把布局放进预览框
            previewPanel.Controls.Add(previewLayout);

            // 行 0：标题
            infoPanel.Controls.Add(new AntdUI.Label
            {
                Text = LocalizationProvider.T("ImageItemCaption"),
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
            }, 0, 0);

            _txtCaption.Multiline = true;
            _txtCaption.Dock = DockStyle.Fill;
            // These handlers are wired before LoadNode runs, so loading the caption, checkbox and
            // fit mode already triggers preview updates.
            _txtCaption.TextChanged += (_, _) => UpdatePreviewFromCurrentValues();
            _chkCaptionVisible.CheckedChanged += (_, _) => UpdatePreviewFromCurrentValues();
            _cboFitMode.SelectedIndexChanged += (_, _) => UpdatePreviewFromCurrentValues();
            // The path box refreshes only when it loses focus, not on each keystroke. Every Leave,
            // even without an edit, reloads the file and resets the width and height boxes to the
            // image's size.
            _txtPath.Leave += (_, _) => RefreshImageState(_txtPath.Text);

            infoPanel.Controls.Add(_txtCaption, 1, 0);
            // 预览框跨 行0 ~ 行6
            infoPanel.SetRowSpan(previewPanel, 7);
            infoPanel.Controls.Add(previewPanel, 2, 0);
            infoPanel.SetColumnSpan(previewPanel, 1);



            // 行 1：路径 + 浏览按钮
            infoPanel.Controls.Add(new AntdUI.Label
            {
                Text = LocalizationProvider.T("ImageItemPath"),
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
            }, 0, 1);

            var pathHost = new Panel
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0)
            };

            _txtPath.Dock = DockStyle.Fill;
            _btnBrowse.Text = LocalizationProvider.T("CommonBrowse");
            _btnBrowse.AutoSize = true;
            _btnBrowse.Dock = DockStyle.Right;
            _btnBrowse.Click += BtnBrowse_Click;

            pathHost.Controls.Add(_txtPath);
            // Docking is applied from the last-added control backwards, so the browse button
            // claims the right edge before the text box fills what is left.
            pathHost.Controls.Add(_btnBrowse);
            infoPanel.Controls.Add(pathHost, 1, 1);

            // 行 2：信息

            _lblImageInfo.Text = LocalizationProvider.T("ImageOriginalSizeNotSelected");
            _lblImageInfo.Dock = DockStyle.Fill;
            _lblImageInfo.TextAlign = ContentAlignment.MiddleLeft;

            infoPanel.Controls.Add(new AntdUI.Label
            {
                Text = LocalizationProvider.T("ImageItemInfo"),
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
            }, 0, 2);

            infoPanel.Controls.Add(_lblImageInfo, 1, 2);

            // 行 3：宽度
            infoPanel.Controls.Add(new AntdUI.Label
            {
                Text = LocalizationProvider.T("ImageItemWidth"),
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
            }, 0, 3);

            // Sizes are millimetres with one decimal place, in the range 0 to 10000. NumericUpDown
            // throws when Value is set outside that range, which is why RefreshImageState clamps
            // before assigning.
            _nudWidth.DecimalPlaces = 1;
            _nudWidth.Maximum = 10000;
            _nudWidth.Minimum = 0;
            _nudWidth.Dock = DockStyle.Left;

            infoPanel.Controls.Add(_nudWidth, 1, 3);

            // 行 4：高度
            infoPanel.Controls.Add(new AntdUI.Label
            {
                Text = LocalizationProvider.T("ImageItemHeight"),
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
            }, 0, 4);

            _nudHeight.DecimalPlaces = 1;
            _nudHeight.Maximum = 10000;
            _nudHeight.Minimum = 0;
            _nudHeight.Dock = DockStyle.Left;

            infoPanel.Controls.Add(_nudHeight, 1, 4);

            // 行 5：适配模式
            infoPanel.Controls.Add(new AntdUI.Label
            {
                Text = LocalizationProvider.T("ImageItemFitMode"),
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
            }, 0, 5);

            _cboFitMode.DropDownStyle = ComboBoxStyle.DropDownList;
            // Items are localized strings, and LoadNode and BuildData both work with this display
            // text rather than an index. The stored FitMode is therefore whatever text the current
            // language produced.
            _cboFitMode.Items.AddRange(
            [
                LocalizationProvider.T("ImageFitProportional"),
                LocalizationProvider.T("ImageFitWidth"),
                LocalizationProvider.T("ImageFitOriginal")
            ]);
            // Index 0 is the fit mode kept when the node has no FitMode or its text matches no
            // item.
            _cboFitMode.SelectedIndex = 0;
            _cboFitMode.Dock = DockStyle.Left;

            infoPanel.Controls.Add(_cboFitMode, 1, 5);

            // 行 6：是否有标题
            infoPanel.Controls.Add(new AntdUI.Label
            {
                Text = LocalizationProvider.T("ImageItemCaptionVisible"),
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
            }, 0, 6);

            _chkCaptionVisible.Text = LocalizationProvider.T("CommonEnable");
            // Captions show by default, and LoadNode keeps this when CaptionVisible is missing or
            // unreadable.
            _chkCaptionVisible.Checked = true;
            _chkCaptionVisible.AutoSize = true;
            _chkCaptionVisible.Dock = DockStyle.Left;

            infoPanel.Controls.Add(_chkCaptionVisible, 1, 6);

            var buttonPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = 44,
                FlowDirection = FlowDirection.RightToLeft,
                Padding = new Padding(16, 0, 16, 12)
            };

            _btnOk.Text = LocalizationProvider.T("CommonOk");
            _btnOk.AutoSize = true;
            _btnOk.Click += BtnOk_Click;

            _btnCancel.Text = LocalizationProvider.T("CommonCancel");
            _btnCancel.AutoSize = true;
            _btnCancel.Click += (_, _) =>
            {
                DialogResult = DialogResult.Cancel;
                Close();
            };

            buttonPanel.Controls.Add(_btnOk);
            buttonPanel.Controls.Add(_btnCancel);

            Controls.Add(infoPanel);
            // The bottom button strip is added after the fill panel, so it is docked first and the
            // fill panel takes only the remaining area.
            Controls.Add(buttonPanel);

            // LoadNode runs after all controls exist, because its assignments fire the change
            // handlers that touch the preview labels and picture box.
            LoadNode(node);

            AcceptButton = _btnOk;
            CancelButton = _btnCancel;
        }

        /// <summary>
        /// 显示图片节点的名称
        /// </summary>
        public string DisplayName => _txtCaption.Text.Trim();

        /// <summary>
        /// 显示图片节点的编辑器种类
        /// </summary>
        public SectionEditorKind EditorKind => _node.EditorKind;

        /// <summary>
        /// 显示图片节点的可见性
        /// </summary>
        public bool IsVisible => _node.Visible;

        /// <summary>
        /// 显示图片节点的数据
        /// </summary>
        public JsonObject Data => BuildData();

        /// <summary>
        /// 显示对话框
        /// </summary>
        DialogResult ISectionNodeEditDialog.ShowDialog(IWin32Window owner) => ShowDialog(owner);

        /// <summary>
        /// 将图片节点数据加载到控件
        /// </summary>
        private void LoadNode(ReportSectionNode node)
        {
            // Caption falls back to the node's display name when the stored caption is missing or
            // blank. The path takes SourcePath first, then ImagePath.
            _txtCaption.Text = ReadString(node.Data, "Caption") ?? node.DisplayName;
            _txtPath.Text = ReadString(node.Data, "SourcePath") ?? ReadString(node.Data, "ImagePath") ?? string.Empty;
            // The image is read before the stored sizes, so saved WidthMm and HeightMm override
            // the size taken from the file. When neither is stored, the image's size stays.
            RefreshImageState(_txtPath.Text);
            // Presence is checked through ReadString, so a missing or blank key leaves the box at
            // its current value, while a non-numeric value sets 0.
            if (ReadString(node.Data, "WidthMm") != null)
            {
                _nudWidth.Value = ReadDecimal(node.Data, "WidthMm");
            }
            if (ReadString(node.Data, "HeightMm") != null)
            {
                _nudHeight.Value = ReadDecimal(node.Data, "HeightMm");
            }
            _chkCaptionVisible.Checked = ReadBool(node.Data, "CaptionVisible", defaultValue: true);

            var fitMode = ReadString(node.Data, "FitMode");
            if (!string.IsNullOrWhiteSpace(fitMode))
            {
                // Matching is by exact display text, so a FitMode that is not among the current
                // items keeps the existing selection.
                var index = _cboFitMode.Items.IndexOf(fitMode);
                if (index >= 0)
                {
                    _cboFitMode.SelectedIndex = index;
                }
            }
        }

        /// <summary>
        /// 构造图片节点的数据
        /// </summary>
        private JsonObject BuildData()
        {
            // Caption and path are trimmed and sizes are stored as doubles. FitMode becomes an
            // empty string when nothing is selected.
            return new JsonObject
            {
                ["Caption"] = _txtCaption.Text.Trim(),
                ["SourcePath"] = _txtPath.Text.Trim(),
                ["WidthMm"] = (double)_nudWidth.Value,
                ["HeightMm"] = (double)_nudHeight.Value,
                ["FitMode"] = _cboFitMode.SelectedItem?.ToString() ?? string.Empty,
                ["CaptionVisible"] = _chkCaptionVisible.Checked
            };
        }

        /// <summary>
        /// 浏览按钮点击事件
        /// </summary>
        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            using var dialog = new OpenFileDialog
            {
                Title = LocalizationProvider.T("ImageSelectDialogTitle"),
                Filter = LocalizationProvider.T("ImageFilesFilter")
            };
            // Cancelling the file picker leaves all fields as they were.
            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            _txtPath.Text = dialog.FileName;
            // A blank caption is filled with the file name without its extension, so photo.png
            // gives photo.
            if (string.IsNullOrWhiteSpace(_txtCaption.Text))
            {
                _txtCaption.Text = Path.GetFileNameWithoutExtension(dialog.FileName);
            }

            // The chosen name is passed directly, because setting the text box's Text does not
            // raise its Leave event.
            RefreshImageState(dialog.FileName);
        }

        /// <summary>
        /// 确认按钮点击事件
        /// </summary>
        private void BtnOk_Click(object sender, EventArgs e)
        {
            // The node's Data is replaced as a whole, so keys that BuildData does not produce,
            // such as ImagePath, are not kept.
            _node.Data = BuildData();
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// 读取节点字符串值
        /// </summary>
        private static string? ReadString(JsonObject? data, string key)
        {
            // JsonNode.ToString gives the raw text of string values and the JSON text of numbers
            // and booleans, so 12.5 reads as "12.5". Null, missing and whitespace values all come
            // back as null, and everything else comes back trimmed.
            var value = data?[key]?.ToString();
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        /// <summary>
        /// 读取节点 decimal 值
        /// </summary>
        private static decimal ReadDecimal(JsonObject? data, string key)
        {
            // Invariant culture with NumberStyles.Any reads "12.5" as 12.5 whatever the system
            // locale. Negatives become 0, and missing or unparseable text gives 0.
            return decimal.TryParse(ReadString(data, key), NumberStyles.Any, CultureInfo.InvariantCulture, out var value)
                ? Math.Max(0M, value)
                : 0M;
        }


        /// <summary>
        /// Accepts true or false in any letter case, and also "1" and "0". Anything else, including
        /// a missing key, returns defaultValue.
        /// </summary>
        private static bool ReadBool(JsonObject? data, string key, bool defaultValue)
        {
            var value = ReadString(data, key);
            if (bool.TryParse(value, out var boolValue)) return boolValue;
            if (string.Equals(value, "1", StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(value, "0", StringComparison.OrdinalIgnoreCase)) return false;
            return defaultValue;
        }






        /// <summary>
        /// 刷新图片原始尺寸显示
        /// </summary>
        private void RefreshImageState(string fileName)
        {
            // An empty path resets the info label and clears the preview without touching the size
            // boxes.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                _lblImageInfo.Text = LocalizationProvider.T("ImageOriginalSizeNotSelected");
                UpdatePreviewImage(null);
                return;
            }

            try
            {
                // The image is disposed at the end of the block, which releases the file, so the
                // preview keeps only the copy made in UpdatePreviewImage.
                using var image = Image.FromFile(fileName);

                var sizeMm = GetPhysicalSizeMm(image);
                // Each size box is overwritten only with a positive value, and that value is
                // clamped first, so 12000 becomes 10000 instead of making NumericUpDown throw.
                if (sizeMm.WidthMm > 0)
                {
                    _nudWidth.Value = ClampDecimal((decimal)sizeMm.WidthMm, _nudWidth.Minimum, _nudWidth.Maximum);
                }
                if (sizeMm.HeightMm > 0)
                {
                    _nudHeight.Value = ClampDecimal((decimal)sizeMm.HeightMm, _nudHeight.Minimum, _nudHeight.Maximum);
                }

                // The label gets the pixel width and height followed by the millimetre sizes
                // computed above.
                _lblImageInfo.Text = LocalizationProvider.Format(
                    "ImageOriginalSizeFormat",
                    image.Width,
                    image.Height,
                    sizeMm.WidthMm,
                    sizeMm.HeightMm);

                UpdatePreviewImage(image);
            }
            catch
            {
                // Any load failure, such as a missing file or an unsupported format, shows the
                // read-failed text and clears the preview, but leaves the size boxes unchanged.
                _lblImageInfo.Text = LocalizationProvider.T("ImageOriginalSizeReadFailed");
                UpdatePreviewImage(null);
            }
        }

        /// <summary>
        /// 根据当前控件值强制刷新预览（标题、是否显示、图片）
        /// </summary>
        private void UpdatePreviewFromCurrentValues()
        {
            // The text labels are refreshed first. The image is then reloaded from disk on every
            // call, so each caption keystroke reads the file again.
            UpdatePreviewText();
            UpdatePreviewMeta();

            // File.Exists is false for an empty or missing path, and that case clears the preview.
            if (File.Exists(_txtPath.Text))
            {
                try
                {
                    using var image = Image.FromFile(_txtPath.Text);
                    UpdatePreviewImage(image);
                }
                catch
                {
                    // An unreadable file clears the preview without changing the info label,
                    // unlike RefreshImageState.
                    UpdatePreviewImage(null);
                }
            }
            else
            {
                UpdatePreviewImage(null);
            }
        }

        /// <summary>
        /// 更新预览标题
        /// </summary>
        private void UpdatePreviewText()
        {
            var caption = _txtCaption.Text.Trim();
            // The caption label hides when captions are off or the trimmed caption is blank.
            if (!_chkCaptionVisible.Checked || string.IsNullOrWhiteSpace(caption))
            {
                _lblPreviewCaption.Visible = false;
                _lblPreviewCaption.Text = string.Empty;
                return;
            }

            _lblPreviewCaption.Visible = true;
            _lblPreviewCaption.Text = caption;
        }

        /// <summary>
        /// 更新预览标签
        /// </summary>
        private void UpdatePreviewMeta()
        {
            var caption = _txtCaption.Text.Trim();
            // The meta line always shows some text: a hidden notice when captions are off, an
            // empty notice when the caption is blank, and otherwise the caption itself.
            if (!_chkCaptionVisible.Checked)
            {
                _lblPreviewMeta.Text = LocalizationProvider.T("ImageCaptionHidden");
                return;
            }

            // Line breaks become " / ", so a caption typed as A on one line and B on the next
            // shows as "A / B" on one row.
            _lblPreviewMeta.Text = string.IsNullOrWhiteSpace(caption)
                ? LocalizationProvider.T("ImageCaptionEmptyHidden")
                : LocalizationProvider.Format("ImageCaptionTextFormat", caption.Replace(Environment.NewLine, " / "));
        }

        /// <summary>
        /// 更新预览图片
        /// </summary>
        private void UpdatePreviewImage(Image? sourceImage)
        {
            // Passing null clears the preview and disposes the image it held.
            if (sourceImage == null)
            {
                if (_previewBox.Image != null)
                {
                    var oldImage = _previewBox.Image;
                    _previewBox.Image = null;
                    oldImage.Dispose();
                }
                return;
            }

            try
            {
                // A separate Bitmap copy is needed because callers dispose sourceImage as soon as
                // this call returns.
                var clone = new Bitmap(sourceImage);
                var oldImage = _previewBox.Image;
                // The new image is set before the old one is disposed, so the box never points at
                // a disposed image.
                _previewBox.Image = clone;
                oldImage?.Dispose();
            }
            catch
            {
                // 忽略预览创建失败，避免影响编辑流程
            }
        }

        /// <summary>
        /// 获取图片物理尺寸（毫米）
        /// </summary>
        private static (double WidthMm, double HeightMm) GetPhysicalSizeMm(Image image)
        {
            // Converts pixel count and DPI to millimetres: 600 pixels at 300 DPI gives 600 / 300 *
            // 25.4 = 50.8 mm.
            double widthMm = 0;
            double heightMm = 0;

            if (image.HorizontalResolution > 0)
            {
                widthMm = image.Width / image.HorizontalResolution * 25.4d;
            }

            if (image.VerticalResolution > 0)
            {
                heightMm = image.Height / image.VerticalResolution * 25.4d;
            }

            // When the resolution is zero, the pixel count is used directly as millimetres, so a
            // 640-pixel-wide image reads as 640 mm.
            if (widthMm <= 0 && image.Width > 0)
            {
                widthMm = image.Width;
            }

            if (heightMm <= 0 && image.Height > 0)
            {
                heightMm = image.Height;
            }

            return (widthMm, heightMm);
        }

        /// <summary>
        /// 限制 NumericUpDown 的取值范围
        /// </summary>
        private static decimal ClampDecimal(decimal value, decimal min, decimal max)
        {
            // Keeps a value inside a NumericUpDown's Minimum and Maximum, so -5 with a range of 0
            // to 10000 gives 0.
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }
    }
}
