/*
 * Defines the data types that ChartForm nests for report templates, sample curves and header
 * fields. TemplateOption turns a stored template item into a selectable entry, and it decides
 * whether that entry applies to a given standard or code. FieldConfig and its companion classes
 * hold the template configuration that is serialized to JSON, with defaults for any value left
 * unset. FieldViewModel raises change events only when a value actually changes, so bound controls
 * refresh without redundant updates.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Vml;
using DocumentFormat.OpenXml.Wordprocessing;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Text.Json.Serialization;
using CallaRio.Features.Charting;
using CallaRio.Features.Charting.SectionWorkbench;
using CallaRio.Localization;
using CallaRio.Models.SectionWorkbench;
using CallaRio.Rendering;

namespace CallaRio
{
    public partial class ChartForm : AntdUI.Window, IDetailTableTransferProvider, ISummaryTableSelectionProvider
    {
        private sealed partial record TourStepDefinition
        {
        }

        /// <summary>
        /// Pairs a test number with the label shown for it when samples are offered for selection.
        /// </summary>
        private sealed record SampleCandidate(int TestNo, string Label);

        /// <summary>
        /// Record of one selectable report template, compared by value across all nine members;
        /// StandardKey is expected in normalized form so that Matches can compare it directly.
        /// </summary>
        private sealed record TemplateOption(
            string Id,
            string DisplayName,
            bool IsDefault,
            bool IsStandardDefault,
            string StandardKey,
            string StdCode,
            string Description,
            string? ConfigJson,
            ReportWorkbenchDocument? Workbench)
        {
            /// <summary>
            /// Id assigned to the built-in option that CreateDefault returns.
            /// </summary>
            public const string DefaultTemplateId = "__default";

            /// <summary>
            /// Returns only the display name, so a list or combo box bound to these records shows
            /// readable text instead of the record dump.
            /// </summary>
            public override string ToString()
            {
                return DisplayName;
            }

            /// <summary>
            /// Succeeds if either the normalized standard or the code matches, both ignoring case,
            /// and a blank value on either side never counts as a match. For example, with StdCode
            /// "abc", a null standard and code "ABC", the standard test fails but the code test
            /// succeeds, so the result is true. Only the standard is normalized; the code is
            /// compared as given.
            /// </summary>
            public bool Matches(string? standard, string? code)
            {
                string normalizedStandard = TemplateStandardHelper.NormalizeKey(standard);

                bool standardMatch = !string.IsNullOrWhiteSpace(StandardKey)
                    && !string.IsNullOrWhiteSpace(normalizedStandard)
                    && string.Equals(StandardKey, normalizedStandard, StringComparison.OrdinalIgnoreCase);

                bool codeMatch = !string.IsNullOrWhiteSpace(StdCode)
                    && !string.IsNullOrWhiteSpace(code)
                    && string.Equals(StdCode, code, StringComparison.OrdinalIgnoreCase);

                return standardMatch || codeMatch;
            }

            /// <summary>
            /// The default option has blank StandardKey and StdCode, so Matches always returns
            /// false for it, whatever standard or code is passed.
            /// </summary>
            public static TemplateOption CreateDefault()
            {
                return new TemplateOption(
                    DefaultTemplateId,
                    LocalizationProvider.T("TemplateDefaultName"),
                    true,
                    false,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    ConfigJson: null,
                    Workbench: null);
            }

            /// <summary>
            /// Returns null for a null item. The id is chosen in this order: TemplateKey if set,
            /// then ItemID as 32 hex digits without hyphens, and otherwise a new GUID. The GUID
            /// fallback means an item with neither key nor ItemID gets a different id on each call.
            /// </summary>
            public static TemplateOption? FromTemplateItem(CallaRio.Infrastructure.Export.ModuleJsonReadandWrite.TemplateItem? item)
            {
                if (item == null)
                {
                    return null;
                }

                string id = !string.IsNullOrWhiteSpace(item.TemplateKey)
                    ? item.TemplateKey!
                    : item.ItemID != Guid.Empty
                        ? item.ItemID.ToString("N")
                        : Guid.NewGuid().ToString("N");

                // A missing display name falls back to the id, so the option never shows blank
                // text.
                string display = string.IsNullOrWhiteSpace(item.DisplayName) ? id : item.DisplayName;
                // Stored normalized here so that Matches compares it against a standard normalized
                // the same way.
                string standardKey = TemplateStandardHelper.NormalizeKey(item.Standard);
                string stdCode = item.StdCode ?? string.Empty;
                string description = item.Description ?? string.Empty;
                bool isDefault = item.IsDefault;
                bool isStandardDefault = item.IsStandardDefault;
                string? configJson = item.ConfigJson;

                return new TemplateOption(id, display, isDefault, isStandardDefault, standardKey, stdCode, description, configJson, CloneWorkbenchDocument(item.Workbench));
            }
        }

        /// <summary>
        /// Immutable pairing of a sample name, which may be null, with the colour its curve is
        /// drawn in.
        /// </summary>
        private sealed class SampleCurveInfo
        {
            public SampleCurveInfo(string? sampleName, OxyColor curveColor)
            {
                SampleName = sampleName;
                CurveColor = curveColor;
            }

            public string? SampleName { get; }

            public OxyColor CurveColor { get; }
        }

        /// <summary>
        /// Template configuration object that is serialized to JSON; any property absent from the
        /// JSON keeps its initializer value after deserialization.
        /// </summary>
        public class FieldConfig
        {
            /// <summary>
            /// 模板配置版本号
            /// </summary>
            public int SchemaVersion { get; set; }

            // 表头 / 信息区字段
            public List<FieldItem> Fields { get; set; } = new();

            // 轴默认配置
            public AxisDefaults AxisDefaults { get; set; } = new();

            // 表头样式选项
            public bool UseSymbolHeader { get; set; } = true;

            // 报告标题与信息区标题
            public string ReportTitle { get; set; } = string.Empty;
            public string InfoSectionTitle { get; set; } = "基础信息";

            // 概要参数与统计项选择
            public List<string> SelectedParameters { get; set; } = new();
            public List<string> SelectedStats { get; set; } = new();

            // 是否允许报告包含概要区
            public bool EnableSummary { get; set; } = true;

            // 当前选择的模板 Id
            public string SelectedTemplateId { get; set; } = string.Empty;

            // 打印参数配置（可选）
            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public ReportRenderOptions? PrintOptions { get; set; }
        }

        /// <summary>
        /// When a configuration leaves them unset, the X and Y channels default to 4096 and 4097
        /// and both units default to empty.
        /// </summary>
        public class AxisDefaults
        {
            public int DefaultXChannel { get; set; } = 4096;
            public int DefaultYChannel { get; set; } = 4097;
            public string DefaultXUnit { get; set; } = string.Empty;
            public string DefaultYUnit { get; set; } = string.Empty;
        }

        public class FieldItem
        {
            public string? Key { get; set; }
            public string? DisplayName { get; set; }
            public string? DefaultValue { get; set; }
        }

        /// <summary>
        /// Holds the axis names, parameter ids and units for both axes; none has a default, so each
        /// stays null until it is assigned.
        /// </summary>
        public class ChartConfiguration
        {
            public string? XAxisName { get; set; }
            public string? XAxisParamId { get; set; }
            public string? XAxisUnit { get; set; }
            public string? YAxisName { get; set; }
            public string? YAxisParamId { get; set; }
            public string? YAxisUnit { get; set; }
        }

        /// <summary>
        /// Key, Input and DisplayName each notify listeners through SetProperty, so an event fires
        /// only for a real change.
        /// </summary>
        public class FieldViewModel : System.ComponentModel.INotifyPropertyChanged
        {
            private string? _key;
            private string? _input;
            private string? _displayName;

            public string? Key
            {
                get => _key;
                set => SetProperty(ref _key, value, nameof(Key));
            }

            public string? Input
            {
                get => _input;
                set => SetProperty(ref _input, value, nameof(Input));
            }

            public string? DisplayName
            {
                get => _displayName;
                set => SetProperty(ref _displayName, value, nameof(DisplayName));
            }

            public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

            private void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Compares values with the default equality comparer, which gives value equality for
            /// strings. Setting Input from "a" to "a" returns false and raises nothing, while
            /// setting it from "a" to null stores the null and raises PropertyChanged for "Input".
            /// </summary>
            private bool SetProperty<T>(ref T storage, T value, string propertyName)
            {
                if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(storage, value))
                {
                    return false;
                }

                storage = value;
                OnPropertyChanged(propertyName);
                return true;
            }
        }

        /// <summary>
        /// One row of the info section: Label is always present, while Key and Value may be null.
        /// </summary>
        private sealed record InfoSectionRowData(string? Key, string Label, string? Value);
    }
}
