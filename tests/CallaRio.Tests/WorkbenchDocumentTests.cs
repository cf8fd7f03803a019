/*
 * Tests ReportWorkbenchDocumentFactory on section documents: the default layout, how AddChild
 * orders and names new nodes, and the upgrades that EnsureReportTitleNode and
 * MovePageSettingsBeforeHeaderForLegacyDefaults apply to older layouts. In these tests each
 * upgrade returns true when it changed something and false on a second call. A document without a
 * Root node is left as it is.
 */
using System.Text.Json.Nodes;
using CallaRio.Infrastructure.Export;
using CallaRio.Models.SectionWorkbench;

namespace CallaRio.Tests;

public class WorkbenchDocumentTests
{
    private static ReportSectionNode Root(ReportWorkbenchDocument document)
        => document.Sections.Single(node => node.Type == SectionNodeType.Root);

    private static List<ReportSectionNode> RootChildren(ReportWorkbenchDocument document)
        => document.Sections.Where(node => node.ParentId == Root(document).Id).OrderBy(node => node.Order).ToList();

    /// <summary>A pre-title (schema 1) layout: root, Header, then the info section under a custom name.</summary>
    private static ReportWorkbenchDocument LegacyDocument(string infoName)
    {
        // Schema 1 has no ReportTitle node, and the info section's custom name is also kept in
        // Settings under infoSectionTitle.
        var document = new ReportWorkbenchDocument { SchemaVersion = 1, Settings = new JsonObject { ["infoSectionTitle"] = infoName } };
        document.Sections.Add(new ReportSectionNode { Id = "root", Type = SectionNodeType.Root });
        ReportWorkbenchDocumentFactory.AddChild(document, "root", SectionNodeType.PageSettings);
        ReportWorkbenchDocumentFactory.AddChild(document, "root", SectionNodeType.Header).Order = 4;
        ReportWorkbenchDocumentFactory.AddChild(document, "root", SectionNodeType.InfoSection).DisplayName = infoName;
        // AddChild orders after the highest sibling, so the Orders come out as PageSettings 0,
        // Header 4 (set here), InfoSection 5 and DetailTable 9 (set here).
        ReportWorkbenchDocumentFactory.AddChild(document, "root", SectionNodeType.DetailTable).Order = 9;
        return document;
    }

    [Fact]
    public void Default_document_has_a_hidden_root_and_the_standard_sections_in_order()
    {
        var document = ReportWorkbenchDocumentFactory.CreateDefault();

        var root = Root(document);
        Assert.Null(root.ParentId);
        Assert.False(root.Visible);
        var children = RootChildren(document);
        // Every section other than the root is a direct child of it.
        Assert.Equal(document.Sections.Count - 1, children.Count);
        Assert.Equal(
            new[]
            {
                SectionNodeType.PageSettings, SectionNodeType.Header, SectionNodeType.ReportTitle, SectionNodeType.InfoSection,
                SectionNodeType.DetailTable, SectionNodeType.PlotSection, SectionNodeType.SummaryTable, SectionNodeType.ImageSection,
                SectionNodeType.NoteSection, SectionNodeType.SignatureSection, SectionNodeType.Footer,
            },
            children.Select(node => node.Type).ToArray());
        Assert.Equal(Enumerable.Range(0, children.Count), children.Select(node => node.Order));
        // Each default child type is one the catalog allows under Root.
        Assert.All(children, node => Assert.Contains(node.Type, ReportWorkbenchCatalog.GetChildTypes(SectionNodeType.Root)));
        Assert.Equal(ReportWorkbenchDocumentFactory.CurrentSchemaVersion, document.SchemaVersion);
        // A default document already has its title, so the upgrade reports no change.
        Assert.False(ReportWorkbenchDocumentFactory.EnsureReportTitleNode(document));
    }

    [Fact]
    public void AddChild_numbers_names_per_type_and_orders_after_the_highest_sibling()
    {
        var document = ReportWorkbenchDocumentFactory.CreateDefault();
        var root = Root(document).Id;
        RootChildren(document).Last().Order = 20;

        var second = ReportWorkbenchDocumentFactory.AddChild(document, root, SectionNodeType.DetailTable);

        // With the highest sibling at 20, the new DetailTable must get 21.
        Assert.Equal(21, second.Order);
        // A DetailTable already exists, so the new one is the second: the catalog's default name
        // for index 1 followed by " 2".
        Assert.Equal(ReportWorkbenchCatalog.GetDefaultDisplayName(SectionNodeType.DetailTable, 1) + " 2", second.DisplayName);
    }

