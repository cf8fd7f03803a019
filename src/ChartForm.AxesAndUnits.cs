/*
 * Keeps the chart window's X and Y axis pickers and their unit pickers in step with the runtime
 * channel table, the extraction's curve layout and the configured axis defaults, and binds the
 * two-column fix-file grid. Channel names are cached by ID in channelNamesById, and both resolve
 * helpers add what they find to it, so lookups by ID and by name share one map. A user's axis
 * change flows from the combo handlers through HandleAxisSelectionChanged, which updates _xChan or
 * _yChan, rebuilds that axis's unit list and then hands the selection to
 * UpdateAxisChannelsAndDefaults. Changes made by code are wrapped in SuppressAxisEvents, whose
 * _updatingAxisSelection flag stops the change handler from re-entering. Unit lists merge the
 * database list for a unit class with a built-in array per class, dropping repeated names.
 */
using System.Collections;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using AntdUI;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Bibliography;
using DocumentFormat.OpenXml.Drawing;
using CallaRio.Features.Charting.Report;
using CallaRio.Features.Charting.SectionWorkbench;
using CallaRio.Infrastructure.Export;
using AxisPosition = OxyPlot.Axes.AxisPosition;
using OxyPlot.Legends;
using LineSeries = OxyPlot.Series.LineSeries;
using RectangleAnnotation = OxyPlot.Annotations.RectangleAnnotation;
using ScatterSeries = OxyPlot.Series.ScatterSeries;
using CallaRio.Infrastructure.Data;
using Microsoft.Win32;
using CallaRio.Infrastructure.DbHelper;
using static CallaRio.Infrastructure.Export.ModuleJsonReadandWrite;
using CallaRio.Localization;
using Label = AntdUI.Label;


namespace CallaRio
{
    /// <summary>
    /// ChartForm partial: X/Y axis channel selection, unit lists, axis defaults and fix-file table binding.
    /// </summary>
    public partial class ChartForm : AntdUI.Window, IDetailTableTransferProvider, ISummaryTableSelectionProvider
    {
        /// <summary>
        /// 根据运行库重新加载并刷新 X/Y 轴下拉框。若 <paramref name="preserveSelection"/> 为 true，会尽量保留当前选择。
        /// </summary>
        private void RefreshAxisComboItems(bool preserveSelection)
        {
            // Both combos always receive identical lists, so if either is missing nothing is
            // rebuilt and the workbench sync at the end is skipped too.
            if (cboX == null || cboY == null)
            {
                return;
            }

            // Snapshots must be taken before the items are cleared. The stored channel ID is kept
            // next to the visible text so that a channel renamed in the runtime table can still be
            // reselected by ID after the rebuild.
            ValueTuple<int?, string> xSnapshot = preserveSelection ? CaptureAxisSelectionSnapshot(cboX, _xChan) : default;
            ValueTuple<int?, string> ySnapshot = preserveSelection ? CaptureAxisSelectionSnapshot(cboY, _yChan) : default;

            // 用当前运行库中的通道名覆盖同 ID 项（仅 ParamId < 131072）
            for (int i = 0; i < ModuleDeclare.AxisChannelName.Length; i++)
            {
                ModuleDeclare.AxisStu axis = ModuleDeclare.AxisChannelName[i];
                // Entries with ID 0 and a blank name are skipped here. An entry with only one of
                // the two set still reaches the range check below, which ignores it.
                if (axis.ParamId == 0 && string.IsNullOrWhiteSpace(axis.Name))
                {
                    continue;
                }

                // Only IDs in the range 1 to 131071 overwrite channelNamesById from the runtime channel
                // table. Other IDs keep whatever name channelNamesById already holds.
                if (axis.ParamId > 0 && !string.IsNullOrWhiteSpace(axis.Name) && axis.ParamId < ModuleDeclare.CHANNEL_RATE_BASE)
                {
                    channelNamesById[axis.ParamId] = axis.Name;
                }
            }

            // Clearing and refilling the combos raises selection events. Suppressing them keeps
            // HandleAxisSelectionChanged from resolving a half-built list and overwriting _xChan
            // or _yChan.
            SuppressAxisEvents(() =>
            {
                // BeginUpdate and EndUpdate sit in try/finally, so repainting is held for the
                // whole refill and always resumes, even if restoring a selection throws.
                cboX.BeginUpdate();
                cboY.BeginUpdate();
                try
                {
                    cboX.Items.Clear();
                    cboY.Items.Clear();

                    // X and Y receive the same list in the same channelNamesById enumeration order. Blank
                    // names are skipped so they never appear as choices.
                    foreach (KeyValuePair<int, string> item in channelNamesById)
                    {
                        if (string.IsNullOrWhiteSpace(item.Value))
                        {
                            continue;
                        }

                        cboX.Items.Add(item.Value);
                        cboY.Items.Add(item.Value);
                    }

                    if (preserveSelection)
                    {
                        RestoreAxisSelection(cboX, xSnapshot);
                        RestoreAxisSelection(cboY, ySnapshot);
                    }
                    else
                    {
                        // Without preservation the first channel is selected, but only when
                        // nothing is selected yet and the list has items.
                        if (cboX.SelectedIndex < 0 && cboX.Items.Count > 0)
                        {
                            cboX.SelectedIndex = 0;
                        }

                        if (cboY.SelectedIndex < 0 && cboY.Items.Count > 0)
                        {
                            cboY.SelectedIndex = 0;
                        }
                    }
                }
                finally
                {
                    cboX.EndUpdate();
                    cboY.EndUpdate();
                }
            });

            // Runs after the suppressed block has finished, so the workbench state is synced once,
            // with the final selections.
            SyncWorkbenchContainerDataFromState();
        }

