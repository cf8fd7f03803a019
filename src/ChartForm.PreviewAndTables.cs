/*
 * Turns the loaded sample table into the detail and summary tables shown in the sample and summary
 * grids, slices both into column groups as report table sections, and drives the print preview
 * built from them. BindSampleTable is the entry point: it filters and orders parameter columns,
 * copies the rows into a new DataTable, then calls UpdateDetailTableSections and
 * UpdateSummaryTable before RefreshPreview rebuilds the ReportPrintDocument. Detail and summary
 * slicing share BuildDetailColumnGroups, which makes either fixed-size groups or balanced groups.
 * The page and zoom handlers only change StartPage, Zoom and AutoZoom on the preview control.
 */
using AntdUI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using CallaRio.Controls.Tables;
using static CallaRio.Features.Charting.SampleTableBuilder;
using CallaRio.Features.Charting.SectionWorkbench;
using CallaRio.Models;
using CallaRio.Models.SectionWorkbench;
using CallaRio.Printing;

namespace CallaRio
{
    public partial class ChartForm : AntdUI.Window, IDetailTableTransferProvider, ISummaryTableSelectionProvider
    {
        /// <summary>
        /// 刷新页面预览,force: 强制刷新
        /// </summary>
        private void RefreshPreview(bool force = false)
        {
            // These two early returns record nothing, unlike the section editor case below, so a
            // refresh skipped during startup or a language refresh must be triggered again by the
            // caller.
            if (_startupLoading)
            {
                return;
            }

            if (_refreshingLanguage)
            {
                return;
            }

            // While a section editor session is open (depth above zero), a non-forced refresh only
            // sets _previewRefreshDeferredDuringEditor so the skipped refresh is remembered;
            // passing force bypasses this and rebuilds at once.
            if (!force && _sectionEditorSessionDepth > 0)
            {
                _previewRefreshDeferredDuringEditor = true;
                return;
            }

            // Without an open database whose file still exists, the old document is disposed and
            // cleared, but the preview control's Document is not reassigned on this path.
            if (_db == null || string.IsNullOrWhiteSpace(_dbPath) || !File.Exists(_dbPath))
            {
                _previewDocument?.Dispose();
                _previewDocument = null;
                return;
            }

            // Any exception while building or assigning the document is swallowed, so a failed
            // refresh never reaches the caller.
            try
            {
                // The previous document is disposed before the replacement is built, so the two
                // never exist together.
                _previewDocument?.Dispose();
                _previewDocument = CreatePreviewDocument();
                if (_previewControl != null)
                {
                    _previewControl.Document = _previewDocument;
                    // In manual zoom mode StartPage is written back clamped to at least zero,
                    // keeping the current page position across the document swap.
                    if (!_previewControl.AutoZoom)
                    {
                        _previewControl.StartPage = Math.Max(0, _previewControl.StartPage);
                    }
                    // This only acts once, while _initialPreviewAutoZoomPending is still set;
                    // later refreshes keep whatever zoom the user chose.
                    QueueInitialPreviewAutoZoom();
                }
            }
            catch
            {
            }
        }

        private ReportPrintDocument CreatePreviewDocument()
        {
            // The view model's detail sections are re-sliced first, so the report model is built
            // from sections that use the current _printOptions column count.
            if (_reportDetailTable != null)
            {
                UpdateDetailTableSections(_reportDetailTable);
            }

            // PreviewPrintController renders pages for on-screen preview rather than to a printer;
            // the highlighted section type is passed only while the highlight toggle is checked.
            return new ReportPrintDocument(BuildReportModel(), ResolveEffectivePrintOptions())
            {
                PrintController = new PreviewPrintController(),
                HighlightedSectionType = btnNodeHighlight.Checked ? _highlightedWorkbenchSectionType : null
            };
        }

