/*
 * Loads report templates from reportProfile.json, turns any older config-only entries into
 * workbench documents, and applies the chosen template's workbench and settings to the form. It
 * also saves the form's current state as a new template, and opens a CTD database so the user can
 * pick samples and relaunch the executable with them. It handles resize, theme and language
 * switching as well. Applying a template clears _workbenchDocument before loading, so settings and
 * node syncs never read the previous template's document. Language switching records channel
 * name-to-id pairs under the old language before the global language id changes, then reloads data
 * while keeping the axis and unit choices.
 */
using AntdUI;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using OxyPlot.WindowsForms;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using CallaRio.Controls;
using CallaRio.Controls.Selection;
using CallaRio.Features.Charting;
using CallaRio.Features.Charting.SectionWorkbench;
using CallaRio.Infrastructure.Data;
using CallaRio.Infrastructure.DbHelper;
using CallaRio.Infrastructure.Export;
using CallaRio.Localization;
using CallaRio.Models;
using CallaRio.Models.SectionWorkbench;
using CallaRio.Rendering;

namespace CallaRio;
public partial class ChartForm
{
    /// <summary>
    /// Reloads the workbench for _activeTemplate and applies its Settings as the field config, then
    /// syncs footer, info, detail and summary nodes from it. Binding, axis defaults, drawing and
    /// child materializing run only when CanRebuildReportData is true; every path ends with
    /// RefreshPreview.
    /// </summary>
    private void ApplyTemplateSelection()
    {
        ClearCyclicCurveAnalysis();
        // Cleared first so that if loading leaves no document, Settings?.ToJsonString() yields
        // null and ApplyTemplateConfig falls back to a fresh FieldConfig instead of the old
        // template's settings.
        _workbenchDocument = null;
        LoadWorkbenchForActiveTemplate();
        ApplyTemplateConfig(_workbenchDocument?.Settings?.ToJsonString());
        ApplyPrintingPreferences(null);
        SyncFooterStateFromWorkbenchNode();
        SyncWorkbenchInfoNodesFromFields();
        // Detail table children are rebuilt from form state only when syncing the selection from
        // the workbench node reports false.
        if (!SyncDetailSelectionFromWorkbenchNode())
        {
            SyncDetailTableChildrenFromState();
        }

        SyncSummarySelectionFromWorkbenchNode();
        if (_workbenchDocument != null)
        {
            sectionTreeEditor?.LoadDocument(_workbenchDocument);
        }

        // With no active template the previous id is kept; the config stores an empty string
        // rather than null.
        _selectedTemplateId = _activeTemplate?.Id ?? _selectedTemplateId;
        if (_config != null)
        {
            _config.SelectedTemplateId = _selectedTemplateId ?? string.Empty;
        }

        if (!CanRebuildReportData)
        {
            RefreshPreview();
            return;
        }

        BindSampleTable();
        RefreshSummaryTableSelection();
        ApplyAxisDefaultsFromConfig();
        DrawAll();
        // Runs after BindSampleTable and DrawAll so the child syncs work from the state those
        // steps have just produced.
        MaterializeWorkbenchChildrenAfterDataLoad();
        RefreshPreview();
    }

    private void MaterializeWorkbenchChildrenAfterDataLoad()
    {
        // Needs both a sectioned document and the tree editor; otherwise nothing is synced and the
        // editor is not reloaded.
        if (_workbenchDocument?.Sections == null || sectionTreeEditor == null)
        {
            return;
        }

        SyncWorkbenchInfoNodesFromFields();
        // Detail children are synced only when parameter descriptors exist; summary, container
        // data and the editor reload always follow.
        if (_parameterDescriptors is { Count: > 0 })
        {
            SyncDetailTableChildrenFromState();
        }

        SyncSummaryTableChildrenFromState();
        SyncWorkbenchContainerDataFromState();
        sectionTreeEditor.LoadDocument(_workbenchDocument);
    }

    private void ApplyTemplateConfig(string configJson)
    {
        // Blank JSON resets to defaults, JSON that deserializes to null (the literal "null")
        // leaves the current config untouched, and a parse error shows a warning and also leaves
        // it untouched.
        if (string.IsNullOrWhiteSpace(configJson))
        {
            ApplyConfig(new FieldConfig());
            return;
        }

        try
        {
            var cfg = JsonSerializer.Deserialize<FieldConfig>(configJson, TemplateConfigSerializerOptions);
            if (cfg == null)
            {
                return;
            }

            ApplyConfig(cfg);
        }
        catch (Exception ex)
        {
            ShowWarning("ErrorApplyTemplate", ex.Message);
        }
    }

