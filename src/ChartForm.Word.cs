/*
 * Turns report sections into WordprocessingML content appended to a document body: charts are
 * rendered to PNG through OxyPlot's SkiaSharp exporter, images are embedded, and note boxes and
 * signature lines are built from bordered or tab-stopped paragraphs. Chart and image paths share
 * the drawingId counter, passed by ref into CreateImageDrawing, and both read the instance field
 * _printOptions. A note box is either two stacked bordered paragraphs, or a bordered title
 * paragraph followed by RTF embedded as an altChunk. Every method appends to the end of the body,
 * so content appears in the order of the calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using SkiaSharp;
using OxyPlot.SkiaSharp;
using CallaRio.Rendering;
using Drawing = DocumentFormat.OpenXml.Drawing;
using System.Text;

namespace CallaRio;

public partial class ChartForm
{
    /// <summary>
    /// Skips a plot with no model or a non-positive height, so the 0.6-of-width height fallback in
    /// RenderPlotImage is never reached from here. The chart is always drawn at the full content
    /// width and centred.
    /// </summary>
    private void AppendPlotSection(MainDocumentPart mainPart, Body body, CallaRio.Models.PlotSection plot, double contentWidthMm, ref int drawingId)
    {
        if (plot.Model == null || plot.HeightMm <= 0)
        {
            return;
        }

        var rendered = RenderPlotImage(plot, contentWidthMm);
        if (rendered == null)
        {
            return;
        }

        var paragraph = new Paragraph(new ParagraphProperties(new Justification { Val = JustificationValues.Center }));
        paragraph.Append(CreateImageDrawing(mainPart, rendered.Value.Bytes, contentWidthMm, rendered.Value.HeightMm, ref drawingId, "Chart"));
        body.Append(paragraph);
        AddSpacerParagraph(body);
    }

    private static void AppendNoteBox(WordprocessingDocument doc, Body body, string? titleText, string? contentText, string? contentRtf, double contentWidthMm, double heightMm = 30)
    {
        // Only returns when both title and content are blank; a box with content but no title
        // still goes on.
        if (string.IsNullOrWhiteSpace(titleText) && string.IsNullOrWhiteSpace(contentText)) return;

        // RTF content takes precedence, so contentText and heightMm are ignored on that path.
        if (!string.IsNullOrWhiteSpace(contentRtf))
        {
            // Title paragraph followed by the RTF content
            AppendRichTextNote(doc, body, titleText, contentRtf);
            return;
        }

        // Header Box
        var pHeader = new Paragraph();
        var pPropsH = new ParagraphProperties();

        // The header has top, left and right borders and the content paragraph has bottom, left
        // and right ones, so the two stacked paragraphs read as one framed box with no dividing
        // line.
        var headerBorders = new ParagraphBorders(
            new TopBorder { Val = BorderValues.Single, Size = 4, Color = "000000" },
            new LeftBorder { Val = BorderValues.Single, Size = 4, Color = "000000" },
            new RightBorder { Val = BorderValues.Single, Size = 4, Color = "000000" });

        // Spacing values are in twentieths of a point, so 100 gives 5pt above and below the title.
        var headerSpacing = new SpacingBetweenLines() { Before = "100", After = "100" };

        pPropsH.Append(new OpenXmlElement[] { headerBorders });
        pPropsH.Append(new OpenXmlElement[] { headerSpacing });

        pHeader.Append(new OpenXmlElement[] { pPropsH });

        pHeader.Append(new OpenXmlElement[]
        {
             new Run(new OpenXmlElement[]
             {
                 new DocumentFormat.OpenXml.Wordprocessing.Text(titleText!)
             })
        });

        body.Append(new OpenXmlElement[] { pHeader });

        // Content Box
        var pContent = new Paragraph();
        var pPropsC = new ParagraphProperties();

        var contentBorders = new ParagraphBorders(
            new BottomBorder { Val = BorderValues.Single, Size = 4, Color = "000000" },
            new LeftBorder { Val = BorderValues.Single, Size = 4, Color = "000000" },
            new RightBorder { Val = BorderValues.Single, Size = 4, Color = "000000" });

        // Use exact height to control box size
        var contentSpacing = new SpacingBetweenLines();
        // 56.7 approximates twips per millimetre (1440 / 25.4). For the default 30 mm this gives
        // 1701 twips.
        int twips = (int)(heightMm * 56.7); // Approx conversion
        contentSpacing.Line = twips.ToString();
        // An exact line rule fixes the height of each line to that value, which is what sets the
        // box height for single-line content.
        contentSpacing.LineRule = LineSpacingRuleValues.Exact; // Force height

        pPropsC.Append(new OpenXmlElement[] { contentBorders });
        pPropsC.Append(new OpenXmlElement[] { contentSpacing });

        pContent.Append(new OpenXmlElement[] { pPropsC });

        // A blank note becomes a single space, so the run exists and the paragraph still takes the
        // exact line height.
        if (string.IsNullOrWhiteSpace(contentText)) contentText = " "; // Empty line to suffice height if needed

        pContent.Append(new OpenXmlElement[]
        {
             new Run(new OpenXmlElement[]
             {
                 new DocumentFormat.OpenXml.Wordprocessing.Text(contentText!)
             })
        });

        body.Append(new OpenXmlElement[] { pContent });

        // spacer
        body.Append(new OpenXmlElement[] { new Paragraph(new OpenXmlElement[] { new Run(new OpenXmlElement[] { new DocumentFormat.OpenXml.Wordprocessing.Text("") }) }) });
    }

    /// <summary>
    /// The title uses the same three-sided border as the plain box header. The RTF goes into an
    /// alternative-format import part, which Word converts into document content when it opens the
    /// file.
    /// </summary>
    private static void AppendRichTextNote(WordprocessingDocument doc, Body body, string? titleText, string contentRtf)
    {
        // Without a main document part there is nowhere to add the import part, so nothing is
        // appended, not even the title.
        if (doc.MainDocumentPart == null) return;

        // Title paragraph: top, left and right borders.
        var pTitle = new Paragraph();
        var pPropsT = new ParagraphProperties();
        var bordersT = new ParagraphBorders(
             new TopBorder { Val = BorderValues.Single, Size = 4, Color = "000000" },
             new LeftBorder { Val = BorderValues.Single, Size = 4, Color = "000000" },
             new RightBorder { Val = BorderValues.Single, Size = 4, Color = "000000" });

        var spacingT = new SpacingBetweenLines() { Before = "100", After = "100" };

        pPropsT.Append(new OpenXmlElement[] { bordersT });
        pPropsT.Append(new OpenXmlElement[] { spacingT });

        pTitle.Append(new OpenXmlElement[] { pPropsT });

        pTitle.Append(new OpenXmlElement[]
        {
             new Run(new OpenXmlElement[]
             {
                 new DocumentFormat.OpenXml.Wordprocessing.Text(titleText!)
             })
        });
        body.Append(new OpenXmlElement[] { pTitle });

        try
        {
            // RTF content as an alt chunk
            var rtfPart = doc.MainDocumentPart.AddAlternativeFormatImportPart(AlternativeFormatImportPartType.Rtf);
            // The RTF string is stored as UTF-8 bytes in the import part.
            using (var ms = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(contentRtf)))
            {
                rtfPart.FeedData(ms);
                // The altChunk refers to the import part by relationship id, so it can only be
                // created after the part has been added and fed its data.
                body.Append(new OpenXmlElement[] { new AltChunk { Id = doc.MainDocumentPart.GetIdOfPart(rtfPart) } });
                body.Append(new OpenXmlElement[] { new Paragraph(new OpenXmlElement[] { new Run(new OpenXmlElement[] { new DocumentFormat.OpenXml.Wordprocessing.Text(" ") }) }) });
            }
        }
        catch
        {
            // Fallback if alt chunk fails
            body.Append(new OpenXmlElement[] { new Paragraph(new OpenXmlElement[] { new Run(new OpenXmlElement[] { new DocumentFormat.OpenXml.Wordprocessing.Text(" ") }) }) });
        }
    }

    private static void AppendSignatureLine(WordprocessingDocument doc, Body body, string name1, string name2, double contentWidthMm)
    {
        var p = new Paragraph();
        var pProps = new ParagraphProperties();
        // Two columns via tab stops: a left stop and a center stop for the second name.
        var tabs = new Tabs();
        // 850 twips is about 15 mm.
        int leftMarginTwips = 850; // approx 15mm + gutter
        // Subtracts 20 mm before converting; for a 180 mm content width the centre stop lands at
        // 160 × 56.7 = 9072 twips.
        int contentWidthTwips = (int)((contentWidthMm - 20) * 56.7); // minus margins

        tabs.Append(new TabStop { Val = TabStopValues.Left, Position = leftMarginTwips },
                    new TabStop { Val = TabStopValues.Center, Position = contentWidthTwips });

        pProps.Append(new OpenXmlElement[] { tabs });
        p.Append(new OpenXmlElement[] { pProps });

        var r = new Run();
        // The run lays out as name1 with a full-width colon, a tab, ten spaces, a second tab, then
        // name2 and its colon.
        r.Append(new OpenXmlElement[] { new DocumentFormat.OpenXml.Wordprocessing.Text(name1 + "：") });
        r.Append(new OpenXmlElement[] { new TabChar() });
        r.Append(new OpenXmlElement[] { new DocumentFormat.OpenXml.Wordprocessing.Text(new string(' ', 10)) });
        r.Append(new OpenXmlElement[] { new TabChar() });
        r.Append(new OpenXmlElement[] { new DocumentFormat.OpenXml.Wordprocessing.Text(name2 + "：") });

        p.Append(new OpenXmlElement[] { r });
        body.Append(new OpenXmlElement[] { p });
    }

    private (byte[] Bytes, double HeightMm)? RenderPlotImage(CallaRio.Models.PlotSection plot, double contentWidthMm)
    {
        // Sizes are turned into inches so that pixels follow a fixed 220 DPI. For 180 mm wide:
        // 7.09 in → 1559 px; the fallback height 108 mm → 935 px.
        var widthInches = contentWidthMm / 25.4d;
        var heightMm = plot.HeightMm > 0 ? plot.HeightMm : contentWidthMm * 0.6d;
        var heightInches = heightMm / 25.4d;
        // Each dimension is kept at 10 px or more, so tiny sizes still produce a valid bitmap.
        var pixelWidth = Math.Max(10, (int)Math.Round(widthInches * 220));
        var pixelHeight = Math.Max(10, (int)Math.Round(heightInches * 220));
        try
        {
            using var ms = new MemoryStream();
            var exporter = new PngExporter { Width = pixelWidth, Height = pixelHeight, Dpi = 220f };
            // The export style scope is held only around Export, so the grid-background setting
            // applies just to this rendering.
            using (PlotExportStyleScope.Apply(plot.Model, _printOptions.ShowPlotGridBackground))
            {
                exporter.Export(plot.Model, ms);
            }
            return (ms.ToArray(), heightMm);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Images with missing or empty data are skipped. The rest get a centred paragraph, an optional
    /// caption and a spacer.
    /// </summary>
    private void AppendImageSections(MainDocumentPart part, Body body, IReadOnlyList<CallaRio.Models.ImageSection> sections, double contentWidthMm, ref int drawingId)
    {
        foreach (var image in sections)
        {
            if (image.ImageData == null || image.ImageData.Length == 0)
            {
                continue;
            }

            // Width defaults to the content width, and height defaults to 0.6 of the width.
            var widthMm = image.WidthMm > 0 ? image.WidthMm : contentWidthMm;
            var heightMm = image.HeightMm > 0 ? image.HeightMm : widthMm * 0.6d;

            var paragraph = new Paragraph(
                new ParagraphProperties(new OpenXmlElement[] { new Justification { Val = JustificationValues.Center } }));
            // Width is clamped to the content width but height is not rescaled. A 250 mm image on
            // 180 mm of content is drawn 180 × 150 mm. The caption doubles as the drawing name,
            // falling back to "Image".
            paragraph.Append(new OpenXmlElement[] { CreateImageDrawing(part, image.ImageData, Math.Min(widthMm, contentWidthMm), heightMm, ref drawingId, image.Caption ?? "Image") });
            body.Append(paragraph);

            // A caption paragraph is added only when it is both marked visible and non-blank,
            // using the body font from the print options or the defaults.
            if (image.CaptionVisible && !string.IsNullOrWhiteSpace(image.Caption))
            {
                body.Append(CreateStyledParagraph(image.Caption, (_printOptions.FontOptions ?? new ReportFontOptions()).Body, JustificationValues.Center, false));
            }
            AddSpacerParagraph(body);
        }
    }
}
