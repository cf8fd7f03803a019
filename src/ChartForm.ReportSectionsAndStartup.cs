/*
 * Turns data tables and workbench image nodes into report sections, and drives printing and the
 * form's startup. CreateTableSection builds each column's caption, width and alignment, then
 * formats every cell to text; colour cells become hex codes taken from the matching sample curve.
 * BuildImageSections reads the image files named by visible child nodes, in their Order. Printing
 * builds a fresh document for the chosen printer and widens the margins on physical printers.
 * Startup loads the data, builds and installs the first preview, and turns a close request during
 * loading into a cancellation that it finishes itself.
 */
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows.Forms;
using AntdUI;
using CallaRio.Features.Charting.Report;
using CallaRio.Features.Charting.SectionWorkbench;
using Image = System.Drawing.Image;
using Font = System.Drawing.Font;
using Task = System.Threading.Tasks.Task;
using Timer = System.Windows.Forms.Timer;
using CallaRio.Printing;
using CallaRio.Rendering;
using CallaRio.Models;
using CallaRio.Models.SectionWorkbench;
using CallaRio.Controls.Preview;
using CallaRio.Features.Charting.SectionWorkbench;
using CallaRio.Controls.Preview;
using System.Data.Common;
using CallaRio.Infrastructure.DbHelper;
using static CallaRio.Infrastructure.DbHelper.ModuleDeclare;
using CallaRio.Infrastructure.Export;
using static CallaRio.Infrastructure.Export.ModuleJsonReadandWrite;
using CallaRio.Infrastructure.Updates;
using CallaRio.Localization;
using AntdUIButton = AntdUI.Button;
using FormsAlign = System.Drawing.ContentAlignment;
using ContentAlignment = CallaRio.Models.ContentAlignment;

namespace CallaRio
{
    public partial class ChartForm : AntdUI.Window, IDetailTableTransferProvider, ISummaryTableSelectionProvider
    {
        /// <summary>
        /// Ordinal, case-insensitive comparer shared as a single static instance; "Ab" and "aB"
        /// compare equal.
        /// </summary>
        private static readonly StringComparer ParameterComparer = StringComparer.OrdinalIgnoreCase;

        private static readonly JsonSerializerOptions TemplateConfigSerializerOptions = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        /// <summary>
        /// Maps language codes to integer indices, ignoring letter case; bare and regional forms
        /// share one index, so "EN", "en" and "en-US" all give 1, while "zh-tw" gets index 2, apart
        /// from the other Chinese forms. A code that is not listed, such as "ko", has no entry.
        /// </summary>
        private static readonly Dictionary<string, int> LanguageCodeLookup = new(StringComparer.OrdinalIgnoreCase)
        {
            ["zh"] = 0,
            ["zh-cn"] = 0,
            ["zh-hans"] = 0,
            ["zh-tw"] = 2,
            ["en"] = 1,
            ["en-us"] = 1,
            ["fr"] = 3,
            ["fr-fr"] = 3,
            ["de"] = 4,
            ["de-de"] = 4,
            ["it"] = 5,
            ["it-it"] = 5,
            ["ja"] = 6,
            ["ja-jp"] = 6,
            ["ru"] = 8,
            ["ru-ru"] = 8,
            ["pl"] = 7,
            ["pl-pl"] = 7,
            ["es"] = 9,
            ["es-es"] = 9,
            ["pt"] = 10,
            ["pt-pt"] = 10,
            ["th"] = 11,
            ["th-th"] = 11,
            ["ar"] = 12,
            ["ar-sa"] = 12
        };

        /// <summary>
        /// Reverse map from index to one full culture name, with an entry for each index used
        /// above, so a code resolves to its canonical culture: "zh-hans" gives 0, which gives
        /// "zh-CN".
        /// </summary>
        private static readonly Dictionary<int, string> LanguageCultureLookup = new()
        {
            [0] = "zh-CN",
            [1] = "en-US",
            [2] = "zh-TW",
            [3] = "fr-FR",
            [4] = "de-DE",
            [5] = "it-IT",
            [6] = "ja-JP",
            [8] = "ru-RU",
            [7] = "pl-PL",
            [9] = "es-ES",
            [10] = "pt-PT",
            [11] = "th-TH",
            [12] = "ar-SA"
        };