    [Fact]
    public void Legacy_document_gets_a_report_title_after_the_header_and_contiguous_orders()
    {
        var document = LegacyDocument("基础信息");

        Assert.True(ReportWorkbenchDocumentFactory.EnsureReportTitleNode(document));

        var children = RootChildren(document);
        Assert.Equal(
            new[] { SectionNodeType.PageSettings, SectionNodeType.Header, SectionNodeType.ReportTitle, SectionNodeType.InfoSection, SectionNodeType.DetailTable },
            children.Select(node => node.Type).ToArray());
        // The Orders 0, 4, 5 and 9, plus the inserted title, are renumbered to 0 through 4.
        Assert.Equal(Enumerable.Range(0, children.Count), children.Select(node => node.Order));
        Assert.Equal(ReportWorkbenchDocumentFactory.CurrentSchemaVersion, document.SchemaVersion);
        Assert.False(ReportWorkbenchDocumentFactory.EnsureReportTitleNode(document));
    }

    [Fact]
    public void Legacy_custom_info_name_becomes_the_report_title_and_the_info_section_gets_its_default_name()
    {
        var document = LegacyDocument("  Steel Bar Test ");

        ReportWorkbenchDocumentFactory.EnsureReportTitleNode(document);

        var children = RootChildren(document);
        var title = children.Single(node => node.Type == SectionNodeType.ReportTitle);
        var info = children.Single(node => node.Type == SectionNodeType.InfoSection);
        // The custom info name, trimmed of its spaces, moves to the new title.
        Assert.Equal("Steel Bar Test", title.DisplayName);
        Assert.Equal(ReportWorkbenchCatalog.GetDefaultDisplayName(SectionNodeType.InfoSection, 1), info.DisplayName);
        // Settings follow the nodes: reportTitle takes the custom name, and infoSectionTitle takes
        // the info section's default name.
        Assert.Equal("Steel Bar Test", document.Settings!["reportTitle"]!.ToString());
        Assert.Equal(info.DisplayName, document.Settings!["infoSectionTitle"]!.ToString());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Legacy_header_before_page_settings_is_swapped_once(bool legacyOrder)
    {
        var document = ReportWorkbenchDocumentFactory.CreateDefault();
        var children = RootChildren(document);
        var (pageSettings, header) = (children[0], children[1]);
        // Trading the two Orders recreates the older default, where Header came before
        // PageSettings.
        if (legacyOrder)
        {
            (pageSettings.Order, header.Order) = (header.Order, pageSettings.Order);
        }

        // The method returns true only when a swap was needed, and either way PageSettings ends up
        // before Header.
        Assert.Equal(legacyOrder, ReportWorkbenchDocumentFactory.MovePageSettingsBeforeHeaderForLegacyDefaults(document));
        Assert.True(pageSettings.Order < header.Order);
        Assert.False(ReportWorkbenchDocumentFactory.MovePageSettingsBeforeHeaderForLegacyDefaults(document));
    }

    [Fact]
    public void Documents_without_a_root_are_left_unchanged()
    {
        var document = new ReportWorkbenchDocument { SchemaVersion = 1 };
        // With a null parent id and no Root node, the two nodes become siblings numbered 0 and 1.
        ReportWorkbenchDocumentFactory.AddChild(document, null!, SectionNodeType.Header);
        ReportWorkbenchDocumentFactory.AddChild(document, null!, SectionNodeType.PageSettings);

        Assert.False(ReportWorkbenchDocumentFactory.EnsureReportTitleNode(document));
        Assert.False(ReportWorkbenchDocumentFactory.MovePageSettingsBeforeHeaderForLegacyDefaults(document));
        Assert.Equal(new[] { SectionNodeType.Header, SectionNodeType.PageSettings }, document.Sections.Select(node => node.Type).ToArray());
        Assert.Equal(new[] { 0, 1 }, document.Sections.Select(node => node.Order));
        // Neither upgrade raised the schema version.
        Assert.Equal(1, document.SchemaVersion);
    }
}
