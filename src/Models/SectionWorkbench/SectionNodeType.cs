/*
 * Node kinds for the section workbench, from Root through section types to their per-item kinds,
 * and the editor kinds a value can use.
 */
namespace CallaRio.Models.SectionWorkbench;

public enum SectionNodeType
{
    Root,
    PageSettings,
    Header,
    InfoSection,
    DetailTable,
    SummaryTable,
    PlotSection,
    ImageSection,
    SignatureSection,
    Footer,
    NoteSection,
    InfoField,
    DetailColumn,
    SummaryItem,
    PlotSeries,
    ImageItem,
    SignatureItem,
    FooterItem,
    NoteItem,
    ReportTitle
}

public enum SectionEditorKind
{
    None,
    Text,
    Number,
    Boolean,
    Choice,
    Json
}
