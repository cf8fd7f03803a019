namespace CallaRio.Models;

/// <summary>
/// 报告文档模型
/// </summary>
/// <param name="Header">报告页眉区域数据</param>
/// <param name="SectionOrder">报告正文段落的输出顺序</param>
/// <param name="InfoSectionTitle">信息区标题</param>
/// <param name="InfoFields">信息区字段集合</param>
/// <param name="DetailTables">阈值详情表集合</param>
/// <param name="Plot">位移趋势图数据</param>
/// <param name="SummaryTable">阈值汇总表数据</param>
/// <param name="SummaryTableSegments">阈值汇总表分段数据</param>
/// <param name="Images">传感器截图集合</param>
/// <param name="NoteTitle">备注区标题</param>
/// <param name="NoteText">备注区说明文本</param>
/// <param name="NoteIsRichText">备注区是否为富文本</param>
/// <param name="NoteRtf">备注区富文本内容</param>
/// <param name="SectionContent">按段落编号保存的内容映射</param>
public record ReportModel(
    HeaderSection Header,
    IReadOnlyList<ReportSectionBlock> SectionOrder,
    string InfoSectionTitle,
    IReadOnlyList<InfoField> InfoFields,
    IReadOnlyList<TableSection> DetailTables,
    PlotSection Plot,
    TableSection SummaryTable,
    IReadOnlyList<TableSection> SummaryTableSegments,
    IReadOnlyList<ImageSection> Images,
    string NoteTitle = "",
    string NoteText = "",
    bool NoteIsRichText = false,
    string NoteRtf = "",
    IReadOnlyDictionary<string, ReportSectionContent>? SectionContent = null);
