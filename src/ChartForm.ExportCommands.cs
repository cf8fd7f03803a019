/*
 * Exports the chart form's report to PDF, HTML or Excel, and routes Word export to a separate
 * handler. Each of the three handlers refreshes the preview, asks for a target path, builds a
 * report model and passes it with the effective print options to the exporter for its format. Any
 * exception is caught and its message is shown. The file also holds grid styling hooks that add
 * nothing and the form's Dispose override.
 */
using System;
using System.Windows.Forms;
using AntdUI;
using CallaRio.Features.Charting.SectionWorkbench;
using CallaRio.Infrastructure;
using CallaRio.Printing;

namespace CallaRio;

public partial class ChartForm : AntdUI.Window, IDetailTableTransferProvider, ISummaryTableSelectionProvider {
    private void PrintPdf_Click(object? sender, EventArgs e) {
        try {
            // The preview is refreshed before the dialog opens, so it runs even when the user then
            // cancels.
            RefreshPreview(false);
            // The default file name is the module's file name plus a timestamp: two-digit day,
            // month and year, then 24-hour hours, minutes and seconds.
            using var saveFileDialog = new SaveFileDialog {
                Title = LocalizeText("PrintDialogTitle"),
                Filter = "PDF |*.pdf",
                FileName = $"{Infrastructure.DbHelper.ModuleDeclare.fileNameWithoutExtension}_{DateTime.Now:ddMMyy_HHmmss}.pdf"
            };
            if (saveFileDialog.ShowDialog(this) != DialogResult.OK) {
                return;
            }

            // The report model is built only after a path is confirmed, so cancelling does no
            // export work.
            var report = BuildReportModel();
            PdfReportExporter.Export(saveFileDialog.FileName, report, ResolveEffectivePrintOptions());
            ShowInfo("InfoWordExportSuccess", saveFileDialog.FileName);
        } catch (Exception ex) {
            // Failures in model building or in the exporter end up here, and only the exception
            // message is shown.
            ShowError("ErrorWordExport", ex.Message);
        }
    }

    /// <summary>
    /// Word export goes through btnExportDocx_Click rather than the flow the other formats share.
    /// </summary>
    private void PrintWord_Click(object? sender, EventArgs e) => btnExportDocx_Click();

    private void PrintHtml_Click(object? sender, EventArgs e) {
        try {
            RefreshPreview(false);
            using var saveFileDialog = new SaveFileDialog {
                Title = "导出 HTML",
                Filter = "HTML 文件|*.html",
                FileName = $"{Infrastructure.DbHelper.ModuleDeclare.fileNameWithoutExtension}_{DateTime.Now:ddMMyy_HHmmss}.html"
            };
            if (saveFileDialog.ShowDialog(this) != DialogResult.OK) {
                return;
            }

            var report = BuildReportModel();
            HtmlReportExporter.Export(saveFileDialog.FileName, report, ResolveEffectivePrintOptions());
            ShowInfo("InfoWordExportSuccess", saveFileDialog.FileName);
        } catch (Exception ex) {
            ShowError("ErrorWordExport", ex.Message);
        }
    }

    private void PrintExcel_Click(object? sender, EventArgs e) {
        try {
            RefreshPreview(false);
            using var saveFileDialog = new SaveFileDialog {
                Title = "导出 Excel",
                Filter = "Excel 文件|*.xlsx",
                FileName = $"{Infrastructure.DbHelper.ModuleDeclare.fileNameWithoutExtension}_{DateTime.Now:ddMMyy_HHmmss}.xlsx"
            };
            if (saveFileDialog.ShowDialog(this) != DialogResult.OK) {
                return;
            }

            var report = BuildReportModel();
            ExcelReportExporter.Export(saveFileDialog.FileName, report, ResolveEffectivePrintOptions());
            ShowInfo("InfoWordExportSuccess", saveFileDialog.FileName);
        } catch (Exception ex) {
            ShowError("ErrorWordExport", ex.Message);
        }
    }

    /// <summary>
    /// Returning null gives every row no custom style.
    /// </summary>
    private Table.CellStyleInfo? sampleGrid_SetRowStyle(object sender, TableSetRowStyleEventArgs e) => null;

    private void sampleGrid_CellPaint(object sender, TablePaintEventArgs e) {
    }

    /// <summary>
    ///  Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing) {
        // components is null when the designer created none, but base.Dispose runs in every case.
        if (disposing && components is not null) {
            components.Dispose();
        }

        base.Dispose(disposing);
    }
}