        private void BtnNodeHighlight_CheckedChanged(object sender, EventArgs e)
        {
            // Any pending tick of the selection preview timer is cancelled before the highlight is
            // recomputed from the selected tree node.
            _selectionPreviewTimer.Stop();
            var requestedHighlight = btnNodeHighlight.Checked
                ? ResolveWorkbenchPreviewType(sectionTreeEditor?.SelectedNode)
                : null;
            // The requested type is compared with the type on the current document, not with the
            // stored field, so the preview is rebuilt only when the rendered highlight would
            // change; turning the toggle off when the document already has null does nothing.
            var shouldRefresh = !Nullable.Equals(_previewDocument?.HighlightedSectionType, requestedHighlight);
            _highlightedWorkbenchSectionType = requestedHighlight;
            if (shouldRefresh)
            {
                RefreshPreview();
            }
        }

        private void BtnPrevPage_Click(object sender, EventArgs e)
        {
            GoToPage(-1);
        }

        private void BtnNextPage_Click(object sender, EventArgs e)
        {
            GoToPage(1);
        }

        private void BtnZoomOut_Click(object sender, EventArgs e)
        {
            AdjustZoom(0.9);
        }

        private void BtnZoomIn_Click(object sender, EventArgs e)
        {
            AdjustZoom(1.1);
        }

        private void BtnZoomReset_Click(object sender, EventArgs e)
        {
            ResetZoom();
        }

        private void btnZoomAuto_Click(object sender, EventArgs e)
        {
            FitToWindow();
        }

        private void GoToPage(int delta)
        {
            if (_previewControl?.Document == null)
            {
                return;
            }

            int current = _previewControl.StartPage;
            // Only the lower bound is enforced here: going back from page 0 stays on 0.
            int target = current + delta;
            if (target < 0)
            {
                target = 0;
            }

            _previewControl.StartPage = target;
        }

        private void AdjustZoom(double factor)
        {
            if (_previewControl == null)
            {
                return;
            }

            // AutoZoom is switched off first so the explicit Zoom value takes effect. The new zoom
            // is the current zoom times the factor, clamped to 0.1..4.0; for example 3.8 × 1.1 =
            // 4.18 becomes 4.0, and repeated 0.9 steps stop at 0.1.
            _previewControl.AutoZoom = false;
            double newZoom = _previewControl.Zoom * factor;
            if (newZoom < 0.1) newZoom = 0.1;
            if (newZoom > 4.0) newZoom = 4.0;
            _previewControl.Zoom = newZoom;
        }

        private void ResetZoom()
        {
            if (_previewControl == null)
            {
                return;
            }

            // Resets to 100% and leaves auto zoom off, so the page no longer follows the window
            // size.
            _previewControl.AutoZoom = false;
            _previewControl.Zoom = 1.0;
        }

        private void FitToWindow()
        {
            if (_previewControl?.Document == null)
            {
                return;
            }

            // Requires a document; with none the auto zoom setting is left unchanged.
            _previewControl.AutoZoom = true;
        }

        private void QueueInitialPreviewAutoZoom()
        {
            if (!_initialPreviewAutoZoomPending)
            {
                return;
            }

            // If the handle is not yet created the flag stays set, so a later refresh retries;
            // BeginInvoke needs a window handle.
            if (_previewControl?.Document == null || !IsHandleCreated || IsDisposed)
            {
                return;
            }

            // The flag is cleared before posting so repeated refreshes queue only one fit;
            // BeginInvoke runs FitToWindow after the current message has been processed.
            _initialPreviewAutoZoomPending = false;
            BeginInvoke(FitToWindow);
        }

        private void ResetSummarySections(bool includePlaceholder)
        {
            // Clears the summary grid and table; includePlaceholder true leaves one empty section
            // titled SummarySectionTitle, false leaves no summary sections.
            summaryGrid?.Columns.Clear();
            if (summaryGrid != null)
            {
                summaryGrid.DataSource = null;
            }
            _reportSummaryTable = null;

            if (includePlaceholder)
            {
                _reportViewModel.SetSummarySections(new[]
                {
                    new TableSection(
                        SummarySectionTitle,
                        Array.Empty<TableColumn>(),
                        Array.Empty<TableRow>())
                });
            }
            else
            {
                _reportViewModel.SetSummarySections(Array.Empty<TableSection>());
            }
        }