    private void ReloadTemplatesFromProfile(string? preferredTemplateId = null)
    {
        try
        {
            // The store is read fresh from disk on each reload, and migration may save it back
            // before the template list is copied.
            var store = new ModuleJsonReadandWrite(FieldProfileLoader.ResolveProfilePath("reportProfile.json"));
            store.Load();
            MigrateAllTemplatesToWorkbench(store);
            // An extraction is created when none exists, so templates can be listed before any
            // data is loaded.
            _extraction ??= new ModuleJsonReadandWrite.ReportExtractionResult();
            _extraction.Templates = store.GetTemplates().ToList();
            // A non-blank preferred id overrides the selection before RefreshTemplateOptions runs,
            // so the new template is the one picked; failures, including a failed migration save,
            // become a warning.
            if (!string.IsNullOrWhiteSpace(preferredTemplateId))
            {
                _selectedTemplateId = preferredTemplateId;
            }

            RefreshTemplateOptions();
        }
        catch (Exception ex)
        {
            ShowWarning("ErrorReloadTemplate", ex.Message);
        }
    }

    private void MigrateAllTemplatesToWorkbench(ModuleJsonReadandWrite store)
    {
        // Three cases: no workbench (build a default document from the legacy ConfigJson),
        // workbench without Settings (move the parsed settings into it), and any existing
        // workbench (ensure a report title node). The store is saved once, only if something
        // changed, and a failed save throws to the caller.
        var templates = store.GetTemplates().ToList();
        if (templates.Count == 0)
        {
            return;
        }

        var changed = false;
        foreach (var item in templates)
        {
            if (item.Workbench == null)
            {
                if (!string.IsNullOrWhiteSpace(item.ConfigJson))
                {
                    var legacySettings = ParseConfigAsJson(item.ConfigJson);
                    // When ConfigJson does not parse, the template is left as it is and will be
                    // tried again on the next load.
                    if (legacySettings != null)
                    {
                        item.Workbench = ReportWorkbenchDocumentFactory.CreateDefault(legacySettings);
                        item.ConfigJson = null;
                        ReportWorkbenchDocumentFactory.EnsureReportTitleNode(item.Workbench);
                        changed = true;
                    }
                }
                // The new document already had its title node ensured at creation, so continue
                // skips the shared step below; changed is already true here.
                continue;
            }

            if (item.Workbench.Settings == null && !string.IsNullOrWhiteSpace(item.ConfigJson))
            {
                var legacySettings = ParseConfigAsJson(item.ConfigJson);
                if (legacySettings != null)
                {
                    item.Workbench.Settings = legacySettings;
                    item.ConfigJson = null;
                    changed = true;
                }
            }

            // EnsureReportTitleNode's return value is OR-ed in, so a template that only gained a
            // title node still triggers a save.
            changed |= ReportWorkbenchDocumentFactory.EnsureReportTitleNode(item.Workbench);
        }

        if (changed && !store.Save())
        {
            throw new InvalidOperationException("写入模板迁移结果失败。");
        }
    }

    private static string GenerateTemplateKey(string? name)
    {
        // Blank names and names that strip down to nothing both get the "template" prefix; the N
        // format gives 32 hex digits with no hyphens.
        if (string.IsNullOrWhiteSpace(name))
        {
            return $"template-{Guid.NewGuid():N}";
        }

        // Example: "Tensile Test 2" becomes "Tensile-Test-2", keeps only ASCII letters, digits,
        // underscore and hyphen, then yields "tensile-test-2-" plus a GUID. A name of only
        // non-ASCII letters is emptied and falls back to "template".
        var raw = Regex.Replace(name.Trim(), "\\s+", "-");
        raw = Regex.Replace(raw, @"[^A-Za-z0-9_\-]", string.Empty);
        if (string.IsNullOrWhiteSpace(raw))
        {
            raw = "template";
        }

        return $"{raw.ToLowerInvariant()}-{Guid.NewGuid():N}";
    }

