/*
 * Builds the content of each report section from workbench section nodes and from the form's
 * current state. BuildReportSectionContent picks a helper by node type, and the helpers read the
 * view model, the binding list, the node's JSON data and the live plot. The plot path redraws the
 * shared plot for one node, caches the result by node id and a signature string, then restores the
 * earlier plot state in a finally block. Info fields come from Rows in the node data or from
 * FieldViewModel items matched to child nodes; with updateLookup they also refill _infoFieldValues
 * and _infoFieldOrder.
 */
using AntdUI;
using OxyPlot;
using System.Data;
using System.Windows.Forms;
using System.Text.Json.Nodes;
using CallaRio.Features.Charting.SectionWorkbench;
using CallaRio.Infrastructure.Data;
using CallaRio.Infrastructure.DbHelper;
using CallaRio.Localization;
using CallaRio.Models;
using CallaRio.Models.SectionWorkbench;
using CallaRio.Features.Charting.Report;

namespace CallaRio;

public partial class ChartForm
{
    private ReportSectionContent BuildReportSectionContent(ReportSectionNode node)
    {
        // Headings are resolved only when TitleVisible is set, otherwise an empty string is
        // passed. The index given to ResolveDisplayName is Order + 1 clamped to at least 1, so
        // Order 0 and Order -3 both give 1; ReportTitle always passes 1. Signature, footer and
        // unknown types yield empty content.
        return node.Type switch
        {
            SectionNodeType.ReportTitle => new ReportSectionContent(null, null, null, null, null, null, null, null, false, null, node.TitleVisible ? SectionNodeLocalization.ResolveDisplayName(node.Type, node.DisplayName, 1) : string.Empty),
            SectionNodeType.InfoSection => new ReportSectionContent(BuildInfoFields(node, updateLookup: false), node.TitleVisible ? SectionNodeLocalization.ResolveDisplayName(node.Type, node.DisplayName, Math.Max(1, node.Order + 1)) : string.Empty),
            SectionNodeType.DetailTable => new ReportSectionContent(DetailTables: BuildDetailTablesForNode(node)),
            SectionNodeType.SummaryTable => new ReportSectionContent(null, null, null, BuildSummaryTablesForNode(node)),
            SectionNodeType.PlotSection => new ReportSectionContent(Plot: BuildPlotForNode(node)),
            SectionNodeType.ImageSection => new ReportSectionContent(Images: BuildImageSections(node)),
            SectionNodeType.NoteSection => BuildNoteContent(node),
            SectionNodeType.SignatureSection => new ReportSectionContent(),
            SectionNodeType.Footer => new ReportSectionContent(),
            _ => new ReportSectionContent()
        };
    }

    private IReadOnlyList<TableSection> BuildDetailTablesForNode(ReportSectionNode node)
    {
        // The report detail table is preferred and the sample table is the fallback; a null result
        // is still passed on to SliceDetailSections.
        DataTable? detailTable = _reportDetailTable ?? _sampleTable;
        var title = node.TitleVisible ? SectionNodeLocalization.ResolveDisplayName(node.Type, node.DisplayName, Math.Max(1, node.Order + 1)) : string.Empty;
        // Columns per section default to 4 when print options are absent and are clamped to at
        // least 1, so a setting of 0 becomes 1.
        return SliceDetailSections(detailTable, title, Math.Max(1, _printOptions?.DetailColumnsPerSection ?? 4)).ToList();
    }

    private IReadOnlyList<TableSection> BuildSummaryTablesForNode(ReportSectionNode node)
    {
        // Segmented summary tables take precedence over the single summary table.
        IReadOnlyList<TableSection> sections = _reportViewModel.SummaryTableSegments.Count > 0
            ? _reportViewModel.SummaryTableSegments
            : _reportViewModel.SummaryTable == null ? Array.Empty<TableSection>() : [_reportViewModel.SummaryTable];
        if (sections.Count == 0)
        {
            return Array.Empty<TableSection>();
        }

        if (!node.TitleVisible)
        {
            // The with expression produces new section values, so the titles held in the view
            // model are left untouched.
            return sections.Select(section => section with { Title = string.Empty }).ToList();
        }

        var title = SectionNodeLocalization.ResolveDisplayName(node.Type, node.DisplayName, Math.Max(1, node.Order + 1));
        // Only the first segment takes the node title; with three segments, the second and third
        // keep their own titles.
        return sections.Select((section, index) => index == 0 ? section with { Title = title } : section).ToList();
    }

