/*
 * Writes the chart form's report to a Word .docx file using the Open XML SDK. ExportReportToDocx
 * refreshes the detail-table sections, builds the report model, takes the effective print options
 * with orientation forced to portrait, then appends the optional header and every section block in
 * order to the document body. ConfigureDocSection runs last to write page size, margins and an
 * optional footer, and the footer helpers build one paragraph holding custom text, a localized
 * PAGE field, or both. ResolvePageSizeMm feeds both the page setup and ResolveContentWidthMm,
 * whose width is passed to each appender, while imageIndex is passed by reference so the header,
 * plot and image appenders share one counter.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Data;
using System.Drawing;
using AntdUI;
using OxyPlot;
using OxyPlot.WindowsForms;
using CallaRio.Infrastructure;
using CallaRio.Features.Charting.SectionWorkbench;
using CallaRio.Localization;
using CallaRio.Models.SectionWorkbench;

namespace CallaRio
{
    public partial class ChartForm : AntdUI.Window, IDetailTableTransferProvider, ISummaryTableSelectionProvider
    {
        private void ExportReportToDocx(string filePath)
        {
            // Falls back to the sample table when there is no report detail table; when both are
            // null the section refresh is skipped.
            DataTable? detailTable = _reportDetailTable ?? _sampleTable;
            if (detailTable != null)
            {
                // The detail-table sections are refreshed before BuildReportModel is called below.
                UpdateDetailTableSections(detailTable);
            }

            Models.ReportModel reportModel = BuildReportModel();
            // The with expression copies the options and overrides only Orientation, so a
            // landscape print setting never reaches the .docx; both the content width and the
            // section setup below use portrait dimensions.
            var renderOptions = ResolveEffectivePrintOptions() with
            {
                Orientation = Rendering.ReportPageOrientation.Portrait
            };

            // The using declaration disposes the package when the method ends, after the final
            // Save.
            using var doc = WordprocessingDocument.Create(filePath, WordprocessingDocumentType.Document);
            var mainPart = doc.AddMainDocumentPart();
            mainPart.Document = new Document(new Body());
            // Body was just assigned on the previous line, so the append branch only satisfies the
            // nullable type.
            Body body = mainPart.Document.Body ?? mainPart.Document.AppendChild(new Body());

            double contentWidthMm = ResolveContentWidthMm(renderOptions);
            int imageIndex = 1;

            // Without a stored section order a fixed default order is used; its NodeIds are empty,
            // so no scoped content is found for them and every section uses model-wide values, and
            // no Footer block is included.
            IReadOnlyList<Models.ReportSectionBlock> orderedBlocks = reportModel.SectionOrder != null && reportModel.SectionOrder.Count > 0
                ? reportModel.SectionOrder
                : new[]
                {
                    new Models.ReportSectionBlock(string.Empty, SectionNodeType.ReportTitle),
                    new Models.ReportSectionBlock(string.Empty, SectionNodeType.InfoSection),
                    new Models.ReportSectionBlock(string.Empty, SectionNodeType.DetailTable),
                    new Models.ReportSectionBlock(string.Empty, SectionNodeType.SummaryTable),
                    new Models.ReportSectionBlock(string.Empty, SectionNodeType.PlotSection),
                    new Models.ReportSectionBlock(string.Empty, SectionNodeType.ImageSection),
                    new Models.ReportSectionBlock(string.Empty, SectionNodeType.SignatureSection),
                    new Models.ReportSectionBlock(string.Empty, SectionNodeType.NoteSection)
                };

            // The header, when enabled, always comes before every section block, whatever the
            // section order is.
            if (renderOptions.ShowHeader)
            {
                AppendHeaderSection(mainPart, body, reportModel.Header, contentWidthMm, ref imageIndex, renderOptions);
            }

            foreach (Models.ReportSectionBlock block in orderedBlocks)
            {
                // Scoped content is used only when the block has a non-blank NodeId that is
                // present in SectionContent; otherwise it is null and each case below falls back
                // to the model-wide value.
                Models.ReportSectionContent? scopedContent = !string.IsNullOrWhiteSpace(block.NodeId)
                    && reportModel.SectionContent != null
                    && reportModel.SectionContent.TryGetValue(block.NodeId, out Models.ReportSectionContent? content)
                        ? content
                        : null;

                switch (block.Type)
                {
                    case SectionNodeType.ReportTitle:
                        {
                            // The fallback applies only when the scoped title is null; a scoped
                            // empty string is kept and the blank check then skips the title
                            // entirely.
                            string reportTitle = scopedContent?.ReportTitle ?? reportModel.Header.ReportTitle;
                            if (string.IsNullOrWhiteSpace(reportTitle))
                            {
                                break;
                            }

                            body.Append(CreateStyledParagraph(
                                reportTitle,
                                (renderOptions.FontOptions ?? new Rendering.ReportFontOptions()).Title,
                                JustificationValues.Center));
                            break;
                        }

                    case SectionNodeType.InfoSection:
                        {
                            IReadOnlyList<Models.InfoField>? infoFields = scopedContent?.InfoFields ?? reportModel.InfoFields;
                            if (infoFields == null || infoFields.Count <= 0)
                            {
                                break;
                            }

                            AppendInfoFields(body, infoFields, contentWidthMm, scopedContent?.InfoSectionTitle ?? reportModel.InfoSectionTitle);
                            break;
                        }

                    case SectionNodeType.DetailTable:
                        {
                            IReadOnlyList<Models.TableSection>? detailTables = scopedContent?.DetailTables ?? reportModel.DetailTables;
                            if (detailTables == null || detailTables.Count <= 0)
                            {
                                break;
                            }

                            foreach (Models.TableSection table in detailTables)
                            {
                                AppendTableSection(body, table);
                            }

                            break;
                        }

                    case SectionNodeType.SummaryTable:
                        {
                            // Precedence is scoped tables, then SummaryTableSegments if non-empty,
                            // then the single SummaryTable, else an empty array; with no tables
                            // the loop simply appends nothing.
                            IReadOnlyList<Models.TableSection>? summaryTables = scopedContent?.SummaryTables
                                ?? (reportModel.SummaryTableSegments != null && reportModel.SummaryTableSegments.Count > 0
                                    ? reportModel.SummaryTableSegments
                                    : reportModel.SummaryTable != null
                                        ? new[] { reportModel.SummaryTable }
                                        : Array.Empty<Models.TableSection>());

                            foreach (Models.TableSection summaryTable in summaryTables)
                            {
                                AppendTableSection(body, summaryTable);
                            }

                            break;
                        }

                    case SectionNodeType.PlotSection:
                        {
                            Models.PlotSection? plotSection = scopedContent?.Plot ?? reportModel.Plot;
                            // A plot section without a Model is skipped.
                            if (plotSection == null || plotSection.Model == null)
                            {
                                break;
                            }

                            AppendPlotSection(mainPart, body, plotSection, contentWidthMm, ref imageIndex);
                            break;
                        }

                    case SectionNodeType.ImageSection:
                        {
                            IReadOnlyList<Models.ImageSection>? images = scopedContent?.Images ?? reportModel.Images;
                            if (images == null || images.Count <= 0)
                            {
                                break;
                            }

                            AppendImageSections(mainPart, body, images, contentWidthMm, ref imageIndex);
                            break;
                        }

                    case SectionNodeType.SignatureSection:
                        {
                            // Whether signatures appear is decided by a global flag, not by the
                            // report model; missing names become empty strings.
                            if (!Infrastructure.DbHelper.ModuleDeclare.isSignEnabled)
                            {
                                break;
                            }

                            AppendSignatureLine(doc, body,
                                Infrastructure.DbHelper.ModuleDeclare.Name1 ?? string.Empty,
                                Infrastructure.DbHelper.ModuleDeclare.Name2 ?? string.Empty,
                                contentWidthMm);
                            break;
                        }

                    case SectionNodeType.NoteSection:
                        {
                            // A blank or missing scoped title gets the localized default; when
                            // this check is false scopedContent is non-null, so the dereference in
                            // the else branch cannot fail.
                            string noteTitle = string.IsNullOrWhiteSpace(scopedContent?.NoteTitle)
                                ? LocalizationProvider.T("PrintDialogShowNoteCansu")
                                : scopedContent.NoteTitle;
                            string noteText = scopedContent?.NoteText ?? (reportModel.NoteText ?? string.Empty);
                            // RTF is passed on only when the block is marked rich text and
                            // actually carries non-blank RTF.
                            string? noteRtf = scopedContent?.NoteIsRichText == true && !string.IsNullOrWhiteSpace(scopedContent.NoteRtf)
                                ? scopedContent.NoteRtf
                                : null;
                            // The note box is written when either the plain text or the RTF is
                            // non-blank, so an empty note leaves no box.
                            if (!string.IsNullOrWhiteSpace(noteText) || !string.IsNullOrWhiteSpace(noteRtf))
                            {
                                AppendNoteBox(doc, body, noteTitle, noteText, noteRtf, contentWidthMm);
                            }

                            break;
                        }

                    case SectionNodeType.Footer:
                        // Footer blocks add nothing to the body; the page footer is built in
                        // ConfigureDocSection from the render options.
                        break;
                }
            }

            // The section properties go last: the schema wants them as the body's final child.
            ConfigureDocSection(mainPart, body, renderOptions);
            // Saving here writes the main document part before disposal closes the package.
            mainPart.Document.Save();
        }

        private void ConfigureDocSection(MainDocumentPart mainPart, Body body, Rendering.ReportRenderOptions options)
        {
            var (pageWidthMm, pageHeightMm) = ResolvePageSizeMm(options.PageSize);
            bool landscape = options.Orientation == Rendering.ReportPageOrientation.Landscape;
            // Landscape swaps the dimensions, so A4 becomes 297 mm wide and 210 mm high.
            double widthMm = landscape ? pageHeightMm : pageWidthMm;
            double heightMm = landscape ? pageWidthMm : pageHeightMm;

            // An existing SectionProperties is reused and emptied, so calling this again does not
            // leave duplicate page settings.
            SectionProperties? sectionProps = body.Elements<SectionProperties>().FirstOrDefault();
            if (sectionProps == null)
            {
                sectionProps = body.AppendChild(new SectionProperties());
            }
            else
            {
                sectionProps.RemoveAllChildren();
            }

            if (HasWordFooterContent(options))
            {
                // The footer gets its own part, and the section points to it through the
                // relationship id returned by GetIdOfPart.
                FooterPart footerPart = mainPart.AddNewPart<FooterPart>();
                footerPart.Footer = BuildWordFooter(options);
                footerPart.Footer.Save();
                sectionProps.Append(new FooterReference
                {
                    Type = HeaderFooterValues.Default,
                    Id = mainPart.GetIdOfPart(footerPart)
                });
            }

            // Page width and height are clamped to at least 1 before the uint cast, so a zero or
            // negative conversion cannot produce an invalid page size.
            sectionProps.Append(new DocumentFormat.OpenXml.Wordprocessing.PageSize
            {
                Width = (uint)System.Math.Max(1, MmToTwip(widthMm)),
                Height = (uint)System.Math.Max(1, MmToTwip(heightMm)),
                Orient = landscape ? PageOrientationValues.Landscape : null
            });

            // Top and Bottom are signed attributes while Left and Right are unsigned, hence the
            // casts only on the sides; every margin is clamped to zero so a negative setting
            // cannot wrap when cast.
            sectionProps.Append(new PageMargin
            {
                Top = System.Math.Max(0, MmToTwip(options.MarginTopMm)),
                Bottom = System.Math.Max(0, MmToTwip(options.MarginBottomMm)),
                Left = (uint)System.Math.Max(0, MmToTwip(options.MarginLeftMm)),
                Right = (uint)System.Math.Max(0, MmToTwip(options.MarginRightMm))
            });

            // Column spacing is in twentieths of a point, so 720 is 36 pt.
            sectionProps.Append(new Columns { Space = "720" });
            sectionProps.Append(new DocGrid { LinePitch = 360 });
        }

        /// <summary>
        /// A footer exists only when ShowFooter is on; the CustomText style additionally needs
        /// non-blank text, while every other style yields a footer regardless of FooterText.
        /// </summary>
        private static bool HasWordFooterContent(Rendering.ReportRenderOptions options)
        {
            if (!options.ShowFooter)
            {
                return false;
            }

            return options.FooterStyle != Rendering.ReportFooterStyle.CustomText
                || !string.IsNullOrWhiteSpace(options.FooterText);
        }

        private Footer BuildWordFooter(Rendering.ReportRenderOptions options)
        {
            // Footer text uses the Info font, falling back to the default font options when none
            // are set.
            Rendering.FontSpec footerFont = options.FontOptions?.Info ?? new Rendering.ReportFontOptions().Info;
            var paragraph = new Paragraph(
                            new ParagraphProperties(
                                new Justification { Val = ToWordJustification(options.FooterAlignment) },
                                new SpacingBetweenLines { Before = "0", After = "0" }));

            bool showPageNumber = options.FooterStyle == Rendering.ReportFooterStyle.PageNumber
                || options.FooterStyle == Rendering.ReportFooterStyle.CustomTextWithPageNumber;
            string footerText = (options.FooterText ?? string.Empty).Trim();
            // Custom text is written for both custom-text styles, but only when the trimmed text
            // is non-blank.
            if ((options.FooterStyle == Rendering.ReportFooterStyle.CustomText
                 || options.FooterStyle == Rendering.ReportFooterStyle.CustomTextWithPageNumber)
                && !string.IsNullOrWhiteSpace(footerText))
            {
                paragraph.Append(CreateRun(footerText, footerFont));
            }

            if (showPageNumber)
            {
                if (!string.IsNullOrWhiteSpace(footerText) && options.FooterStyle == Rendering.ReportFooterStyle.CustomTextWithPageNumber)
                {
                    // Four spaces separate the custom text from the page number, and only when
                    // both appear.
                    paragraph.Append(CreateRun("    ", footerFont));
                }

                AppendWordPageNumber(paragraph, footerFont);
            }

            return new Footer(paragraph);
        }

        private void AppendWordPageNumber(Paragraph paragraph, Rendering.FontSpec font)
        {
            // The localized template is split around its first "{0}", and the PAGE field is
            // inserted at that point.
            string template = LocalizationProvider.T("PrintFooterPage");
            int placeholderIndex = template.IndexOf("{0}", StringComparison.Ordinal);
            if (placeholderIndex < 0)
            {
                // Without a placeholder the whole template comes first, followed by a space and
                // then the page number.
                paragraph.Append(CreateRun(template + " ", font));
                AppendWordPageField(paragraph, font);
                return;
            }

            string before = template[..placeholderIndex];
            // Adding 3 skips the three characters of "{0}"; for example "Page {0}" gives before =
            // "Page " and an empty after.
            string after = template[(placeholderIndex + 3)..];
            if (!string.IsNullOrEmpty(before))
            {
                paragraph.Append(CreateRun(before, font));
            }

            AppendWordPageField(paragraph, font);

            if (!string.IsNullOrEmpty(after))
            {
                paragraph.Append(CreateRun(after, font));
            }
        }

        private void AppendWordPageField(Paragraph paragraph, Rendering.FontSpec font)
        {
            // A simple PAGE field makes Word compute the page number on each page.
            var field = new SimpleField
            {
                Instruction = " PAGE "
            };

            // The "1" is only the cached result shown until Word updates the field; the preserve
            // setting keeps the text's whitespace as written.
            field.Append(new Run(new Text("1") { Space = SpaceProcessingModeValues.Preserve })
            {
                RunProperties = CreateRunProperties(font, false, null, false)
            });

            paragraph.Append(field);
        }

        /// <summary>
        /// Only the horizontal part of the alignment matters; the center alignments and any
        /// unlisted value map to Center.
        /// </summary>
        private static JustificationValues ToWordJustification(ContentAlignment alignment)
        {
            return alignment switch
            {
                ContentAlignment.TopLeft or ContentAlignment.MiddleLeft or ContentAlignment.BottomLeft => JustificationValues.Left,
                ContentAlignment.TopRight or ContentAlignment.MiddleRight or ContentAlignment.BottomRight => JustificationValues.Right,
                _ => JustificationValues.Center
            };
        }

        /// <summary>
        /// ISO sizes are returned in millimetres as portrait width and height; any unlisted size
        /// falls back to A4.
        /// </summary>
        private (double WidthMm, double HeightMm) ResolvePageSizeMm(Rendering.ReportPageSize size)
        {
            switch (size)
            {
                case Rendering.ReportPageSize.A3:
                    return (297d, 420d);
                case Rendering.ReportPageSize.A4:
                    return (210d, 297d);
                case Rendering.ReportPageSize.A5:
                    return (148d, 210d);
                default:
                    return (210d, 297d);
            }
        }

        private double ResolveContentWidthMm(Rendering.ReportRenderOptions options)
        {
            var (pageWidthMm, pageHeightMm) = ResolvePageSizeMm(options.PageSize);
            // Landscape takes the page height as the usable width, matching the swap in
            // ConfigureDocSection.
            double width = options.Orientation == Rendering.ReportPageOrientation.Landscape
                ? pageHeightMm
                : pageWidthMm;
            // For example, A4 portrait with 25 mm side margins gives 210 - 25 - 25 = 160 mm.
            // The width is floored at 40 mm, so very wide margins still leave a usable width for
            // tables and images.
            return System.Math.Max(40d, width - options.MarginLeftMm - options.MarginRightMm);
        }
    }
}