        /// <summary>
        /// Turns a null array into an empty one, so callers can enumerate the result without a null
        /// check.
        /// </summary>
        internal static UnitListItem[] EnsureUnitItems(UnitListItem[]? items) => items ?? Array.Empty<UnitListItem>();

        /// <summary>
        /// The font is resolved once, on the first read of Value, and reused for every plot after
        /// that; the default Lazy mode also guards against concurrent first reads.
        /// </summary>
        private static readonly Lazy<string> PlotFontName = new(ResolvePlotFont);
        /// <summary>
        /// Preference order: ResolvePlotFont returns the first of these names that is installed.
        /// </summary>
        private static readonly string[] PlotFontCandidates =
        {
            "Microsoft YaHei UI",
            "Microsoft JhengHei",
            "SimHei",
            "SimSun",
            "Arial Unicode MS"
        };

        /// <summary>
        /// Static, so this flag is shared by every ChartForm in the process and starts true once
        /// per process, not once per form.
        /// </summary>
        private static bool _initialPreviewAutoZoomPending = true;

        /// <summary>
        /// Returns one TableColumn per chosen DataColumn and one TableRow per DataRow, with each
        /// row's values in the same column order. A null source, or a source without columns, gives
        /// a titled section with no columns and no rows; no path returns null.
        /// </summary>
        private TableSection? CreateTableSection(DataTable? source, string title, bool treatColorColumn, IReadOnlyList<DataColumn>? columnSubset = null)
        {
            if (source is null)
            {
                return new TableSection(title, Array.Empty<TableColumn>(), Array.Empty<TableRow>());
            }

            // A null or empty subset means all columns of the source; ToList copies the list, so
            // later changes to the caller's list do not reach the section.
            var columns = columnSubset is { Count: > 0 }
                ? columnSubset.ToList()
                : source.Columns.Cast<DataColumn>().ToList();

            if (columns.Count == 0)
            {
                return new TableSection(title, Array.Empty<TableColumn>(), Array.Empty<TableRow>());
            }

            var tableColumns = new List<TableColumn>(columns.Count);
            foreach (var column in columns)
            {
                // The translated column name is used when the caption is blank or only repeats the column name.
                var caption = string.IsNullOrWhiteSpace(column.Caption) || string.Equals(column.Caption, column.ColumnName, StringComparison.Ordinal) ? TranslateColumnCaption(column.ColumnName) : column.Caption;
                // A colour swatch needs both the flag and a name match, ignoring case; without the
                // flag, a colour column is shown as plain text.
                var isColor = treatColorColumn && string.Equals(column.ColumnName, ColumnColor, StringComparison.OrdinalIgnoreCase);
                // Auto-size: dynamic widths based on column content type.
                // Color: narrow, Specimen: wider (names can be long), Others: standard default.
                var width = column.ColumnName switch
                {
                    ColumnColor => 18.0,
                    ColumnSpecimen => 35.0,
                    ColumnResultField => 30.0,
                    _ => 28.0,
                };

                // Alignment is decided per column, and it may scan the column's values to decide.
                var alignment = DetermineAlignment(source, column, treatColorColumn);
                var kind = isColor ? TableCellKind.ColorSwatch : TableCellKind.Text;
                tableColumns.Add(new TableColumn(caption, width, alignment, kind));
            }

            // Every data row gives a TableRow, even when all of its cells format to empty strings.
            var rows = new List<TableRow>(source.Rows.Count);
            foreach (DataRow dataRow in source.Rows)
            {
                var values = new List<string>(columns.Count);
                foreach (var column in columns)
                {
                    values.Add(FormatCell(dataRow, column, treatColorColumn));
                }

                rows.Add(new TableRow(values));
            }

            return new TableSection(title, tableColumns, rows);
        }