    private void ApplyInitialAxisSelection()
    {
        // Axis channels are settled before units because unit selection takes the resolved channel
        // ids; container data is synced once both are set.
        SuppressAxisEvents(() =>
        {
            _xChan = EnsureAxisSelectionOrFallback(cboX, _xChan);
            _yChan = EnsureAxisSelectionOrFallback(cboY, _yChan);

            var defaults = _config?.AxisDefaults;
            EnsureUnitSelection(cboXUnit, _xChan, defaults?.DefaultXUnit);
            EnsureUnitSelection(cboYUnit, _yChan, defaults?.DefaultYUnit);
        });

        SyncWorkbenchContainerDataFromState();
    }

    /// <summary>
    /// 配置文件记录的通道 id 可能不在当前试样的坐标轴集合中；
    /// 解析 channelId 失败且未选中任何项时，退化为已填充通道列表中的第一项。
    /// </summary>
    private int EnsureAxisSelectionOrFallback(ComboBox combo, int channelId)
    {
        if (channelId > 0 && TryResolveChannelName(channelId, out var name))
        {
            EnsureComboSelection(combo, name ?? string.Empty);
            // The id is kept even if the combo lookup fails to match, since the channel name did
            // resolve.
            return channelId;
        }

        // Falls back only when nothing is selected; if a selection exists or the first item's name
        // does not resolve, the original, possibly invalid, id is returned.
        if (combo.SelectedIndex < 0 && combo.Items.Count > 0)
        {
            combo.SelectedIndex = 0;
            if (TryResolveChannelId(combo.SelectedItem?.ToString() ?? string.Empty, out var first))
            {
                return first;
            }
        }

        return channelId;
    }

    private void EnsureUnitSelection(ComboBox combo, int channelId, string? preferredUnit)
    {
        // A channel id of zero or below leaves the unit combo untouched.
        if (channelId <= 0)
        {
            return;
        }

        if (combo.Items.Count == 0)
        {
            AddUnit(combo, channelId);
        }

        if (!string.IsNullOrWhiteSpace(preferredUnit))
        {
            // The preferred unit must match an item exactly; if it is missing, an existing
            // selection is kept, and only an empty selection drops to the first item.
            var index = combo.Items.IndexOf(preferredUnit);
            if (index >= 0)
            {
                combo.SelectedIndex = index;
                return;
            }
        }

        if (combo.SelectedIndex < 0 && combo.Items.Count > 0)
        {
            combo.SelectedIndex = 0;
        }
    }

    private (int? XChannel, int? YChannel) ResolveCurrentChannelIds()
    {
        // When the axis combos cannot be read, the config defaults are used, and either of them
        // may be null.
        if (!TryGetAxisSelection(out var xSegment, out var xUnit, out var ySegment, out var yUnit))
        {
            var defaults = _config?.AxisDefaults;
            return (defaults?.DefaultXChannel, defaults?.DefaultYChannel);
        }

        // Each axis resolves on its own, so one can be null while the other has an id; null
        // channels are left out of the relaunch arguments.
        int? xChannel = null;
        int? yChannel = null;
        if (TryResolveChannelIdForAxis(xSegment, xUnit, isXAxis: true, out var xValue))
        {
            xChannel = xValue;
        }

        if (TryResolveChannelIdForAxis(ySegment, yUnit, isXAxis: false, out var yValue))
        {
            yChannel = yValue;
        }

        return (xChannel, yChannel);
    }

    private void HandleOpenCtdRequest()
    {
        using var dialog = new OpenFileDialog
        {
            Title = LocalizeText("OpenCtdTitle"),
            Filter = "CTD |*.ctd|all file|*.*"
        };
        // Cancelling the dialog, a blank path, a load error, no samples, or an empty pick each end
        // the request with no relaunch.
        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        var selected = dialog.FileName;
        if (string.IsNullOrWhiteSpace(selected))
        {
            return;
        }

        List<SampleCandidate> candidates;
        try
        {
            candidates = LoadSampleCandidates(selected);
        }
        catch (Exception ex)
        {
            ShowError("ErrorLoadSamples", ex.Message);
            return;
        }

        if (candidates.Count == 0)
        {
            ShowInfo("InfoNoSamples");
            return;
        }

        var chosenTests = PromptSampleSelection(candidates);
        if (chosenTests == null || chosenTests.Count == 0)
        {
            return;
        }

        var (xChannel, yChannel) = ResolveCurrentChannelIds();
        LaunchNewInstanceWithSelection(selected, chosenTests, xChannel, yChannel);
    }