        internal void BindSampleTable()
        {
            sampleGrid.Columns.Clear();
            // With no sample data, the detail view model gets one empty placeholder section and
            // the summary placeholder follows _showSummaryStats.
            if (_sampleTable == null || _sampleTable.Columns.Count == 0)
            {
                sampleGrid.DataSource = null;
                _reportDetailTable = null;
                _reportSummaryTable = null;
                _reportViewModel.DetailTables.Clear();
                _reportViewModel.DetailTables.Add(new TableSection(
                    DetailSectionTitle,
                    Array.Empty<TableColumn>(),
                    Array.Empty<TableRow>()));
                ResetSummarySections(_showSummaryStats);
                RefreshPreview();
                return;
            }

            ApplySampleColors();

            var descriptors = GetParameterDescriptors();
            // Without parameter descriptors the raw sample table is bound unchanged as the detail
            // table and no statistics are computed.
            if (descriptors.Count == 0)
            {
                sampleGrid.DataSource = _sampleTable;
                _reportDetailTable = _sampleTable;
                _reportSummaryTable = null;
                UpdateDetailTableSections(_sampleTable);
                ResetSummarySections(_showSummaryStats);
                RefreshPreview();
                return;
            }

            _parameterDescriptors = descriptors;
            // On the first bind only, the saved selection in _config wins; otherwise the
            // descriptors flagged as initially selected are used.
            if (_selectedParameters == null)
            {
                var preferredFields = _config?.SelectedParameters != null && _config.SelectedParameters.Count > 0
                    ? _config.SelectedParameters
                    : descriptors.Where(d => d.IsInitiallySelected).Select(d => d.Field);
                UpdateSelectedParameterList(descriptors, preferredFields);
            }

            // Selected fields no longer among the descriptors are dropped; if nothing remains, the
            // first descriptor is selected so the selection is never empty.
            _selectedParameters.IntersectWith(descriptors.Select(d => d.Field));
            if (_selectedParameters.Count == 0 && descriptors.Count > 0)
            {
                _selectedParameters.Add(descriptors[0].Field);
            }


            // 绑定表1 明细数据
            EnsureSelectionOrder(descriptors);
            UpdateSelectedParameterList(descriptors, null);
            var orderMap = BuildParameterOrderLookup();

            // Each descriptor keeps its original index so fields missing from the order map sort
            // after every mapped field in descriptor order. Example: map {B:0, A:1} and
            // descriptors A, B, C at 0, 1, 2 give keys A=1, B=0, C=2+2=4, so the order is B, A, C.
            var indexedDetailFields = descriptors
                .Select((descriptor, index) => new { descriptor, index })
                .ToList();
            // An empty key set means no workbench filter; otherwise a descriptor passes if either
            // its field or its title matches a workbench detail child.
            var workbenchDetailKeys = GetWorkbenchChildFieldNames(SectionNodeType.DetailTable);

            var orderedDescriptors = indexedDetailFields
                .Where(x => _selectedParameters.Contains(x.descriptor.Field))
                .Where(x => workbenchDetailKeys.Count == 0 ||
                            MatchesWorkbenchToken(x.descriptor.Field, workbenchDetailKeys) ||
                            MatchesWorkbenchToken(x.descriptor.Title, workbenchDetailKeys))
                .OrderBy(x => orderMap.TryGetValue(x.descriptor.Field, out var order) ? order : orderMap.Count + x.index)
                .Select(x => x.descriptor)
                .ToList();

            // When selection and workbench filtering leave nothing,
            // UpdateDetailTableSections(null) produces a single empty detail section.
            if (orderedDescriptors.Count == 0)
            {
                sampleGrid.DataSource = null;
                _reportDetailTable = null;
                _reportSummaryTable = null;
                UpdateDetailTableSections(null);
                ResetSummarySections(_showSummaryStats);
                RefreshPreview();
                return;
            }

            // The new table holds only the color, specimen and chosen parameter columns, in the
            // sorted order; parameter columns are typed object so values of any type copy across.
            var dt = new System.Data.DataTable();
            dt.Columns.Add(ColumnColor, typeof(Color)).Caption = TranslateColumnCaption(ColumnColor);
            dt.Columns.Add(ColumnSpecimen, typeof(string)).Caption = TranslateColumnCaption(ColumnSpecimen);

            foreach (var descriptor in orderedDescriptors)
            {
                dt.Columns.Add(descriptor.Field, typeof(object)).Caption = FormatDescriptorHeader(descriptor);
            }

            // Every source row must contain the color and specimen columns and each chosen field,
            // or the DataRow indexer throws.
            foreach (DataRow sourceRow in _sampleTable.Rows)
            {
                var newRow = dt.NewRow();
                newRow[ColumnColor] = sourceRow[ColumnColor];
                newRow[ColumnSpecimen] = sourceRow[ColumnSpecimen];
                foreach (var descriptor in orderedDescriptors)
                {
                    newRow[descriptor.Field] = sourceRow[descriptor.Field];
                }
                dt.Rows.Add(newRow);
            }

            var colColor = new TemplateColumn(ColumnColor, TranslateColumnCaption(ColumnColor))
                .SetMinWidth("50")
                .SetAlign(ColumnAlign.Center)
                .SetFixed(true);
            // The record may arrive as a DataRowView or a DataRow; a missing column, a non-Color
            // value or Color.Empty all render the fallback ColorDotCell built from Color.Empty and
            // true.
            colColor.Render = (value, record, index) =>
            {
                DataRow row = (record as DataRowView)?.Row ?? (record as DataRow);
                if (row != null && row.Table.Columns.Contains(ColumnColor))
                {
                    object cell = row[ColumnColor];
                    if (cell is Color sampleColor && sampleColor != Color.Empty)
                    {
                        return new ColorDotCell(sampleColor, false, 14);
                    }
                }

                return new ColorDotCell(Color.Empty, true, 14);
            };
            // Color and specimen are fixed columns, so they stay in view when the parameter
            // columns scroll.
            sampleGrid.Columns.Add(colColor);
            sampleGrid.Columns.Add(new Column(ColumnSpecimen, TranslateColumnCaption(ColumnSpecimen))
                .SetMinWidth("20")
                .SetEllipsis(true)
                .SetAlign(ColumnAlign.Center)
                .SetFixed(true));
            foreach (var descriptor in orderedDescriptors)
            {
                var header = FormatDescriptorHeader(descriptor);
                sampleGrid.Columns.Add(new Column(descriptor.Field, header)
                    .SetAlign(ColumnAlign.Center)
                    .SetEllipsis(true)
                    .SetMinWidth("50"));
            }
            sampleGrid.DataSource = dt;
            _reportDetailTable = dt;
            UpdateDetailTableSections(dt);

            // A copy of the ordered descriptors is kept in _lastSummaryDescriptors; the summary is
            // then built from the same filtered set as the detail table.
            _lastSummaryDescriptors = new List<ParameterDescriptor>(orderedDescriptors);
            UpdateSummaryTable(dt, orderedDescriptors);
            SyncWorkbenchContainerDataFromState();
            RefreshPreview();
        }

