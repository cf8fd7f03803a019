/*
 * Edits one section node in a modal dialog. The constructor fills the name, visibility and JSON
 * fields from a given node, or from defaults when there is none, then lists every editor kind in
 * the dropdown and preselects one. The public properties read the controls each time they are
 * called, so they return whatever the user has entered at that moment. Data parses the JSON text
 * on every read and can throw.
 */
using System.Text.Json.Nodes;
using CallaRio.Localization;
using CallaRio.Models.SectionWorkbench;

namespace CallaRio.Features.Charting.SectionWorkbench;

internal partial class SectionNodeEditForm : AntdUI.BorderlessForm, ISectionNodeEditDialog
{
    public string DisplayName => txtName.Text.Trim();

    /// <summary>
    /// Each dropdown item stores the enum's int value, so it casts straight back. With nothing
    /// selected, 0 is used.
    /// </summary>
    public SectionEditorKind EditorKind => (SectionEditorKind)Convert.ToInt32(cboEditorKind.SelectedValue ?? 0);

    public bool IsVisible => chkVisible.Checked;

    public JsonObject? Data
    {
        get
        {
            var text = txtData.Text.Trim();
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            // Parse throws on malformed JSON. JSON that is valid but not an object, such as "[1]"
            // or "null", yields null from the cast and throws the localized error instead.
            return JsonNode.Parse(text) as JsonObject ?? throw new InvalidOperationException(LocalizationProvider.T("SectionDataMustBeJsonObject"));
        }
    }

    public SectionNodeEditForm(ReportSectionNode? node = null, IReadOnlyCollection<SectionNodeType>? allowedTypes = null)
    {
        InitializeComponent();
        ApplyLocalization();
        if (node != null)
        {
            // Order is zero-based here. Order 0 passes 1, and a negative Order is clamped to 1.
            txtName.Text = SectionNodeLocalization.ResolveDisplayName(node.Type, node.DisplayName, Math.Max(1, node.Order + 1));
            chkVisible.Checked = node.Visible;
            txtData.Text = node.Data?.ToJsonString(new System.Text.Json.JsonSerializerOptions { WriteIndented = true }) ?? string.Empty;
        }
        else
        {
            chkVisible.Checked = true;
            txtData.Text = "{\r\n}";
        }

        // An existing node's own kind wins. Otherwise the catalog default for the node's type is
        // used, and Root is used when there is no node.
        SetEditorKind(node?.Type ?? SectionNodeType.Root, node?.EditorKind);
        AcceptButton = btnOk;
        CancelButton = btnCancel;
    }

    private void ApplyLocalization()
    {
        Text = LocalizationProvider.T("SectionEditTitle");
        lblName.Text = LocalizationProvider.T("SectionName");
        lblEditorKind.Text = LocalizationProvider.T("SectionType");
        lblVisible.Text = LocalizationProvider.T("CommonEnable");
        lblData.Text = LocalizationProvider.T("SectionDataJson");
        btnOk.Text = LocalizationProvider.T("CommonOk");
        btnCancel.Text = LocalizationProvider.T("CommonCancel");
    }

    private void SetEditorKind(SectionNodeType type, SectionEditorKind? selectedKind = null)
    {
        var kinds = Enum.GetValues<SectionEditorKind>().Cast<SectionEditorKind>().ToArray();
        cboEditorKind.Items.Clear();
        foreach (var kind in kinds)
        {
            cboEditorKind.Items.Add(new AntdUI.SelectItem(GetEditorKindLabel(kind), (int)kind));
        }

        cboEditorKind.SelectedValue = (int)(selectedKind ?? ReportWorkbenchCatalog.GetDefaultEditorKind(type));
    }

    private static string GetEditorKindLabel(SectionEditorKind kind)
    {
        // Any kind without a localized label shows its enum name.
        return kind switch
        {
            SectionEditorKind.None => LocalizationProvider.T("SectionEditorNone"),
            SectionEditorKind.Text => LocalizationProvider.T("SectionEditorText"),
            SectionEditorKind.Number => LocalizationProvider.T("SectionEditorNumber"),
            SectionEditorKind.Boolean => LocalizationProvider.T("SectionEditorBoolean"),
            SectionEditorKind.Choice => LocalizationProvider.T("SectionEditorChoice"),
            SectionEditorKind.Json => LocalizationProvider.T("SectionEditorJson"),
            _ => kind.ToString()
        };
    }

    private void btnOk_Click(object? sender, EventArgs e)
    {
        // Setting DialogResult before Close makes ShowDialog return OK.
        DialogResult = DialogResult.OK;
        Close();
    }

    private void btnCancel_Click(object? sender, EventArgs e)
    {
        DialogResult = DialogResult.Cancel;
        Close();
    }
}
