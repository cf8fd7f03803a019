/*
 * Builds the JSON payloads stored on report workbench section nodes from the form's current state:
 * header, page time, info fields, detail parameters, summary statistics and plot axes. It also
 * keeps the detail table's DetailColumn child nodes in step with the selected parameters. The sync
 * and upsert methods compare serialized JSON, or check for existing content, before replacing a
 * node's Data, and they return a flag for whether they wrote anything. The same partial class also
 * opens the software update dialog, runs the silent update check after startup, and loads the
 * printing preferences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using CallaRio.Rendering;
using CallaRio.Features.Charting;
using CallaRio.Features.Charting.SectionWorkbench;
using CallaRio.Localization;
using CallaRio.Models.SectionWorkbench;
using WinForms = System.Windows.Forms;

namespace CallaRio
{
    public partial class ChartForm : AntdUI.Window, IDetailTableTransferProvider, ISummaryTableSelectionProvider
    {

        #region 辅助方法
        /// <summary>
        /// Finds an existing column node for a row and tries four rules in turn: stored
        /// FieldKey/Key/Field text equal to row.Key, then DisplayName equal to row.Label, then
        /// Order equal to row.Order, then Order equal to fallbackIndex. The key and label
        /// comparisons ignore case. A matched node's Id goes into used, so each node is claimed by
        /// at most one row. For example, a row with Key "Temp" takes a child whose FieldKey is
        /// "temp" before any label or order match is tried. It returns null when nothing is left,
        /// and the caller then creates a node.
        /// </summary>
        private static CallaRio.Models.SectionWorkbench.ReportSectionNode? MatchDetailChild(IReadOnlyList<CallaRio.Models.SectionWorkbench.ReportSectionNode> existingChildren, HashSet<string> used, DetailTableTransferRow row, int fallbackIndex)
        {
            if (!string.IsNullOrWhiteSpace(row.Key))
            {
                var byKey = existingChildren.FirstOrDefault(x => !used.Contains(x.Id)
                    && string.Equals(ReadInfoNodeText(x, "FieldKey", "Key", "Field"), row.Key, StringComparison.OrdinalIgnoreCase));
                if (byKey != null)
                {
                    used.Add(byKey.Id);
                    return byKey;
                }
            }
            // The label match is tried only when no unclaimed node matched by key.
            if (!string.IsNullOrWhiteSpace(row.Label))
            {
                var byLabel = existingChildren.FirstOrDefault(x => !used.Contains(x.Id)
                    && string.Equals(x.DisplayName, row.Label, StringComparison.OrdinalIgnoreCase));
                if (byLabel != null)
                {
                    used.Add(byLabel.Id);
                    return byLabel;
                }
            }
            // An order match is reached only when neither the key nor the label found an unclaimed
            // node.
            var byOrder = existingChildren.FirstOrDefault(x => !used.Contains(x.Id) && x.Order == row.Order);
            if (byOrder != null)
            {
                used.Add(byOrder.Id);
                return byOrder;
            }
            // fallbackIndex is the row's position in the rows list, but it is compared against a
            // node's Order, not against its position in existingChildren.
            var firstAvailable = existingChildren.FirstOrDefault(x => !used.Contains(x.Id) && x.Order == fallbackIndex);
            if (firstAvailable != null)
            {
                used.Add(firstAvailable.Id);
                return firstAvailable;
            }
            return null;
        }

        /// <summary>
        /// Writes the selected detail rows into the DetailTable node's Data, then reconciles its
        /// DetailColumn children: one child per row, reusing matched nodes, creating new ones, and
        /// removing old ones that no row claimed. It returns false when there is no document or
        /// detail node. Otherwise it returns true whenever rows or earlier children exist, even if
        /// nothing actually changed.
        /// </summary>
        private bool SyncDetailTableChildrenFromState()
        {
            if (_workbenchDocument?.Sections == null)
            {
                return false;
            }
            var detailNode = GetWorkbenchNode(CallaRio.Models.SectionWorkbench.SectionNodeType.DetailTable);
            if (detailNode == null)
            {
                return false;
            }

            // An explicit parameter order wins; when it is empty, the enumeration order of
            // _selectedParameters is used, and a null set gives no rows.
            var selectedOrder = _selectedParameterOrder.Count == 0 ? (_selectedParameters?.ToList() ?? new List<string>()) : _selectedParameterOrder;
            var rows = BuildDetailRowsFromSelection(selectedOrder);
            // Data is created first so that the indexer assignments below have an object to write
            // into.
            detailNode.Data ??= new JsonObject();
            detailNode.Data["Rows"] = new JsonArray(rows.Select(row => new JsonObject
            {
                ["Key"] = row.Key ?? string.Empty,
                ["Label"] = row.Label ?? string.Empty,
                ["Value"] = row.Value ?? string.Empty,
                ["Order"] = row.Order
            }).ToArray());
            detailNode.Data["SelectedParameters"] = new JsonArray(rows.Select(row => JsonValue.Create(row.Key ?? string.Empty)).ToArray());
            detailNode.Data["SelectedParameterLabels"] = new JsonArray(rows.Select(row => JsonValue.Create(row.Label ?? string.Empty)).ToArray());

            // Snapshot taken before the loop, so children appended inside the loop are never part
            // of the cleanup below.
            var existingChildren = _workbenchDocument.Sections
                .Where(x => string.Equals(x.ParentId, detailNode.Id, StringComparison.OrdinalIgnoreCase) && x.Type == CallaRio.Models.SectionWorkbench.SectionNodeType.DetailColumn)
                .OrderBy(x => x.Order)
                .ToList();
            // Shared with MatchDetailChild across all rows, which stops two rows from binding to
            // the same node; ids compare without regard to case.
            var usedChildren = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                var child = MatchDetailChild(existingChildren, usedChildren, row, i);
                if (child == null)
                {
                    // A fresh node gets a GUID id in "N" format, which is 32 hex digits with no
                    // dashes.
                    child = new CallaRio.Models.SectionWorkbench.ReportSectionNode
                    {
                        Id = Guid.NewGuid().ToString("N"),
                        ParentId = detailNode.Id,
                        Type = CallaRio.Models.SectionWorkbench.SectionNodeType.DetailColumn,
                        Visible = true,
                        TitleVisible = true,
                        EditorKind = CallaRio.Models.SectionWorkbench.SectionEditorKind.Text
                    };
                    _workbenchDocument.Sections.Add(child);
                }

                // Every field is reassigned even on a reused node, so a node matched by label or
                // order is normalized to this row.
                child.ParentId = detailNode.Id;
                child.Type = CallaRio.Models.SectionWorkbench.SectionNodeType.DetailColumn;
                child.Order = row.Order;
                // A blank label falls back to the key as the column's display name.
                child.DisplayName = string.IsNullOrWhiteSpace(row.Label) ? row.Key : row.Label;
                child.Visible = true;
                child.TitleVisible = true;
                child.EditorKind = CallaRio.Models.SectionWorkbench.SectionEditorKind.Text;
                // Data is replaced as a whole, so any other keys a reused node carried are
                // dropped.
                child.Data = new JsonObject
                {
                    ["FieldKey"] = row.Key ?? string.Empty,
                    ["FieldLabel"] = row.Label ?? string.Empty,
                    ["FieldValue"] = row.Value ?? string.Empty
                };
            }

            // 清理本次未匹配的旧列节点
            foreach (var child in existingChildren)
            {
                // The loop walks the snapshot list rather than Sections, so removing from Sections
                // inside it is allowed.
                if (!usedChildren.Contains(child.Id))
                {
                    _workbenchDocument.Sections.Remove(child);
                }
            }

            return rows.Count > 0 || existingChildren.Count > 0;
        }

        /// <summary>
        /// Seeds the SummaryTable node's Data from the selected statistics, but only when the node
        /// has no SummaryItem children and at least one stat key exists. It returns true only when
        /// Data was actually replaced.
        /// </summary>
        private bool SyncSummaryTableChildrenFromState()
        {
            if (_workbenchDocument?.Sections == null)
            {
                return false;
            }
            var summaryNode = GetWorkbenchNode(CallaRio.Models.SectionWorkbench.SectionNodeType.SummaryTable);
            if (summaryNode == null)
            {
                return false;
            }
            // Existing SummaryItem children mean the summary is already described by child nodes,
            // so the state is not written over them.
            if (_workbenchDocument.Sections.Any(node =>
                string.Equals(node.ParentId, summaryNode.Id, StringComparison.OrdinalIgnoreCase)
                && node.Type == CallaRio.Models.SectionWorkbench.SectionNodeType.SummaryItem))
            {
                return false;
            }
            if (GetSummarySectionStatKeys().Count == 0)
            {
                return false;
            }
            var data = BuildSummarySectionData();
            // The comparison is an ordinal match on serialized text, so the same values with a
            // different key order still count as a change.
            var nextData = data.ToJsonString(null);
            if (string.Equals(summaryNode.Data?.ToJsonString(null), nextData, StringComparison.Ordinal))
            {
                return false;
            }
            summaryNode.Data = data;
            return true;
        }

        /// <summary>
        /// Replaces a section node's Data with the given object and returns true only when it
        /// assigned. For any type other than DetailTable, a node that already has non-empty Data
        /// keeps it. A DetailTable node is overwritten whenever the serialized JSON differs.
        /// </summary>
        private bool UpsertWorkbenchSectionData(CallaRio.Models.SectionWorkbench.SectionNodeType type, JsonObject data)
        {
            var node = GetWorkbenchNode(type);
            if (node == null)
            {
                return false;
            }
            if (type != CallaRio.Models.SectionWorkbench.SectionNodeType.DetailTable
                && node.Data != null
                && node.Data.Count > 0)
            {
                return false;
            }
            var nextData = data.ToJsonString(null);
            if (string.Equals(node.Data?.ToJsonString(null), nextData, StringComparison.Ordinal))
            {
                return false;
            }
            node.Data = data;
            return true;
        }

        /// <summary>
        /// Null company name or logo path become empty strings, so every key is always present.
        /// </summary>
        private JsonObject BuildHeaderSectionData()
        {
            var logoPath = _logoPath ?? string.Empty;
            return new JsonObject
            {
                ["CompanyName"] = _reportViewModel.CompanyName ?? string.Empty,
                ["LogoPath"] = logoPath,
                ["LogoVisible"] = _logoVisible
            };
        }

        private JsonObject BuildPageSettingsSectionData()
        {
            // An unset default(DateTime) falls back to the current local time; the "O" format
            // writes a round-trip ISO 8601 string.
            var reportTime = _reportViewModel.ReportTime == default ? DateTime.Now : _reportViewModel.ReportTime;
            return new JsonObject
            {
                ["ReportTime"] = reportTime.ToString("O")
            };
        }

        /// <summary>
        /// Emits one row per entry in _fields, in the same order; Value and FieldInput both hold
        /// the raw input.
        /// </summary>
        private JsonObject BuildInfoSectionData()
        {
            var rows = new JsonArray();
            foreach (var field in _fields)
            {
                var label = BuildInfoFieldLabel(field.Key, field.Input, field.DisplayName);
                rows.Add(new JsonObject
                {
                    ["Key"] = field.Key ?? string.Empty,
                    ["Label"] = label,
                    ["Value"] = field.Input ?? string.Empty,
                    ["FieldInput"] = field.Input ?? string.Empty
                });
            }
            return new JsonObject
            {
                ["Rows"] = rows
            };
        }

        /// <summary>
        /// Builds an info field label from trimmed parts. When both are present the result is
        /// "display: value", for example display "Batch" with input "A7" gives "Batch: A7".
        /// Otherwise it returns whichever part is present. With neither, it uses the catalog's
        /// default InfoField name.
        /// </summary>
        private static string BuildInfoFieldLabel(string fieldId, string inputValue, string? fallbackDisplayName = null, int index = 0)
        {
            var display = (fallbackDisplayName ?? string.Empty).Trim();
            var value = (inputValue ?? string.Empty).Trim();
            if (!string.IsNullOrWhiteSpace(display) && !string.IsNullOrWhiteSpace(value))
            {
                return display + ": " + value;
            }
            if (!string.IsNullOrWhiteSpace(display))
            {
                return display;
            }
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
            if (!string.IsNullOrWhiteSpace(fallbackDisplayName))
            {
                return fallbackDisplayName.Trim();
            }
            // index defaults to 0 and is raised to at least 1; the call in BuildInfoSectionData
            // passes no index, so there it becomes 1.
            return ReportWorkbenchCatalog.GetDefaultDisplayName(CallaRio.Models.SectionWorkbench.SectionNodeType.InfoField, Math.Max(1, index));
        }

        /// <summary>
        /// Produces the same rows as SyncDetailTableChildrenFromState from the same selection rule,
        /// plus AxisItems.
        /// </summary>
        private JsonObject BuildDetailSectionData()
        {
            var selectedOrder = _selectedParameterOrder.Count == 0 ? (_selectedParameters?.ToList() ?? new List<string>()) : _selectedParameterOrder;
            var rows = BuildDetailRowsFromSelection(selectedOrder);
            var selectedParameters = new JsonArray();
            var selectedLabels = new JsonArray();
            var jsonRows = new JsonArray();
            foreach (var row in rows)
            {
                selectedParameters.Add(row.Key ?? string.Empty);
                selectedLabels.Add(row.Label ?? string.Empty);
                jsonRows.Add(new JsonObject
                {
                    ["Key"] = row.Key ?? string.Empty,
                    ["Label"] = row.Label ?? string.Empty,
                    ["Value"] = row.Value ?? string.Empty,
                    ["Order"] = row.Order
                });
            }

            var axisItems = new JsonArray();
            // Channel names are listed in ascending key order, and blank names are skipped.
            foreach (var item in channelNamesById.OrderBy(k => k.Key))
            {
                if (!string.IsNullOrWhiteSpace(item.Value))
                {
                    axisItems.Add(item.Value);
                }
            }

            return new JsonObject
            {
                ["SelectedParameters"] = selectedParameters,
                ["SelectedParameterLabels"] = selectedLabels,
                ["Rows"] = jsonRows,
                ["AxisItems"] = axisItems
            };
        }

        /// <summary>
        /// Enabled carries the summary visibility flag; SelectedStats follows the order from
        /// GetSummarySectionStatKeys.
        /// </summary>
        private JsonObject BuildSummarySectionData()
        {
            var selectedStats = GetSummarySectionStatKeys();
            var selected = new JsonArray();
            foreach (var key in selectedStats)
            {
                selected.Add(key);
            }

            return new JsonObject
            {
                ["Enabled"] = _showSummaryStats,
                ["SelectedStats"] = selected
            };
        }

        /// <summary>
        /// With no stats selected, every definition key is returned in definition order. Otherwise
        /// the order saved in _config.SelectedStats is kept, filtered to selected keys and
        /// de-duplicated ignoring case. Any selected keys it lacks are appended alphabetically. For
        /// example, selected {Max, Avg, Min} with config [Min, Max] gives [Min, Max, Avg].
        /// </summary>
        private List<string> GetSummarySectionStatKeys()
        {
            if (_selectedStatKeys.Count == 0)
            {
                return _statDefinitions.Select(stat => stat.Item1).ToList();
            }

            var selected = new HashSet<string>(_selectedStatKeys, StringComparer.OrdinalIgnoreCase);
            var ordered = (_config?.SelectedStats ?? new List<string>())
                .Where(key => !string.IsNullOrWhiteSpace(key) && selected.Contains(key))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            // When the config already covers every selected key, no appending is needed.
            if (ordered.Count == selected.Count)
            {
                return ordered;
            }

            ordered.AddRange(selected
                .Where(key => !ordered.Contains(key, StringComparer.OrdinalIgnoreCase))
                .OrderBy(key => key, StringComparer.OrdinalIgnoreCase));
            return ordered;
        }

        /// <summary>
        /// Each axis value is the selected item's text, or the combo's Text when nothing is
        /// selected. A missing label control falls back to the built-in default label.
        /// </summary>
        private JsonObject BuildPlotSectionData()
        {
            var xItems = BuildComboItemsArray(cboX);
            var yItems = BuildComboItemsArray(cboY);
            var xUnits = BuildComboItemsArray(cboXUnit);
            var yUnits = BuildComboItemsArray(cboYUnit);
            return new JsonObject
            {
                ["XAxis"] = cboX?.SelectedItem?.ToString() ?? cboX?.Text ?? string.Empty,
                ["YAxis"] = cboY?.SelectedItem?.ToString() ?? cboY?.Text ?? string.Empty,
                ["XAxisUnit"] = cboXUnit?.SelectedItem?.ToString() ?? cboXUnit?.Text ?? string.Empty,
                ["YAxisUnit"] = cboYUnit?.SelectedItem?.ToString() ?? cboYUnit?.Text ?? string.Empty,
                ["XAxisLabel"] = LabelXAxis?.Text ?? "X 轴",
                ["YAxisLabel"] = LabelYAxis?.Text ?? "Y 轴",
                ["XUnitLabel"] = LabelXUnit?.Text ?? "单位",
                ["YUnitLabel"] = LabelYUnit?.Text ?? "单位",
                ["ShowFeatureDots"] = _showFeatureDots,
                ["XItems"] = xItems,
                ["YItems"] = yItems,
                ["XUnits"] = xUnits,
                ["YUnits"] = yUnits
            };
        }

        /// <summary>
        /// Non-plot nodes are ignored. A plot node with no axis configured is filled from the
        /// current combo boxes and labels.
        /// </summary>
        internal void PreparePlotSectionSnapshot(CallaRio.Models.SectionWorkbench.ReportSectionNode node)
        {
            if (node.Type != CallaRio.Models.SectionWorkbench.SectionNodeType.PlotSection)
            {
                return;
            }
            if (HasPlotSectionConfiguration(node.Data))
            {
                // 节点已有坐标轴配置时不再用控件值覆盖。
                return;
            }
            node.Data = BuildPlotSectionData();
        }

        /// <summary>
        /// A node counts as configured when either XAxis or YAxis is non-blank.
        /// </summary>
        private static bool HasPlotSectionConfiguration(JsonObject? data)
        {
            return !string.IsNullOrWhiteSpace(data?["XAxis"]?.ToString())
                || !string.IsNullOrWhiteSpace(data?["YAxis"]?.ToString());
        }

        /// <summary>
        /// Items are converted to text, blanks are dropped, and duplicates differing only by case
        /// keep their first occurrence; a null combo yields an empty array.
        /// </summary>
        private static JsonArray BuildComboItemsArray(WinForms.ComboBox? combo)
        {
            var array = new JsonArray();
            if (combo == null)
            {
                return array;
            }
            foreach (var item in combo.Items.Cast<object>().Select(x => x?.ToString() ?? string.Empty).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                array.Add(item);
            }
            return array;
        }

        private void SoftwareUpdates_Click(object? sender, EventArgs e)
        {
            ShowSoftwareUpdates();
        }

        /// <summary>
        /// Opens the update dialog unless the form is disposed, still loading, or already showing
        /// it. The _updateDialogOpen flag blocks re-entry and is cleared in finally even if the
        /// dialog throws. On OK with an installer, it queues that installer and closes the form.
        /// </summary>
        private void ShowSoftwareUpdates(Infrastructure.Updates.UpdateManifest? available = null)
        {
            if (IsDisposed || _startupLoading || _updateDialogOpen)
            {
                return;
            }
            _updateDialogOpen = true;
            try
            {
                using var dialog = new SoftwareUpdateDialog(_preferencesStore, available);
                if (dialog.ShowDialog(this) == WinForms.DialogResult.OK
                    && dialog.Installer is not null)
                {
                    Infrastructure.Updates.UpdateService.QueueInstaller(dialog.Installer);
                    Close();
                }
            }
            finally
            {
                _updateDialogOpen = false;
            }
        }

        /// <summary>
        /// Runs a single background update check after startup. It stops early when no endpoint is
        /// configured or when the preferences store declines to start an automatic check at the
        /// current UTC time.
        /// </summary>
        private async Task CheckForUpdatesAfterStartupAsync()
        {
            if (!Configuration.UpdateEndpoint.IsConfigured || IsDisposed)
            {
                return;
            }
            try
            {
                if (!_preferencesStore.TryBeginAutomaticCheck(DateTimeOffset.UtcNow))
                {
                    return;
                }
                using var service = new Infrastructure.Updates.UpdateService(
                    Configuration.UpdateEndpoint.ManifestUrl,
                    Configuration.UpdateEndpoint.PublicKeyPem);
                // The form can close while awaiting, so disposal and cancellation are checked
                // again before touching the UI.
                var manifest = await service.CheckAsync(_updateLifetime.Token);
                if (IsDisposed || _updateLifetime.IsCancellationRequested)
                {
                    return;
                }
                var updates = _preferencesStore.ReadUpdates();
                // The dialog is offered only when automatic checks are on, the manifest version is
                // newer than the running one, and it is not the ignored version; both versions are
                // compared after parsing rather than as text.
                if (updates.AutoCheck
                    && Infrastructure.Updates.UpdateService.IsNewer(
                        manifest.Version,
                        Infrastructure.Updates.UpdateService.CurrentVersion)
                    && (string.IsNullOrEmpty(updates.IgnoredVersion)
                        || Infrastructure.Updates.UpdateService.ParseVersion(updates.IgnoredVersion)
                        != Infrastructure.Updates.UpdateService.ParseVersion(manifest.Version)))
                {
                    ShowSoftwareUpdates(manifest);
                }
            }
            catch
            {
                // 启动后的静默检查失败时不打扰用户。
            }
        }

        /// <summary>
        /// Does nothing until startup has begun. It passes the legacy options, or the current
        /// _printOptions when none are given, to the preferences store and keeps the result.
        /// </summary>
        private void ApplyPrintingPreferences(ReportRenderOptions? legacy)
        {
            if (!_startupStarted)
            {
                return;
            }
            try
            {
                _printOptions = _preferencesStore.InitializePrinting(legacy ?? _printOptions);
            }
            catch (Exception ex)
            {
                // Only the first failure shows a warning; later failures stay silent while
                // _preferencesErrorShown remains true.
                if (_preferencesErrorShown)
                {
                    return;
                }
                _preferencesErrorShown = true;
                ShowWarning("ErrorPreferences", ex.Message);
            }
        }

        /// <summary>
        /// Both titles are looked up through the localization provider on every access.
        /// </summary>
        private static string DetailSectionTitle => LocalizationProvider.T("ReportDetailSectionTitle");

        private static string SummarySectionTitle => LocalizationProvider.T("ReportSummarySectionTitle");
        #endregion
    }
}