        private void EnsureSelectionOrder(IEnumerable<ParameterDescriptor> descriptors)
        {
            // With no selection the stored order is simply emptied.
            if (_selectedParameters == null)
            {
                _selectedParameterOrder.Clear();
                return;
            }

            var availableSet = new HashSet<string>(descriptors.Select(d => d.Field), ParameterComparer);
            var normalized = NormalizeParameterOrder(_selectedParameterOrder);
            var updatedOrder = new List<string>();

            // Fields from the stored order come first, kept only if still available, still
            // selected and not already added (compared with ParameterComparer). Selected fields
            // not yet present are then appended in the set's enumeration order. Example: order C,
            // A with selection {A, B, C} gives C, A, B.
            foreach (var field in normalized)
            {
                if (availableSet.Contains(field) &&
                    _selectedParameters.Contains(field) &&
                    !updatedOrder.Any(f => ParameterComparer.Equals(f, field)))
                {
                    updatedOrder.Add(field);
                }
            }

            foreach (var field in _selectedParameters)
            {
                if (availableSet.Contains(field) && !updatedOrder.Any(f => ParameterComparer.Equals(f, field)))
                {
                    updatedOrder.Add(field);
                }
            }

            _selectedParameterOrder = updatedOrder;
        }

        private Dictionary<string, int> BuildParameterOrderLookup()
        {
            var orderMap = new Dictionary<string, int>(ParameterComparer);
            // The first occurrence of a field wins; blank entries are skipped but still use up
            // their index, so positions may have gaps.
            for (int index = 0; index < _selectedParameterOrder.Count; index++)
            {
                var field = _selectedParameterOrder[index];
                if (!string.IsNullOrWhiteSpace(field) && !orderMap.ContainsKey(field))
                {
                    orderMap[field] = index;
                }
            }
            return orderMap;
        }

