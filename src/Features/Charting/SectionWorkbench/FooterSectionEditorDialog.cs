/*
 * A modal dialog that edits a footer section's settings: a style choice, a custom text and an
 * alignment. The constructor lays out the controls in a two-column table, fills both selects, then
 * loads the node's existing `Data` into the controls. Callers use it through
 * `ISectionNodeEditDialog`: show it, and after OK read `Data`, which rebuilds a JSON object from
 * the current control values. The name, editor kind and visibility are passed through from the
 * node unchanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text.Json.Nodes;
using AntdUI;
using CallaRio.Localization;
using CallaRio.Models.SectionWorkbench;

namespace CallaRio.Features.Charting.SectionWorkbench;

internal sealed class FooterSectionEditorDialog : AntdUI.BorderlessForm, ISectionNodeEditDialog
{
    private readonly AntdUI.PageHeader _pageHeader = new();
    private readonly AntdUI.Select _style = new();
    private readonly AntdUI.Input _text = new();
    private readonly AntdUI.Select _alignment = new();
    private readonly AntdUI.Button _ok = new();
    private readonly AntdUI.Button _cancel = new();
    /// <summary>
    /// The node's `Data` is only read once, in the constructor; this dialog never writes back to
    /// the node.
    /// </summary>
    private readonly ReportSectionNode _node;

    public FooterSectionEditorDialog(ReportSectionNode node)
    {
        _node = node;
        Text = LocalizationProvider.T("FooterSettings");
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(520, 292);
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;

        _pageHeader.Dock = DockStyle.Top;
        _pageHeader.Height = 42;
        _pageHeader.Text = LocalizationProvider.T("FooterSettings");
        _pageHeader.ShowIcon = false;
        _pageHeader.ShowButton = true;
        _pageHeader.FullBox = false;
        _pageHeader.MaximizeBox = false;
        _pageHeader.MinimizeBox = false;
        _pageHeader.CloseSize = 42;
        _pageHeader.DividerShow = true;
        _pageHeader.BackClick += (_, _) => Close();

        // The top padding adds the header height to the margin, so with a height of 42 the first
        // row starts 58 pixels down.
        var layout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            Padding = new Padding(16, _pageHeader.Height + 16, 16, 16),
            ColumnCount = 2,
            RowCount = 4
        };
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        // Four fixed rows of 42 pixels each: style, custom text, alignment, then buttons.
        for (int i = 0; i < 4; i++)
        {
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 42));
        }

        AddLabel(layout, LocalizationProvider.T("FooterStyle"), 0);
        // These item values (0, 1, 2) are what gets saved as the "Style" number.
        _style.Items.Add(new AntdUI.SelectItem(LocalizationProvider.T("FooterPageNumber"), 0));
        _style.Items.Add(new AntdUI.SelectItem(LocalizationProvider.T("FooterCustomText"), 1));
        _style.Items.Add(new AntdUI.SelectItem(LocalizationProvider.T("FooterTextWithPageNumber"), 2));
        _style.Dock = DockStyle.Fill;
        layout.Controls.Add(_style, 1, 0);

        AddLabel(layout, LocalizationProvider.T("FooterCustomText"), 1);
        _text.Dock = DockStyle.Fill;
        layout.Controls.Add(_text, 1, 1);

        AddLabel(layout, LocalizationProvider.T("PrintDialogAlignment"), 2);
        // The alignment values are stored in "Alignment" as they are; 32 is also the fallback in
        // `LoadData` and `Data`.
        _alignment.Items.Add(new AntdUI.SelectItem(LocalizationProvider.T("AlignmentCenter"), 32));
        _alignment.Items.Add(new AntdUI.SelectItem(LocalizationProvider.T("AlignmentLeft"), 16));
        _alignment.Items.Add(new AntdUI.SelectItem(LocalizationProvider.T("AlignmentRight"), 64));
        _alignment.Dock = DockStyle.Fill;
        layout.Controls.Add(_alignment, 1, 2);

        // Right-to-left flow with OK added first puts OK at the far right and Cancel to its left.
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, WrapContents = false };
        _ok.Text = LocalizationProvider.T("CommonOk");
        _cancel.Text = LocalizationProvider.T("CommonCancel");
        _ok.Click += (_, _) =>
        {
            DialogResult = DialogResult.OK;
            Close();
        };
        _cancel.Click += (_, _) =>
        {
            DialogResult = DialogResult.Cancel;
            Close();
        };
        buttons.Controls.Add(_ok);
        buttons.Controls.Add(_cancel);
        layout.Controls.Add(buttons, 1, 3);
        Controls.Add(layout);
        Controls.Add(_pageHeader);
        _pageHeader.BringToFront();

        // Loading runs after both selects are filled, so the stored values can match existing
        // items.
        LoadData(node.Data);
        AcceptButton = _ok;
        CancelButton = _cancel;
    }

    public string DisplayName => _node.DisplayName;
    public SectionEditorKind EditorKind => _node.EditorKind;
    public bool IsVisible => _node.Visible;
    /// <summary>
    /// This builds a new object from the control state on every read, with only these three keys.
    /// With no selection, it falls back to Style 0 and Alignment 32.
    /// </summary>
    public JsonObject Data => new()
    {
        ["Style"] = Convert.ToInt32(_style.SelectedValue ?? 0),
        ["Text"] = _text.Text.Trim(),
        ["Alignment"] = Convert.ToInt32(_alignment.SelectedValue ?? 32)
    };

    DialogResult ISectionNodeEditDialog.ShowDialog(IWin32Window owner) => ShowDialog(owner);

    /// <summary>
    /// The `data?` accesses mean a null object yields Style 0, empty text and Alignment 32.
    /// </summary>
    private void LoadData(JsonObject data)
    {
        _style.SelectedValue = ReadInt(data, "Style", 0);
        _text.Text = data?["Text"]?.ToString() ?? string.Empty;
        _alignment.SelectedValue = ReadInt(data, "Alignment", 32);
    }

    private static void AddLabel(TableLayoutPanel layout, string text, int row)
    {
        layout.Controls.Add(new AntdUI.Label { Text = text, Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleLeft }, 0, row);
    }

    /// <summary>
    /// This parses the node's string form, so both 64 and "64" give 64. A missing key, or something
    /// like true that fails to parse, returns the fallback.
    /// </summary>
    private static int ReadInt(JsonObject? data, string key, int fallback)
    {
        return int.TryParse(data?[key]?.ToString(), out var value) ? value : fallback;
    }
}