    private List<SampleCandidate> LoadSampleCandidates(string dbPath)
    {
        using var sqlDb = new SqlDb(dbPath, true);
        // Rows come sorted by TestNo; rows whose TestNo is not an invariant integer are skipped,
        // and a blank SpecimenID gets a label built from the test number.
        var dt = SqliteQueryHelper.Execute(sqlDb.Handle, "SELECT TestNo, SpecimenID FROM TestRunList ORDER BY TestNo");
        var list = new List<SampleCandidate>();
        foreach (DataRow row in dt.Rows)
        {
            if (!int.TryParse(row["TestNo"]?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var test))
            {
                continue;
            }

            var rawSpecimen = row["SpecimenID"]?.ToString();
            string label;
            if (string.IsNullOrWhiteSpace(rawSpecimen))
            {
                label = SpecimenLabelLocalizer.FormatWithNumber(test.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                label = SpecimenLabelLocalizer.Localize(rawSpecimen);
            }

            list.Add(new SampleCandidate(test, label));
        }

        return list;
    }

    private List<int>? PromptSampleSelection(IReadOnlyList<SampleCandidate> candidates)
    {
        // Each item shows the label followed by "(#7)" for test 7, with "7" as its key, so the
        // keys parse back to test numbers.
        var items = candidates.Select(candidate => new TransferItem(
            $"{SpecimenLabelLocalizer.Localize(candidate.Label)} (#{candidate.TestNo})",
            candidate.TestNo.ToString(CultureInfo.InvariantCulture))).ToList();

        using var dlg = new CheckListBoxForm();
        dlg.SetItems(items);
        if (dlg.ShowDialog(this) != DialogResult.OK)
        {
            return null;
        }

        var selected = new List<int>();
        // Keys that are not integers are dropped, and duplicates are skipped in first-seen order.
        // OK with nothing checked returns an empty list, which the caller treats like cancel.
        foreach (var key in dlg.SelectedKeys)
        {
            if (!int.TryParse(key, out var test))
            {
                continue;
            }
            if (!selected.Contains(test))
            {
                selected.Add(test);
            }
        }

        return selected;
    }

    private void LaunchNewInstanceWithSelection(string dbPath, IReadOnlyList<int> testNos, int? xChannel, int? yChannel)
    {
        if (string.IsNullOrWhiteSpace(dbPath) || testNos == null || testNos.Count == 0)
        {
            return;
        }

        try
        {
            // Example: tests [3, 5] with x channel 2 and no y give --db="<path>" --tests=3,5
            // --xchan=2. The quotes keep a path with spaces as one argument.
            var joined = string.Join(",", testNos);
            var args = new List<string>
            {
                $"--db=\"{dbPath}\"",
                $"--tests={joined}"
            };

            if (xChannel.HasValue)
            {
                args.Add($"--xchan={xChannel.Value}");
            }
            if (yChannel.HasValue)
            {
                args.Add($"--ychan={yChannel.Value}");
            }

            // The same executable is started as a separate process; this form closes only if the
            // start and foregrounding did not throw.
            var process = Process.Start(new ProcessStartInfo
            {
                FileName = Application.ExecutablePath,
                Arguments = string.Join(" ", args),
                UseShellExecute = false,
                WorkingDirectory = AppContext.BaseDirectory,
                WindowStyle = ProcessWindowStyle.Normal
            });
            BringProcessToFront(process);

            Close();
        }
        catch (Exception ex)
        {
            ShowError("ErrorLaunchNewWindow", ex.Message);
        }
    }

    private static void BringProcessToFront(Process? process)
    {
        if (process == null)
        {
            return;
        }

        try
        {
            // Up to 10 tries, each waiting up to 250 ms for input idle and then sleeping 100 ms,
            // so roughly 3.5 s at most. It stops early if the process exits or shows a main
            // window, and any exception ends the attempt silently.
            for (var attempt = 0; attempt < 10; attempt++)
            {
                if (process.HasExited)
                {
                    break;
                }

                var handle = process.MainWindowHandle;
                if (handle != IntPtr.Zero)
                {
                    BringWindowToFront(handle);
                    break;
                }

                process.WaitForInputIdle(250);
                Thread.Sleep(100);
            }
        }
        catch
        {
        }
    }

    private static void BringWindowToFront(IntPtr handle)
    {
        if (handle == IntPtr.Zero)
        {
            return;
        }

        // A minimized window is restored first, since bringing an iconic window forward would
        // leave it minimized.
        if (NativeMethods.IsIconic(handle))
        {
            NativeMethods.ShowWindow(handle, NativeMethods.SW_RESTORE);
        }

        var foregroundThread = NativeMethods.GetWindowThreadProcessId(handle, out _);
        var currentThread = NativeMethods.GetCurrentThreadId();
        var attached = false;
        try
        {
            // SetForegroundWindow is limited for other processes' windows, so this thread's input
            // is attached to the target window's thread while the call is made. The finally block
            // detaches it only if attaching succeeded.
            if (foregroundThread != currentThread)
            {
                attached = NativeMethods.AttachThreadInput(currentThread, foregroundThread, true);
            }
            NativeMethods.SetForegroundWindow(handle);
        }
        finally
        {
            if (attached)
            {
                NativeMethods.AttachThreadInput(currentThread, foregroundThread, false);
            }
        }
    }

    private void SaveReportProfile()
    {
        var actionName = LocalizeText("ActionSaveTemplate");
        if (!EnsureTemplateDataReady(actionName))
        {
            return;
        }

        var defaultName = _activeTemplate?.DisplayName ?? LocalizeText("TemplateDefaultName");
        // Default standard key comes from, in order: the active template, the search data's
        // standard name, then the first standard option.
        var defaultStandardKey = TemplateStandardHelper.NormalizeKey(_activeTemplate?.StandardKey);
        if (string.IsNullOrWhiteSpace(defaultStandardKey))
        {
            defaultStandardKey = TemplateStandardHelper.NormalizeKey(ModuleDeclare.SearchDataInfo.StandardName);
        }
        if (string.IsNullOrWhiteSpace(defaultStandardKey))
        {
            defaultStandardKey = TemplateStandardHelper.Options[0].Key;
        }

        var defaultStandardCode = ModuleDeclare.SearchDataInfo.StandardCode ?? string.Empty;
        // The standard-default box starts checked only when no existing template option is already
        // the standard default for that key, ignoring case.
        var hasStandardDefault = _templateOptions.Any(option =>
            option.IsStandardDefault
            && string.Equals(option.StandardKey, defaultStandardKey, StringComparison.OrdinalIgnoreCase));
        using var dialog = new TemplateSaveForm(
            defaultName,
            defaultStandardKey,
            defaultStandardCode,
            string.Empty,
            defaultIsDefault: false,
            defaultIsStandardDefault: !hasStandardDefault);
        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(dialog.TemplateName))
        {
            ShowInfo("InfoTemplateNameRequired");
            return;
        }

        if (string.IsNullOrWhiteSpace(dialog.TemplateName))
        {
            ShowInfo("InfoTemplateNameRequired");
            return;
        }

        try
        {
            var store = new ModuleJsonReadandWrite(FieldProfileLoader.ResolveProfilePath("reportProfile.json"));
            store.Load();

            // Names are compared with ==, so the check is exact and case-sensitive against the
            // templates just loaded from disk.
            if (store.GetTemplates().Any(t => t.DisplayName == dialog.TemplateName))
            {
                ShowInfo("InfoTemplateNameDuplicate");
                return;
            }

            // Only one template can be the default: choosing it clears IsDefault on every stored
            // template before the new one is added.
            if (dialog.IsDefault)
            {
                foreach (var template in store.GetTemplates())
                {
                    template.IsDefault = false;
                }
            }

            var cfg = BuildCurrentConfigSnapshot();
            var newItem = new ModuleJsonReadandWrite.TemplateItem
            {
                ItemID = Guid.NewGuid(),
                TemplateKey = GenerateTemplateKey(dialog.TemplateName),
                DisplayName = dialog.TemplateName,
                Standard = TemplateStandardHelper.NormalizeKey(dialog.Standard),
                StdCode = dialog.StandardCode,
                Description = dialog.Description,
                IsDefault = dialog.IsDefault,
                IsStandardDefault = dialog.IsStandardDefault,
                IsTemplate = 1,
                ConfigJson = null,
                Workbench = CloneWorkbenchDocument(_workbenchDocument) ?? ReportWorkbenchDocumentFactory.CreateDefault()
            };

            // The config snapshot is serialized and parsed again to get a JsonObject; as returns
            // null if the JSON is not an object.
            newItem.Workbench.Settings = JsonNode.Parse(
                JsonSerializer.Serialize(cfg, TemplateConfigSerializerOptions)) as JsonObject;
            store.UpsertTemplate(newItem);

            if (!store.Save())
            {
                throw new InvalidOperationException(LocalizeText("ErrorWriteJsonFailed"));
            }

            ShowInfo("InfoTemplateSaved");
            // Reloading with the new key makes the just-saved template the selected one.
            ReloadTemplatesFromProfile(newItem.TemplateKey);
        }
        catch (Exception ex)
        {
            ShowError("ErrorTemplateSave", ex.Message);
        }
    }
    private void ChartForm_Resize(object sender, EventArgs e)
    {
        // Layout is left alone while minimized; otherwise the splitter is reset to its responsive
        // distance and the time label is placed from yeimei's width.
        if (WindowState != FormWindowState.Minimized)
        {
            splitPanle1.SplitterDistance = CalculateResponsiveSplitterDistance();
            labelTime1.Left = yeimei.Width - labelTime1.Width - 153;
        }
    }

