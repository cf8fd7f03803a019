namespace CallaRio.Models;

/// <summary>
/// 报告信息区单个字段
/// </summary>
/// <param name="Label">字段标签</param>
/// <param name="Value">字段值</param>
/// <param name="WidthMm">字段列宽（毫米）</param>
public record InfoField(string Label, string Value, double WidthMm = 60);
