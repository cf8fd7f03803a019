/*
 * Keeps the report workbench document, a flat list of section nodes with JSON data, in step with
 * the form's own state in both directions. Info-field nodes under the info section are paired with
 * the bound field list by key, label or input, in whichever direction the caller asks. Header,
 * page-settings and footer nodes feed the logo, report time and print options, while detail,
 * summary and plot nodes feed the parameter, stat and axis selections. Going the other way, built
 * section data and command choices are written into nodes, and the section tree editor is reloaded
 * so it shows them.
 */
using System.Drawing;
using System.Globalization;
using System.Text.Json.Nodes;
using CallaRio.Features.Charting.Report;
using static CallaRio.Features.Charting.SampleTableBuilder;
using CallaRio.Features.Charting.SectionWorkbench;
using CallaRio.Models.SectionWorkbench;
using CallaRio.Rendering;

namespace CallaRio;

public partial class ChartForm : AntdUI.Window, IDetailTableTransferProvider, ISummaryTableSelectionProvider
{
    /// <summary>
    /// Adds an info-field node for each field the info section does not already show, and refreshes
    /// nodes matched by key; nothing happens without a document, fields or an info section.
    /// </summary>
    private void SyncWorkbenchInfoNodesFromFields()
    {
        if (_workbenchDocument?.Sections is null || _fields.Count == 0)
        {
            return;
        }

        var infoSection = GetWorkbenchNode(SectionNodeType.InfoSection);
        if (infoSection is null)
        {
            return;
        }

        var infoNodes = _workbenchDocument.Sections
            .Where(x => string.Equals(x.ParentId, infoSection.Id, StringComparison.OrdinalIgnoreCase) &&
                        x.Type == SectionNodeType.InfoField)
            .OrderBy(x => x.Order)
            .ToList();

        // Holds every label the existing nodes expose, from their display names and seven data
        // keys, so a field already shown under some other key or label does not get a second node.
        var knownFieldLabels = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var infoNode in infoNodes)
        {
            if (!string.IsNullOrWhiteSpace(infoNode.DisplayName))
            {
                knownFieldLabels.Add(infoNode.DisplayName.Trim());
            }

            if (infoNode.Data is not JsonObject infoNodeData)
            {
                continue;
            }

            foreach (var key in new[] { "FieldKey", "FieldLabel", "Field", "Key", "Column", "ParamName", "Title" })
            {
                if (infoNodeData[key] is not null)
                {
                    var text = infoNodeData[key]!.ToString();
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        knownFieldLabels.Add(text.Trim());
                    }
                }
            }
        }

        // New nodes go after the highest existing order: orders 0, 1 and 4 give 5, then 6 for the
        // next one; with no nodes numbering starts at 0.
        var nextOrder = infoNodes.Count == 0 ? 0 : infoNodes.Max(x => x.Order) + 1;
        var added = false;
        for (var index = 0; index < _fields.Count; index++)
        {
            var field = _fields[index];
            var fieldKey = field.Key ?? string.Empty;
            var label = BuildInfoFieldLabel(field.Key, field.Input, field.DisplayName, index + 1);
            // Matching reads FieldKey, then Key, case-insensitively; a field with no key becomes
            // an empty string, which never matches because ReadInfoNodeText returns null for blank
            // values.
            var existingNode = infoNodes.FirstOrDefault(node =>
                string.Equals(ReadInfoNodeText(node, "FieldKey", "Key"), fieldKey, StringComparison.OrdinalIgnoreCase));
            if (existingNode is not null)
            {
                // The matched node gets the field's current values under both key sets
                // (FieldKey/FieldLabel/FieldInput and Key/Label/Value), so readers of either set
                // agree; updates alone do not set added.
                existingNode.DisplayName = label;
                existingNode.Data ??= new JsonObject();
                existingNode.Data["FieldKey"] = fieldKey;
                existingNode.Data["FieldLabel"] = field.DisplayName ?? string.Empty;
                existingNode.Data["FieldInput"] = field.Input ?? string.Empty;
                existingNode.Data["Key"] = fieldKey;
                existingNode.Data["Label"] = field.DisplayName ?? string.Empty;
                existingNode.Data["Value"] = field.Input ?? string.Empty;
                continue;
            }

            // A node is added only when neither the key nor the built label is already known; a
            // blank key counts as unknown. Example: key "Lot" unknown but label "Lot No" known, so
            // no node is added.
            var isUntrackedField = string.IsNullOrWhiteSpace(fieldKey) ||
                !knownFieldLabels.Contains(fieldKey.Trim());
            if (isUntrackedField && (string.IsNullOrWhiteSpace(label) || !knownFieldLabels.Contains(label.Trim())))
            {
                var fieldNode = new ReportSectionNode
                {
                    Id = Guid.NewGuid().ToString("N"),
                    ParentId = infoSection.Id,
                    Type = SectionNodeType.InfoField,
                    DisplayName = label,
                    Order = nextOrder++,
                    Visible = true,
                    EditorKind = SectionEditorKind.Text,
                    Data = new JsonObject
                    {
                        ["FieldKey"] = field.Key ?? string.Empty,
                        ["FieldLabel"] = label,
                        ["FieldInput"] = field.Input ?? string.Empty,
                        ["Key"] = field.Key ?? string.Empty,
                        ["Label"] = field.DisplayName ?? string.Empty,
                        ["Value"] = field.Input ?? string.Empty
                    }
                };
                _workbenchDocument.Sections.Add(fieldNode);
                added = true;
            }
        }

        // The tree is reloaded only when a node was added, not after in-place updates.
        if (added)
        {
            sectionTreeEditor?.LoadDocument(_workbenchDocument);
        }
    }

    /// <summary>
    /// Reorders and updates the field list to follow the info nodes' order: each node claims one
    /// unused field, or a new one when none matches, and unclaimed fields keep their relative order
    /// at the end.
    /// </summary>
    private void SyncFieldsFromWorkbenchInfoNodes()
    {
        if (_workbenchDocument?.Sections is null || _fields.Count == 0)
        {
            return;
        }

        var infoSection = GetWorkbenchNode(SectionNodeType.InfoSection);
        if (infoSection is null)
        {
            return;
        }

        var infoNodes = _workbenchDocument.Sections
            .Where(x => string.Equals(x.ParentId, infoSection.Id, StringComparison.OrdinalIgnoreCase) &&
                        x.Type == SectionNodeType.InfoField)
            .OrderBy(x => x.Order)
            .ToList();
        if (infoNodes.Count == 0)
        {
            return;
        }

        var existingFields = _fields.ToList();
        var usedFields = new HashSet<FieldViewModel>();
        var orderedFields = new List<FieldViewModel>(existingFields.Count);
        foreach (var infoNode in infoNodes)
        {
            var key = ReadInfoNodeText(infoNode, "FieldKey", "Key");
            // The label is taken from the first non-blank of four keys, in this order.
            var label = ReadInfoNodeText(infoNode, "FieldDisplayName", "DisplayName", "FieldLabel", "Label");
            var input = ReadInfoNodeText(infoNode, "FieldInput", "Value");
            var matchedField = FindMatchingField(existingFields, usedFields, key, label, input);

            if (matchedField is null)
            {
                matchedField = new FieldViewModel();
            }

            usedFields.Add(matchedField);
            if (!string.IsNullOrWhiteSpace(key))
            {
                matchedField.Key = key!;
            }

            // A node's label only fills an empty display name, never overwrites one; failing that,
            // the node's own display name is used.
            if (!string.IsNullOrWhiteSpace(label) && string.IsNullOrWhiteSpace(matchedField.DisplayName))
            {
                matchedField.DisplayName = label!;
            }
            else if (string.IsNullOrWhiteSpace(matchedField.DisplayName))
            {
                matchedField.DisplayName = infoNode.DisplayName;
            }

            // Input always comes from the node; a missing or blank value clears the field's input
            // to an empty string.
            matchedField.Input = input ?? string.Empty;
            orderedFields.Add(matchedField);
        }

        foreach (var field in existingFields)
        {
            if (!usedFields.Contains(field))
            {
                orderedFields.Add(field);
            }
        }

        if (orderedFields.Count == 0)
        {
            return;
        }

        // With field events suppressed and list notifications off, the clear and the re-adds do
        // not fire one by one; ResetBindings then signals a single full refresh, and the finally
        // block restores both flags even if adding throws.
        _suppressFieldEvents = true;
        try
        {
            _fields.RaiseListChangedEvents = false;
            _fields.Clear();
            foreach (var field in orderedFields)
            {
                _fields.Add(field);
            }

            _fields.RaiseListChangedEvents = true;
            _fields.ResetBindings();
        }
        finally
        {
            _fields.RaiseListChangedEvents = true;
            _suppressFieldEvents = false;
        }

        // The config's field list is rebuilt in the new order, with each field's input as its
        // default value, before the grid binding, fixfile and column headers are bound again.
        _config.Fields = _fields.Select(f => new FieldItem
        {
            Key = f.Key,
            DisplayName = f.DisplayName,
            DefaultValue = f.Input
        }).ToList();
        _binding.DataSource = _fields;
        fixfile.BindFields(_fields);
        ApplyFixFileColumnHeaders();
    }

    /// <summary>
    /// Tries three passes in turn, key, display name, then input, each trimmed and case-insensitive
    /// and skipping fields already claimed; the first field in list order wins. A node whose key
    /// field is already used falls through to the label pass.
    /// </summary>
    private static FieldViewModel? FindMatchingField(
        IReadOnlyList<FieldViewModel> existingFields,
        HashSet<FieldViewModel> usedFields,
        string? key,
        string? label,
        string? input)
    {
        if (!string.IsNullOrWhiteSpace(key))
        {
            var keyMatched = existingFields.FirstOrDefault(field =>
                !usedFields.Contains(field) &&
                string.Equals(field.Key?.Trim(), key.Trim(), StringComparison.OrdinalIgnoreCase));
            if (keyMatched is not null)
            {
                return keyMatched;
            }
        }

        if (!string.IsNullOrWhiteSpace(label))
        {
            var labelMatched = existingFields.FirstOrDefault(field =>
                !usedFields.Contains(field) &&
                string.Equals(field.DisplayName?.Trim(), label.Trim(), StringComparison.OrdinalIgnoreCase));
            if (labelMatched is not null)
            {
                return labelMatched;
            }
        }

        if (!string.IsNullOrWhiteSpace(input))
        {
            var inputMatched = existingFields.FirstOrDefault(field =>
                !usedFields.Contains(field) &&
                string.Equals(field.Input?.Trim(), input.Trim(), StringComparison.OrdinalIgnoreCase));
            if (inputMatched is not null)
            {
                return inputMatched;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first non-blank value among the given keys, trimmed, or null when the node has
    /// no data or every key is missing or blank.
    /// </summary>
    private static string? ReadInfoNodeText(ReportSectionNode node, params string[] keys)
    {
        if (node.Data is null)
        {
            return null;
        }

        foreach (var key in keys)
        {
            if (node.Data[key] is not JsonNode value)
            {
                continue;
            }

            var text = value.ToString();
            if (!string.IsNullOrWhiteSpace(text))
            {
                return text.Trim();
            }
        }

        return null;
    }

    /// <summary>
    /// Applies the header node's logo settings; a node without data leaves the logo untouched.
    /// </summary>
    private void SyncHeaderStateFromWorkbenchNode()
    {
        var header = GetWorkbenchNode(SectionNodeType.Header);
        var data = header?.Data;
        if (data is null)
        {
            return;
        }

        // LogoVisible defaults to true when the key is missing or its text does not parse as a
        // boolean.
        _logoVisible = data.TryGetPropertyValue("LogoVisible", out var logoVisibleNode) &&
            bool.TryParse(logoVisibleNode?.ToString(), out var parsedLogoVisible)
            ? parsedLogoVisible
            : true;
        _reportViewModel.LogoVisible = _logoVisible;

        // Without a LogoPath key only visibility is applied; the current image and path stay as
        // they were.
        if (!data.ContainsKey("LogoPath"))
        {
            if (headerLogoPictureBox is not null)
            {
                headerLogoPictureBox.Visible = _logoVisible;
            }

            return;
        }

        var path = data["LogoPath"]?.ToString()?.Trim();
        if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
        {
            _logoPath = path;
            _reportViewModel.LogoPath = path;
            try
            {
                // The file is opened with shared read/write so a file held open elsewhere can
                // still be read. The image is copied into a new Bitmap because one built by
                // Image.FromStream needs its stream kept open; the copy lets both be disposed
                // here.
                using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using var image = Image.FromStream(stream);
                var oldImage = headerLogoPictureBox?.Image;
                if (headerLogoPictureBox is not null)
                {
                    headerLogoPictureBox.Image = new Bitmap(image);
                    headerLogoPictureBox.Visible = _logoVisible;
                }
                // The old image is disposed only after the picture box holds the new one.
                oldImage?.Dispose();
            }
            catch
            {
            }
            // Any failure to load the image is ignored, which leaves the previous picture in place
            // while the path fields already hold the new path.
            return;
        }

        // A blank path, or one naming no existing file, clears the stored path, removes and
        // disposes the image and hides the picture box.
        _logoPath = null;
        _reportViewModel.LogoPath = null;
        if (headerLogoPictureBox is not null)
        {
            var oldImage = headerLogoPictureBox.Image;
            headerLogoPictureBox.Image = null;
            headerLogoPictureBox.Visible = false;
            oldImage?.Dispose();
        }
    }

    private void SyncPageSettingsStateFromWorkbenchNode()
    {
        var pageSettings = GetWorkbenchNode(SectionNodeType.PageSettings);
        if (pageSettings?.Data is null)
        {
            return;
        }

        // The report time is parsed first with the invariant culture in round-trip form, then with
        // the current culture; text that fails both leaves the current time unchanged.
        var reportTime = ReadInfoNodeText(pageSettings, "ReportTime");
        if (DateTime.TryParse(reportTime, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsedReportTime) ||
            DateTime.TryParse(reportTime, out parsedReportTime))
        {
            _reportViewModel.ReportTime = parsedReportTime;
            if (labelTime1 is not null)
            {
                // The label shows only the day, month and year, while its Tag keeps the full
                // parsed value.
                labelTime1.Text = parsedReportTime.ToString("dd-MM-yyyy");
                labelTime1.Tag = parsedReportTime;
            }
        }
    }

    /// <summary>
    /// Rebuilds the footer print options from the footer node; a node without data still resets
    /// style, text and alignment to their defaults.
    /// </summary>
    private void SyncFooterStateFromWorkbenchNode()
    {
        var footer = GetWorkbenchNode(SectionNodeType.Footer);
        if (footer is null)
        {
            return;
        }

        var data = footer.Data;
        var styleText = data?["Style"]?.ToString();
        var text = data?["Text"]?.ToString() ?? string.Empty;
        var alignmentText = data?["Alignment"]?.ToString();
        // A style that neither parses nor matches a defined numeric value becomes None.
        var style = Enum.TryParse<ReportFooterStyle>(styleText, out var parsedStyle)
            ? parsedStyle
            : int.TryParse(styleText, out var numericStyle) && Enum.IsDefined(typeof(ReportFooterStyle), numericStyle)
                ? (ReportFooterStyle)numericStyle
                : ReportFooterStyle.None;

        // Alignment is accepted only as a defined numeric ContentAlignment value; anything else
        // becomes MiddleCenter.
        var alignment = int.TryParse(alignmentText, out var numericAlignment) &&
            Enum.IsDefined(typeof(ContentAlignment), numericAlignment)
            ? (ContentAlignment)numericAlignment
            : ContentAlignment.MiddleCenter;

        // The with expression copies the other print options unchanged and replaces the three
        // footer values.
        _printOptions = _printOptions with
        {
            FooterStyle = style,
            FooterText = text,
            FooterAlignment = alignment
        };
    }

    /// <summary>
    /// Writes what a header or date command chose into its section's node, over what the node
    /// held for those keys, so the tree and a saved template carry it.
    /// </summary>
    private void WriteWorkbenchSectionData(SectionNodeType type, JsonObject data)
    {
        var node = GetWorkbenchNode(type);
        if (node is null)
        {
            return;
        }

        // Keys the node already holds that are not in the incoming data are kept.
        node.Data ??= new JsonObject();
        foreach (var pair in data)
        {
            // Each value is deep-cloned because a JsonNode can belong to only one parent, and
            // these values still belong to the incoming object; assigning them directly would
            // throw.
            node.Data[pair.Key] = pair.Value?.DeepClone();
        }

        sectionTreeEditor?.LoadDocument(_workbenchDocument!);
    }

    /// <summary>
    /// Pushes form state into four section nodes and reloads the tree once if any upsert reported a
    /// change; it does nothing while the language is being refreshed.
    /// </summary>
    private void SyncWorkbenchContainerDataFromState()
    {
        var shouldReloadTree = false;

        if (_refreshingLanguage)
        {
            return;
        }

        if (_workbenchDocument?.Sections is null)
        {
            return;
        }

        shouldReloadTree |= UpsertWorkbenchSectionData(SectionNodeType.PageSettings, BuildPageSettingsSectionData());
        shouldReloadTree |= UpsertWorkbenchSectionData(SectionNodeType.Header, BuildHeaderSectionData());
        shouldReloadTree |= UpsertWorkbenchSectionData(SectionNodeType.InfoSection, BuildInfoSectionData());
        shouldReloadTree |= UpsertWorkbenchSectionData(SectionNodeType.SummaryTable, BuildSummarySectionData());

        if (shouldReloadTree)
        {
            sectionTreeEditor?.LoadDocument(_workbenchDocument);
        }
    }

    /// <summary>
    /// Applies the detail node's parameter selection; returns false and keeps the current selection
    /// when there is no node or no labels.
    /// </summary>
    private bool SyncDetailSelectionFromWorkbenchNode()
    {
        var detail = GetWorkbenchNode(SectionNodeType.DetailTable);
        if (detail is null)
        {
            return false;
        }

        var selectedLabels = ReadDetailSelectionFromWorkbenchNode(detail).ToList();
        if (selectedLabels.Count == 0)
        {
            return false;
        }

        // The normalized order drives the selection set, a separate list copy in the config, and
        // the visible parameter list when descriptors are loaded.
        _selectedParameterOrder = NormalizeParameterOrder(selectedLabels);
        _selectedParameters = new HashSet<string>(_selectedParameterOrder, ParameterComparer);
        if (_config is not null)
        {
            _config.SelectedParameters = new List<string>(_selectedParameterOrder);
        }

        if (_parameterDescriptors is { Count: > 0 })
        {
            UpdateSelectedParameterList(_parameterDescriptors, _selectedParameterOrder);
        }

        return true;
    }

    /// <summary>
    /// Uses the node with the given id, or the first plot section; returns false when that node is
    /// not a plot section or has no data.
    /// </summary>
    private bool SyncPlotSelectionFromWorkbenchNode(string? nodeId = null)
    {
        var plotSection = string.IsNullOrWhiteSpace(nodeId)
            ? GetWorkbenchNode(SectionNodeType.PlotSection)
            : GetWorkbenchNode(nodeId);
        if (plotSection?.Type != SectionNodeType.PlotSection)
        {
            return false;
        }

        var data = plotSection?.Data;
        if (data is null)
        {
            return false;
        }

        return ApplyPlotSelectionFromData(data);
    }

    private bool ApplyPlotSelectionFromData(JsonObject data)
    {
        if (data is null)
        {
            return false;
        }

        var xName = data["XAxis"]?.ToString() ?? string.Empty;
        var yName = data["YAxis"]?.ToString() ?? string.Empty;
        var xUnit = data["XAxisUnit"]?.ToString() ?? string.Empty;
        var yUnit = data["YAxisUnit"]?.ToString() ?? string.Empty;
        // ShowFeatureDots applies only when it holds a JSON boolean, and a change to it does not
        // count towards the returned result.
        if (data["ShowFeatureDots"] is JsonValue dotsValue && dotsValue.TryGetValue<bool>(out var showDots))
        {
            _showFeatureDots = showDots;
            _plotEditor.FeatureDotsButton.Checked = showDots;
        }

        var changed = false;
        // Combo events are suppressed while the selection is applied. The axes are set first and
        // their unit lists refreshed before the units are chosen, so the unit choice is applied to
        // the lists that match the axes just chosen.
        SuppressAxisEvents(() =>
        {
            // A blank axis or unit name leaves its combo unchanged and does not count as a change.
            changed |= ApplyPlotComboSelection(cboX, ResolvePlotAxisDisplayName(xName));
            changed |= ApplyPlotComboSelection(cboY, ResolvePlotAxisDisplayName(yName));
            if (cboX is not null)
            {
                RefreshAxisUnits(cboX, cboXUnit, isXAxis: true);
            }

            if (cboY is not null)
            {
                RefreshAxisUnits(cboY, cboYUnit, isXAxis: false);
            }

            changed |= ApplyPlotComboSelection(cboXUnit, xUnit);
            changed |= ApplyPlotComboSelection(cboYUnit, yUnit);
            _plotEditor.ApplyLocalization();
        });

        return changed;
    }

    /// <summary>
    /// Applies the summary node's stat keys and returns whether the selection set changed; an empty
    /// key list changes nothing.
    /// </summary>
    private bool SyncSummarySelectionFromWorkbenchNode()
    {
        var summarySection = GetWorkbenchNode(SectionNodeType.SummaryTable);
        if (summarySection is null)
        {
            return false;
        }

        var statKeys = ReadSummarySelectionFromWorkbenchNode(summarySection).ToList();
        if (statKeys.Count == 0)
        {
            return false;
        }

        var normalized = NormalizeParameterOrder(statKeys);
        var changed = false;
        // SetEquals ignores order, so the same keys in a new order are not treated as a change and
        // trigger no refresh.
        if (_selectedStatKeys.Count != normalized.Count || !_selectedStatKeys.SetEquals(normalized))
        {
            _selectedStatKeys.Clear();
            foreach (var key in normalized)
            {
                _selectedStatKeys.Add(key);
            }
            changed = true;
        }

        _hasCustomStatSelection = _selectedStatKeys.Count > 0;
        if (_config is not null)
        {
            _config.SelectedStats = _selectedStatKeys.Count > 0 ? _selectedStatKeys.ToList() : new List<string>();
        }

        if (changed)
        {
            RefreshSummaryTableSelection();
            RefreshPreview(false);
        }

        return changed;
    }

    /// <summary>
    /// A non-empty SelectedStats array takes priority; otherwise the Key of each object in Rows is
    /// used, and items that are not objects are skipped.
    /// </summary>
    private static IEnumerable<string> ReadSummarySelectionFromWorkbenchNode(ReportSectionNode node)
    {
        if (node.Data is null)
        {
            yield break;
        }

        if (node.Data["SelectedStats"] is JsonArray selectedStats &&
            selectedStats.Count > 0)
        {
            foreach (var key in selectedStats.Select(x => x?.ToString() ?? string.Empty))
            {
                if (!string.IsNullOrWhiteSpace(key))
                {
                    yield return key.Trim();
                }
            }

            yield break;
        }

        if (node.Data["Rows"] is not JsonArray rows || rows.Count == 0)
        {
            yield break;
        }

        foreach (var rowNode in rows.OfType<JsonObject>())
        {
            var key = rowNode["Key"]?.ToString() ?? string.Empty;
            if (!string.IsNullOrWhiteSpace(key))
            {
                yield return key.Trim();
            }
        }
    }

    /// <summary>
    /// Returns false for a null combo, a blank value, or a value already selected (trimmed,
    /// case-insensitive); otherwise asks EnsureComboSelection to select it and returns true.
    /// </summary>
    private static bool ApplyPlotComboSelection(ComboBox? combo, string value)
    {
        if (combo is null || string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        var target = value.Trim();
        var current = combo.SelectedItem?.ToString()?.Trim();
        if (string.Equals(current, target, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        EnsureComboSelection(combo, target);
        return true;
    }

    /// <summary>
    /// Reads a single key as trimmed text, or null when the data, the key or its text is missing or
    /// blank.
    /// </summary>
    private static string? ReadPlotNodeText(ReportSectionNode node, string key)
    {
        if (node.Data is null || node.Data[key] is not JsonNode value)
        {
            return null;
        }

        var text = value.ToString();
        return string.IsNullOrWhiteSpace(text) ? null : text.Trim();
    }

    /// <summary>
    /// Sources are tried in order: the Rows keys, then SelectedParameters. Either one, when
    /// non-empty, ends the list; SelectedParameterLabels does not, so its labels are followed by
    /// keys from the node's child columns.
    /// </summary>
    private IEnumerable<string> ReadDetailSelectionFromWorkbenchNode(ReportSectionNode node)
    {
        if (node.Data is not null)
        {
            if (node.Data["Rows"] is JsonArray rows && rows.Count > 0)
            {
                foreach (var rowNode in rows.OfType<JsonObject>())
                {
                    var label = rowNode["Key"]?.ToString() ?? string.Empty;
                    if (!string.IsNullOrWhiteSpace(label))
                    {
                        yield return label.Trim();
                    }
                }
                yield break;
            }

            if (node.Data["SelectedParameters"] is JsonArray selectedParameters &&
                selectedParameters.Count > 0)
            {
                foreach (var label in selectedParameters.Select(x => x?.ToString() ?? string.Empty))
                {
                    if (!string.IsNullOrWhiteSpace(label))
                    {
                        yield return label.Trim();
                    }
                }
                yield break;
            }

            if (node.Data["SelectedParameterLabels"] is JsonArray labels &&
                labels.Count > 0)
            {
                foreach (var label in labels.Select(x => x?.ToString() ?? string.Empty))
                {
                    if (!string.IsNullOrWhiteSpace(label))
                    {
                        yield return label.Trim();
                    }
                }
            }
        }

        if (_workbenchDocument?.Sections is not null)
        {
            var columnNodes = _workbenchDocument.Sections
                .Where(x => string.Equals(x.ParentId, node.Id, StringComparison.OrdinalIgnoreCase) &&
                            x.Type == SectionNodeType.DetailColumn)
                .OrderBy(x => x.Order)
                .ToList();

            // Each child column, in order, gives its FieldKey, Key or Field value, or its trimmed
            // display name when none of those is set; columns with neither give nothing.
            foreach (var column in columnNodes)
            {
                var key = ReadInfoNodeText(column, "FieldKey", "Key", "Field");
                if (!string.IsNullOrWhiteSpace(key))
                {
                    yield return key;
                    continue;
                }

                if (!string.IsNullOrWhiteSpace(column.DisplayName))
                {
                    yield return column.DisplayName.Trim();
                }
            }
        }
    }
}