        /// <summary>
        /// Any other display mode shows the name alone, and SymbolWithUnit with a blank unit shows
        /// the symbol alone.
        /// </summary>
        private string BuildHeaderText(string name, string symbol, string unit)
        {
            // With SymbolWithUnit, the unit goes on a second line. With TitleWithSymbol, symbol and
            // unit are joined by "+", so "Force", "F", "N" gives "Force\nF+N". With no unit,
            // TitleWithSymbol shows the name alone.
            return _headerDisplayMode switch
            {
                HeaderDisplayMode.SymbolWithUnit => string.IsNullOrWhiteSpace(unit) ? symbol : $"{symbol}\n{unit}",
                HeaderDisplayMode.TitleWithSymbol => string.IsNullOrWhiteSpace(unit) ? name : $"{name}\n{symbol}+{unit}",
                _ => name
            };
        }

        private void UpdateDetailTableSections(System.Data.DataTable source)
        {
            // Columns per section come from _printOptions, defaulting to 4 and never below 1.
            var sections = SliceDetailSections(
                source,
                DetailSectionTitle,
                Math.Max(1, _printOptions?.DetailColumnsPerSection ?? 4));

            _reportViewModel.DetailTables.Clear();
            foreach (var section in sections)
            {
                _reportViewModel.DetailTables.Add(section);
            }

            // The detail list always ends up with at least one entry, even an empty one, after
            // being replaced.
            if (_reportViewModel.DetailTables.Count == 0)
            {
                _reportViewModel.DetailTables.Add(new TableSection(
                    DetailSectionTitle,
                    Array.Empty<TableColumn>(),
                    Array.Empty<TableRow>()));
            }
        }

        /// <summary>
        /// The color and specimen columns count as ordinary columns here, so they fall in the first
        /// group. Example: 2 fixed plus 5 parameter columns at 4 per section give groups 4 and 3:
        /// Color, Specimen, P1, P2, then P3, P4, P5. Only the first section carries the title, and
        /// a section is flagged as having a color column only if it contains ColumnColor.
        /// </summary>
        private IEnumerable<TableSection> SliceDetailSections(DataTable source, string title, int columnsPerSection)
        {
            if (source == null || source.Columns.Count == 0)
            {
                yield return new TableSection(title, Array.Empty<TableColumn>(), Array.Empty<TableRow>());
                yield break;
            }

            columnsPerSection = Math.Max(1, columnsPerSection);
            var orderedColumns = source.Columns.Cast<DataColumn>().ToList();
            var groupSizes = BuildDetailColumnGroups(orderedColumns.Count, columnsPerSection);

            var offset = 0;
            for (var index = 0; index < groupSizes.Count; index++)
            {
                var groupSize = groupSizes[index];
                if (groupSize <= 0 || offset >= orderedColumns.Count)
                {
                    continue;
                }

                var columnsForSection = orderedColumns.Skip(offset).Take(groupSize).ToList();
                offset += columnsForSection.Count;
                if (columnsForSection.Count == 0)
                {
                    continue;
                }
                var hasColorColumn = columnsForSection.Any(c => string.Equals(c.ColumnName, ColumnColor, StringComparison.OrdinalIgnoreCase));
                var sectionTitle = index == 0 ? title : string.Empty;
                yield return CreateTableSection(source, sectionTitle, hasColorColumn, columnsForSection);
            }
        }

