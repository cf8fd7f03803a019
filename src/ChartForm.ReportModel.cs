/*
 * Turns the form's sample table and its workbench section tree into report data. Parameter
 * descriptors come from the table's extended properties or, failing that, from its columns, and
 * they feed header text and per-column statistics. BuildReportModel refreshes the view model first
 * and then overlays the workbench layout. The visible top-level children of the Root node set
 * section order and content, and the first visible node of each section type decides whether a
 * section keeps, retitles or blanks its content. Node lookups share one ordering rule, Order and
 * then DisplayName ignoring case, and print options are narrowed by the header, footer and
 * signature nodes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static CallaRio.Features.Charting.SampleTableBuilder;
using CallaRio.Features.Charting.Report;
using CallaRio.Features.Charting.SectionWorkbench;
using CallaRio.Models;
using CallaRio.Models.SectionWorkbench;
using CallaRio.Infrastructure.DbHelper;
using CallaRio.Localization;
using CallaRio.Rendering;

namespace CallaRio
{
    public partial class ChartForm : AntdUI.Window, IDetailTableTransferProvider, ISummaryTableSelectionProvider
    {
        /// <summary>
        /// Tries three sources in priority order: a stored descriptor list, a stored list of string
        /// pairs, then the table's own columns. A stored descriptor list is returned as the same
        /// instance, so a caller that edits it also changes the table's property.
        /// </summary>
        private List<ParameterDescriptor> GetParameterDescriptors()
        {
            // With no sample table there is nothing to describe, so an empty list is returned
            // rather than null.
            if (_sampleTable == null) return new List<ParameterDescriptor>();
            if (_sampleTable.ExtendedProperties["ParameterColumns"] is List<ParameterDescriptor> descriptors)
            {
                return descriptors;
            }
            if (_sampleTable.ExtendedProperties["ParameterColumns"] is List<Tuple<string, string>> tuples)
            {
                // Each pair maps Item1 to the key and Item2 to both title arguments; all other
                // constructor arguments are fixed defaults.
                return tuples.Select(t => new ParameterDescriptor(0, t.Item1, t.Item2, t.Item2, string.Empty, string.Empty, 10, 20, 0, false, 0, true, null)).ToList();
            }
            // The color, specimen and TestNo columns are skipped; a blank caption falls back to
            // the column name for both title arguments.
            return _sampleTable.Columns.Cast<DataColumn>()
                .Where(c => c.ColumnName != ColumnColor && c.ColumnName != ColumnSpecimen && c.ColumnName != "TestNo")
                .Select(c => new ParameterDescriptor(0, c.ColumnName, string.IsNullOrWhiteSpace(c.Caption) ? c.ColumnName : c.Caption, string.IsNullOrWhiteSpace(c.Caption) ? c.ColumnName : c.Caption, string.Empty, string.Empty, 10, 20, 0, false, 0, true, null))
                .ToList();
        }

        /// <summary>
        /// Collects match tokens from the direct children of the first visible container of the
        /// given type, walking the children in Order and then DisplayName order. Duplicates are
        /// dropped case-insensitively and the first spelling is kept. For example, a child named
        /// "Load" whose FieldKey is "load" yields only "Load".
        /// </summary>
        private IReadOnlyCollection<string> GetWorkbenchChildFieldNames(SectionNodeType containerType)
        {
            if (_workbenchDocument?.Sections == null)
            {
                return Array.Empty<string>();
            }

            var container = GetWorkbenchNode(containerType);
            if (container == null)
            {
                return Array.Empty<string>();
            }

            var fieldNames = new List<string>();
            // Children are not filtered by Visible, so hidden children still contribute tokens.
            foreach (var child in _workbenchDocument.Sections
                         .Where(x => string.Equals(x.ParentId, container.Id, StringComparison.OrdinalIgnoreCase))
                         .OrderBy(x => x.Order)
                         .ThenBy(x => x.DisplayName, StringComparer.OrdinalIgnoreCase))
            {
                foreach (var token in GetWorkbenchNodeTokens(child))
                {
                    if (string.IsNullOrWhiteSpace(token))
                    {
                        continue;
                    }

                    if (!fieldNames.Any(existing => string.Equals(existing, token, StringComparison.OrdinalIgnoreCase)))
                    {
                        fieldNames.Add(token);
                    }
                }
            }

            return fieldNames;
        }

        private IReadOnlyList<ReportSectionNode> GetWorkbenchChildNodes(SectionNodeType containerType)
        {
            if (_workbenchDocument?.Sections == null)
            {
                return Array.Empty<ReportSectionNode>();
            }

            // A missing container becomes null here, which the other overload turns into an empty
            // list.
            return GetWorkbenchChildNodes(GetWorkbenchNode(containerType));
        }

        /// <summary>
        /// Precondition: whenever the container is non-null, _workbenchDocument.Sections must be
        /// non-null, because the list is read without a check.
        /// </summary>
        private IReadOnlyList<ReportSectionNode> GetWorkbenchChildNodes(ReportSectionNode container)
        {
            if (container == null)
            {
                return Array.Empty<ReportSectionNode>();
            }

            return _workbenchDocument.Sections
                .Where(x => string.Equals(x.ParentId, container.Id, StringComparison.OrdinalIgnoreCase))
                .OrderBy(x => x.Order)
                .ThenBy(x => x.DisplayName, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Lazily yields the trimmed DisplayName first, then the trimmed values stored under a
        /// fixed list of data keys in that order. Null or blank entries are skipped, so a node can
        /// yield from zero up to eight tokens.
        /// </summary>
        private static IEnumerable<string> GetWorkbenchNodeTokens(ReportSectionNode node)
        {
            if (!string.IsNullOrWhiteSpace(node.DisplayName))
            {
                yield return node.DisplayName.Trim();
            }

            // A node without Data still contributes its name token.
            if (node.Data == null)
            {
                yield break;
            }

            foreach (var key in new[] { "FieldKey", "FieldLabel", "Field", "Key", "Column", "ParamName", "Title" })
            {
                if (node.Data[key] == null)
                {
                    continue;
                }

                var value = node.Data[key].ToString();
                if (string.IsNullOrWhiteSpace(value))
                {
                    continue;
                }

                yield return value.Trim();
            }
        }

        /// <summary>
        /// Matching is exact and case-insensitive but does not trim the value. Tokens are already
        /// trimmed, so " Load" fails to match "Load" while "LOAD" matches.
        /// </summary>
        private static bool MatchesWorkbenchToken(string? value, IReadOnlyCollection<string> tokens)
        {
            if (string.IsNullOrWhiteSpace(value) || tokens.Count == 0)
            {
                return false;
            }

            return tokens.Any(token => string.Equals(token, value, StringComparison.OrdinalIgnoreCase));
        }

        private string FormatDescriptorHeader(ParameterDescriptor descriptor)
        {
            // Title and symbol are localized for the current module language; a missing symbol
            // becomes empty so the blank checks below treat it as absent.
            var title = descriptor.GetLocalizedTitle(CallaRio.Infrastructure.DbHelper.ModuleDeclare.LangugeID);
            var symbol = descriptor.GetLocalizedSymbol(CallaRio.Infrastructure.DbHelper.ModuleDeclare.LangugeID) ?? string.Empty;
            var unit = descriptor.Unit ?? string.Empty;
            bool hasUnit = !string.IsNullOrWhiteSpace(unit);
            bool hasSymbol = !string.IsNullOrWhiteSpace(symbol);

            // SymbolWithUnit shows the symbol in place of the title whenever a symbol exists, and falls
            // back to the title otherwise.
            if (_headerDisplayMode == HeaderDisplayMode.SymbolWithUnit)
            {
                // For example, symbol "Rm" with unit "MPa" gives "Rm\n(MPa)", and with no symbol
                // it gives the title over "(MPa)".
                var primaryText = hasSymbol ? symbol : title;
                var unitText = hasUnit ? $"({unit})" : string.Empty;
                return string.IsNullOrWhiteSpace(unitText) ? primaryText : $"{primaryText}\n{unitText}";
            }

            // In the default mode the title stays on the first line. With title "Strength", symbol
            // "Rm" and unit "MPa" the result is "Strength\nRm (MPa)". Without a unit it becomes
            // "Strength\nRm", and with neither it is just "Strength".
            string secondLine;
            if (hasUnit)
            {
                secondLine = string.IsNullOrWhiteSpace(symbol)
                    ? $"({unit})"
                    : $"{symbol} ({unit})";
            }
            else
            {
                secondLine = hasSymbol ? symbol : string.Empty;
            }

            return string.IsNullOrWhiteSpace(secondLine) ? title : $"{title}\n{secondLine}";
        }

        private static bool IsNumericDescriptor(ParameterDescriptor descriptor)
        {
            return descriptor.InputType == 10 || descriptor.InputType == 40;
        }

        /// <summary>
        /// Every one of the eight keys is always present in the result. An empty input gives Count
        /// 0 and null for the rest. For values 2, 4, 6: mean 4, mean absolute deviation 4/3, sample
        /// variance (4+0+4)/2 = 4, standard deviation 2, coefficient of variation 0.5 and max
        /// normalized residual 2/2 = 1.
        /// </summary>
        private Dictionary<string, double?> ComputeStatistics(List<double> values)
        {
            var stats = new Dictionary<string, double?>
            {
                ["Count"] = null,
                ["Mean"] = null,
                ["Min"] = null,
                ["Max"] = null,
                ["MeanAbsDev"] = null,
                ["StdDev"] = null,
                ["CoeffVar"] = null,
                ["MaxNormRes"] = null
            };

            int count = values.Count;
            if (count == 0)
            {
                stats["Count"] = 0;
                return stats;
            }

            double sum = 0d;
            // The infinities are only starting points; with at least one value they are always
            // replaced.
            double min = double.PositiveInfinity;
            double max = double.NegativeInfinity;

            for (int i = 0; i < count; i++)
            {
                double value = values[i];
                sum += value;
                if (value < min)
                {
                    min = value;
                }
                if (value > max)
                {
                    max = value;
                }
            }

            double mean = sum / count;

            double meanAbsDev = values.Average(v => Math.Abs(v - mean));

            double variance = 0d;
            // Sample variance divides by n-1, so a single value keeps a variance and standard
            // deviation of 0 instead of dividing by zero.
            if (count > 1)
            {
                variance = values.Sum(v => Math.Pow(v - mean, 2)) / (count - 1);
            }

            double stdDev = count > 1 ? Math.Sqrt(variance) : 0d;

            // A mean of effectively zero gives null rather than an unbounded ratio.
            double? coefficientOfVariation = Math.Abs(mean) > double.Epsilon
                ? stdDev / Math.Abs(mean)
                : null;

            double maxAbsDeviation = 0d;
            if (count > 0)
            {
                maxAbsDeviation = values.Max(v => Math.Abs(v - mean));
            }

            // When the standard deviation is zero, for example a single value or all-equal values,
            // the residual is null.
            double? maxNormalizedResidual = stdDev > double.Epsilon
                ? maxAbsDeviation / stdDev
                : null;

            stats["Count"] = count;
            stats["Mean"] = mean;
            stats["Min"] = min;
            stats["Max"] = max;
            stats["MeanAbsDev"] = meanAbsDev;
            stats["StdDev"] = stdDev;
            stats["CoeffVar"] = coefficientOfVariation;
            stats["MaxNormRes"] = maxNormalizedResidual;

            return stats;
        }

        /// <summary>
        /// Order matters: the layout step edits titles on tables and segments already in the view
        /// model, such as DetailTables[0]. It must therefore run after the refresh, or the refresh
        /// would overwrite its changes.
        /// </summary>
        private ReportModel BuildReportModel()
        {
            UpdateReportViewModel();
            ApplyWorkbenchLayoutToReportViewModel();
            return _reportViewModel.ToReportModel();
        }

        /// <summary>
        /// With no workbench document, the freshly refreshed view model is used unchanged.
        /// </summary>
        private void ApplyWorkbenchLayoutToReportViewModel()
        {
            if (_workbenchDocument == null)
            {
                return;
            }

            _reportViewModel.SectionOrder.Clear();
            // SectionOrder and SectionContent use the same root-child filter and ordering, so
            // every block in the order has a content entry keyed by the same node Id.
            _reportViewModel.SectionOrder.AddRange(GetOrderedWorkbenchSectionBlocks());

            _reportViewModel.SectionContent.Clear();
            foreach (var node in GetOrderedWorkbenchNodes())
            {
                _reportViewModel.SectionContent[node.Id] = BuildReportSectionContent(node);
            }

            var infoNode = GetWorkbenchNode(SectionNodeType.InfoSection);
            var reportTitleNode = GetWorkbenchNode(SectionNodeType.ReportTitle);
            var detailNode = GetWorkbenchNode(SectionNodeType.DetailTable);
            var summaryNode = GetWorkbenchNode(SectionNodeType.SummaryTable);
            var plotNode = GetWorkbenchNode(SectionNodeType.PlotSection);
            var imageNode = GetWorkbenchNode(SectionNodeType.ImageSection);

            // The report title is used only when its node is shown, its title is visible and its
            // name is non-blank; the name is resolved with ordinal 1.
            _reportViewModel.ReportTitle = reportTitleNode?.Visible == true && reportTitleNode.TitleVisible && !string.IsNullOrWhiteSpace(reportTitleNode.DisplayName)
                ? SectionNodeLocalization.ResolveDisplayName(reportTitleNode.Type, reportTitleNode.DisplayName, 1)
                : string.Empty;

            // A hidden info node clears both fields and title. A visible one is retitled using an
            // ordinal of Order+1, at least 1: Order 0 gives 1 and Order 2 gives 3. A visible title
            // with a blank name leaves the refreshed title as it was.
            if (infoNode == null || !infoNode.Visible)
            {
                _reportViewModel.SetInfoFields(Array.Empty<InfoField>());
                _reportViewModel.InfoSectionTitle = string.Empty;
            }
            else if (infoNode.TitleVisible && !string.IsNullOrWhiteSpace(infoNode.DisplayName))
            {
                _reportViewModel.InfoSectionTitle = SectionNodeLocalization.ResolveDisplayName(infoNode.Type, infoNode.DisplayName, Math.Max(1, infoNode.Order + 1));
            }
            else if (!infoNode.TitleVisible)
            {
                _reportViewModel.InfoSectionTitle = string.Empty;
            }

            if (detailNode == null || !detailNode.Visible)
            {
                // A hidden detail table still leaves exactly one empty table section, so index 0
                // stays valid for later code.
                _reportViewModel.DetailTables.Clear();
                _reportViewModel.DetailTables.Add(new TableSection(string.Empty, Array.Empty<TableColumn>(), Array.Empty<TableRow>()));
            }
            else if (_reportViewModel.DetailTables.Count > 0 && detailNode.TitleVisible && !string.IsNullOrWhiteSpace(detailNode.DisplayName))
            {
                // Records are immutable, so the first table is replaced by a copy with a new
                // title; any further tables keep their titles.
                _reportViewModel.DetailTables[0] = _reportViewModel.DetailTables[0] with
                {
                    Title = SectionNodeLocalization.ResolveDisplayName(detailNode.Type, detailNode.DisplayName, Math.Max(1, detailNode.Order + 1))
                };
            }
            else if (_reportViewModel.DetailTables.Count > 0 && !detailNode.TitleVisible)
            {
                _reportViewModel.DetailTables[0] = _reportViewModel.DetailTables[0] with
                {
                    Title = string.Empty
                };
            }

            if (summaryNode == null || !summaryNode.Visible)
            {
                _reportViewModel.SetSummarySections(Array.Empty<TableSection>());
            }
            else if (_reportViewModel.SummaryTableSegments.Count > 0 && summaryNode.TitleVisible && !string.IsNullOrWhiteSpace(summaryNode.DisplayName))
            {
                // Only the first summary segment carries the section title; the rest pass through
                // unchanged before the whole list is replaced.
                var updated = _reportViewModel.SummaryTableSegments
                    .Select((section, index) => index == 0
                        ? section with { Title = SectionNodeLocalization.ResolveDisplayName(summaryNode.Type, summaryNode.DisplayName, Math.Max(1, summaryNode.Order + 1)) }
                        : section)
                    .ToList();
                _reportViewModel.SetSummarySections(updated);
            }
            else if (_reportViewModel.SummaryTableSegments.Count > 0 && !summaryNode.TitleVisible)
            {
                var updated = _reportViewModel.SummaryTableSegments
                    .Select((section, index) => index == 0
                        ? section with { Title = string.Empty }
                        : section)
                    .ToList();
                _reportViewModel.SetSummarySections(updated);
            }

            if (plotNode == null || !plotNode.Visible)
            {
                // A hidden plot is replaced by a fresh, empty plot model rather than removed. When
                // the plot is shown with a visible title, the existing title is kept.
                _reportViewModel.Plot = new PlotSection(new OxyPlot.PlotModel { Title = string.Empty }, 0d);
            }
            else if (!plotNode.TitleVisible && _reportViewModel.Plot.Model is not null)
            {
                _reportViewModel.Plot.Model.Title = string.Empty;
            }

            if (imageNode == null || !imageNode.Visible)
            {
                _reportViewModel.Images = Array.Empty<ImageSection>();
            }
            else
            {
                // Image sections are rebuilt from the image node each time rather than taken from
                // the refresh.
                _reportViewModel.Images = BuildImageSections(imageNode);
            }

            // The note node may be null here; it is passed on either way for the note step to
            // handle.
            var noteNode = GetWorkbenchNode(SectionNodeType.NoteSection);
            ApplyWorkbenchNoteToReportViewModel(noteNode);
        }

        /// <summary>
        /// Uses the same filter as GetOrderedWorkbenchNodes: visible direct children of the root
        /// whose type is renderable, ordered by Order and then DisplayName.
        /// </summary>
        private IReadOnlyList<ReportSectionBlock> GetOrderedWorkbenchSectionBlocks()
        {
            if (_workbenchDocument?.Sections == null)
            {
                return Array.Empty<ReportSectionBlock>();
            }

            var rootId = GetWorkbenchRootId();
            if (string.IsNullOrWhiteSpace(rootId))
            {
                return Array.Empty<ReportSectionBlock>();
            }

            return _workbenchDocument.Sections
                .Where(x => string.Equals(x.ParentId, rootId, StringComparison.OrdinalIgnoreCase) && x.Visible && IsRenderableTopLevelSection(x.Type))
                .OrderBy(x => x.Order)
                .ThenBy(x => x.DisplayName, StringComparer.OrdinalIgnoreCase)
                .Select(x => new ReportSectionBlock(x.Id, x.Type))
                .ToList();
        }

        /// <summary>
        /// The root is the first Root node with no parent. Without one, both ordered section
        /// lists come back empty.
        /// </summary>
        private string GetWorkbenchRootId()
        {
            return _workbenchDocument?.Sections?
                .FirstOrDefault(x => x.Type == SectionNodeType.Root && string.IsNullOrWhiteSpace(x.ParentId))?.Id;
        }

        /// <summary>
        /// Root and SignatureSection are not listed, so they never become report blocks; signature
        /// visibility reaches the output through ShowSign in the print options instead.
        /// </summary>
        private static bool IsRenderableTopLevelSection(SectionNodeType type)
        {
            return type is SectionNodeType.Header
                or SectionNodeType.Footer
                or SectionNodeType.InfoSection
                or SectionNodeType.DetailTable
                or SectionNodeType.SummaryTable
                or SectionNodeType.PlotSection
                or SectionNodeType.ImageSection
                or SectionNodeType.NoteSection
                or SectionNodeType.ReportTitle;
        }

        /// <summary>
        /// Searches the whole tree, not only root children, and returns the first visible node of
        /// that type. Hidden nodes are never returned, so a null result means either absent or
        /// hidden.
        /// </summary>
        private ReportSectionNode GetWorkbenchNode(SectionNodeType type)
        {
            if (_workbenchDocument?.Sections == null)
            {
                return null;
            }

            return _workbenchDocument.Sections
                .Where(x => x.Type == type && x.Visible)
                .OrderBy(x => x.Order)
                .ThenBy(x => x.DisplayName, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault();
        }

        /// <summary>
        /// Unlike the type lookup, this one matches Id case-insensitively and also returns hidden
        /// nodes.
        /// </summary>
        private ReportSectionNode GetWorkbenchNode(string nodeId)
        {
            if (string.IsNullOrWhiteSpace(nodeId) || _workbenchDocument?.Sections == null)
            {
                return null;
            }

            return _workbenchDocument.Sections.FirstOrDefault(node => string.Equals(node.Id, nodeId, StringComparison.OrdinalIgnoreCase));
        }

        private bool IsWorkbenchSignatureSectionVisible()
        {
            return GetWorkbenchNode(SectionNodeType.SignatureSection)?.Visible == true;
        }

        /// <summary>
        /// Falls back to A4 portrait options when none are set. The workbench can only switch the
        /// header and footer off, never on. For example, ShowHeader true with no visible header
        /// node gives false. A non-null signature setting overrides ShowSign in both directions.
        /// </summary>
        private ReportRenderOptions ResolveEffectivePrintOptions()
        {
            var resolved = _printOptions ?? ReportRenderOptions.A4Portrait(15d);
            var headerVisible = GetWorkbenchNode(SectionNodeType.Header) != null;
            var signatureShowSign = ReadSignatureSectionShowSign();
            return resolved with
            {
                ShowHeader = resolved.ShowHeader && headerVisible,
                ShowFooter = resolved.ShowFooter && GetWorkbenchNode(SectionNodeType.Footer)?.Visible == true,
                ShowSign = signatureShowSign ?? resolved.ShowSign
            };
        }

        /// <summary>
        /// Returns the nodes themselves, in the same order as the blocks from
        /// GetOrderedWorkbenchSectionBlocks.
        /// </summary>
        private IReadOnlyList<ReportSectionNode> GetOrderedWorkbenchNodes()
        {
            if (_workbenchDocument?.Sections == null)
            {
                return Array.Empty<ReportSectionNode>();
            }

            var rootId = GetWorkbenchRootId();
            if (string.IsNullOrWhiteSpace(rootId))
            {
                return Array.Empty<ReportSectionNode>();
            }

            return _workbenchDocument.Sections
                .Where(x => string.Equals(x.ParentId, rootId, StringComparison.OrdinalIgnoreCase) && x.Visible && IsRenderableTopLevelSection(x.Type))
                .OrderBy(x => x.Order)
                .ThenBy(x => x.DisplayName, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

    }
}
