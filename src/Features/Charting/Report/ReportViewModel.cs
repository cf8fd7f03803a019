/*
 * Holds the report's editable state as mutable properties and lists. ToReportModel then turns that
 * state into one ReportModel for the renderers. SetInfoFields replaces the info field list in
 * place. SetSummarySections replaces the summary segments and keeps SummaryTable pointing at the
 * first segment, or at an empty placeholder when there are none. ToReportModel substitutes
 * placeholder tables when lists are empty and hands the model new collections rather than the view
 * model's own lists.
 */
using System;
using System.Collections.Generic;
using OxyPlot;
using System.Text.Json;
using System.Linq;
using CallaRio.Models;

namespace CallaRio.Features.Charting.Report
{
    /// <summary>
    /// 模块二统一的 UI 快照模型。
    /// 这里承接控件当前值，再转成各 renderer 真正消费的 ReportModel。
    /// </summary>
    internal sealed class ReportViewModel
    {
        public string CompanyName { get; set; } = "样品对比报表";
        public string ReportTitle { get; set; } = "样品对比报表";
        public DateTime ReportTime { get; set; } = DateTime.Now;
        public string? LogoPath { get; set; }
        public bool LogoVisible { get; set; } = true;
        public string InfoSectionTitle { get; set; } = "基础信息";
        public string NoteTitle { get; set; } = string.Empty;
        public string NoteText { get; set; } = string.Empty;
        public string NoteRtf { get; set; } = string.Empty;
        public bool NoteIsRichText { get; set; }
        public List<ReportSectionBlock> SectionOrder { get; } = new();
        /// <summary>
        /// Keys are matched case-insensitively, so "Note" and "note" name the same entry; the copy
        /// made in ToReportModel keeps the same comparer.
        /// </summary>
        public Dictionary<string, ReportSectionContent> SectionContent { get; } = new(StringComparer.OrdinalIgnoreCase);
        private readonly List<InfoField> _infoFields = new();
        public IList<InfoField> InfoFields => _infoFields;
        /// <summary>
        /// Starts with one empty detail table, so there is a table to render before any data is
        /// loaded.
        /// </summary>
        public List<TableSection> DetailTables { get; } = new()
        {
            EmptyTable("颜色试样参数")
        };
        public TableSection SummaryTable { get; set; } = EmptyTable("统计指标");
        public List<TableSection> SummaryTableSegments { get; } = new();
        public PlotSection Plot { get; set; } = new(new PlotModel { Title = "曲线" }, 90d);
        public IReadOnlyList<ImageSection> Images { get; set; } = Array.Empty<ImageSection>();

        public void SetInfoFields(IEnumerable<InfoField> fields)
        {
            // Clears before adding, so each call replaces the whole list rather than appending to
            // it.
            _infoFields.Clear();
            _infoFields.AddRange(fields);
        }

        public void SetSummarySections(IEnumerable<TableSection>? sections)
        {
            SummaryTableSegments.Clear();
            if (sections is not null)
            {
                SummaryTableSegments.AddRange(sections);
            }

            // SummaryTable tracks the first segment. With three segments it becomes segment 0, and
            // with null or no segments it becomes a fresh empty table.
            if (SummaryTableSegments.Count > 0)
            {
                SummaryTable = SummaryTableSegments[0];
                return;
            }

            SummaryTable = EmptyTable("统计指标");
        }

        /// <summary>
        /// 把当前开放编辑中的 UI 状态转成可渲染模型。
        /// 这样 PDF、Word、Preview 就都可以消费同一套数据。
        /// </summary>
        public ReportModel ToReportModel()
        {
            // An empty DetailTables list falls back to one empty table, and empty segments fall
            // back to SummaryTable alone, so the model always gets at least one table of each
            // kind.
            var detailTables = DetailTables.Count > 0 ? DetailTables.ToArray() : new[] { EmptyTable("颜色试样参数") };
            var segmentTables = SummaryTableSegments.Count > 0 ? SummaryTableSegments.ToArray() : new[] { SummaryTable };
            // ToList, ToArray and ToDictionary build new collections, so later edits to this view
            // model's lists do not change a model already built; the table and field objects
            // themselves are shared.
            return new ReportModel(
                new HeaderSection(CompanyName, ReportTitle, LogoPath ?? string.Empty, ReportTime, LogoVisible),
                SectionOrder.ToList(),
                InfoSectionTitle,
                InfoFields.ToList(),
                detailTables,
                Plot,
                SummaryTable,
                segmentTables,
                Images,
                NoteTitle,
                NoteText,
                NoteIsRichText,
                NoteRtf,
                SectionContent.ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A titled table with no columns and no rows, used wherever a table is required but none
        /// exists.
        /// </summary>
        private static TableSection EmptyTable(string title) => new(title, Array.Empty<TableColumn>(), Array.Empty<TableRow>());
    }
}