        /// <summary>
        /// Checks run in a fixed order: the colour column is centred, Image columns are centred,
        /// numeric CLR types go right, and otherwise the column's first non-null value decides. In
        /// an object column, a first value of 12.5 or "12.5" puts the column right; a first value
        /// of "abc" puts it left, even if later rows hold numbers.
        /// </summary>
        private ContentAlignment DetermineAlignment(DataTable table, DataColumn column, bool treatColorColumn)
        {
            if (treatColorColumn && string.Equals(column.ColumnName, ColumnColor, StringComparison.OrdinalIgnoreCase))
            {
                return ContentAlignment.Center;
            }

            // Unwraps Nullable<T>, so a Nullable<int> column is treated like int.
            var type = Nullable.GetUnderlyingType(column.DataType) ?? column.DataType;
            if (type == typeof(Image))
            {
                return ContentAlignment.Center;
            }

            if (IsNumericType(type))
            {
                return ContentAlignment.Right;
            }

            foreach (DataRow row in table.Rows)
            {
                var value = row[column];
                if (value is null || value == DBNull.Value)
                {
                    continue;
                }

                if (IsNumericValue(value))
                {
                    return ContentAlignment.Right;
                }

                var text = value.ToString();
                if (!string.IsNullOrWhiteSpace(text) && double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out _))
                {
                    return ContentAlignment.Right;
                }

                // Only the first non-null value is inspected; a blank or non-numeric first value
                // ends the scan with Left.
                break;
            }

            return ContentAlignment.Left;
        }

        /// <summary>
        /// Exactly eleven built-in numeric types count; char, bool and DateTime do not.
        /// </summary>
        private static bool IsNumericType(Type type) =>
            type == typeof(byte) || type == typeof(sbyte) || type == typeof(short) || type == typeof(ushort) ||
            type == typeof(int) || type == typeof(uint) || type == typeof(long) || type == typeof(ulong) ||
            type == typeof(float) || type == typeof(double) || type == typeof(decimal);

        /// <summary>
        /// The same eleven types, tested on a boxed cell value instead of a column type.
        /// </summary>
        private static bool IsNumericValue(object value) =>
            value is byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal;

        /// <summary>
        /// Null and DBNull give "" before any other check, so an empty colour cell never triggers a
        /// curve lookup. Colour cells are replaced by the sample curve's hex code, numbers are
        /// written in invariant "G" format, and other text is returned as stored.
        /// </summary>
        private string FormatCell(DataRow row, DataColumn column, bool treatColorColumn)
        {
            var value = row[column];
            if (value is null || value == DBNull.Value)
            {
                return string.Empty;
            }

            if (treatColorColumn && string.Equals(column.ColumnName, ColumnColor, StringComparison.OrdinalIgnoreCase))
            {
                // The sample is found through the Specimen value in the same row; without a
                // Specimen column the label is null and the cell formats as "".
                string? sampleLabel = row.Table.Columns.Contains(ColumnSpecimen) ? row[ColumnSpecimen]?.ToString() : null;
                return TryGetSampleColorText(sampleLabel) ?? string.Empty;
            }

            if (IsNumericValue(value))
            {
                // Invariant "G" keeps the output the same under any current culture, so 1234.5
                // becomes "1234.5", never "1234,5", and no group separators are added.
                return ((IFormattable)value).ToString("G", CultureInfo.InvariantCulture);
            }

            var text = value.ToString();
            if (string.IsNullOrWhiteSpace(text))
            {
                return string.Empty;
            }

            // Text that parses as a number is rewritten in invariant general format: " 1,000 "
            // becomes "1000" and "1e3" becomes "1000". Text columns such as the specimen keep
            // their text, so "007" stays "007".
            if (column.DataType != typeof(string) && double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out var numeric))
            {
                return numeric.ToString("G", CultureInfo.InvariantCulture);
            }

