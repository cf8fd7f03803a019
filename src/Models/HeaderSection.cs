namespace CallaRio.Models;

/// <summary>
/// 报告页眉区域数据
/// </summary>
/// <param name="CompanyName">公司名称</param>
/// <param name="ReportTitle">报告标题</param>
/// <param name="LogoPath">Logo 图片路径</param>
/// <param name="ReportTime">报告时间</param>
/// <param name="LogoVisible">是否显示 Logo</param>
public record HeaderSection(
    string CompanyName,
    string ReportTitle,
    string LogoPath,
    DateTime ReportTime,
    bool LogoVisible = true);
