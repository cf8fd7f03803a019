/*
 * Provides a modal dialog for editing a signature section node, with one checkbox for showing
 * signature lines and two name inputs. The initial values come from the node's JSON data, and each
 * missing key falls back to the static ModuleDeclare value. Every checkbox or text change is
 * written straight back to those static values, before the user picks OK or Cancel. After
 * ShowDialog returns, the caller reads Data, DisplayName, EditorKind and IsVisible. Data is a new
 * JsonObject built from the current control values.
 */
using AntdUI;
using System;
using System.Drawing;
using System.Text.Json.Nodes;
using System.Windows.Forms;
using CallaRio.Localization;
using CallaRio.Models;
using CallaRio.Models.SectionWorkbench;
using ModuleDeclare = CallaRio.Infrastructure.DbHelper.ModuleDeclare;
using ContentAlignment = System.Drawing.ContentAlignment;

namespace CallaRio.Features.Charting.SectionWorkbench
{
    internal sealed class SignatureSectionEditorDialog : BorderlessForm, ISectionNodeEditDialog, IDisposable
    {
        private readonly ReportSectionNode _node;
        private readonly AntdUI.Checkbox _chkShowSign = new();
        private readonly AntdUI.Input _txtName1 = new();
        private readonly AntdUI.Input _txtName2 = new();
        private readonly AntdUI.Button _btnOk = new();
        private readonly AntdUI.Button _btnCancel = new();

        public SignatureSectionEditorDialog(ReportSectionNode node)
        {
            _node = node ?? throw new ArgumentNullException(nameof(node));
            // The order is shown 1-based and clamped to at least 1. Order 0 gives 1, order 4 gives
            // 5, and order -3 gives 1.
            Text = SectionNodeLocalization.ResolveDisplayName(node.Type, node.DisplayName, Math.Max(1, node.Order + 1));
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(520, 220);

            // A two-column grid has labels in a fixed 120-pixel column and editors filling the
            // rest. It has three 38-pixel rows for the fields and a taller last row for the
            // buttons.
            var table = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 4,
                Padding = new Padding(16)
            };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            table.RowStyles.Add(new RowStyle(SizeType.Absolute, 38));
            table.RowStyles.Add(new RowStyle(SizeType.Absolute, 38));
            table.RowStyles.Add(new RowStyle(SizeType.Absolute, 38));
            table.RowStyles.Add(new RowStyle(SizeType.Absolute, 48));

            table.Controls.Add(new AntdUI.Label { Text = LocalizationProvider.T("SignatureShowLines"), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft }, 0, 0);
            _chkShowSign.Text = LocalizationProvider.T("CommonEnable");
            _chkShowSign.Dock = DockStyle.Left;
            table.Controls.Add(_chkShowSign, 1, 0);

            table.Controls.Add(new AntdUI.Label { Text = LocalizationProvider.T("SignaturePerson1"), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft }, 0, 1);
            _txtName1.Dock = DockStyle.Fill;
            table.Controls.Add(_txtName1, 1, 1);

            table.Controls.Add(new AntdUI.Label { Text = LocalizationProvider.T("SignaturePerson2"), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft }, 0, 2);
            _txtName2.Dock = DockStyle.Fill;
            table.Controls.Add(_txtName2, 1, 2);

            var actionPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                Padding = new Padding(0),
                Margin = new Padding(0)
            };
            _btnOk.Text = LocalizationProvider.T("CommonOk");
            _btnOk.AutoSize = true;
            // DialogResult is set before Close so that ShowDialog returns OK to the caller.
            _btnOk.Click += (_, _) =>
            {
                DialogResult = DialogResult.OK;
                Close();
            };
            _btnCancel.Text = LocalizationProvider.T("CommonCancel");
            _btnCancel.AutoSize = true;
            _btnCancel.Click += (_, _) =>
            {
                DialogResult = DialogResult.Cancel;
                Close();
            };
            actionPanel.Controls.Add(_btnOk);
            actionPanel.Controls.Add(_btnCancel);
            table.Controls.Add(actionPanel, 1, 3);

