/*
 * Immutable records that carry the parts of one report section: table rows of cell text, a plot
 * model with its height, images with size and caption switch, and one bundle of every kind of
 * section content. ReportSectionBlock pairs a node id with its section type.
 */
namespace CallaRio.Models;

public record TableRow(IReadOnlyList<string> Cells);

public record PlotSection(OxyPlot.PlotModel? Model, double HeightMm);

public record ImageSection(
    string Caption,
    byte[]? ImageData,
    double WidthMm,
    double HeightMm,
    bool CaptionVisible = true);

public record ReportSectionBlock(string NodeId, SectionWorkbench.SectionNodeType Type);

/// <summary>
/// Every member defaults to null or false, so a section sets only the parts it has.
/// </summary>
public record ReportSectionContent(
    IReadOnlyList<InfoField>?      InfoFields      = null,
    string?                        InfoSectionTitle = null,
    IReadOnlyList<TableSection>?   DetailTables    = null,
    IReadOnlyList<TableSection>?   SummaryTables   = null,
    PlotSection?                   Plot            = null,
    IReadOnlyList<ImageSection>?   Images          = null,
    string?                        NoteTitle       = null,
    string?                        NoteText        = null,
    bool                           NoteIsRichText  = false,
    string?                        NoteRtf         = null,
    string?                        ReportTitle     = null);