        private IReadOnlyList<int> BuildDetailColumnGroups(int totalColumns, int columnsPerSection)
        {
            if (totalColumns <= 0)
            {
                return Array.Empty<int>();
            }

            // In auto mode the per-section value, capped at 8, is the largest group size, and
            // columns are spread evenly with the first remainder groups one column larger.
            // Example: 10 columns at 4 give 3 groups of base 3 with remainder 1, so 4, 3, 3; fixed
            // mode instead gives 4, 4, 2.
            if (_printOptions?.AutoDetailColumns == true)
            {
                var maxGroups = Math.Min(Math.Max(columnsPerSection, 1), 8);
                var groupCount = Math.Max(1, (int)Math.Ceiling(totalColumns / (double)maxGroups));
                var baseSize = totalColumns / groupCount;
                var remainder = totalColumns % groupCount;
                var assignments = new List<int>(groupCount);
                for (var section = 0; section < groupCount; section++)
                {
                    var size = baseSize + (section < remainder ? 1 : 0);
                    assignments.Add(size);
                }
                return assignments;
            }

            // Fixed mode fills each group up to the per-section limit and puts the leftover
            // columns in the last group.
            var groups = new List<int>();
            var remaining = totalColumns;
            while (remaining > 0)
            {
                var size = Math.Min(columnsPerSection, remaining);
                groups.Add(size);
                remaining -= size;
            }
            return groups;
        }

        private IEnumerable<TableSection> SliceSummarySections(DataTable source, string labelColumnName, string title, int columnsPerSection)
        {
            if (source == null || source.Columns.Count == 0)
            {
                yield break;
            }

            // If the named label column is missing, the first column is used as the label.
            var labelColumn = source.Columns.Contains(labelColumnName)
                ? source.Columns[labelColumnName]
                : source.Columns[0];

            var dataColumns = source.Columns.Cast<DataColumn>()
                .Where(c => !ReferenceEquals(c, labelColumn))
                .ToList();

            // A table with only the label column yields one section holding just that column.
            if (dataColumns.Count == 0)
            {
                var labelOnlySections = new List<DataColumn> { labelColumn };
                yield return CreateTableSection(source, title, treatColorColumn: false, columnSubset: labelOnlySections);
                yield break;
            }

            columnsPerSection = Math.Max(1, columnsPerSection);
            var groupSizes = BuildDetailColumnGroups(dataColumns.Count, columnsPerSection);
            if (groupSizes.Count == 0)
            {
                groupSizes = new List<int> { dataColumns.Count };
            }

            var offset = 0;
            for (var index = 0; index < groupSizes.Count; index++)
            {
                var groupSize = groupSizes[index];
                if (groupSize <= 0)
                {
                    continue;
                }

                // The label column is repeated at the start of every section, so each section has
                // groupSize + 1 columns; group sizes are computed from the data columns only.
                var columnsForSection = new List<DataColumn> { labelColumn };
                columnsForSection.AddRange(dataColumns.Skip(offset).Take(groupSize));
                offset += groupSize;

                var sectionTitle = index == 0 ? title : string.Empty;
                yield return CreateTableSection(source, sectionTitle, treatColorColumn: false, columnSubset: columnsForSection);
            }
        }

        private IEnumerable<(string key, string title, string column)> GetActiveStatDefinitions()
        {
            // With no definitions nothing is returned; with no custom selection, or an empty one,
            // every definition is returned. Otherwise only definitions whose first item is among
            // the selected keys are kept.
            if (_statDefinitions == null || _statDefinitions.Length == 0)
            {
                yield break;
            }

            if (!_hasCustomStatSelection || _selectedStatKeys.Count == 0)
            {
                foreach (var stat in _statDefinitions)
                {
                    yield return stat;
                }
                yield break;
            }

            foreach (var stat in _statDefinitions)
            {
                if (_selectedStatKeys.Contains(stat.Item1))
                {
                    yield return stat;
                }
            }
        }

