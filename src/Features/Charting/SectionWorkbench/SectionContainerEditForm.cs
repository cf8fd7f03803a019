/*
 * A modal dialog that edits one report section node: its display name, an enabled flag and a
 * type-specific payload returned as a JsonObject through Data. The constructor builds the form,
 * then ConfigureContentEditor picks the payload editor: a signature panel for signature sections,
 * a hosted content editor control for info and plot sections, or a multiline JSON text box
 * otherwise. A header panel with a logo and report date can also be built through
 * ConfigureHeaderEditor. Data reads back from whichever editor is active, and editor notifications
 * are re-raised as this form's DataChanged and CommandRequested. Loading and saving signature data
 * also read and write the shared ModuleDeclare sign flag and names.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows.Forms;
using CallaRio.Controls.Workbench;
using CallaRio.Infrastructure.Data;
using CallaRio.Infrastructure.DbHelper;
using CallaRio.Models.SectionWorkbench;
using CallaRio.Localization;
using A = AntdUI;

namespace CallaRio.Features.Charting.SectionWorkbench;

/// <summary>
/// Exposes the edited values through DisplayName, IsVisible and Data, which are computed from the
/// controls each time they are read rather than stored.
/// </summary>
internal sealed class SectionContainerEditForm : A.BorderlessForm, ISectionNodeEditDialog, ISectionNodeCommandSource
{
    private readonly A.Input txtDisplayName;
    private readonly A.Checkbox chkVisible;
    /// <summary>
    /// The single slot, in row 3 of the layout, into which the chosen payload editor is placed.
    /// </summary>
    private readonly Panel _contentHost;
    private readonly TextBox txtData;
    private readonly Panel _headerPanel;
    private readonly PictureBox _headerPictureBox;
    private readonly A.LabelTime _headerTimeLabel;
    private readonly ContextMenuStrip _headerMenu;
    private readonly ToolStripMenuItem _menuEditHeaderTime;
    private readonly Panel _signaturePanel;
    private readonly A.Checkbox _chkShowSign;
    private readonly A.Input _txtSignName1;
    private readonly A.Input _txtSignName2;
    private readonly A.Button btnOk;
    private readonly A.Button btnCancel;
    /// <summary>
    /// When a hosted editor is in use, _sectionEditor and _contentEditor refer to the same control.
    /// A null _sectionEditor is what lets Data fall through to the header or signature panel.
    /// </summary>
    private UserControl? _sectionEditor;
    private ISectionContainerContentEditor? _contentEditor;
    /// <summary>
    /// Null until loaded. A null or missing path makes LoadHeaderData fall back to the stored logo,
    /// and BuildHeaderData fills it from the displayed image.
    /// </summary>
    private string? _headerLogoPath;
    /// <summary>
    /// Null means no date has been chosen yet; readers substitute DateTime.Now.
    /// </summary>
    private DateTime? _headerReportTime;

    public event EventHandler? DataChanged;
    public event EventHandler<SectionEditorCommandEventArgs>? CommandRequested;

    public SectionContainerEditForm(ReportSectionNode node)
    {
        txtDisplayName = new A.Input();
        chkVisible = new A.Checkbox();
        _contentHost = new Panel();
        txtData = new TextBox();
        _headerPanel = new Panel();
        _headerPictureBox = new PictureBox();
        _headerTimeLabel = new A.LabelTime();
        _headerMenu = new ContextMenuStrip();
        _menuEditHeaderTime = new ToolStripMenuItem();
        _signaturePanel = new Panel();
        _chkShowSign = new A.Checkbox();
        _txtSignName1 = new A.Input();
        _txtSignName2 = new A.Input();
        btnOk = new A.Button();
        btnCancel = new A.Button();

        Text = GetTitle(node.Type);
        StartPosition = FormStartPosition.CenterParent;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;
        ClientSize = new Size(780, 520);

        // Rows hold the name, the type, the enabled flag, the stretching content area and the
        // footer buttons; column 0 holds the labels.
        var layout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 2,
            RowCount = 5,
            Padding = new Padding(16)
        };
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110F));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 36F));
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 48F));

        layout.Controls.Add(new A.Label { Text = LocalizationProvider.T("SectionName"), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft }, 0, 0);
        layout.Controls.Add(txtDisplayName, 1, 0);
        layout.Controls.Add(new A.Label { Text = LocalizationProvider.T("SectionType"), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft }, 0, 1);
        layout.Controls.Add(new A.Label { Text = GetTitle(node.Type), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft }, 1, 1);
        chkVisible.Text = LocalizationProvider.T("CommonEnable");
        chkVisible.Dock = DockStyle.Left;
        layout.Controls.Add(chkVisible, 1, 2);
        _contentHost.Dock = DockStyle.Fill;
        _contentHost.Margin = new Padding(0);
        layout.Controls.Add(_contentHost, 1, 3);

        // With right-to-left flow, the first button added (OK) sits at the far right and Cancel
        // sits to its left.
        var footer = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            FlowDirection = FlowDirection.RightToLeft,
            WrapContents = false,
            Padding = new Padding(0),
            Margin = new Padding(0)
        };
        btnOk.Text = LocalizationProvider.T("CommonOk");
        btnOk.AutoSize = true;
        btnOk.Click += btnOk_Click;
        btnCancel.Text = LocalizationProvider.T("CommonCancel");
        btnCancel.AutoSize = true;
        btnCancel.Click += btnCancel_Click;
        footer.Controls.Add(btnOk);
        footer.Controls.Add(btnCancel);
        layout.Controls.Add(footer, 1, 4);

        Controls.Add(layout);

        // Order is zero-based, so the number passed for default naming is clamped to at least 1:
        // Order 0 gives 1, and Order -4 also gives 1.
        txtDisplayName.Text = SectionNodeLocalization.ResolveDisplayName(node.Type, node.DisplayName, Math.Max(1, node.Order + 1));
        chkVisible.Checked = node.Visible;
        // Runs after the layout is built because it fills _contentHost, which is already placed in
        // the table.
        ConfigureContentEditor(node);
        // Enter and Esc map to the footer buttons, whose handlers set DialogResult and close the
        // form.
        AcceptButton = btnOk;
        CancelButton = btnCancel;
    }

    /// <summary>
    /// Trimmed on every read, so leading or trailing spaces typed in the box are never returned.
    /// </summary>
    public string DisplayName => txtDisplayName.Text.Trim();
    public SectionEditorKind EditorKind => SectionEditorKind.Json;
    public bool IsVisible => chkVisible.Checked;

    /// <summary>
    /// Takes its source in a fixed order: header panel, signature panel, hosted content editor,
    /// then the raw JSON text. Each read builds a new object, and the header and signature paths
    /// also update shared state.
    /// </summary>
    public JsonObject? Data
    {
        get
        {
            if (_sectionEditor == null && _headerPanel.Visible)
            {
                return BuildHeaderData();
            }
            if (_sectionEditor == null && _signaturePanel.Visible)
            {
                return BuildSignatureData();
            }
            if (_contentEditor != null)
            {
                return _contentEditor.SaveData();
            }

            // Blank text yields null rather than an empty object. Malformed JSON makes
            // JsonNode.Parse throw, and valid JSON that is not an object, such as [1, 2], reaches
            // the InvalidOperationException.
            var text = txtData.Text.Trim();
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            return JsonNode.Parse(text) as JsonObject
                ?? throw new InvalidOperationException(LocalizationProvider.T("SectionDataMustBeJsonObject"));
        }
    }

    private void ConfigureContentEditor(ReportSectionNode node)
    {
        // Resets every editor slot first, so that Data's source checks reflect only the editor
        // chosen below.
        _contentHost.Controls.Clear();
        _sectionEditor = null;
        _contentEditor = null;
        _headerPanel.Visible = false;
        _signaturePanel.Visible = false;

        if (node.Type == SectionNodeType.SignatureSection)
        {
            ConfigureSignatureEditor(node);
            return;
        }

        // Only a control that also implements ISectionContainerContentEditor is hosted. A null
        // result, or any other control, falls through to the JSON text box.
        var editor = CreateSectionEditor(node);
        if (editor is ISectionContainerContentEditor contentEditor)
        {
            _sectionEditor = editor;
            _contentEditor = contentEditor;
            // These subscriptions are removed again in Dispose.
            _contentEditor.DataChanged += ContentEditor_DataChanged;
            _contentEditor.CommandRequested += ContentEditor_CommandRequested;
            editor.Dock = DockStyle.Fill;
            // Data is loaded after the handlers are attached, so any DataChanged raised while
            // loading is already forwarded.
            contentEditor.LoadData(node.Data);
            _contentHost.Controls.Add(editor);
            return;
        }

        txtData.Dock = DockStyle.Fill;
        txtData.Multiline = true;
        txtData.ScrollBars = ScrollBars.Both;
        txtData.WordWrap = false;
        // Null data shows an empty object with its braces on separate lines; otherwise the payload
        // is shown indented.
        txtData.Text = node.Data?.ToJsonString(new JsonSerializerOptions { WriteIndented = true }) ?? "{\r\n}";
        // Every text edit is reported as DataChanged; the text is parsed only when Data is read.
        txtData.TextChanged += (_, _) => DataChanged?.Invoke(this, EventArgs.Empty);
        _contentHost.Controls.Add(txtData);
    }

    private void ConfigureHeaderEditor(ReportSectionNode node)
    {
        // The same panel, picture box, label and menu fields are reused on each call. Their
        // contents are therefore cleared, and each handler is detached before it is attached, so
        // it is never subscribed twice.
        _contentHost.Controls.Add(_headerPanel);
        _headerPanel.Dock = DockStyle.Fill;
        _headerPanel.BackColor = Color.White;
        _headerPanel.Margin = new Padding(0);
        _headerPanel.Padding = new Padding(0);
        _headerPanel.Visible = true;
        _headerPanel.Controls.Clear();
        _headerPanel.ContextMenuStrip = _headerMenu;
        _headerMenu.Items.Clear();
        _menuEditHeaderTime.Text = LocalizationProvider.T("SectionEditDate");
        _menuEditHeaderTime.Click -= MenuEditHeaderTime_Click;
        _menuEditHeaderTime.Click += MenuEditHeaderTime_Click;
        _headerMenu.Items.Add(_menuEditHeaderTime);

        _headerPictureBox.Dock = DockStyle.Left;
        _headerPictureBox.Width = 150;
        _headerPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
        _headerPictureBox.Cursor = Cursors.Hand;
        _headerPictureBox.ContextMenuStrip = _headerMenu;
        _headerPictureBox.DoubleClick -= HeaderImage_DoubleClick;
        _headerPictureBox.DoubleClick += HeaderImage_DoubleClick;

        _headerTimeLabel.Dock = DockStyle.Fill;
        _headerTimeLabel.RightToLeft = RightToLeft.No;
        _headerTimeLabel.ShowTime = false;
        _headerTimeLabel.ContextMenuStrip = _headerMenu;
        _headerPanel.DoubleClick -= HeaderImage_DoubleClick;
        _headerPanel.DoubleClick += HeaderImage_DoubleClick;
        // The Fill label is added before the Left-docked picture box. WinForms docks later-added
        // controls first, so the picture box takes its 150-pixel strip and the label fills the
        // rest.
        _headerPanel.Controls.Add(_headerTimeLabel);
        _headerPanel.Controls.Add(_headerPictureBox);

        // Loading comes last, so the image and date go into controls that are already configured.
        LoadHeaderData(node.Data);
    }

    private void ConfigureSignatureEditor(ReportSectionNode node)
    {
        _contentHost.Controls.Add(_signaturePanel);
        _signaturePanel.Dock = DockStyle.Fill;
        _signaturePanel.BackColor = Color.White;
        _signaturePanel.Margin = new Padding(0);
        _signaturePanel.Padding = new Padding(8);
        _signaturePanel.Visible = true;
        _signaturePanel.Controls.Clear();

        var layout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 2,
            RowCount = 3,
            Padding = new Padding(0)
        };
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120F));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 36F));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 36F));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 36F));

        layout.Controls.Add(new A.Label { Text = LocalizationProvider.T("SignatureShowLines"), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft }, 0, 0);
        _chkShowSign.Text = LocalizationProvider.T("CommonEnable");
        _chkShowSign.Dock = DockStyle.Left;
        layout.Controls.Add(_chkShowSign, 1, 0);
        layout.Controls.Add(new A.Label { Text = LocalizationProvider.T("SignaturePerson1"), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft }, 0, 1);
        _txtSignName1.Dock = DockStyle.Fill;
        layout.Controls.Add(_txtSignName1, 1, 1);
        layout.Controls.Add(new A.Label { Text = LocalizationProvider.T("SignaturePerson2"), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft }, 0, 2);
        _txtSignName2.Dock = DockStyle.Fill;
        layout.Controls.Add(_txtSignName2, 1, 2);

        _signaturePanel.Controls.Add(layout);

        // Loaded before the change handlers are attached, so filling the fields does not run
        // SignatureFieldsChanged. Detaching first keeps exactly one subscription per event.
        LoadSignatureData(node.Data);
        _chkShowSign.CheckedChanged -= SignatureFieldsChanged;
        _txtSignName1.TextChanged -= SignatureFieldsChanged;
        _txtSignName2.TextChanged -= SignatureFieldsChanged;
        _chkShowSign.CheckedChanged += SignatureFieldsChanged;
        _txtSignName1.TextChanged += SignatureFieldsChanged;
        _txtSignName2.TextChanged += SignatureFieldsChanged;
    }

    private void LoadHeaderData(JsonObject? data)
    {
        _headerLogoPath = ReadNodeString(data, "LogoPath");
        _headerReportTime = ReadNodeDateTime(data, "ReportTime");

        // A blank path, or one naming a missing file, falls back to the stored logo. Any load
        // failure leaves the picture box empty rather than failing the dialog.
        if (string.IsNullOrWhiteSpace(_headerLogoPath) || !File.Exists(_headerLogoPath))
        {
            try
            {
                SetHeaderImage(LogoStorage.LoadForDisplay());
            }
            catch
            {
                SetHeaderImage(null);
            }
        }
        else
        {
            try
            {
                // FileShare.ReadWrite lets the file open even while another process holds it open
                // for writing.
                using var stream = new FileStream(_headerLogoPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                SetHeaderImage(Image.FromStream(stream));
            }
            catch
            {
                SetHeaderImage(null);
            }
        }

        // With no stored date the label shows today. Because ApplyHeaderTime also sets
        // _headerReportTime, that date is kept from here on.
        ApplyHeaderTime(_headerReportTime ?? DateTime.Now);
        DataChanged?.Invoke(this, EventArgs.Empty);
    }

    private JsonObject BuildHeaderData()
    {
        try
        {
            // A path is derived only when none is known, by handing the displayed image to
            // LogoStorage.EnsureLogoFile. If that throws, LogoPath is written as an empty string.
            _headerLogoPath ??= LogoStorage.EnsureLogoFile(_headerPictureBox.Image);
        }
        catch
        {
            _headerLogoPath = null;
        }

        // ReportTime uses the round-trip O format, which ReadNodeDateTime can parse back.
        return new JsonObject
        {
            ["LogoPath"] = _headerLogoPath ?? string.Empty,
            ["ReportTime"] = (_headerReportTime ?? DateTime.Now).ToString("O")
        };
    }

    private void LoadSignatureData(JsonObject? data)
    {
        // The keys are tried in the order ShowSign, Enabled, IsEnabled; if none gives a usable
        // value, the current global flag is kept. Missing names fall back to the global names,
        // then to empty.
        _chkShowSign.Checked = ReadNodeBool(data, ModuleDeclare.isSignEnabled, "ShowSign", "Enabled", "IsEnabled");
        _txtSignName1.Text = ReadNodeString(data, "Name1") ?? ModuleDeclare.Name1 ?? string.Empty;
        _txtSignName2.Text = ReadNodeString(data, "Name2") ?? ModuleDeclare.Name2 ?? string.Empty;
        // Copies the loaded values back into the shared globals, but a blank name box leaves the
        // existing global name in place.
        ModuleDeclare.isSignEnabled = _chkShowSign.Checked;
        ModuleDeclare.Name1 = string.IsNullOrWhiteSpace(_txtSignName1.Text) ? ModuleDeclare.Name1 : _txtSignName1.Text.Trim();
        ModuleDeclare.Name2 = string.IsNullOrWhiteSpace(_txtSignName2.Text) ? ModuleDeclare.Name2 : _txtSignName2.Text.Trim();
    }

    private JsonObject BuildSignatureData()
    {
        // Unlike loading and SignatureFieldsChanged, this writes blank names through as empty
        // strings, so reading Data can clear the shared names.
        ModuleDeclare.isSignEnabled = _chkShowSign.Checked;
        ModuleDeclare.Name1 = _txtSignName1.Text.Trim();
        ModuleDeclare.Name2 = _txtSignName2.Text.Trim();

        return new JsonObject
        {
            ["ShowSign"] = _chkShowSign.Checked,
            ["Name1"] = ModuleDeclare.Name1 ?? string.Empty,
            ["Name2"] = ModuleDeclare.Name2 ?? string.Empty
        };
    }

    private static string? ReadNodeString(JsonObject? data, string key)
    {
        // A missing key and an explicit JSON null both give a null node here. A string value
        // converts without its quotes, and other values convert to their JSON text, so 12 becomes
        // "12". Whitespace-only results become null.
        var node = data?[key];
        if (node == null)
        {
            return null;
        }

        var value = node.ToString().Trim();
        return string.IsNullOrWhiteSpace(value) ? null : value;
    }

    private static DateTime? ReadNodeDateTime(JsonObject? data, string key)
    {
        var text = ReadNodeString(data, key);
        // Parsing uses the current culture; text that does not parse yields null, the same as a
        // missing key.
        return string.IsNullOrWhiteSpace(text) || !DateTime.TryParse(text, out var value)
            ? null
            : value;
    }

    /// <summary>
    /// Returns the value of the first key that parses. A key with an unusable value is skipped
    /// rather than read as false. For example, with ShowSign "yes" and Enabled 1, "yes" fails every
    /// check, so Enabled is read and 1 gives true.
    /// </summary>
    private static bool ReadNodeBool(JsonObject? data, bool defaultValue, params string[] keys)
    {
        foreach (var key in keys)
        {
            var node = data?[key];
            if (node == null)
            {
                continue;
            }

            var text = node.ToString().Trim();
            // Accepts true and false in any letter case, which covers both JSON booleans and their
            // string forms.
            if (bool.TryParse(text, out var value))
            {
                return value;
            }
            if (string.Equals(text, "1", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (string.Equals(text, "0", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
        }

        return defaultValue;
    }

    /// <summary>
    /// Keeps the globals in step with typing. Clearing a name box does not clear the global name;
    /// only BuildSignatureData does that.
    /// </summary>
    private void SignatureFieldsChanged(object? sender, EventArgs e)
    {
        if (!string.IsNullOrWhiteSpace(_txtSignName1.Text))
        {
            ModuleDeclare.Name1 = _txtSignName1.Text.Trim();
        }
        if (!string.IsNullOrWhiteSpace(_txtSignName2.Text))
        {
            ModuleDeclare.Name2 = _txtSignName2.Text.Trim();
        }
        ModuleDeclare.isSignEnabled = _chkShowSign.Checked;
        DataChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Wired to double-clicks on both the picture box and the header panel. The chosen file is
    /// copied into logo storage, and the shown image is reloaded from storage rather than from the
    /// chosen file.
    /// </summary>
    private void HeaderImage_DoubleClick(object? sender, EventArgs e)
    {
        using var dialog = new OpenFileDialog
        {
            Title = LocalizationProvider.T("HeaderSelectLogoTitle"),
            Filter = LocalizationProvider.T("ImageFilesFilter")
        };

        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        // Any failure while saving or loading is swallowed: the previous image stays and no
        // DataChanged is raised. If SaveFromFile itself throws, the path is unchanged too.
        try
        {
            _headerLogoPath = LogoStorage.SaveFromFile(dialog.FileName);
            SetHeaderImage(LogoStorage.LoadForDisplay());
            DataChanged?.Invoke(this, EventArgs.Empty);
        }
        catch
        {
        }
    }

    private void HeaderTime_DoubleClick(object? sender, EventArgs e)
    {
        // Cancelling the prompt leaves the date untouched and raises nothing.
        if (PromptHeaderTime(_headerReportTime ?? DateTime.Now, out var selected))
        {
            ApplyHeaderTime(selected);
            DataChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    private void MenuEditHeaderTime_Click(object? sender, EventArgs e) => HeaderTime_DoubleClick(sender, e);

    private void ApplyHeaderTime(DateTime value)
    {
        _headerReportTime = value;
        // The label shows day-month-year while the picker shows year-month-day; the full value is
        // also kept in Tag.
        _headerTimeLabel.Text = value.ToString("dd-MM-yyyy");
        _headerTimeLabel.Tag = value;
    }

    private void SetHeaderImage(Image? image)
    {
        // The new image is assigned before the old one is disposed, so the picture box never holds
        // a disposed image. Passing null clears the box and disposes the old image.
        var oldImage = _headerPictureBox.Image;
        _headerPictureBox.Image = image;
        oldImage?.Dispose();
    }

    private static bool PromptHeaderTime(DateTime initial, out DateTime selected)
    {
        // Shown without an owner. The buttons' DialogResult values close the dialog, so no click
        // handlers are needed.
        using var dialog = new Form
        {
            Text = LocalizationProvider.T("SectionEditDate"),
            StartPosition = FormStartPosition.CenterParent,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            MaximizeBox = false,
            MinimizeBox = false,
            ShowInTaskbar = false,
            ClientSize = new Size(280, 120)
        };
        // Only the date part is edited and returned, so any time of day in initial is lost: a
        // value at 15:30 comes back at midnight.
        var picker = new DateTimePicker
        {
            Dock = DockStyle.Top,
            Value = initial.Date,
            Format = DateTimePickerFormat.Custom,
            CustomFormat = "yyyy-MM-dd"
        };
        var actions = new FlowLayoutPanel
        {
            Dock = DockStyle.Bottom,
            FlowDirection = FlowDirection.RightToLeft,
            Height = 40,
            Padding = new Padding(8)
        };
        var btnOk = new A.Button { Text = LocalizationProvider.T("CommonOk"), DialogResult = DialogResult.OK, AutoSize = true };
        var btnCancel = new A.Button { Text = LocalizationProvider.T("CommonCancel"), DialogResult = DialogResult.Cancel, AutoSize = true };
        actions.Controls.Add(btnOk);
        actions.Controls.Add(btnCancel);
        dialog.Controls.Add(picker);
        dialog.Controls.Add(actions);
        dialog.AcceptButton = btnOk;
        dialog.CancelButton = btnCancel;

        if (dialog.ShowDialog() != DialogResult.OK)
        {
            selected = initial;
            return false;
        }

        selected = picker.Value.Date;
        return true;
    }

    /// <summary>
    /// Re-raised with this form as the sender, so listeners see the dialog rather than the inner
    /// editor.
    /// </summary>
    private void ContentEditor_DataChanged(object? sender, EventArgs e)
    {
        DataChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Passes the same event arguments through, changing only the sender.
    /// </summary>
    private void ContentEditor_CommandRequested(object? sender, SectionEditorCommandEventArgs e)
    {
        CommandRequested?.Invoke(this, e);
    }

    /// <summary>
    /// Only info and plot sections get a dedicated control. Every other type returns null and gets
    /// the JSON text box.
    /// </summary>
    private static UserControl? CreateSectionEditor(ReportSectionNode node)
    {
        return node.Type switch
        {
            SectionNodeType.InfoSection => new FixFileBoxEditorControl(),
            SectionNodeType.PlotSection => new PlotBoxEditorControl(),
            _ => null
        };
    }

    private static string GetTitle(SectionNodeType type)
    {
        return SectionNodeLocalization.GetTypeName(type);
    }

    /// <summary>
    /// Only sets the result and closes. Data is not checked here, so invalid JSON only shows up
    /// when Data is read.
    /// </summary>
    private void btnOk_Click(object? sender, EventArgs e)
    {
        DialogResult = DialogResult.OK;
        Close();
    }

    private void btnCancel_Click(object? sender, EventArgs e)
    {
        DialogResult = DialogResult.Cancel;
        Close();
    }

    protected override void Dispose(bool disposing)
    {
        // Detaches from the hosted editor's events, the only handlers this form attached to an
        // object it does not create itself.
        if (disposing && _contentEditor != null)
        {
            _contentEditor.DataChanged -= ContentEditor_DataChanged;
            _contentEditor.CommandRequested -= ContentEditor_CommandRequested;
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// An explicit implementation, so callers that hold the interface get the modal Form.ShowDialog
    /// with the given owner.
    /// </summary>
    DialogResult ISectionNodeEditDialog.ShowDialog(IWin32Window owner)
    {
        return ShowDialog(owner);
    }
}