    private PlotSection BuildPlotForNode(ReportSectionNode node)
    {
        // A cached section is reused only when the stored signature matches exactly with ordinal
        // comparison; any change in language, database, samples or node data forces a rebuild.
        var cacheSignature = BuildWorkbenchPlotCacheSignature(node);
        if (_workbenchPlotCache.TryGetValue(node.Id, out var cached)
            && string.Equals(cached.Item1, cacheSignature, StringComparison.Ordinal))
        {
            return cached.Item2;
        }

        // Without rebuildable data, the current live model, or a placeholder with a localized
        // title, is cached under the same signature so the next call returns it directly.
        if (!CanRebuildReportData || node.Data == null)
        {
            var fallbackModel = plot.Model ?? new PlotModel { Title = LocalizationProvider.T("TourStepPlotTitle") };
            var fallbackPlot = new PlotSection(fallbackModel, HeightMm: 90);
            _workbenchPlotCache[node.Id] = (cacheSignature, fallbackPlot);
            return fallbackPlot;
        }

        // Control state and fields are captured first because drawing for this node changes the
        // shared plot, curve list, channels and axis defaults.
        var controlState = BuildPlotSectionData();
        var previousModel = plot.Model;
        var previousCurves = sampleCurves.ToList();
        var previousXChan = _xChan;
        var previousYChan = _yChan;
        var previousFeatureDots = _showFeatureDots;
        // The four axis values are copied into a new object, so restoring them does not depend on
        // the object the sync step leaves in _config.
        var previousAxisDefaults = new AxisDefaults
        {
            DefaultXChannel = _config.AxisDefaults.DefaultXChannel,
            DefaultYChannel = _config.AxisDefaults.DefaultYChannel,
            DefaultXUnit = _config.AxisDefaults.DefaultXUnit,
            DefaultYUnit = _config.AxisDefaults.DefaultYUnit
        };
        try
        {
            // The node's saved selection is applied, then DrawAll renders into plot.Model; the
            // section keeps whichever model reference exists after drawing.
            SyncPlotSelectionFromWorkbenchNode(node.Id);
            DrawAll();
            var model = plot.Model ?? new PlotModel { Title = LocalizationProvider.T("TourStepPlotTitle") };
            var frozenPlot = new PlotSection(model, HeightMm: 90);
            _workbenchPlotCache[node.Id] = (cacheSignature, frozenPlot);
            return frozenPlot;
        }
        finally
        {
            // Runs even if drawing throws. Controls are restored from the captured state inside
            // SuppressAxisEvents, then fields, curves and the model are put back, and
            // InvalidatePlot repaints with the previous model.
            SuppressAxisEvents(() =>
            {
                ApplyPlotSelectionFromData(controlState);
            });
            _xChan = previousXChan;
            _yChan = previousYChan;
            _showFeatureDots = previousFeatureDots;
            _plotEditor.FeatureDotsButton.Checked = previousFeatureDots;
            _config.AxisDefaults = previousAxisDefaults;
            // Clear followed by AddRange keeps the same list instance rather than assigning a new
            // one.
            sampleCurves.Clear();
            sampleCurves.AddRange(previousCurves);
            plot.Model = previousModel;
            plot.InvalidatePlot(true);
        }
    }

    private string BuildWorkbenchPlotCacheSignature(ReportSectionNode node)
    {
        // Test numbers are sorted, so selection order does not matter: samples 3 and 1 both give
        // "1,3".
        var selectedSamples = string.Join(",", _samples.Select(sample => sample.TestNo).OrderBy(testNo => testNo));
        // The cyclic flag is true only when the analysis is shown and its result reports success.
        var cyclicState = _showCyclicCurveAnalysis ? _cyclicCurveAnalysisResult?.Succeeded == true : false;
        return string.Join(
            "|",
            ModuleDeclare.LangugeID,
            _dbPath ?? string.Empty,
            selectedSamples,
            cyclicState,
            node.Data?.ToJsonString() ?? string.Empty);
    }

    private ReportSectionContent BuildNoteContent(ReportSectionNode node)
    {
        // The note fields are written to the view model first, and the content is then built from
        // those fields as the seventh to tenth arguments.
        ApplyWorkbenchNoteToReportViewModel(node);
        return new ReportSectionContent(
            null,
            null,
            null,
            null,
            null,
            null,
            _reportViewModel.NoteTitle,
            _reportViewModel.NoteText,
            _reportViewModel.NoteIsRichText,
            _reportViewModel.NoteRtf,
            null);
    }