    /// <summary>
    /// 响应式分割：左侧面板固定为当前客户区宽度的 3/4。
    /// 同时保证右侧最小宽度，避免大窗口或极窄窗口下拖拽越界。
    /// </summary>
    private int CalculateResponsiveSplitterDistance()
    {
        if (splitPanle1 == null)
        {
            return 0;
        }

        // Example: width 1000, splitter 4, Panel1MinSize 25, Panel2MinSize 300 gives preferred 750
        // and max 696, so the result is 696. At width 200 the max would be -104, below the
        // minimum, so it becomes 196 and the result is 150.
        var total = Math.Max(1, splitPanle1.Width);
        var preferredLeft = (int)Math.Round(total * 0.75);
        var minLeft = Math.Max(0, splitPanle1.Panel1MinSize);
        var maxLeft = total - splitPanle1.SplitterWidth - splitPanle1.Panel2MinSize;
        if (maxLeft < minLeft)
        {
            maxLeft = total - splitPanle1.SplitterWidth;
        }

        return Math.Max(minLeft, Math.Min(maxLeft, preferredLeft));
    }

    private void ColorTheme_ValueChanged(object? sender, ColorEventArgs e)
    {
        Style.SetPrimary(e.Value);
        this.Refresh();
    }

    private void btn_global_SelectedValueChanged(object sender, ObjectNEventArgs e)
    {
        // Ignored while selection is suppressed or a switch is already running;
        // _refreshingLanguage, set below, also blocks re-entry from controls updated during the
        // switch.
        if (_suppressLanguageSelection || _refreshingLanguage)
        {
            return;
        }

        if (!TryResolveLanguageSelection(e?.Value, out var languageId, out var languageCode))
        {
            return;
        }

        languageId = ModuleFunction.NormalizeLanguageIdExternal(languageId);
        // Choosing the language already in use, after normalizing, does nothing.
        if (languageId == ModuleDeclare.LangugeID)
        {
            return;
        }

        BeginLongTask(LocalizationProvider.T("ProgressLanguageSwitch"));
        ReportProgress(5, LocalizationProvider.T("ProgressLanguageSwitch"));
        btn_global.Loading = true;
        _refreshingLanguage = true;
        try
        {
            // Must run before LangugeID changes so the cached names are the old-language ones that
            // plot axes may still show.
            CapturePlotChannelNames();
            // The preview timer is stopped and the plot cache cleared so nothing built with the
            // old language is rendered from them.
            _selectionPreviewTimer.Stop();
            _workbenchPlotCache.Clear();

            ModuleDeclare.LangugeID = languageId;
            ModuleDeclare.LanguageOverrideSpecified = true;
            AntdUI.Localization.SetLanguage(languageCode);
            ReportProgress(20, LocalizationProvider.T("ProgressApplyingLocalization"));
            ModuleFunction.LoadUnitFormReg(ModuleDeclare.LangugeID);
            ReportProgress(40, LocalizationProvider.T("ProgressApplyingLocalization"));
            ApplyLocalizationResources();
            sectionTreeEditor?.ApplyLocalization();

            ReportProgress(55, LocalizationProvider.T("ProgressBindingData"));
            // Data is reloaded only with a startup selection and an open database; otherwise there
            // is nothing to rebind.
            if (HasStartupSelection && _db != null)
            {
                ReportProgress(70, LocalizationProvider.T("ProgressBindingData"));
                ReloadLanguageDependentData();
            }
            else
            {
                // 空壳态：清掉绘图区与曲线，避免旧语言名残留
                sampleCurves.Clear();
                plot.Model = null;
                plot.InvalidatePlot(true);
                ReportProgress(75, LocalizationProvider.T("ProgressDrawingPlot"));
            }
            ReportProgress(90, LocalizationProvider.T("ProgressDrawingPlot"));
            ReportProgress(100, LocalizationProvider.T("ProgressComplete"));
        }
        finally
        {
            // Runs even if a step above throws (the exception is not caught here), so the flag,
            // busy state and button loading state are always reset.
            _refreshingLanguage = false;
            RefreshPreview();
            EndLongTask();
            btn_global.Loading = false;
        }
    }