            Controls.Add(table);
            // Loading runs before the change handlers below are attached, so filling the controls
            // does not trigger a sync for each assignment. LoadFromNode ends with a single
            // explicit sync instead.
            LoadFromNode(node.Data);

            _chkShowSign.CheckedChanged += (_, _) => SyncToGlobals();
            _txtName1.TextChanged += (_, _) => SyncToGlobals();
            _txtName2.TextChanged += (_, _) => SyncToGlobals();
            // Enter triggers OK and Escape triggers Cancel.
            AcceptButton = _btnOk;
            CancelButton = _btnCancel;
        }

        /// <summary>
        /// Uses the trimmed first name when it is not blank, and otherwise keeps the node's
        /// existing display name.
        /// </summary>
        public string DisplayName => string.IsNullOrWhiteSpace(_txtName1.Text) ? _node.DisplayName : _txtName1.Text.Trim();
        public SectionEditorKind EditorKind => _node.EditorKind;
        public bool IsVisible => _node.Visible;
        /// <summary>
        /// Rebuilt on every read from the trimmed control values. Its keys are the first keys that
        /// LoadFromNode looks for, so saved data reloads the same way.
        /// </summary>
        public JsonObject Data => new()
        {
            ["ShowSign"] = _chkShowSign.Checked,
            ["Name1"] = _txtName1.Text.Trim(),
            ["Name2"] = _txtName2.Text.Trim()
        };

        /// <summary>
        /// The explicit interface member forwards to Form.ShowDialog with the given owner.
        /// </summary>
        DialogResult ISectionNodeEditDialog.ShowDialog(IWin32Window owner) => ShowDialog(owner);

        /// <summary>
        /// The explicit IDisposable member forwards to the form's own Dispose.
        /// </summary>
        void IDisposable.Dispose() => base.Dispose();

        private void LoadFromNode(JsonObject? data)
        {
            // Keys are tried in the order ShowSign, Enabled, IsEnabled. If none gives a usable
            // value, the current static flag is kept.
            _chkShowSign.Checked = ReadBool(data, ModuleDeclare.isSignEnabled, "ShowSign", "Enabled", "IsEnabled");
            _txtName1.Text = ReadText(data, ModuleDeclare.Name1 ?? string.Empty, "Name1");
            _txtName2.Text = ReadText(data, ModuleDeclare.Name2 ?? string.Empty, "Name2");
            SyncToGlobals();
        }

        private void SyncToGlobals()
        {
            ModuleDeclare.isSignEnabled = _chkShowSign.Checked;
            ModuleDeclare.Name1 = _txtName1.Text.Trim();
            ModuleDeclare.Name2 = _txtName2.Text.Trim();
        }

        /// <summary>
        /// Returns the trimmed value of the first key whose value is not blank. Blank or whitespace
        /// values are skipped, so {"Name1":"  "} yields defaultValue rather than an empty name.
        /// </summary>
        private static string ReadText(JsonObject? data, string defaultValue, params string[] keys)
        {
            if (data != null)
            {
                foreach (var key in keys)
                {
                    var text = data[key]?.ToString();
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        return text.Trim();
                    }
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Returns the result of the first key whose value reads as a boolean. A JSON true or false
        /// gives "true" or "false" through ToString, and bool.TryParse ignores case. The strings
        /// "1" and "0" are also accepted. Anything else moves on to the next key, so
        /// {"ShowSign":"yes","Enabled":1} gives true from Enabled.
        /// </summary>
        private static bool ReadBool(JsonObject? data, bool defaultValue, params string[] keys)
        {
            if (data != null)
            {
                foreach (var key in keys)
                {
                    var raw = data[key]?.ToString();
                    if (bool.TryParse(raw, out var value))
                    {
                        return value;
                    }

                    if (string.Equals(raw, "1", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }

                    if (string.Equals(raw, "0", StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }
            }

            return defaultValue;
        }
    }
}