    /// <summary>
    /// Returns null when there is no signature node, no data, no ShowSign value or an unrecognised
    /// value. Otherwise it accepts anything bool.TryParse takes, plus "1" and "0".
    /// </summary>
    private bool? ReadSignatureSectionShowSign()
    {
        var signatureNode = GetWorkbenchNode(SectionNodeType.SignatureSection);
        if (signatureNode?.Data == null)
        {
            return null;
        }

        var showSignNode = signatureNode.Data["ShowSign"];
        if (showSignNode == null)
        {
            return null;
        }

        var rawValue = showSignNode.ToString().Trim();
        if (bool.TryParse(rawValue, out var parsed))
        {
            return parsed;
        }

        if (string.Equals(rawValue, "1", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (string.Equals(rawValue, "0", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return null;
    }

    private void UpdateReportViewModel()
    {
        // The logo is stored as a file only once, when no path exists yet and the picture box
        // holds an image.
        if (_logoPath == null && headerLogoPictureBox?.Image != null)
        {
            try
            {
                _logoPath = LogoStorage.EnsureLogoFile(headerLogoPictureBox.Image);
            }
            catch
            {
                // A failed save leaves the path null, so the next call tries again.
                _logoPath = null;
            }
        }

        _reportViewModel.LogoPath = _logoPath;
        _reportViewModel.LogoVisible = _logoVisible;
        _reportViewModel.ReportTitle = ResolveReportTitle();
        _reportViewModel.CompanyName = string.Empty;
        _reportViewModel.ReportTime = ResolveReportTime();
        // This overload refreshes the info lookup dictionaries as a side effect.
        _reportViewModel.SetInfoFields(BuildInfoFields());
        _reportViewModel.InfoSectionTitle = ResolveInfoSectionTitle();
        var plotModel = plot.Model ?? new PlotModel { Title = LocalizationProvider.T("TourStepPlotTitle") };
        // The fonts are applied to the live model itself when one exists, not to a copy.
        ApplyPlotFonts(plotModel);
        _reportViewModel.Plot = new PlotSection(plotModel, HeightMm: 90);
        _reportViewModel.Images = Array.Empty<ImageSection>();
        // Note fields are reset here; BuildNoteContent fills them again for a note section.
        _reportViewModel.NoteTitle = string.Empty;
        _reportViewModel.NoteText = string.Empty;
        _reportViewModel.NoteIsRichText = false;
        _reportViewModel.NoteRtf = string.Empty;
    }

    private IReadOnlyList<InfoField> BuildInfoFields()
    {
        return BuildInfoFields(GetWorkbenchNode(SectionNodeType.InfoSection), updateLookup: true);
    }

    private IReadOnlyList<InfoField> BuildInfoFields(ReportSectionNode? workbenchInfoNode, bool updateLookup)
    {
        // Child nodes are needed only on the binding-list path; the Rows path ignores them.
        IReadOnlyList<ReportSectionNode> workbenchNodes = GetWorkbenchChildNodes(workbenchInfoNode);
        double columnWidthMm = ResolveInfoColumnWidthMm();
        var fields = new List<InfoField>();
        if (updateLookup)
        {
            // The lookups are cleared so labels missing from this build disappear instead of
            // keeping stale values.
            _infoFieldValues.Clear();
            _infoFieldOrder.Clear();
        }

        var workbenchRows = ReadInfoSectionRows(workbenchInfoNode?.Data);
        // Rows stored in the node data take precedence over the binding list whenever at least one
        // row exists.
        if (workbenchRows.Count > 0)
        {
            foreach (var row in workbenchRows)
            {
                // The label falls back to the trimmed key, and rows that have neither are skipped.
                var label = string.IsNullOrWhiteSpace(row.Label) ? row.Key?.Trim() ?? string.Empty : row.Label.Trim();
                if (string.IsNullOrWhiteSpace(label))
                {
                    continue;
                }

                var value = row.Value?.Trim() ?? string.Empty;
                fields.Add(new InfoField(label, value, columnWidthMm));
                if (updateLookup && !string.IsNullOrWhiteSpace(row.Key))
                {
                    // Each value is stored under the trimmed key and again under the label. The
                    // order list skips labels that are already present, ignoring case.
                    _infoFieldValues[row.Key.Trim()] = value;
                }

                if (!updateLookup)
                {
                    continue;
                }

                _infoFieldValues[label] = value;
                if (!_infoFieldOrder.Any(existing => string.Equals(existing, label, StringComparison.OrdinalIgnoreCase)))
                {
                    _infoFieldOrder.Add(label);
                }
            }

            return fields;
        }

        var dataSource = _binding.List;
        if (dataSource == null)
        {
            // Returns an empty list when the binding list is null.
            return Array.Empty<InfoField>();
        }

        var models = dataSource.OfType<FieldViewModel>().ToList();
        // Without child nodes, every model is listed in binding order.
        if (workbenchNodes.Count == 0)
        {
            foreach (var model in models)
            {
                AppendInfoField(fields, model, ResolveInfoFieldLabel(null, model), columnWidthMm, updateLookup);
            }

            return fields;
        }

        // consumed ensures that no model is used for two children, and sequentialIndex is the
        // cursor that unmatched children take models from.
        var consumed = new bool[models.Count];
        int sequentialIndex = 0;
        foreach (var info in workbenchNodes)
        {
            if (!info.Visible)
            {
                // A hidden child consumes nothing, so a later unmatched child can still take its
                // model by position.
                continue;
            }

            var model = ResolveInfoFieldModel(info, models, consumed, ref sequentialIndex);
            if (model == null)
            {
                continue;
            }

            AppendInfoField(fields, model, ResolveInfoFieldLabel(info, model), columnWidthMm, updateLookup);
        }

        return fields;
    }

    private void ApplyWorkbenchNoteToReportViewModel(ReportSectionNode? noteNode)
    {
        // With no note node, or a hidden one, only the global note text is used, trimmed and
        // without a title or RTF.
        if (noteNode?.Visible != true)
        {
            _reportViewModel.NoteTitle = string.Empty;
            _reportViewModel.NoteText = string.IsNullOrWhiteSpace(ModuleDeclare.NoteText)
                ? string.Empty
                : ModuleDeclare.NoteText.Trim();
            _reportViewModel.NoteIsRichText = false;
            _reportViewModel.NoteRtf = string.Empty;
            return;
        }

        var title = string.Empty;
        var text = string.Empty;
        var rtf = string.Empty;
        bool isRichText = false;
        if (noteNode.Data != null)
        {
            title = ReadNoteNodeText(noteNode, "NoteTitle", "Title") ?? string.Empty;
            title = LocalizationProvider.ResolveDefaultResourceValue("PrintDialogShowNoteCansu", title);
            // The text is read raw and not trimmed, unlike the title and RTF.
            text = ReadNoteNodeRawText(noteNode, "NoteText", "Text", "Content") ?? string.Empty;
            rtf = ReadNoteNodeText(noteNode, "NoteRtf", "Rtf") ?? string.Empty;
            isRichText = ReadNoteNodeBool(noteNode, false, "NoteIsRichText", "IsRichText", "RichText");
        }

        if (string.IsNullOrWhiteSpace(title))
        {
            title = LocalizationProvider.T("PrintDialogShowNoteCansu");
        }
        if (!noteNode.TitleVisible)
        {
            title = string.Empty;
        }

        // Whitespace-only text passes this check but is caught by the next one, so "  " ends up as
        // the text built from child items, not the global note.
        if (string.IsNullOrEmpty(text))
        {
            text = string.IsNullOrWhiteSpace(ModuleDeclare.NoteText) ? string.Empty : ModuleDeclare.NoteText.Trim();
        }

        if (string.IsNullOrWhiteSpace(text))
        {
            text = BuildNoteTextFromChildren(noteNode.Id);
        }

        // For rich text, plain text extracted from the RTF replaces the text unless extraction
        // returns nothing.
        if (isRichText && !string.IsNullOrWhiteSpace(rtf))
        {
            var plainText = ExtractPlainTextFromRtf(rtf);
            if (!string.IsNullOrWhiteSpace(plainText))
            {
                text = plainText;
            }
        }

        _reportViewModel.NoteTitle = title;
        _reportViewModel.NoteText = text;
        _reportViewModel.NoteIsRichText = isRichText;
        _reportViewModel.NoteRtf = rtf;
    }

    /// <summary>
    /// The RTF is parsed through a RichTextBox, and any parsing error returns an empty string,
    /// which makes the caller keep its previous text.
    /// </summary>
    private static string ExtractPlainTextFromRtf(string rtf)
    {
        if (string.IsNullOrWhiteSpace(rtf))
        {
            return string.Empty;
        }

        try
        {
            using var richTextBox = new RichTextBox();
            richTextBox.Rtf = rtf;
            return richTextBox.Text.Trim();
        }
        catch
        {
            return string.Empty;
        }
    }

    private string BuildNoteTextFromChildren(string noteSectionId)
    {
        if (_workbenchDocument?.Sections == null || string.IsNullOrWhiteSpace(noteSectionId))
        {
            return string.Empty;
        }

        // Only visible NoteItem children whose ParentId matches case-insensitively are used. They
        // are ordered by Order, then by DisplayName ignoring case; blank texts are dropped and the
        // rest are joined with newlines.
        var itemTexts = _workbenchDocument.Sections
            .Where(x => string.Equals(x.ParentId, noteSectionId, StringComparison.OrdinalIgnoreCase)
               && x.Type == SectionNodeType.NoteItem
               && x.Visible)
            .OrderBy(x => x.Order)
            .ThenBy(x => x.DisplayName, StringComparer.OrdinalIgnoreCase)
            .Select(ReadNoteItemText)
            .Where(text => !string.IsNullOrWhiteSpace(text))
            .ToList();

        return string.Join(Environment.NewLine, itemTexts);
    }

    private static string ReadNoteItemText(ReportSectionNode node)
    {
        // The keys are tried in this order, then the display name, then an empty string.
        var text = ReadNoteNodeText(node, "NoteText", "Text", "Content", "Caption", "Title");
        if (!string.IsNullOrWhiteSpace(text))
        {
            return text.Trim();
        }

        if (!string.IsNullOrWhiteSpace(node.DisplayName))
        {
            return node.DisplayName.Trim();
        }

        return string.Empty;
    }

    /// <summary>
    /// The first key with a non-blank value wins and is returned trimmed; a missing key and a blank
    /// value are treated the same.
    /// </summary>
    private static string? ReadNoteNodeText(ReportSectionNode node, params string[] keys)
    {
        if (node.Data == null)
        {
            return null;
        }

        foreach (var key in keys)
        {
            var text = node.Data[key]?.ToString();
            if (!string.IsNullOrWhiteSpace(text))
            {
                return text.Trim();
            }
        }

        return null;
    }

    private static string? ReadNoteNodeRawText(ReportSectionNode node, params string[] keys)
    {
        if (node.Data == null)
        {
            return null;
        }

        foreach (var key in keys)
        {
            var rawNode = node.Data[key];
            // A string value is returned as is, even when empty, which stops the search. Object or
            // array nodes return their JSON text.
            if (rawNode is JsonValue rawValue)
            {
                var text = rawValue.ToString();
                if (text != null)
                {
                    return text;
                }
            }
            else if (rawNode != null)
            {
                return rawNode.ToString();
            }
        }

        return null;
    }

    /// <summary>
    /// The first key whose value parses wins, and unparsable values move on to the next key. For
    /// example, {"NoteIsRichText":"yes","RichText":1} returns true from RichText.
    /// </summary>
    private static bool ReadNoteNodeBool(ReportSectionNode node, bool defaultValue, params string[] keys)
    {
        if (node.Data == null)
        {
            return defaultValue;
        }

        foreach (var key in keys)
        {
            var raw = node.Data[key]?.ToString();
            if (bool.TryParse(raw, out var parsed))
            {
                return parsed;
            }

            if (string.Equals(raw, "1", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (string.Equals(raw, "0", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
        }

        return defaultValue;
    }

    private static IReadOnlyList<InfoSectionRowData> ReadInfoSectionRows(JsonObject? data)
    {
        if (data?["Rows"] is not JsonArray rows || rows.Count == 0)
        {
            return Array.Empty<InfoSectionRowData>();
        }

        var result = new List<InfoSectionRowData>(rows.Count);
        // Entries that are not objects are skipped, and missing properties become empty strings.
        foreach (var row in rows.OfType<JsonObject>())
        {
            result.Add(new InfoSectionRowData(
                row["Key"]?.ToString() ?? string.Empty,
                row["Label"]?.ToString() ?? string.Empty,
                row["Value"]?.ToString() ?? string.Empty));
        }

        return result;
    }

    /// <summary>
    /// The label comes from the node's display name first, then the model's display name, then the
    /// model key, each trimmed.
    /// </summary>
    private static string ResolveInfoFieldLabel(ReportSectionNode? node, FieldViewModel model)
    {
        if (node != null && !string.IsNullOrWhiteSpace(node.DisplayName))
        {
            return node.DisplayName.Trim();
        }

        if (!string.IsNullOrWhiteSpace(model.DisplayName))
        {
            return model.DisplayName.Trim();
        }

        if (!string.IsNullOrWhiteSpace(model.Key))
        {
            return model.Key.Trim();
        }

        return string.Empty;
    }

    /// <summary>
    /// Tokens are tried in order and the first unconsumed match wins. The cursor moves only
    /// forward: with models A, B, C, a child matching C sets the cursor to 3, so later unmatched
    /// children get null and never reach A or B.
    /// </summary>
    private FieldViewModel? ResolveInfoFieldModel(ReportSectionNode node, IReadOnlyList<FieldViewModel> models, bool[] consumed, ref int sequentialIndex)
    {
        foreach (var token in GetWorkbenchNodeTokens(node))
        {
            var matchedIndex = FindFieldIndex(models, consumed, token);
            if (matchedIndex < 0)
            {
                continue;
            }

            consumed[matchedIndex] = true;
            if (matchedIndex >= sequentialIndex)
            {
                sequentialIndex = matchedIndex + 1;
            }

            return models[matchedIndex];
        }

        // Without a token match, the next unconsumed model at or after the cursor is taken.
        while (sequentialIndex < models.Count && consumed[sequentialIndex])
        {
            sequentialIndex++;
        }

        if (sequentialIndex >= models.Count)
        {
            return null;
        }

        var model = models[sequentialIndex];
        consumed[sequentialIndex] = true;
        sequentialIndex++;
        return model;
    }

    private static int FindFieldIndex(IReadOnlyList<FieldViewModel> models, bool[] consumed, string token)
    {
        // A blank token never matches; otherwise this is a linear scan comparing Key or
        // DisplayName, ignoring case.
        if (string.IsNullOrWhiteSpace(token))
        {
            return -1;
        }

        for (var index = 0; index < models.Count; index++)
        {
            if (consumed[index])
            {
                continue;
            }

            var model = models[index];
            if (string.Equals(model.Key, token, StringComparison.OrdinalIgnoreCase)
                || string.Equals(model.DisplayName, token, StringComparison.OrdinalIgnoreCase))
            {
                return index;
            }
        }

        return -1;
    }

    private void AppendInfoField(List<InfoField> fields, FieldViewModel model, string label, double columnWidthMm, bool updateLookup = true)
    {
        // A blank label drops the field and leaves the lookups untouched.
        if (string.IsNullOrWhiteSpace(label))
        {
            return;
        }

        var value = (model.Input ?? string.Empty).Trim();
        fields.Add(new InfoField(label, value, columnWidthMm));

        if (updateLookup && !string.IsNullOrWhiteSpace(model.Key))
        {
            _infoFieldValues[model.Key.Trim()] = value;
        }

        if (!updateLookup)
        {
            return;
        }

        _infoFieldValues[label] = value;
        if (!_infoFieldOrder.Any(existing => string.Equals(existing, label, StringComparison.OrdinalIgnoreCase)))
        {
            _infoFieldOrder.Add(label);
        }
    }

    private double ResolveInfoColumnWidthMm()
    {
        // Falls back to 60 mm when fixfile is null. Otherwise the width comes from the first Input
        // control, or from the client width when there is none.
        if (fixfile == null)
        {
            return 60;
        }

        var firstInput = fixfile.Controls.OfType<Input>().FirstOrDefault();
        if (firstInput != null)
        {
            return PixelsToMillimeters(firstInput.Width, firstInput.ScreenDpi);
        }

        return PixelsToMillimeters(fixfile.ClientSize.Width, fixfile.ScreenDpi);
    }

    private static double PixelsToMillimeters(int pixels, int dpi)
    {
        if (pixels <= 0)
        {
            return 60;
        }

        // A DPI of 0 or less counts as 96. The result is rounded to 0.1 mm with a 30 mm floor, so
        // 240 px at 96 dpi gives 63.5 and 96 px gives 25.4, which is raised to 30.
        var effectiveDpi = dpi > 0 ? dpi : 96;
        return Math.Max(30, Math.Round(pixels / (double)effectiveDpi * 25.4, 1));
    }

    private void RemoveInfoFieldFromOrder(string label)
    {
        // Only the first label that matches, ignoring case, is removed.
        for (var index = 0; index < _infoFieldOrder.Count; index++)
        {
            if (!string.Equals(_infoFieldOrder[index], label, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            _infoFieldOrder.RemoveAt(index);
            return;
        }
    }
}