    /// <summary>
    /// 语言切换前把当前所有 (channelId, 名称) 与坐标轴名一并登记，
    /// 作为名称→id 的反向缓存。
    /// </summary>
    private void CapturePlotChannelNames()
    {
        // Entries are only added or overwritten, never removed, so names from every earlier
        // language stay mapped. For the same text, an axis name processed later replaces the
        // channelNamesById entry.
        foreach (var pair in channelNamesById)
        {
            if (string.IsNullOrWhiteSpace(pair.Value))
            {
                continue;
            }
            _plotChannelIdsByName[pair.Value] = pair.Key;
        }

        foreach (var axis in ModuleDeclare.AxisChannelName)
        {
            if (string.IsNullOrWhiteSpace(axis.Name))
            {
                continue;
            }
            _plotChannelIdsByName[axis.Name] = axis.ParamId;
        }
    }

    private string ResolvePlotAxisDisplayName(string name)
    {
        // A plot axis still labeled with an old-language name maps through its cached id to the
        // current name; unknown names or ids that no longer resolve return the input unchanged.
        if (_plotChannelIdsByName.TryGetValue(name, out var channelId)
            && TryResolveChannelName(channelId, out var resolved)
            && !string.IsNullOrWhiteSpace(resolved))
        {
            return resolved;
        }

        return name;
    }

