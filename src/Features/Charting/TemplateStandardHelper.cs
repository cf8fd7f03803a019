/*
 * Holds the list of three template type keys paired with localization resource keys. Its helpers
 * map stored or typed values to a canonical key or a display label. Blank input maps to the first
 * option, and unrecognized non-blank values pass through unchanged.
 */
using System;
using CallaRio.Localization;

namespace CallaRio.Features.Charting;

/// <summary>
/// 模板类型常量与工具函数。
/// </summary>
internal static class TemplateStandardHelper
{
    /// <summary>
    /// 支持的类型键值+本地化标签键的对照，Key 为类型常量值，LabelKey 为 Resources 中的资源键。
    /// </summary>
    internal readonly record struct StandardOption(string Key, string LabelKey)
    {
        public string GetLabel() => LocalizationProvider.T(LabelKey);
    }

    /// <summary>
    /// 可用类型列表（按显示/枚举顺序）。
    /// </summary>
    internal static readonly StandardOption[] Options = new[]
    {
        new StandardOption("STANDARD_TENSION", "TemplateStandardTension"),
        new StandardOption("STANDARD_COMPRESSION", "TemplateStandardCompression"),
        new StandardOption("STANDARD_BEND", "TemplateStandardBend")
    };

    /// <summary>
    /// Matches either the key or the current localized label, ignoring case; for example,
    /// "standard_tension" returns "STANDARD_TENSION".
    /// </summary>
    internal static string NormalizeKey(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return Options[0].Key;
        foreach (var opt in Options)
        {
            if (string.Equals(opt.Key, value, StringComparison.OrdinalIgnoreCase)) return opt.Key;
            if (string.Equals(opt.GetLabel(), value, StringComparison.OrdinalIgnoreCase)) return opt.Key;
        }
        return value ?? Options[0].Key;
    }

    /// <summary>
    /// Only keys are matched here, not labels, so passing a label returns that label unchanged.
    /// </summary>
    internal static string GetLabel(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return Options[0].GetLabel();
        foreach (var opt in Options)
        {
            if (string.Equals(opt.Key, value, StringComparison.OrdinalIgnoreCase))
            {
                return opt.GetLabel();
            }
        }
        return value ?? string.Empty;
    }

    /// <summary>
    /// The fallback applies only when the resolved label is blank, for instance when a resource
    /// lookup yields an empty string.
    /// </summary>
    internal static string GetLabel(string? value, string fallback)
    {
        var label = GetLabel(value);
        return string.IsNullOrWhiteSpace(label) ? fallback ?? string.Empty : label;
    }
}
