namespace CallaRio.Models;

/// <summary>
/// 试样稳定标识，校正与制造共用。
/// Label 为空时仅凭 TestNo 匹配；
/// Label 非空时同时要求 Label 相同。
/// </summary>
public sealed record SampleKey(int TestNo, string Label);