    /// <summary>
    /// Series are matched to layouts by name, ignoring case. Series without a layout keep their old
    /// axis names. channelNamesById receives the localized names.
    /// </summary>
    private void ApplyLocalizedCurveLayoutNames()
    {
        if (_extraction == null)
        {
            return;
        }

        var localized = new Dictionary<string, (string XName, string YName)>(StringComparer.OrdinalIgnoreCase);
        if (_extraction.CurveLayout != null)
        {
            foreach (var layout in _extraction.CurveLayout)
            {
                // Param ids that are not integers leave that name as it is, but it still goes into
                // the localized map under the layout name.
                if (int.TryParse(layout.XParamId, out var xId))
                {
                    var newName = ResolveLocalizedChannelName(xId, layout.XName);
                    layout.XName = newName;
                    channelNamesById[xId] = newName;
                }

                if (int.TryParse(layout.YParamId, out var yId))
                {
                    var newName = ResolveLocalizedChannelName(yId, layout.YName);
                    layout.YName = newName;
                    channelNamesById[yId] = newName;
                }

                // Layouts whose names differ only by case share one entry, and the later layout
                // wins.
                localized[layout.Name] = (layout.XName, layout.YName);
            }
        }

        if (_extraction.CurveSeries != null && localized.Count > 0)
        {
            foreach (var series in _extraction.CurveSeries)
            {
                if (localized.TryGetValue(series.Name, out var resolved))
                {
                    series.XName = resolved.XName;
                    series.YName = resolved.YName;
                }
            }
        }
    }

    private string ResolveLocalizedChannelName(int channelId, string? fallback)
    {
        // Priority: fixed axis name, then the first non-blank AxisChannelName with that id, then
        // the fallback, then a generated "CH-12" for channel 12.
        var fixedName = GetLocalizedFixedAxisChannelName(channelId);
        if (!string.IsNullOrWhiteSpace(fixedName))
        {
            return fixedName;
        }

        foreach (var axis in ModuleDeclare.AxisChannelName)
        {
            if (axis.ParamId == channelId && !string.IsNullOrWhiteSpace(axis.Name))
            {
                return axis.Name;
            }
        }

        if (!string.IsNullOrWhiteSpace(fallback))
        {
            return fallback;
        }

        return $"CH-{channelId}";
    }

