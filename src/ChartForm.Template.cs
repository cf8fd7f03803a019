/*
 * Drives the report template side of the chart form: the statistics picker, report and
 * info-section titles, template editing and deletion, the template combo, and adding text fields
 * built from parameter descriptors. Template changes follow one path: a fresh store is loaded from
 * reportProfile.json, changed, saved, and then ReloadTemplatesFromProfile is called with the
 * identifier to reselect. State is shared through `_config`, `_selectedStatKeys` with
 * `_hasCustomStatSelection`, `_templateOptions`, `_activeTemplate` and `_selectedTemplateId`. The
 * `_suppressTemplateSelection` and `_suppressInfoTitleChange` flags stop change handlers from
 * reacting while the code itself updates those controls. Most edits end by syncing the workbench
 * container and refreshing the preview.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows.Forms;
using AntdUI;
using CallaRio.Features.Charting;
using CallaRio.Features.Charting.Report;
using CallaRio.Features.Charting.SectionWorkbench;
using CallaRio.Infrastructure.DbHelper;
using CallaRio.Infrastructure.Export;
using CallaRio.Localization;
using CallaRio.Controls.Selection;
using CallaRio.Models.SectionWorkbench;

namespace CallaRio;

public partial class ChartForm : AntdUI.Window
  , IDetailTableTransferProvider
  , ISummaryTableSelectionProvider
{
    /// <summary>
    /// Shows a checklist of every entry in `_statDefinitions` and returns null on cancel, an empty
    /// array when nothing was picked, or a new list of the picked keys. On OK it also replaces
    /// `_selectedStatKeys`, writes the keys to `_config.SelectedStats`, and rebuilds the summary
    /// table and preview.
    /// </summary>
    private IReadOnlyList<string>? OpenStatSelectionDialogCore(IReadOnlyCollection<string>? selectedKeys)
    {
        using var dialog = new CheckListBoxForm();
        var initialKeys = selectedKeys?
            .Where(k => !string.IsNullOrWhiteSpace(k))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Everything starts checked only when the caller passed no usable keys and there is no
        // stored custom selection. For example, a first open with null keys and
        // `_hasCustomStatSelection` false checks every stat.
        var defaultAllSelected = (initialKeys == null || initialKeys.Count == 0)
                                 && (!_hasCustomStatSelection || _selectedStatKeys.Count == 0);

        var items = _statDefinitions
            .Select(stat =>
            {
                // The caller's keys (compared case-insensitively) and the stored selection are
                // combined, so a stat is checked if either one holds it.
                var isSelected = defaultAllSelected
                                 || (initialKeys?.Contains(stat.Key) ?? false)
                                 || _selectedStatKeys.Contains(stat.Key);
                return new TransferItem(BuildStatOptionLabel(stat), stat.Key)
                {
                    IsTarget = isSelected
                };
            })
            .ToList();

        dialog.SetItems(items);
        // On cancel nothing is changed and null is returned, so callers can tell a cancel apart
        // from an empty selection.
        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return null;
        }

        var selection = dialog.SelectedKeys ?? Array.Empty<string>();
        // The stored set is replaced, not merged, and blank keys from the dialog are dropped.
        _selectedStatKeys.Clear();
        foreach (var key in selection.Where(k => !string.IsNullOrWhiteSpace(k)))
        {
            _selectedStatKeys.Add(key);
        }

        // An empty pick clears the custom flag, so the next open falls back to all stats checked.
        _hasCustomStatSelection = _selectedStatKeys.Count > 0;

        _config ??= new FieldConfig();
        _config.SelectedStats = _selectedStatKeys.Count > 0
            ? _selectedStatKeys.ToList()
            : new List<string>();

        // The summary table is rebuilt before the preview so the preview shows the new stat set.
        RefreshSummaryTableSelection();
        RefreshPreview(force: false);

        return _selectedStatKeys.Count > 0
            ? _selectedStatKeys.ToList()
            : Array.Empty<string>();
    }

    /// <summary>
    /// Adds the localized text in parentheses only when the lookup gives a non-blank value that
    /// differs from the key itself. If the lookup returns the key unchanged, only `Display` is
    /// used.
    /// </summary>
    private static string BuildStatOptionLabel((string Key, string Display, string DisplayKey) stat)
    {
        var localized = LocalizationProvider.T(stat.DisplayKey);
        if (string.IsNullOrWhiteSpace(localized) || localized == stat.DisplayKey)
        {
            return stat.Display;
        }

        return stat.Display + " (" + localized + ")";
    }

    /// <summary>
    /// Has three outcomes: summaries off clears the sections with no placeholder, no detail table
    /// or descriptors shows a placeholder, and otherwise the table is rebuilt. Each path ends by
    /// syncing the workbench container.
    /// </summary>
    private void RefreshSummaryTableSelection()
    {
        if (!_showSummaryStats)
        {
            ResetSummarySections(includePlaceholder: false);
            SyncWorkbenchContainerDataFromState();
            return;
        }

        if (_reportDetailTable == null || _lastSummaryDescriptors == null || _lastSummaryDescriptors.Count == 0)
        {
            ResetSummarySections(includePlaceholder: true);
            SyncWorkbenchContainerDataFromState();
            return;
        }

        UpdateSummaryTable(_reportDetailTable, _lastSummaryDescriptors);
        SyncWorkbenchContainerDataFromState();
    }

    /// <summary>
    /// Drops blank entries and later duplicates under `ParameterComparer`, keeping each first
    /// occurrence in its original position. A null source gives an empty list.
    /// </summary>
    private static List<string> NormalizeParameterOrder(IEnumerable<string>? source)
    {
        var result = new List<string>();
        if (source == null)
        {
            return result;
        }

        var seen = new HashSet<string>(ParameterComparer);
        foreach (var item in source)
        {
            if (string.IsNullOrWhiteSpace(item))
            {
                continue;
            }

            if (seen.Add(item))
            {
                result.Add(item);
            }
        }

        return result;
    }

    /// <summary>
    /// Takes the title from the first ReportTitle node's display name, then the trimmed config
    /// title, then the localized default. Index 1 is passed because only one report title is used.
    /// </summary>
    private string ResolveReportTitle()
    {
        var titleNode = _workbenchDocument?.Sections.FirstOrDefault(node => node.Type == SectionNodeType.ReportTitle);
        if (titleNode != null && !string.IsNullOrWhiteSpace(titleNode.DisplayName))
        {
            return SectionNodeLocalization.ResolveDisplayName(titleNode.Type, titleNode.DisplayName, 1);
        }

        if (!string.IsNullOrWhiteSpace(_config?.ReportTitle))
        {
            return _config.ReportTitle.Trim();
        }

        return SectionNodeLocalization.GetDefaultDisplayName(SectionNodeType.ReportTitle, 1);
    }

    private string ResolveInfoSectionTitle()
    {
        // Uses the same order as the report title, but the index comes from the node's Order plus
        // one, kept at 1 or more. Order 0 gives 1, and Order -3 also gives 1.
        var infoNode = GetWorkbenchNode(SectionNodeType.InfoSection);
        if (infoNode != null && !string.IsNullOrWhiteSpace(infoNode.DisplayName))
        {
            return SectionNodeLocalization.ResolveDisplayName(infoNode.Type, infoNode.DisplayName, Math.Max(1, infoNode.Order + 1));
        }

        if (!string.IsNullOrWhiteSpace(_infoSectionTitle))
        {
            return _infoSectionTitle.Trim();
        }

        return SectionNodeLocalization.GetDefaultDisplayName(SectionNodeType.InfoSection, 1);
    }

    private void infoTitleInput_TextChanged(object? sender, EventArgs e)
    {
        // The flag is set while code writes the text box, so programmatic updates are not stored
        // back as user edits.
        if (_suppressInfoTitleChange)
        {
            return;
        }

        _infoSectionTitle = infoTitleInput?.Text?.Trim() ?? string.Empty;
        _config ??= new FieldConfig();
        // The resolved title prefers the workbench node's display name, so the typed text only
        // becomes the title when that node has no name.
        _config.InfoSectionTitle = ResolveInfoSectionTitle();
        _reportViewModel.InfoSectionTitle = ResolveInfoSectionTitle();
        SyncWorkbenchContainerDataFromState();
        RefreshPreview(force: false);
    }

    private void fixfile_SizeChanged(object? sender, EventArgs e)
    {
        AdjustInfoTitleWidth();
    }

    private void AdjustInfoTitleWidth()
    {
        if (infoTitleInput == null || fixfile == null)
        {
            return;
        }

        const int minWidth = 200;
        // Keeps the input 6 pixels narrower than the field panel but never under 200. A width of
        // 500 gives 494, and 150 gives 200.
        var target = Math.Max(minWidth, fixfile.ClientSize.Width - 6);
        infoTitleInput.Width = target;
    }

    private void templateSelector_SelectedIndexChanged(object? sender, EventArgs e)
    {
        // PopulateTemplateCombo sets this flag while it rebuilds the list and then applies the
        // selection itself, so the handler must not apply it a second time.
        if (_suppressTemplateSelection)
        {
            return;
        }

        // Any item that is not a TemplateOption becomes null here.
        _activeTemplate = templateSelector?.SelectedItem as TemplateOption;
        ApplyTemplateSelection();
    }

    private void EditActiveTemplate()
    {
        // The built-in "__default" entry has no stored record and cannot be edited.
        if (_activeTemplate == null || _activeTemplate.Id == "__default")
        {
            ShowInfo("InfoSelectTemplateToEdit");
            return;
        }

        try
        {
            var store = OpenTemplateStore();
            var item = store.GetTemplate(_activeTemplate.Id);
            // The record is gone from the profile, so the list is reloaded with no preferred
            // selection.
            if (item == null)
            {
                ShowInfo("InfoTemplateNotFound");
                ReloadTemplatesFromProfile(null);
                return;
            }

            // The dialog opens filled with the stored values, with the standard key normalized so
            // it matches the dialog's choices.
            using var dialog = new TemplateSaveForm(
                item.DisplayName,
                TemplateStandardHelper.NormalizeKey(item.Standard),
                item.StdCode,
                item.Description,
                item.IsDefault,
                item.IsStandardDefault,
                LocalizationProvider.T("TemplateSaveEditTitle"));
            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(dialog.TemplateName))
            {
                ShowInfo("InfoTemplateNameRequired");
                return;
            }

            // Before this item takes the default flag, the flag is cleared on each template the
            // store returns.
            if (dialog.IsDefault)
            {
                foreach (var template in store.GetTemplates())
                {
                    template.IsDefault = false;
                }
            }

            // The snapshot of the current form settings is taken before the item's metadata is
            // overwritten.
            var config = BuildCurrentConfigSnapshot();
            item.DisplayName = dialog.TemplateName;
            item.Standard = TemplateStandardHelper.NormalizeKey(dialog.Standard);
            item.StdCode = dialog.StandardCode;
            item.Description = dialog.Description;
            item.IsDefault = dialog.IsDefault;
            item.IsStandardDefault = dialog.IsStandardDefault;
            // A key is only generated when missing, so an existing identifier stays the same and
            // the reload can find the item again.
            if (string.IsNullOrWhiteSpace(item.TemplateKey))
            {
                item.TemplateKey = GenerateTemplateKey(dialog.TemplateName);
            }
            // The template stores a clone of the current workbench, or a default document when
            // there is none. The settings snapshot is serialized and parsed into a JsonObject held
            // inside it. `ConfigJson` is cleared so the settings live only in the workbench.
            item.Workbench = CloneWorkbenchDocument(_workbenchDocument);
            item.Workbench ??= ReportWorkbenchDocumentFactory.CreateDefault(null);
            item.Workbench.Settings = JsonNode.Parse(JsonSerializer.Serialize(config, TemplateConfigSerializerOptions)) as JsonObject;
            item.ConfigJson = null;

            store.UpsertTemplate(item);
            // A failed save is turned into an exception so it reaches the same error message as
            // any other failure.
            if (!store.Save())
            {
                throw new InvalidOperationException("写入 JSON 失败。");
            }

            ShowInfo("InfoTemplateUpdated");
            // Reselects the edited template by its key, or by ItemID when the key is blank.
            ReloadTemplatesFromProfile(ResolveTemplateIdentifier(item));
        }
        catch (Exception ex)
        {
            ShowError("ErrorTemplateEdit", ex.Message);
        }
    }

    private void AddTextFieldsFromParameters()
    {
        // Does nothing unless the database and sample table are ready. Descriptors are built
        // through BindSampleTable when none exist yet.
        var actionText = LocalizeText("ActionAddTextParameter");
        if (!EnsureTemplateDataReady(actionText))
        {
            return;
        }

        if (_parameterDescriptors == null || _parameterDescriptors.Count == 0)
        {
            BindSampleTable();
        }

        var descriptors = _parameterDescriptors;
        if (descriptors == null || descriptors.Count == 0)
        {
            return;
        }

        // Only text-box and text-area parameters with a positive ParamId are offered.
        var textDescriptors = descriptors
            .Where(IsTextInputDescriptor)
            .Where(d => d.ParamId > 0)
            .ToList();

        if (textDescriptors.Count == 0)
        {
            return;
        }

        // Maps each picked numeric key back to its descriptor.
        var lookup = textDescriptors.ToDictionary(d => d.ParamId);
        var items = textDescriptors
            .Select(descriptor =>
            {
                var label = descriptor.GetTreeLabel(ModuleDeclare.LangugeID);
                var key = descriptor.ParamId.ToString(CultureInfo.InvariantCulture);
                return new TransferItem(label, key)
                {
                    ID = key,
                    Name = label,
                    Tag = descriptor
                };
            })
            .OrderBy(item => item.Text, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
        // The two fixed entries for standard code and standard type go in after sorting so they
        // stay first. Their keys do not parse as integers, so they cannot clash with parameter
        // keys.
        items.Insert(0, new TransferItem(LocalizeText("InfoTemplateStd"), "__StdCode"));
        items.Insert(1, new TransferItem(LocalizeText("InfoTemplateType"), "__Standard"));

        using var dialog = new CheckListBoxForm();
        dialog.SetItems(items);
        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        var picked = dialog.SelectedKeys ?? Array.Empty<string>();
        if (picked.Count == 0)
        {
            return;
        }

        var added = false;
        foreach (var input in picked)
        {
            // The fixed entries take their values from the current search info and not from the
            // sample data.
            if (string.Equals(input, "__StdCode", StringComparison.OrdinalIgnoreCase))
            {
                AddFixedTextField(input, LocalizeText("InfoTemplateStd"), ModuleDeclare.SearchDataInfo.StandardCode);
                added = true;
                continue;
            }

            if (string.Equals(input, "__Standard", StringComparison.OrdinalIgnoreCase))
            {
                var text = TemplateStandardHelper.GetLabel(ModuleDeclare.SearchDataInfo.StandardName);
                AddFixedTextField(input, LocalizeText("InfoTemplateType"), text);
                added = true;
                continue;
            }
            // Any other key that is blank, does not parse, or is not in the lookup is skipped.
            if (string.IsNullOrWhiteSpace(input) || !int.TryParse(input, out var paramId))
            {
                continue;
            }

            if (!lookup.TryGetValue(paramId, out var descriptor))
            {
                continue;
            }

            var display = descriptor.GetLocalizedTitle(ModuleDeclare.LangugeID);
            var key = descriptor.Field;
            // The default value is the first non-blank sample value in the parameter's column,
            // then the user parameter's value, then empty.
            var defaultValue = TryGetFirstSampleValue(key);
            if (string.IsNullOrWhiteSpace(defaultValue))
            {
                defaultValue = ResolveUserParameterDefault(paramId);
            }

            var field = new FieldViewModel
            {
                Key = key,
                DisplayName = display,
                Input = defaultValue ?? string.Empty
            };

            _fields.Add(field);
            added = true;
        }

        // Rebinding happens only when something was added. The workbench info nodes are synced
        // first, then the grid is rebound and its headers reset.
        if (added)
        {
            SyncWorkbenchInfoNodesFromFields();
            fixfile.BindFields(_fields);
            ApplyFixFileColumnHeaders();
        }
    }

    internal void OpenAddTextFieldsDialog()
    {
        AddTextFieldsFromParameters();
    }

    private static bool IsTextInputParameter(PublicStructure.UserAndResultParam param)
    {
        // A parameter counts as text input when it is a TextBox or a TextArea.
        return param.InputType == (int)InputTypes.TextBox || param.InputType == (int)InputTypes.TextArea;
    }

    internal static bool IsTextInputDescriptor(SampleTableBuilder.ParameterDescriptor descriptor)
    {
        return descriptor.InputType == (int)InputTypes.TextBox || descriptor.InputType == (int)InputTypes.TextArea;
    }

    /// <summary>
    /// Scans rows in order and returns the first value that is neither DBNull nor blank, trimmed.
    /// Returns null when there is no table, the name is blank, or the column does not exist.
    /// </summary>
    private string? TryGetFirstSampleValue(string fieldName)
    {
        if (_sampleTable == null || string.IsNullOrWhiteSpace(fieldName) || !_sampleTable.Columns.Contains(fieldName))
        {
            return null;
        }

        foreach (DataRow row in _sampleTable.Rows)
        {
            if (row[fieldName] != DBNull.Value)
            {
                var text = row[fieldName]?.ToString();
                if (!string.IsNullOrWhiteSpace(text))
                {
                    return text.Trim();
                }
            }
        }

        return null;
    }

    private void AddFixedTextField(string id, string displayName, string value)
    {
        var field = new FieldViewModel
        {
            Key = id,
            DisplayName = displayName,
            Input = value ?? string.Empty
        };

        _fields.Add(field);
    }

    /// <summary>
    /// Returns the trimmed value of the first user parameter whose ParamID matches. If that first
    /// match is blank it stops and returns null without checking later entries.
    /// </summary>
    private string? ResolveUserParameterDefault(int paramId)
    {
        var parameters = ModuleDeclare.SearchDataInfo.UserParm;
        if (parameters == null || parameters.Length == 0)
        {
            return null;
        }

        foreach (var param in parameters)
        {
            if (param.ParamID == paramId)
            {
                if (!string.IsNullOrWhiteSpace(param.ParamValue))
                {
                    return param.ParamValue.Trim();
                }

                break;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns false with a message in three cases: no startup selection, loading fails, or no
    /// sample table. The sample table is built lazily only when it is still null.
    /// </summary>
    internal bool EnsureTemplateDataReady(string actionDescription)
    {
        if (!HasStartupSelection)
        {
            ShowInfo("InfoSelectDatabaseFirstAction", actionDescription);
            return false;
        }

        try
        {
            EnsureModuleDataLoaded();

            if (_sampleTable == null)
            {
                _sampleTable = SampleTableBuilder.Build(_dbPath, _samples);
            }
        }
        catch (Exception ex)
        {
            // Load errors become a warning and a false result instead of being thrown to the
            // caller.
            ShowWarning("ErrorActionFailed", actionDescription, ex.Message);
            return false;
        }

        if (_sampleTable == null)
        {
            ShowInfo("InfoLoadDatabaseBeforeAction", actionDescription);
            return false;
        }

        return true;
    }


    private void DeleteActiveTemplate()
    {
        // The built-in default entry is never deleted. The user must confirm by name before
        // anything is removed.
        if (_activeTemplate == null || _activeTemplate.Id == "__default")
        {
            ShowInfo("InfoSelectTemplateToDelete");
            return;
        }

        if (ShowQuestion("ConfirmDeleteTemplate", MessageBoxButtons.YesNo, _activeTemplate.DisplayName)
            != DialogResult.Yes)
        {
            return;
        }

        try
        {
            var store = OpenTemplateStore();
            var removed = store.RemoveTemplate(_activeTemplate.Id);
            if (!removed)
            {
                ShowInfo("InfoTemplateNotFound");
                ReloadTemplatesFromProfile(null);
                return;
            }

            if (!store.Save())
            {
                throw new InvalidOperationException("写入 JSON 失败。");
            }

            ShowInfo("InfoTemplateDeleted");
            // After a delete the selection moves to the built-in default before the reload.
            _selectedTemplateId = "__default";
            ReloadTemplatesFromProfile(_selectedTemplateId);
        }
        catch (Exception ex)
        {
            ShowError("ErrorTemplateDelete", ex.Message);
        }
    }

    private ModuleJsonReadandWrite OpenTemplateStore()
    {
        // Each call creates and loads its own store from the profile path. A failed load throws so
        // the caller's catch block reports it.
        var coordinator = new ModuleJsonReadandWrite(FieldProfileLoader.ResolveProfilePath("reportProfile.json"));

        if (!coordinator.Load())
        {
            throw new InvalidOperationException("读取 reportProfile.json 失败。");
        }

        return coordinator;
    }

    /// <summary>
    /// Returns the TemplateKey when it is not blank, otherwise the ItemID formatted with "N".
    /// </summary>
    private static string ResolveTemplateIdentifier(ModuleJsonReadandWrite.TemplateItem template)
    {
        if (string.IsNullOrWhiteSpace(template.TemplateKey))
        {
            return template.ItemID.ToString("N");
        }

        return template.TemplateKey;
    }

    private void UpdateSummaryPanelVisibility()
    {
        var showSummary = _showSummaryStats;
        if (summaryGrid != null)
        {
            summaryGrid.Visible = showSummary;
        }

        SyncWorkbenchContainerDataFromState();
    }

    private void ToggleSummarySection(bool enable)
    {
        // When the state is unchanged this returns early, which avoids a needless summary rebuild
        // and preview refresh.
        if (_showSummaryStats == enable)
        {
            return;
        }

        _showSummaryStats = enable;
        UpdateSummaryPanelVisibility();
        _config ??= new FieldConfig();
        _config.EnableSummary = _showSummaryStats;
        // Turning summaries on rebuilds the table, and turning them off clears the sections
        // without a placeholder.
        if (_showSummaryStats)
        {
            RefreshSummaryTableSelection();
        }
        else
        {
            ResetSummarySections(includePlaceholder: false);
        }
        RefreshPreview(force: false);
    }

    private void RefreshTemplateOptions()
    {
        if (templateSelector == null)
        {
            return;
        }

        // Rebuilds the options from the extracted templates. Null conversions are skipped, and for
        // duplicate Ids (case-insensitive) the first one wins.
        _templateOptions.Clear();
        if (_extraction?.Templates != null)
        {
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in _extraction.Templates)
            {
                var option = TemplateOption.FromTemplateItem(item);
                if (option == null)
                {
                    continue;
                }

                if (seen.Add(option.Id))
                {
                    _templateOptions.Add(option);
                }
            }
        }

        // The built-in default entry is always present, placed first when it had to be added.
        if (!_templateOptions.Any(option => option.Id == "__default"))
        {
            _templateOptions.Insert(0, TemplateOption.CreateDefault());
        }

        PopulateTemplateCombo();
    }

    private void PopulateTemplateCombo()
    {
        if (templateSelector == null)
        {
            return;
        }

        var currentStandardKey = TemplateStandardHelper.NormalizeKey(ModuleDeclare.SearchDataInfo.StandardName);

        // Selection events are suppressed and drawing is paused while the items are replaced. Both
        // are restored after EndUpdate.
        _suppressTemplateSelection = true;
        templateSelector.BeginUpdate();
        templateSelector.Items.Clear();

        // Templates matching the current standard come first, then those flagged default, then the
        // rest by name. Descending order puts true before false.
        var ordered = _templateOptions
            .OrderByDescending(option => option.Matches(currentStandardKey, null))
            .ThenByDescending(option => option.IsDefault)
            .ThenBy(option => option.DisplayName, StringComparer.CurrentCultureIgnoreCase);

        foreach (var option in ordered)
        {
            templateSelector.Items.Add(option);
        }

        // If no preferred template is found, the first item in the sorted list is used.
        var selection = DetermineTemplateSelection();
        if (selection != null)
        {
            SelectTemplateInCombo(selection);
        }
        else if (templateSelector.Items.Count > 0)
        {
            templateSelector.SelectedIndex = 0;
            selection = templateSelector.SelectedItem as TemplateOption;
        }

        _activeTemplate = selection;
        _selectedTemplateId = _activeTemplate?.Id;
        // The chosen Id is stored in the config so it is saved with the rest of the settings.
        if (_config != null)
        {
            _config.SelectedTemplateId = _selectedTemplateId ?? string.Empty;
        }

        templateSelector.EndUpdate();
        _suppressTemplateSelection = false;

        // The selection is applied directly because the change handler was suppressed. This is
        // skipped while the language is being refreshed.
        if (_activeTemplate != null && !_refreshingLanguage)
        {
            ApplyTemplateSelection();
        }
    }

    /// <summary>
    /// Selects the first item whose Id matches case-insensitively, or the first item when none
    /// matches.
    /// </summary>
    private void SelectTemplateInCombo(TemplateOption target)
    {
        if (templateSelector == null)
        {
            return;
        }

        for (var i = 0; i < templateSelector.Items.Count; i++)
        {
            if (templateSelector.Items[i] is TemplateOption option && string.Equals(option.Id, target.Id, StringComparison.OrdinalIgnoreCase))
            {
                templateSelector.SelectedIndex = i;
                return;
            }
        }

        if (templateSelector.Items.Count > 0)
        {
            templateSelector.SelectedIndex = 0;
        }
    }

    /// <summary>
    /// Picks in this order: the previously selected Id, a standard-default template for the current
    /// standard key, any option matching the standard name or code, a user template flagged
    /// default, the built-in default, and finally the first option. Returns null only when the list
    /// is empty.
    /// </summary>
    private TemplateOption? DetermineTemplateSelection()
    {
        if (_templateOptions.Count == 0)
        {
            return null;
        }

        var currentStandardKey = TemplateStandardHelper.NormalizeKey(ModuleDeclare.SearchDataInfo.StandardName);

        if (!string.IsNullOrWhiteSpace(_selectedTemplateId))
        {
            var option = _templateOptions.FirstOrDefault(o => string.Equals(o.Id, _selectedTemplateId, StringComparison.OrdinalIgnoreCase));
            if (option != null)
            {
                return option;
            }
        }

        if (!string.IsNullOrWhiteSpace(currentStandardKey))
        {
            var standardMatch = _templateOptions.FirstOrDefault(option =>
                option.IsStandardDefault && string.Equals(option.StandardKey, currentStandardKey, StringComparison.OrdinalIgnoreCase));
            if (standardMatch != null)
            {
                return standardMatch;
            }
        }

        var standardName = ModuleDeclare.SearchDataInfo.StandardName;
        var standardCode = ModuleDeclare.SearchDataInfo.StandardCode;
        if (!string.IsNullOrWhiteSpace(standardName) || !string.IsNullOrWhiteSpace(standardCode))
        {
            var standardMatch = _templateOptions.FirstOrDefault(option =>
                option.Matches(standardName, standardCode));
            if (standardMatch != null)
            {
                return standardMatch;
            }
        }

        var defaultTemplate = _templateOptions.FirstOrDefault(option => option.IsDefault && option.Id != "__default");
        if (defaultTemplate != null)
        {
            return defaultTemplate;
        }

        return _templateOptions.FirstOrDefault(option => option.Id == "__default")
               ?? _templateOptions.FirstOrDefault();
    }
}