            return text;
        }

        /// <summary>
        /// Only the colour, specimen and result-field names map to localized resource keys,
        /// ignoring case; any other name is returned unchanged.
        /// </summary>
        private static string TranslateColumnCaption(string columnName)
        {
            if (string.Equals(columnName, ColumnColor, StringComparison.OrdinalIgnoreCase))
            {
                return LocalizationProvider.T("ReportColumnColor");
            }

            if (string.Equals(columnName, ColumnSpecimen, StringComparison.OrdinalIgnoreCase))
            {
                return LocalizationProvider.T("ReportColumnSpecimen");
            }

            if (string.Equals(columnName, ColumnResultField, StringComparison.OrdinalIgnoreCase))
            {
                return LocalizationProvider.T("ReportColumnResultField");
            }

            return columnName;
        }

        /// <summary>
        /// Takes the first curve whose SampleName matches, ignoring case, and writes its RGB as
        /// uppercase "#RRGGBB" with alpha dropped: a colour with ARGB 128, 255, 0, 16 gives
        /// "#FF0010". A blank label or no match gives null.
        /// </summary>
        private string? TryGetSampleColorText(string? sampleLabel)
        {
            if (string.IsNullOrWhiteSpace(sampleLabel))
            {
                return null;
            }

            var curve = sampleCurves.FirstOrDefault(sc => string.Equals(sc.SampleName, sampleLabel, StringComparison.OrdinalIgnoreCase));
            return curve is null ? null : $"#{curve.CurveColor.R:X2}{curve.CurveColor.G:X2}{curve.CurveColor.B:X2}";
        }

        /// <summary>
        /// Collects the node's visible ImageItem children in Order and reads each image file whole
        /// into memory. Items whose path is blank or whose file is missing are skipped, as are
        /// items that throw while being read. The result can therefore be shorter than the list of
        /// child nodes, and it is empty when there is no document or no matching child.
        /// </summary>
        private IReadOnlyList<ImageSection> BuildImageSections(ReportSectionNode imageNode)
        {
            if (_workbenchDocument?.Sections == null)
            {
                return Array.Empty<ImageSection>();
            }

            // ParentId is compared ignoring case; OrderBy is stable, so items with equal Order
            // keep their document order.
            var imageItems = _workbenchDocument.Sections
                .Where(x => string.Equals(x.ParentId, imageNode.Id, StringComparison.OrdinalIgnoreCase) &&
                            x.Type == SectionNodeType.ImageItem &&
                            x.Visible)
                .OrderBy(x => x.Order)
                .ToList();

            if (imageItems.Count == 0)
            {
                return Array.Empty<ImageSection>();
            }

            var result = new List<ImageSection>(imageItems.Count);
            foreach (var item in imageItems)
            {
                var imagePath = ReadImageNodeText(item, "SourcePath", "ImagePath", "Path");
                if (string.IsNullOrWhiteSpace(imagePath) || !File.Exists(imagePath))
                {
                    continue;
                }

                try
                {
                    var bytes = File.ReadAllBytes(imagePath);
                    var caption = ReadImageNodeText(item, "Caption", "Label")
                                  ?? SectionNodeLocalization.ResolveDisplayName(item.Type, item.DisplayName, Math.Max(1, item.Order + 1));
                    var showCaption = ReadImageNodeBool(item, defaultValue: true, "CaptionVisible", "ShowCaption", "ShowLabel");
                    var widthMm = ReadImageNodeDouble(item, "WidthMm");
                    var heightMm = ReadImageNodeDouble(item, "HeightMm");
                    result.Add(new ImageSection(caption ?? string.Empty, bytes, widthMm, heightMm, showCaption));
                }
                catch
                {
                    // Skip unreadable bitmaps and continue with remaining image items.
                }
            }

            return result;
        }

        /// <summary>
        /// Tries the keys in order and returns the first value that is not blank, trimmed; a key
        /// that is null or blank is passed over. Null Data, or no usable key, gives null.
        /// </summary>
        private static string? ReadImageNodeText(ReportSectionNode node, params string[] keys)
        {
            if (node.Data == null)
            {
                return null;
            }

            foreach (var key in keys)
            {
                var value = node.Data[key]?.ToString();
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value.Trim();
                }
            }

            return null;
        }

        /// <summary>
        /// Parses with the invariant culture first and with the current culture only if that fails;
        /// negative values become 0: "25.4" gives 25.4, "-4" gives 0, and a missing or unparseable
        /// value gives 0.
        /// </summary>
        private static double ReadImageNodeDouble(ReportSectionNode node, string key)
        {
            var text = ReadImageNodeText(node, key);
            if (double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsed) ||
                double.TryParse(text, out parsed))
            {
                return Math.Max(0, parsed);
            }

            return 0d;
        }

        /// <summary>
        /// For each key in order, "true"/"false" in any case, "1" or "0" decides; any other value,
        /// such as "yes", moves on to the next key. With CaptionVisible absent and ShowCaption set
        /// to "0", the result is false; if no key decides, defaultValue is returned.
        /// </summary>
        private static bool ReadImageNodeBool(ReportSectionNode node, bool defaultValue, params string[] keys)
        {
            foreach (var key in keys)
            {
                var text = ReadImageNodeText(node, key);
                if (bool.TryParse(text, out var parsed))
                {
                    return parsed;
                }

                if (string.Equals(text, "1", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                if (string.Equals(text, "0", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Looks up names in priority order: the first fixed key, then "Company", then the first
        /// value that is not blank in _infoFieldOrder. That last step can return any info field,
        /// not only a company field. The value is trimmed; null means no field has text.
        /// </summary>
        private string? GetCompanyName()
        {
            if (_infoFieldValues.TryGetValue("客户", out var companyValue) && !string.IsNullOrWhiteSpace(companyValue))
            {
                return companyValue.Trim();
            }

            const string legacyKey = "Company";
            if (_infoFieldValues.TryGetValue(legacyKey, out var legacyValue) && !string.IsNullOrWhiteSpace(legacyValue))
            {
                return legacyValue.Trim();
            }

            foreach (var key in _infoFieldOrder)
            {
                if (_infoFieldValues.TryGetValue(key, out var value) && !string.IsNullOrWhiteSpace(value))
                {
                    return value.Trim();
                }
            }

            return null;
        }

        private void InfoBox_ContentTextChanged(object? sender, EventArgs e)
        {
            if (!IsHandleCreated)
            {
                return;
            }

            // BeginInvoke runs the refresh after the current text-change event has finished; it
            // throws before the window handle exists, which is why the guard above returns early.
            BeginInvoke(new Action(() => RefreshPreview(false)));
        }
        private DateTime ResolveReportTime()
        {
            // default(DateTime) stands for unset; the fallback is read again on each call, so two
            // calls can return different times.
            return _reportViewModel.ReportTime != default
                ? _reportViewModel.ReportTime
                : DateTime.Now;
        }
        /// <summary>
        /// Sets the model's default, title and subtitle fonts, and the fonts of the axes and
        /// legends already in the model, to one resolved name. Axes or legends added later keep
        /// their own fonts, so this must run after the model is fully built. A null model is
        /// ignored.
        /// </summary>
        private static void ApplyPlotFonts(OxyPlot.PlotModel? model)
        {
            if (model is null)
            {
                return;
            }

            var fontName = PlotFontName.Value;
            model.DefaultFont = fontName;
            model.TitleFont = fontName;
            model.SubtitleFont = fontName;

            foreach (var axis in model.Axes)
            {
                axis.Font = fontName;
                axis.TitleFont = fontName;
            }

            foreach (var legend in model.Legends)
            {
                legend.Font = fontName;
            }
        }

        /// <summary>
        /// Resolves a PlotModel font that can render CJK characters and falls back to
        /// a sans-serif family on machines where the preferred Chinese font is absent.
        /// </summary>
        private static string ResolvePlotFont()
        {
            try
            {
                using var installedFonts = new InstalledFontCollection();
                foreach (var candidate in PlotFontCandidates)
                {
                    if (installedFonts.Families.Any(f => string.Equals(f.Name, candidate, StringComparison.OrdinalIgnoreCase)))
                    {
                        return candidate;
                    }
                }

                // If no candidate is installed, the first family in the collection is used, or the
                // generic sans-serif name when the collection is empty.
                return installedFonts.Families.FirstOrDefault()?.Name ?? FontFamily.GenericSansSerif.Name;
            }
            catch
            {
                // Any failure while enumerating fonts falls back to the generic sans-serif name,
                // so resolving a font never throws.
                return FontFamily.GenericSansSerif.Name;
            }
        }


        /// <summary>
        /// A preview error is reported in a notification at the top right instead of leaving the
        /// handler.
        /// </summary>
        private void btnPreview_Click()
        {
            try
            {
                RefreshPreview(false);
            }
            catch (Exception ex)
            {
                AntdUI.Notification.error(this, "打印错误", "打印预览失败：" + ex.Message, AntdUI.TAlignFrom.TR, this.Font);
            }
        }

        /// <summary>
        /// The preview document is built first when none exists, because the dialog is bound to it.
        /// Printing itself uses a new ReportPrintDocument built from the current model, with
        /// options adjusted for the chosen printer. If the preview still cannot be built, the
        /// dialog is not shown.
        /// </summary>
        private void ShowPrintDialog()
        {
            if (_previewDocument is null)
            {
                RefreshPreview(false);
                if (_previewDocument is null)
                {
                    return;
                }
            }

            using var dialog = new PrintDialog
            {
                UseEXDialog = true,
                AllowSomePages = true,
                AllowCurrentPage = true,
                Document = _previewDocument
            };

            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            try
            {
                // No printer name gives an empty string, which does not match PDF or XPS, so the
                // physical-printer margins apply.
                var printerName = dialog.PrinterSettings?.PrinterName ?? string.Empty;
                var printOptions = ApplyPrinterSpecificPrintCompensation(ResolveEffectivePrintOptions(), printerName);
                using var printDocument = new ReportPrintDocument(BuildReportModel(), printOptions)
                {
                    PrinterSettings = dialog.PrinterSettings ?? new PrinterSettings(),
                    PrintController = new StandardPrintController()
                };
                printDocument.Print();
            }
            catch (Exception ex)
            {
                AntdUI.Notification.error(this, "打印错误", "打印失败：" + ex.Message, AntdUI.TAlignFrom.TR, this.Font);
            }
        }

        /// <summary>
        /// Null options give A4 portrait defaults without any adjustment. Printers named as PDF or
        /// XPS get the options unchanged; any other printer gets a copy, made with `with`, that has
        /// 5 mm more on the right and PhysicalPrinterBottomMarginCompensationMm more at the bottom:
        /// a right margin of 15 becomes 20.
        /// </summary>
        private static ReportRenderOptions ApplyPrinterSpecificPrintCompensation(ReportRenderOptions? options, string printerName)
        {
            if (options == null)
            {
                return ReportRenderOptions.A4Portrait();
            }

            if (NeedsVirtualPdfLayout(printerName))
            {
                return options;
            }

            return options with
            {
                MarginRightMm = options.MarginRightMm + 5.0,
                MarginBottomMm = options.MarginBottomMm + PhysicalPrinterBottomMarginCompensationMm,
            };
        }

        /// <summary>
        /// Matches "pdf" or "xps" anywhere in the name, ignoring case: "Office PDF" and "My XPS
        /// Writer" match, while a blank name does not.
        /// </summary>
        private static bool NeedsVirtualPdfLayout(string? printerName)
        {
            if (string.IsNullOrWhiteSpace(printerName))
            {
                return false;
            }

            return printerName.IndexOf("pdf", StringComparison.OrdinalIgnoreCase) >= 0
                || printerName.IndexOf("xps", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Disabling records each window-bar control's Enabled state before turning it off;
        /// enabling restores those recorded states instead of enabling everything, skips disposed
        /// controls and then clears the record. The split panel is toggled directly, without a
        /// record.
        /// </summary>
        private void SetStartupCommandsEnabled(bool enabled)
        {
            splitPanle1.Enabled = enabled;

            if (!enabled)
            {
                foreach (Control control in windowBar.Controls)
                {
                    _startupCommandStates[control] = control.Enabled;
                    control.Enabled = false;
                }

                return;
            }

            foreach (var state in _startupCommandStates)
            {
                if (!state.Key.IsDisposed)
                {
                    state.Key.Enabled = state.Value;
                }
            }

            _startupCommandStates.Clear();
        }

        private void ChartForm_Shown(object? sender, EventArgs e)
        {
            // Deferred with BeginInvoke so startup begins after the Shown event has finished; the
            // async lambda runs as a void delegate, so InitializeStartupAsync catches its startup
            // errors itself.
            BeginInvoke(new Action(async () => await InitializeStartupAsync()));
        }

        /// <summary>
        /// Runs once per form, because of _startupStarted. It loads the data and, when something is
        /// selected, builds the first preview and hands it to the preview control. A close request
        /// turns into OperationCanceledException at the next checkpoint and is not shown as an
        /// error. The finally block always resets the startup state; afterwards the form closes on
        /// failure or cancellation, and on success it acknowledges startup and checks for updates.
        /// </summary>
        private async Task InitializeStartupAsync()
        {
            if (_startupStarted || IsDisposed)
            {
                return;
            }

            _startupStarted = true;
            Exception? failure = null;

            try
            {
                startupSpin.BringToFront();
                startupSpin.Focus();
                await LoadStartupDataAsync();
                ThrowIfStartupClosing();

                if (HasStartupSelection)
                {
                    await SetStartupStageAsync("StartupGeneratingPreview");
                    // The flag is raised only while the preview document is built, and the finally
                    // block lowers it even if building throws.
                    _startupDrawingPlot = true;
                    ReportPrintDocument document;
                    try
                    {
                        document = CreatePreviewDocument();
                    }
                    finally
                    {
                        _startupDrawingPlot = false;
                    }

                    // Tracks ownership: once the control accepts the document, the form owns it
                    // and disposes the previous one; otherwise the new document is disposed here
                    // so it is not leaked.
                    var installed = false;
                    try
                    {
                        if (await _previewControl.SetDocumentAsync(document))
                        {
                            _previewDocument?.Dispose();
                            _previewDocument = document;
                            installed = true;
                            QueueInitialPreviewAutoZoom();
                        }
                    }
                    finally
                    {
                        if (!installed)
                        {
                            document.Dispose();
                        }
                    }
                }

                ThrowIfStartupClosing();
                _startupSucceeded = true;
            }
            catch (OperationCanceledException) when (_startupCloseRequested || IsDisposed)
            {
                // Closing during startup is not an application error.
            }
            catch (Exception ex)
            {
                failure = ex;
            }
            finally
            {
                // Clearing this flag lets the later Close() pass through OnFormClosing instead of
                // being cancelled again.
                _startupLoading = false;
                // Drops any selection refresh queued while startup was running.
                _selectionPreviewTimer.Stop();
                _previewRefreshDeferredDuringEditor = false;

                if (!IsDisposed)
                {
                    startupSpin.Visible = false;
                    // On failure the commands stay disabled, because the form is about to close.
                    if (_startupSucceeded)
                    {
                        SetStartupCommandsEnabled(true);
                    }

                    if (_startupSucceeded)
                    {
                        sectionTreeEditor.Focus();
                    }
                }
            }

            if (IsDisposed)
            {
                return;
            }

            // No error dialog is shown when the user closed the form during startup.
            if (failure is not null && !_startupCloseRequested)
            {
                AntdUI.Modal.open(new AntdUI.Modal.Config(this, LocalizationProvider.T("PromptErrorTitle"), LocalizationProvider.Format("ErrorStartup", failure.Message), AntdUI.TType.Error)
                {
                    OkText = LocalizationProvider.T("CommonOk"),
                    CancelText = null
                });
            }

            if (!_startupSucceeded || _startupCloseRequested)
            {
                Close();
            }
            else
            {
                UpdateInstaller.AcknowledgeStartup();
                CheckForUpdatesAfterStartupAsync();
            }
        }

        /// <summary>
        /// Update() repaints the spinner text at once; Task.Yield then lets the message loop handle
        /// input, such as a close request, which the second check picks up before the next stage.
        /// </summary>
        private async Task SetStartupStageAsync(string key)
        {
            ThrowIfStartupClosing();
            startupSpin.Text = LocalizationProvider.T(key);
            startupSpin.Update();
            await Task.Yield();
            ThrowIfStartupClosing();
        }

        /// <summary>
        /// Turns a close request or disposal into OperationCanceledException;
        /// InitializeStartupAsync's filtered catch treats it as a normal exit.
        /// </summary>
        private void ThrowIfStartupClosing()
        {
            if (_startupCloseRequested || IsDisposed)
            {
                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// Test numbers are written with the invariant culture and duplicates are removed, then
        /// extraction runs on the thread pool. WaitAsync does not cancel the work: on timeout the
        /// method still waits for the worker to finish, drops its result, and then throws. So the
        /// method returns or throws only after the background work has ended.
        /// </summary>
        private async Task<ReportExtractionResult> ExtractStartupDataAsync()
        {
            var profilePath = FieldProfileLoader.ResolveProfilePath("reportProfile.json");
            var orderedTestNos = _samples
                .Select(sample => sample.TestNo.ToString(CultureInfo.InvariantCulture))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            var extractionTask = Task.Run(() =>
            {
                var manager = new ModuleJsonReadandWrite(profilePath);
                // A failed profile load throws inside the task; the await below passes the
                // exception on to the caller.
                if (!manager.Load())
                {
                    throw new InvalidOperationException(LocalizationProvider.Format("ErrorLoadConfig", profilePath));
                }

                return manager.Extract(_dbPath, orderedTestNos, includeDisabled: false);
            });

            try
            {
                return await extractionTask.WaitAsync(TimeSpan.FromMilliseconds(ExtractionTimeoutMs));
            }
            catch (TimeoutException)
            {
                if (!IsDisposed && !_startupCloseRequested)
                {
                    startupSpin.Text = LocalizationProvider.T("StartupFinishingTask");
                }

                try
                {
                    await extractionTask;
                }
                catch
                {
                    // The late result is discarded; the timeout is reported below.
                }

                // A close request made during the wait takes precedence, so the caller sees a
                // cancellation rather than a timeout.
                ThrowIfStartupClosing();
                throw new TimeoutException(LocalizationProvider.T("InfoExtractionTimeout"));
            }
        }

        /// <summary>
        /// While startup is loading, the close is cancelled and only recorded;
        /// InitializeStartupAsync sees the flag at its next checkpoint, cleans up and calls Close()
        /// itself. base runs first, so the cancel set here replaces whatever its handlers chose.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);

            if (!_startupLoading)
            {
                return;
            }

            _startupCloseRequested = true;
            startupSpin.Text = LocalizationProvider.T("StartupClosing");
            e.Cancel = true;
        }

        private sealed partial record TourStepDefinition(
            Control Target,
            Rectangle? Region,
            string TitleKey,
            string ContentKey,
            Func<Rectangle?>? RegionProvider = null);
    }
}