    /// <summary>
    /// The axis and unit selections are captured before channelNamesById and the extraction are reset,
    /// because the combos are then refilled with names in the new language. If EnsureExtraction
    /// fails, the method returns without redrawing and the snapshots are dropped. Errors are shown,
    /// not rethrown.
    /// </summary>
    private void ReloadLanguageDependentData()
    {
        if (!HasStartupSelection || _db == null)
        {
            return;
        }

        // Selections are captured before the reset because the combo items are rebuilt with
        // new-language text.
        ClearCyclicCurveAnalysis();
        var xAxisSnapshot = cboX == null ? default : CaptureAxisSelectionSnapshot(cboX, _xChan);
        var yAxisSnapshot = cboY == null ? default : CaptureAxisSelectionSnapshot(cboY, _yChan);
        var xUnitSnapshot = CaptureComboText(cboXUnit);
        var yUnitSnapshot = CaptureComboText(cboYUnit);
        try
        {
            // These resets come before EnsureModuleDataLoaded and EnsureExtraction, so both run
            // against a cleared state rather than the old-language data.
            channelNamesById = new Dictionary<int, string>();
            _moduleDataLoaded = false;
            _extraction = null;
            EnsureModuleDataLoaded();
            _sampleTable = SampleTableBuilder.Build(_dbPath, _samples);
            if (!EnsureExtraction())
            {
                return;
            }

            BindSampleTable();
            RefreshSummaryTableSelection();
            ApplyFixFileColumnHeaders();
            // The combos are refilled without keeping their selection, because the old items are
            // in the old language; the snapshots restore it instead.
            RefreshAxisComboItems(preserveSelection: false);
            SuppressAxisEvents(() =>
            {
                if (cboX != null)
                {
                    RestoreAxisSelection(cboX, xAxisSnapshot);
                }
                if (cboY != null)
                {
                    RestoreAxisSelection(cboY, yAxisSnapshot);
                }
                // Unit combos are refilled only for a non-zero channel; otherwise their snapshot
                // is not restored.
                if (cboXUnit != null && _xChan != 0)
                {
                    AddUnit(cboXUnit, _xChan);
                    RestoreComboText(cboXUnit, xUnitSnapshot);
                }
                if (cboYUnit != null && _yChan != 0)
                {
                    AddUnit(cboYUnit, _yChan);
                    RestoreComboText(cboYUnit, yUnitSnapshot);
                }

                // Channels and defaults are updated only when all four selections can be read
                // after the restore.
                if (TryGetAxisSelection(out var xSeg, out var xUnit, out var ySeg, out var yUnit))
                {
                    UpdateAxisChannelsAndDefaults(xSeg, xUnit, ySeg, yUnit);
                }
            });
            DrawAll();
        }
        catch (Exception ex)
        {
            ShowError("ErrorSwitchLanguage", ex.Message);
        }
    }

    private static string? CaptureComboText(ComboBox? combo)
    {
        if (combo == null)
        {
            return null;
        }

        // Prefers the selected item's text and falls back to the trimmed typed text; blank gives
        // null, which RestoreComboText skips.
        var raw = combo.SelectedItem?.ToString();
        if (string.IsNullOrWhiteSpace(raw))
        {
            raw = combo.Text?.Trim();
        }
        return string.IsNullOrWhiteSpace(raw) ? null : raw;
    }

    private static void RestoreComboText(ComboBox? combo, string? text)
    {
        if (combo == null || string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        EnsureComboSelection(combo, text);
    }

    private void OpenCtd_Click(object? sender, EventArgs e)
    {
        // Each click handler below only forwards to its action method and keeps no state of its
        // own.
        HandleOpenCtdRequest();
    }

    private void MubanEdit_Click(object sender, EventArgs e)
    {
        EditActiveTemplate();
    }

    private void MubanDel_Click(object sender, EventArgs e)
    {
        DeleteActiveTemplate();
    }

    private void MubanSave_Click(object sender, EventArgs e)
    {
        SaveReportProfile();
    }

}