        /// <summary>
        /// Returns a (channel ID, text) pair for a combo. The text comes from the selected item, or
        /// else from the typed text. A positive currentChannelId is used as it is; otherwise the ID
        /// is resolved from the text. A null ID means only the text can restore the selection.
        /// Example: nothing selected, typed text " Load " and currentChannelId 0 give the text
        /// "Load" with the ID TryResolveChannelId finds, or (null, "Load") when it finds none.
        /// </summary>
        private ValueTuple<int?, string> CaptureAxisSelectionSnapshot(ComboBox combo, int currentChannelId = 0)
        {
            string? text = combo.SelectedItem?.ToString();
            if (string.IsNullOrWhiteSpace(text))
            {
                text = combo.Text?.Trim();
            }

            if (currentChannelId > 0)
            {
                return (currentChannelId, text);
            }

            // TryResolveChannelId may add the resolved name to channelNamesById as a side effect.
            if (!string.IsNullOrWhiteSpace(text) && TryResolveChannelId(text, out int resolvedId))
            {
                return (resolvedId, text);
            }

            return (null, text);
        }

        private void RestoreAxisSelection(ComboBox combo, ValueTuple<int?, string> snapshot)
        {
            // Restore order is: the name now cached for the snapshot ID, then the old text, then
            // the first item. Trying the ID first means a channel whose name changed is shown
            // under its new name.
            if (snapshot.Item1.HasValue && channelNamesById.TryGetValue(snapshot.Item1.Value, out string? channelName)
                && !string.IsNullOrWhiteSpace(channelName))
            {
                EnsureComboSelection(combo, channelName);
                return;
            }

            if (!string.IsNullOrWhiteSpace(snapshot.Item2))
            {
                EnsureComboSelection(combo, snapshot.Item2);
                return;
            }

            // This last step only fills an empty selection and never replaces an existing one.
            if (combo.Items.Count > 0 && combo.SelectedIndex < 0)
            {
                combo.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Rebuilds a unit combo for a channel ID. The unit class comes from the runtime axis table
        /// when that table has a positive class for the ID, otherwise from
        /// ResolveFallbackUnitClass. If the chosen class yields no units, the fallback class is
        /// tried once. If that also yields none, a single blank item is added, so the combo always
        /// has something to select.
        /// </summary>
        private void AddUnit(ComboBox inCombox, int axisNameId)
        {
            if (inCombox == null)
            {
                return;
            }

            inCombox.Items.Clear();
            inCombox.Text = string.Empty;

            bool hasAxisMetadata = TryGetAxisUnitMetadata(axisNameId, out int unitClass, out int defaultUnitIndex);
            int resolvedUnitClass = hasAxisMetadata ? unitClass : ResolveFallbackUnitClass(axisNameId);
            // A class of 0 or less is never passed to AddUnitToCmb and counts as nothing added.
            bool added = resolvedUnitClass > 0 && AddUnitToCmb(inCombox, resolvedUnitClass);

            if (!added)
            {
                int fallbackUnitClass = ResolveFallbackUnitClass(axisNameId);
                // Only a different positive class is retried. When metadata was missing, the
                // fallback class was already used above, so this branch cannot run in that case.
                if (fallbackUnitClass != resolvedUnitClass && fallbackUnitClass > 0)
                {
                    added = AddUnitToCmb(inCombox, fallbackUnitClass);
                    resolvedUnitClass = fallbackUnitClass;
                }
            }

            if (!added)
            {
                inCombox.Items.Add(string.Empty);
            }

            // The default unit index from the axis table is looked up in resolvedUnitClass, which
            // after a retry is the fallback class.
            if (hasAxisMetadata)
            {
                string unitName = ResolveUnitName(resolvedUnitClass, defaultUnitIndex);
                if (!string.IsNullOrWhiteSpace(unitName))
                {
                    EnsureComboSelection(inCombox, unitName);
                }
            }

            // Any path that leaves nothing selected ends on the first item. That item is the blank
            // entry when no units were found.
            if (inCombox.SelectedIndex < 0 && inCombox.Items.Count > 0)
            {
                inCombox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 应用配置中 AxisDefaults 的轴/单位默认值
        /// </summary>
        private void ApplyAxisDefaultsFromConfig()
        {
            // Nothing is applied unless a config with an AxisDefaults section is loaded.
            if (_config?.AxisDefaults == null)
            {
                return;
            }

            AxisDefaults defaults = _config.AxisDefaults;
            // Runs suppressed, so setting SelectedItem does not go through
            // HandleAxisSelectionChanged. _xChan and _yChan are assigned here directly, and
            // neither UpdateAxisChannelsAndDefaults nor the cyclic-analysis reset is triggered.
            SuppressAxisEvents(() =>
            {
                // A channel of 0 means no default. An ID whose name can't be resolved leaves the
                // current X selection and _xChan unchanged. A name found outside the cache is also
                // passed to both combos by TryResolveChannelName.
                if (defaults.DefaultXChannel != 0 && TryResolveChannelName(defaults.DefaultXChannel, out string? xName))
                {
                    cboX.SelectedItem = xName;
                    _xChan = defaults.DefaultXChannel;
                }

                if (defaults.DefaultYChannel != 0 && TryResolveChannelName(defaults.DefaultYChannel, out string? yName))
                {
                    cboY.SelectedItem = yName;
                    _yChan = defaults.DefaultYChannel;
                }

                // Uses _xChan rather than the configured default, so units are rebuilt for the
                // current X channel even when the default could not be applied.
                if (_xChan != 0)
                {
                    AddUnit(cboXUnit, _xChan);
                    if (!string.IsNullOrEmpty(defaults.DefaultXUnit))
                    {
                        // IndexOf needs the configured unit to equal a rebuilt item exactly. A
                        // unit not in the list is ignored, and the selection AddUnit made stays.
                        int idx = cboXUnit.Items.IndexOf(defaults.DefaultXUnit);
                        if (idx >= 0)
                        {
                            cboXUnit.SelectedIndex = idx;
                        }
                    }
                }

                // Same steps for Y: rebuild its units for the current _yChan, then apply the
                // configured Y unit only if it is in the list.
                if (_yChan != 0)
                {
                    AddUnit(cboYUnit, _yChan);
                    if (!string.IsNullOrEmpty(defaults.DefaultYUnit))
                    {
                        int idx = cboYUnit.Items.IndexOf(defaults.DefaultYUnit);
                        if (idx >= 0)
                        {
                            cboYUnit.SelectedIndex = idx;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Looks up the name in channelNamesById, then the runtime channel table, then the curve layout. Any
        /// hit is cached in channelNamesById. Unlike RefreshAxisComboItems, no ID range limit applies here.
        /// </summary>
        private bool TryResolveChannelName(int channelId, out string channelName)
        {
            // A cache hit returns at once, whatever name is cached.
            if (channelNamesById.TryGetValue(channelId, out channelName))
            {
                return true;
            }

            foreach (ModuleDeclare.AxisStu axis in ModuleDeclare.AxisChannelName)
            {
                if (axis.ParamId == channelId && !string.IsNullOrWhiteSpace(axis.Name))
                {
                    channelName = axis.Name;
                    channelNamesById[channelId] = channelName;
                    // A name found in the runtime table is cached and passed to
                    // EnsureAxisSelection for both combos, so later calls for the same ID are
                    // answered from the cache.
                    EnsureAxisSelection(cboX, channelName);
                    EnsureAxisSelection(cboY, channelName);
                    return true;
                }
            }

            if (_extraction?.CurveLayout != null)
            {
                foreach (CurveItem row in _extraction.CurveLayout)
                {
                    // In each layout row the X side is checked before the Y side. IDs are stored
                    // as strings, and a row whose ID does not parse as an int is passed over for
                    // that side.
                    if (int.TryParse(row.XParamId, out int xParamId) && xParamId == channelId && !string.IsNullOrWhiteSpace(row.XName))
                    {
                        channelName = row.XName;
                        channelNamesById[channelId] = channelName;
                        EnsureAxisSelection(cboX, channelName);
                        EnsureAxisSelection(cboY, channelName);
                        return true;
                    }

                    if (int.TryParse(row.YParamId, out int yParamId) && yParamId == channelId && !string.IsNullOrWhiteSpace(row.YName))
                    {
                        channelName = row.YName;
                        channelNamesById[channelId] = channelName;
                        EnsureAxisSelection(cboX, channelName);
                        EnsureAxisSelection(cboY, channelName);
                        return true;
                    }
                }
            }

            // On failure the out value is the empty string, not null.
            channelName = string.Empty;
            return false;
        }

        /// <summary>
        /// Names are matched case-insensitively, and the first match in lookup order decides the
        /// ID. The lookup order is the same as TryResolveChannelName, and hits from later sources
        /// are cached into channelNamesById.
        /// </summary>
        private bool TryResolveChannelId(string channelName, out int channelId)
        {
            // The cache is checked first, so a name already cached never reaches the runtime table
            // or the layout.
            foreach (KeyValuePair<int, string> item in channelNamesById)
            {
                if (string.Equals(item.Value, channelName, StringComparison.OrdinalIgnoreCase))
                {
                    channelId = item.Key;
                    return true;
                }
            }

            // A runtime-table match caches the table's spelling of the name, not the caller's, so
            // differences in case are not copied into the cache.
            foreach (ModuleDeclare.AxisStu axis in ModuleDeclare.AxisChannelName)
            {
                if (!string.IsNullOrWhiteSpace(axis.Name) && string.Equals(axis.Name, channelName, StringComparison.OrdinalIgnoreCase))
                {
                    channelId = axis.ParamId;
                    channelNamesById[channelId] = axis.Name;
                    return true;
                }
            }

            if (_extraction?.CurveLayout != null)
            {
                foreach (CurveItem row in _extraction.CurveLayout)
                {
                    // Here the name is matched before the ID is parsed. A matching name whose ID
                    // does not parse falls through to the Y check and then to later rows.
                    if (!string.IsNullOrWhiteSpace(row.XName) && string.Equals(row.XName, channelName, StringComparison.OrdinalIgnoreCase) && int.TryParse(row.XParamId, out int xId))
                    {
                        channelNamesById[xId] = row.XName;
                        channelId = xId;
                        return true;
                    }

                    if (!string.IsNullOrWhiteSpace(row.YName) && string.Equals(row.YName, channelName, StringComparison.OrdinalIgnoreCase) && int.TryParse(row.YParamId, out int yId))
                    {
                        channelNamesById[yId] = row.YName;
                        channelId = yId;
                        return true;
                    }
                }
            }

            // On failure the ID is 0, the same value the rest of this file treats as no channel.
            channelId = 0;
            return false;
        }

        /// <summary>
        /// Appends the units of one class to the combo without clearing it, and skips names already
        /// present, ignoring case. It returns true when the class has at least one usable unit,
        /// even if every one was already listed. Callers therefore treat "already listed" as
        /// success.
        /// </summary>
        private bool AddUnitToCmb(ComboBox inCombox, int inUnitClass)
        {
            if (inCombox == null || inUnitClass <= 0)
            {
                return false;
            }

            bool added = false;
            foreach (ModuleDeclare.UnitListItem item in EnumerateUnitsForClass(inUnitClass))
            {
                // Items with a negative UnitIndex or a blank name are neither added nor counted.
                if (item.UnitIndex < 0 || string.IsNullOrWhiteSpace(item.UnitName))
                {
                    continue;
                }

                if (!ContainsComboItem(inCombox, item.UnitName))
                {
                    inCombox.Items.Add(item.UnitName);
                }

                added = true;
            }

            return added;
        }

        /// <summary>
        /// Only the first table entry with the ID is used. A missing or non-numeric UnitClass
        /// leaves the class at 0 and makes the result false, yet unitIndex is still set from that
        /// entry. Example: UnitClass "8" with UnitIndex 2 gives (true, 8, 2); UnitClass "" with
        /// UnitIndex 2 gives (false, 0, 2).
        /// </summary>
        private static bool TryGetAxisUnitMetadata(int channelId, out int unitClass, out int unitIndex)
        {
            unitClass = 0;
            unitIndex = 0;

            if (channelId <= 0)
            {
                return false;
            }

            foreach (ModuleDeclare.AxisStu axis in ModuleDeclare.AxisChannelName)
            {
                if (axis.ParamId != channelId)
                {
                    continue;
                }

                if (!string.IsNullOrWhiteSpace(axis.UnitClass) &&
                    int.TryParse(axis.UnitClass, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int parsedUnitClass))
                {
                    unitClass = parsedUnitClass;
                }

                unitIndex = axis.UnitIndex;
                return unitClass > 0;
            }

            return false;
        }

        /// <summary>
        /// Hard-coded class per channel ID, used when the runtime table gives no class. Every ID
        /// not listed, including 0 and negative values, maps to 17, so the result is always
        /// positive.
        /// </summary>
        private static int ResolveFallbackUnitClass(int channelId)
        {
            return channelId switch
            {
                4097 => 6,
                4098 or 4099 or 65536 => 3,
                4101 or 65546 => 8,
                4096 => 2,
                16384 or 16385 or 65556 => 10,
                69802 => 17,
                _ => 17
            };
        }

        /// <summary>
        /// Yields the database list for the class first and then the built-in array. One shared
        /// case-insensitive set means each name is yielded once, and it keeps its first entry, so a
        /// database coefficient wins over a built-in one. Because this is an iterator, the database
        /// is queried only when enumeration starts, and again on every new enumeration.
        /// </summary>
        private static IEnumerable<ModuleDeclare.UnitListItem> EnumerateUnitsForClass(int unitClass)
        {
            var emitted = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // When GetUnitList returns null, only the built-in units are yielded.
            ModuleDeclare.UnitListItem[] DBUnits = ModuleDeclare.GetUnitList(unitClass);
            if (DBUnits != null)
            {
                foreach (ModuleDeclare.UnitListItem item in DBUnits)
                {
                    if (string.IsNullOrWhiteSpace(item.UnitName) || !emitted.Add(item.UnitName))
                    {
                        continue;
                    }

                    yield return item;
                }
            }

            foreach (ModuleDeclare.UnitListItem item in EnumerateLegacyUnits(unitClass))
            {
                if (string.IsNullOrWhiteSpace(item.UnitName) || !emitted.Add(item.UnitName))
                {
                    continue;
                }

                yield return item;
            }
        }

        /// <summary>
        /// Drops blank names from the built-in array. Repeated names are left for the caller to
        /// filter.
        /// </summary>
        private static IEnumerable<ModuleDeclare.UnitListItem> EnumerateLegacyUnits(int unitClass)
        {
            foreach (ModuleDeclare.UnitListItem item in GetLegacyUnitArray(unitClass))
            {
                if (string.IsNullOrWhiteSpace(item.UnitName))
                {
                    continue;
                }

                yield return item;
            }
        }

        /// <summary>
        /// Maps a class number to its built-in array. A class not listed, such as 12 to 14, gives
        /// an empty array rather than null, so callers can enumerate the result without a null
        /// check.
        /// </summary>
        private static ModuleDeclare.UnitListItem[] GetLegacyUnitArray(int unitClass)
        {
            return unitClass switch
            {
                0 => ModuleDeclare.NonoUnit,
                1 => ModuleDeclare.NumberUnit,
                2 => ModuleDeclare.TimeUnit,
                3 => ModuleDeclare.LengthUnit,
                4 => ModuleDeclare.LengthRateUnit,
                5 => ModuleDeclare.LengthRate2Unit,
                6 => ModuleDeclare.LoadUnit,
                7 => ModuleDeclare.LoadRateUnit,
                8 => ModuleDeclare.StressUnit,
                9 => ModuleDeclare.StressRateUnit,
                10 => ModuleDeclare.StrainUnit,
                11 => ModuleDeclare.StrainRateUnit,
                17 => ModuleDeclare.RatioUnit,
                18 => ModuleDeclare.AreaUnit,
                19 => ModuleDeclare.VolmunUnit,
                20 => ModuleDeclare.MassUnit,
                21 => ModuleDeclare.DensityUnit,
                22 => ModuleDeclare.VotageUnit,
                15 => ModuleDeclare.TemperatureUnit,
                16 => ModuleDeclare.TemperatureRateUnit,
                23 => ModuleDeclare.SensitivityUnit,
                24 => ModuleDeclare.CurrentUnit,
                25 => ModuleDeclare.ResistancerUnit,
                26 => ModuleDeclare.FrequenCyUnit,
                27 => ModuleDeclare.PowerRUnit,
                28 => ModuleDeclare.EnergyUnit,
                29 => ModuleDeclare.TorqueUnit,
                30 => ModuleDeclare.SideStressUnit,
                31 => ModuleDeclare.SideStressRateUnit,
                32 => ModuleDeclare.LinerDensityLinerUnit,
                33 => ModuleDeclare.LinerstressUnit,
                34 => ModuleDeclare.LinerstressRateUnit,
                35 => ModuleDeclare.InertiaPolarUnit,
                _ => Array.Empty<ModuleDeclare.UnitListItem>()
            };
        }

        /// <summary>
        /// Turns a class and a unit index into a display name. In the database list the index is a
        /// position in the array; in the built-in array it is compared with each item's UnitIndex
        /// field. If neither matches, the first name EnumerateUnitsForClass yields is returned, so
        /// a bad index still gives a name whenever the class has any units. Example: index 99
        /// against a three-item database list skips the array, finds no built-in item with
        /// UnitIndex 99 and returns the first merged name.
        /// </summary>
        private static string ResolveUnitName(int unitClass, int unitIndex)
        {
            if (unitClass <= 0 || unitIndex < 0)
            {
                return string.Empty;
            }

            ModuleDeclare.UnitListItem[] dbUnits = ModuleDeclare.GetUnitList(unitClass);
            if (dbUnits != null && unitIndex >= 0 && unitIndex < dbUnits.Length)
            {
                string dbName = dbUnits[unitIndex].UnitName;
                if (!string.IsNullOrWhiteSpace(dbName))
                {
                    return dbName;
                }
            }

            foreach (ModuleDeclare.UnitListItem item in EnumerateLegacyUnits(unitClass))
            {
                if (item.UnitIndex == unitIndex && !string.IsNullOrWhiteSpace(item.UnitName))
                {
                    return item.UnitName;
                }
            }

            foreach (ModuleDeclare.UnitListItem item in EnumerateUnitsForClass(unitClass))
            {
                if (!string.IsNullOrWhiteSpace(item.UnitName))
                {
                    return item.UnitName;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Finds the scale factor for a unit name on a channel. The class comes from the axis table
        /// or from ResolveFallbackUnitClass. The name is matched case-insensitively in the merged
        /// unit list, or else the value from ModuleFunction.GetCoeffi is parsed as an
        /// invariant-culture number. A coefficient of 0 or less is never returned. It is replaced
        /// by fallback, and a fallback of 0 or less becomes 1.0. Example: fallback 0 with an
        /// unknown unit returns 1.0.
        /// </summary>
        private static double GetSelectedUnitCoefficient(int channelId, string unitName, double fallback)
        {
            double SafeFallback() => fallback > 0 ? fallback : 1.0;

            if (string.IsNullOrWhiteSpace(unitName))
            {
                return SafeFallback();
            }

            if (!TryGetAxisUnitMetadata(channelId, out int unitClass, out _))
            {
                unitClass = ResolveFallbackUnitClass(channelId);
            }

            if (unitClass > 0)
            {
                foreach (ModuleDeclare.UnitListItem item in EnumerateUnitsForClass(unitClass))
                {
                    if (!string.Equals(item.UnitName, unitName, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // A listed unit with a coefficient of 0 or less returns the fallback at once,
                    // without trying GetCoeffi.
                    return item.Coefficient > 0 ? item.Coefficient : SafeFallback();
                }

                string dbCoeff = ModuleFunction.GetCoeffi(unitClass, unitName);
                if (double.TryParse(dbCoeff, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double coefficient) && coefficient > 0)
                {
                    return coefficient;
                }
            }

            return SafeFallback();
        }

        /// <summary>
        /// Compares each item's ToString text, ignoring case. A null item never equals a non-null
        /// value.
        /// </summary>
        private static bool ContainsComboItem(ComboBox combo, string value)
        {
            for (int i = 0; i < combo.Items.Count; i++)
            {
                if (string.Equals(combo.Items[i]?.ToString(), value, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// X 轴选择改变事件：更新通道标识和单位列表
        /// </summary>
        private void CmbXAxis_SelectedValueChanged(object? sender, EventArgs e)
        {
            HandleAxisSelectionChanged(isXAxis: true);
        }

        /// <summary>
        /// Y 轴选择改变事件：更新通道标识和单位列表
        /// </summary>
        private void CmbYAxis_SelectedValueChanged(object? sender, EventArgs e)
        {
            HandleAxisSelectionChanged(isXAxis: false);
        }

        /// <summary>
        /// 统一处理 X/Y 轴选择改变：
        /// 更新通道标识（_xChan/_yChan）与单位列表，并触发默认值更新。
        /// </summary>
        private void HandleAxisSelectionChanged(bool isXAxis)
        {
            // Returns at once while SuppressAxisEvents is running, which covers every combo
            // rebuild in this file.
            if (_updatingAxisSelection)
            {
                return;
            }

            ComboBox axisCombo = isXAxis ? cboX : cboY;
            ComboBox unitCombo = isXAxis ? cboXUnit : cboYUnit;

            // The ID update and the unit rebuild run suppressed, so any axis events they raise are
            // ignored.
            SuppressAxisEvents(() =>
            {
                string axisName = axisCombo.Text?.Trim() ?? string.Empty;
                // If the text resolves to no channel, the old _xChan or _yChan is kept, but the
                // unit list is still rebuilt from the text.
                if (!string.IsNullOrWhiteSpace(axisName) && TryResolveChannelId(axisName, out int channelId))
                {
                    if (isXAxis)
                    {
                        _xChan = channelId;
                    }
                    else
                    {
                        _yChan = channelId;
                    }
                }

                RefreshAxisUnits(axisCombo, unitCombo, isXAxis);
            });

            // Runs outside suppression and after the units are rebuilt, so the defaults update
            // sees the new unit selection.
            if (TryGetAxisSelection(out string xAxisName, out string xUnitText, out string yAxisName, out string yUnitText))
            {
                UpdateAxisChannelsAndDefaults(xAxisName, xUnitText, yAxisName, yUnitText);
            }

            // 切轴后清空循环曲线分析,避免旧分析跟新曲线对不上
            ClearCyclicCurveAnalysis();
        }

        /// <summary>
        /// 按当前轴选择重新填充单位下拉：优先使用 CurveLayout 中该轴出现过的单位并选中第一项，
        /// 否则按通道单位类别填充。
        /// </summary>
        private void RefreshAxisUnits(ComboBox axisCombo, ComboBox unitCombo, bool isXAxis)
        {
            // An empty axis name leaves the unit combo with no items and no text.
            string axisName = axisCombo.Text?.Trim() ?? string.Empty;
            if (string.IsNullOrEmpty(axisName))
            {
                unitCombo.Items.Clear();
                unitCombo.Text = string.Empty;
                return;
            }

            List<string> layoutUnits = CollectUnitsForAxis(axisName, isXAxis);
            // Layout units replace the whole list. No unit-class list is merged in, and the first
            // layout unit is selected.
            if (layoutUnits.Count > 0)
            {
                unitCombo.Items.Clear();
                foreach (string units in layoutUnits)
                {
                    unitCombo.Items.Add(units);
                }

                if (unitCombo.SelectedIndex < 0 && unitCombo.Items.Count > 0)
                {
                    unitCombo.SelectedIndex = 0;
                }

                return;
            }

            // The value passed to AddUnit is ResolveChannelIdFromLayout's result when it has one,
            // otherwise the ID resolved from the name. When both give 0, the combo is left with a
            // single blank item, selected.
            int? layoutUnitClass = ResolveChannelIdFromLayout(axisName, string.Empty, isXAxis);
            int unitClass = layoutUnitClass ?? (TryResolveChannelId(axisName, out int axisId) ? axisId : 0);
            if (unitClass != 0)
            {
                AddUnit(unitCombo, unitClass);
                return;
            }

            unitCombo.Items.Clear();
            unitCombo.Items.Add(string.Empty);
            unitCombo.SelectedIndex = 0;
        }

        /// <summary>收集 CurveLayout 中该轴名对应的所有单位（去重），供下拉有选项。</summary>
        private List<string> CollectUnitsForAxis(string axisName, bool isXAxis)
        {
            // Units keep layout row order and the first spelling of each. Names are matched
            // case-insensitively against the X columns or the Y columns, depending on the axis.
            var units = new List<string>();
            if (_extraction?.CurveLayout == null || string.IsNullOrWhiteSpace(axisName))
            {
                return units;
            }

            var seenUnits = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (CurveItem row in _extraction.CurveLayout)
            {
                string rowName = isXAxis ? row.XName : row.YName;
                string rowUnit = isXAxis ? row.XUnit : row.YUnit;
                if (!string.IsNullOrWhiteSpace(rowName)
                    && string.Equals(rowName, axisName, StringComparison.OrdinalIgnoreCase)
                    && !string.IsNullOrWhiteSpace(rowUnit) && seenUnits.Add(rowUnit))
                {
                    units.Add(rowUnit);
                }
            }
            return units;
        }

        /// <summary>
        /// Sets _updatingAxisSelection while action runs and then restores the earlier value rather
        /// than false. Nested calls therefore keep events suppressed until the outermost call ends.
        /// The finally block restores the flag even if action throws.
        /// </summary>
        private void SuppressAxisEvents(Action action)
        {
            if (action == null)
            {
                return;
            }

            bool previous = _updatingAxisSelection;
            _updatingAxisSelection = true;
            try
            {
                action();
            }
            finally
            {
                _updatingAxisSelection = previous;
            }
        }

        /// <summary>
        /// Columns are defined by hand with AutoGenerateColumns off, so only the DisplayName and
        /// Input properties of the bound items are shown, in that order. Headers are localized at
        /// bind time. Rows the user adds or deletes act on the bound BindingSource.
        /// </summary>
        private void BindTable(DataGridView grid, BindingSource binding)
        {
            grid.AutoGenerateColumns = false;
            grid.AllowUserToAddRows = true;
            grid.AllowUserToDeleteRows = true;
            grid.DataSource = binding;
            grid.Columns.Clear();

            string fieldHeader = CallaRio.Localization.LocalizationProvider.T("FixFileColumnField");
            string valueHeader = CallaRio.Localization.LocalizationProvider.T("FixFileColumnValue");
            grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "DisplayName", HeaderText = fieldHeader, AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });
            grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Input", HeaderText = valueHeader, AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });
        }

        /// <summary>
        /// Re-reads the localized headers for the first two columns, which BindTable creates as
        /// field and value in that order. With fewer than two columns it does nothing.
        /// </summary>
        private void ApplyFixFileColumnHeaders()
        {
            if (dgvFixfile?.Columns == null || dgvFixfile.Columns.Count < 2)
            {
                return;
            }

            dgvFixfile.Columns[0].HeaderText = CallaRio.Localization.LocalizationProvider.T("FixFileColumnField");
            dgvFixfile.Columns[1].HeaderText = CallaRio.Localization.LocalizationProvider.T("FixFileColumnValue");
        }

        private void AddField()
        {
        }

        private void RemoveField()
        {
            // Removes the item at the binding's current position. With no current item, such as an
            // empty list, nothing happens.
            if (_binding.Current != null)
            {
                _binding.RemoveCurrent();
            }
        }

        /// <summary>
        /// 弹出文件选择框，选择 Logo 图片后保存到程序目录并刷新预览。
        /// </summary>
        private void PromptChangeLogo()
        {
            using var dlg = new OpenFileDialog
            {
                Title = "选择报表页眉 Logo",
                Filter = "图片文件|*.png;*.jpg;*.jpeg;*.bmp"
            };
            if (dlg.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            try
            {
                // The file is saved before anything on the form changes. If saving or loading
                // throws, the old image, path and flags stay as they were and the error is shown.
                string savedPath = LogoStorage.SaveFromFile(dlg.FileName);
                // 释放旧图并加载新图
                Image? newImg = LogoStorage.LoadForDisplay();
                // A null load keeps the old picture on screen but still records the saved path and
                // turns the logo on.
                if (newImg != null)
                {
                    // The old image is disposed only after the picture box holds the new one, so
                    // the box never points at a disposed image.
                    Image? oldImg = headerLogoPictureBox.Image;
                    headerLogoPictureBox.Image = newImg;
                    oldImg?.Dispose();
                }

                // The form's fields and the report view model are both updated before
                // RefreshPreview, so the preview is drawn with the new logo.
                _logoPath = savedPath;
                _logoVisible = true;
                _reportViewModel.LogoPath = savedPath;
                _reportViewModel.LogoVisible = true;
                RefreshPreview(false);
            }
            catch (Exception ex)
            {
                ShowError("ErrorLogoUpdate", ex.Message);
            }
        }
    }
}