        /// <summary>
        /// 更新统计表
        /// </summary>
        private void UpdateSummaryTable(System.Data.DataTable detailTable, List<ParameterDescriptor> descriptors)
        {
            // With statistics turned off there is no summary section at all, not even a
            // placeholder.
            if (!_showSummaryStats)
            {
                ResetSummarySections(false);
                return;
            }

            summaryGrid.Columns.Clear();
            var numericDescriptors = descriptors.Where(IsNumericDescriptor).ToList();
            // Only numeric descriptors get summary columns; no detail rows or no numeric
            // descriptor leaves the empty placeholder section.
            if (detailTable.Rows.Count == 0 || numericDescriptors.Count == 0)
            {
                ResetSummarySections(true);
                return;
            }

            // Each key is looked up in the per-parameter dictionary from ComputeStatistics, and
            // each title becomes that row's label.
            List<(string key, string title)> statistics = new()
            {
                ("Count", "n"),
                ("Mean", "x̄"),
                ("Min", "m"),
                ("Max", "M"),
                ("MeanAbsDev", "MAD"),
                ("StdDev", "s"),
                ("CoeffVar", "CV"),
                ("MaxNormRes", "MNR")
            };

            // Here a custom selection that matches no key leaves only the placeholder, unlike
            // GetActiveStatDefinitions, which falls back to every definition.
            if (_hasCustomStatSelection)
            {
                statistics = statistics.Where(stat => _selectedStatKeys.Contains(stat.key)).ToList();
                if (statistics.Count == 0)
                {
                    ResetSummarySections(true);
                    return;
                }
            }

            var summaryTable = new System.Data.DataTable();
            summaryTable.Columns.Add(ColumnResultField, typeof(string)).Caption = TranslateColumnCaption(ColumnResultField);
            foreach (var descriptor in numericDescriptors)
            {
                summaryTable.Columns.Add(descriptor.Field, typeof(double)).Caption = FormatDescriptorHeader(descriptor);
            }

            var statsByParameter = new Dictionary<string, Dictionary<string, double?>>();

            foreach (var descriptor in numericDescriptors)
            {
                var values = new List<double>();
                foreach (DataRow row in detailTable.Rows)
                {
                    // Null and DBNull cells are skipped, doubles are taken as they are, and
                    // anything else is parsed from its ToString text with the current culture;
                    // text that fails to parse is skipped.
                    var raw = row[descriptor.Field];
                    if (raw == null || raw == DBNull.Value)
                    {
                        continue;
                    }

                    if (raw is double dRaw)
                    {
                        values.Add(dRaw);
                    }
                    else if (double.TryParse(raw.ToString(), out var parsed))
                    {
                        values.Add(parsed);
                    }
                }

                statsByParameter[descriptor.Field] = ComputeStatistics(values);
            }

            foreach (var stat in statistics)
            {
                var row = summaryTable.NewRow();
                row[ColumnResultField] = stat.title;

                foreach (var descriptor in numericDescriptors)
                {
                    var field = descriptor.Field;
                    // Values are rounded to 2 decimals away from zero, so 3.14159 becomes 3.14 and
                    // -0.125 becomes -0.13; a statistic missing for a parameter, or null, is
                    // stored as DBNull.
                    if (statsByParameter[field].TryGetValue(stat.key, out var value) && value.HasValue)
                    {
                        row[field] = Math.Round(value.Value, 2, MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        row[field] = DBNull.Value;
                    }
                }

                summaryTable.Rows.Add(row);
            }

            summaryGrid.Columns.Add(new Column(ColumnResultField, TranslateColumnCaption(ColumnResultField))
                .SetMinWidth("30")
                .SetEllipsis(true)
                .SetAlign(ColumnAlign.Center)
                .SetFixed(true));
            foreach (var descriptor in numericDescriptors)
            {
                var header = FormatDescriptorHeader(descriptor);
                summaryGrid.Columns.Add(new Column(descriptor.Field, header)
                    .SetAlign(ColumnAlign.Center)
                    .SetEllipsis(true)
                    .SetMinWidth("30"));
            }

            summaryGrid.DataSource = summaryTable;
            _reportSummaryTable = summaryTable;

            // The summary uses the same per-section setting as the detail table, but with the
            // result label column repeated in every section.
            var sections = SliceSummarySections(
                    summaryTable,
                    ColumnResultField,
                    SummarySectionTitle,
                    Math.Max(1, _printOptions?.DetailColumnsPerSection ?? 4))
                .ToList();

            // Ensures at least one summary section, built from the whole table, reaches the view
            // model.
            if (sections.Count == 0)
            {
                sections.Add(CreateTableSection(summaryTable, SummarySectionTitle, treatColorColumn: false, columnSubset: null));
            }

            _reportViewModel.SetSummarySections(sections);
        }
    }
}
