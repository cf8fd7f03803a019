/*
 * Builds the pieces of a Word report for the chart form and handles the export button that writes
 * it. CreateImageDrawing stores PNG bytes as an image part and wraps them in an inline drawing
 * sized in millimetres through MmToEmu. CreateStyledParagraph, CreateRun and CreateRunProperties
 * turn text and a FontSpec into formatted runs, after NormalizeDocxText rewrites macron spellings.
 * The remaining helpers convert units, parse color strings, estimate text width with GDI+, and
 * route the stat-selection entry points to one shared dialog method.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using Pic = DocumentFormat.OpenXml.Drawing.Pictures;
using A = DocumentFormat.OpenXml.Drawing;
using Color = System.Drawing.Color;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Collections.Concurrent;
using WinFormsLabel = System.Windows.Forms.Label;
using WinFormsTextBox = System.Windows.Forms.TextBox;
using WinFormsListBox = System.Windows.Forms.ListBox;
using WinFormsCheckBox = System.Windows.Forms.CheckBox;
using WinFormsButton = System.Windows.Forms.Button;
using WinFormsColorDialog = System.Windows.Forms.ColorDialog;
using WinFormsKeys = System.Windows.Forms.Keys;
using WinFormsMessageBox = System.Windows.Forms.MessageBox;
using WinFormsMouseButtons = System.Windows.Forms.MouseButtons;
using WinFormsPaperKind = System.Drawing.Printing.PaperKind;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.SkiaSharp;
using SkiaSharp;
using AntdUI;
using CallaRio.Infrastructure;
using CallaRio.Rendering;


namespace CallaRio
{
    public partial class ChartForm : AntdUI.Window, CallaRio.Features.Charting.SectionWorkbench.IDetailTableTransferProvider, CallaRio.Features.Charting.SectionWorkbench.ISummaryTableSelectionProvider
    {
        /// <summary>
        /// Adds one PNG image part to mainPart per call and returns an inline Drawing that refers
        /// to it by relationship ID. drawingId is passed by ref and advanced by one on each call,
        /// so consecutive images in one document get distinct DocProperties IDs.
        /// </summary>
        private Drawing CreateImageDrawing(MainDocumentPart mainPart, byte[] imageBytes, double widthMm, double heightMm, ref int drawingId, string description = null)
        {
            // The part is declared as PNG, so imageBytes are expected to hold PNG data.
            ImagePart imagePart = mainPart.AddImagePart(ImagePartType.Png);
            using (MemoryStream stream = new MemoryStream(imageBytes))
            {
                imagePart.FeedData(stream);
            }
            // The blip below embeds the image through this relationship ID; it only resolves
            // within this mainPart.
            string relationshipId = mainPart.GetIdOfPart(imagePart);
            long cx = Math.Max(1L, MmToEmu(widthMm));
            // A non-positive height falls back to 60% of the width: 100 mm wide gives 60 mm, which
            // is 2,160,000 EMU. Both extents are clamped to at least 1 EMU.
            long cy = Math.Max(1L, MmToEmu(heightMm > 0 ? heightMm : widthMm * 0.6));

            return new Drawing(
                new DW.Inline(
                    new DW.Extent { Cx = cx, Cy = cy },
                    new DW.EffectExtent
                    {
                        LeftEdge = 0L,
                        TopEdge = 0L,
                        RightEdge = 0L,
                        BottomEdge = 0L
                    },
                    new DW.DocProperties
                    {
                        Id = (uint)drawingId++,
                        Name = description ?? $"Image{drawingId}"
                    },
                    new DW.NonVisualGraphicFrameDrawingProperties(
                        new A.GraphicFrameLocks { NoChangeAspect = true }),
                    new A.Graphic(
                        new A.GraphicData(
                            new Pic.Picture(
                                new Pic.NonVisualPictureProperties(
                                    new Pic.NonVisualDrawingProperties
                                    {
                                        Id = 0,
                                        Name = description ?? "Image"
                                    },
                                    new Pic.NonVisualPictureDrawingProperties()),
                                new Pic.BlipFill(
                                    new A.Blip(
                                        new A.BlipExtensionList())
                                    {
                                        Embed = relationshipId,
                                        CompressionState = A.BlipCompressionValues.Print
                                    },
                                    new A.Stretch(new A.FillRectangle())),
                                new Pic.ShapeProperties(
                                    new A.Transform2D(
                                        new A.Offset { X = 0L, Y = 0L },
                                        new A.Extents { Cx = cx, Cy = cy }),
                                    new A.PresetGeometry(new A.AdjustValueList())
                                    {
                                        Preset = A.ShapeTypeValues.Rectangle
                                    }))
                        )
                        {
                            // The standard DrawingML picture namespace, which tells Word that the
                            // graphic data holds a Pic.Picture.
                            Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture"
                        })
                    )
                {
                    // Zero wrap distances, so the inline image adds no extra gap around itself in
                    // the line.
                    DistanceFromTop = 0,
                    DistanceFromBottom = 0,
                    DistanceFromLeft = 0,
                    DistanceFromRight = 0
                });
        }

        /// <summary>
        /// Paragraph spacing is in twentieths of a point, so After = 80 leaves 4 pt below. A null
        /// text becomes an empty run rather than failing.
        /// </summary>
        private Paragraph CreateStyledParagraph(string text, FontSpec fontSpec, JustificationValues alignment, bool forceBold = false)
        {
            return new Paragraph(
                new ParagraphProperties(
                    new Justification { Val = alignment },
                    new SpacingBetweenLines { After = "80" }),
                CreateRun(text ?? string.Empty, fontSpec, forceBold));
        }

        /// <summary>
        /// The text is normalized first. If it then contains a combining macron (U+0304), the Latin
        /// font slots switch to Arial so the mark is drawn with a Latin face. Preserve keeps
        /// leading and trailing spaces that Word would otherwise drop.
        /// </summary>
        private Run CreateRun(string text, FontSpec fontSpec, bool forceBold = false, Color? color = null)
        {
            string docText = NormalizeDocxText(text);
            bool useLatinFallback = docText?.IndexOf('\u0304') >= 0;
            return new Run(
                new Text(docText ?? string.Empty) { Space = SpaceProcessingModeValues.Preserve })
            {
                RunProperties = CreateRunProperties(fontSpec, forceBold, color, useLatinFallback)
            };
        }

        /// <summary>
        /// East Asian and complex-script text always use the FontSpec family, or Microsoft YaHei UI
        /// when that is blank. Only the ASCII and high-ANSI slots change when useLatinFallback is
        /// set.
        /// </summary>
        private RunProperties CreateRunProperties(FontSpec fontSpec, bool forceBold = false, Color? color = null, bool useLatinFallback = false)
        {
            string boundFont = fontSpec.FontFamily;
            if (string.IsNullOrWhiteSpace(boundFont))
            {
                boundFont = "Microsoft YaHei UI";
            }

            string latinFont = useLatinFallback ? "Arial" : boundFont;
            if (string.IsNullOrWhiteSpace(latinFont))
            {
                latinFont = "Arial";
            }

            RunFonts fonts = new RunFonts
            {
                Ascii = latinFont,
                HighAnsi = latinFont,
                EastAsia = boundFont,
                ComplexScript = boundFont
            };
            // Word font sizes are half-points: 10.5 pt becomes 21, with a floor of 2 (1 pt).
            int docxFontSize = Math.Max(2, (int)Math.Round(fontSpec.Size * 2));
            RunProperties runProperties = new RunProperties(
                fonts,
                new FontSize { Val = docxFontSize.ToString(CultureInfo.InvariantCulture) });

            // forceBold is ORed into a copy of the style, so the FontSpec itself is left
            // unchanged.
            FontStyle effectiveStyle = fontSpec.Style;
            if (forceBold)
            {
                effectiveStyle |= FontStyle.Bold;
            }

            if (effectiveStyle.HasFlag(FontStyle.Bold))
            {
                runProperties.Append(new Bold());
            }

            if (effectiveStyle.HasFlag(FontStyle.Italic))
            {
                runProperties.Append(new Italic());
            }

            if (effectiveStyle.HasFlag(FontStyle.Underline))
            {
                runProperties.Append(new Underline { Val = UnderlineValues.Single });
            }

            // The color is written as RRGGBB hex; the alpha channel is dropped, e.g. (255, 0, 128,
            // 255) becomes 0080FF.
            if (color.HasValue)
            {
                runProperties.Append(new DocumentFormat.OpenXml.Wordprocessing.Color
                {
                    Val = $"{color.Value.R:X2}{color.Value.G:X2}{color.Value.B:X2}"
                });
            }

            return runProperties;
        }

        /// <summary>
        /// An empty paragraph that shows only a bottom rule. Border size is in eighths of a point
        /// (8 = 1 pt), and it is followed by 6 pt of spacing.
        /// </summary>
        private Paragraph CreateSeparatorParagraph()
        {
            return new Paragraph(
                new ParagraphProperties(
                    new ParagraphBorders(
                        new BottomBorder
                        {
                            Val = BorderValues.Single,
                            Size = 8,
                            Color = "000000"
                        }),
                    new SpacingBetweenLines { After = "120" }),
                new Run(new Text(string.Empty)));
        }

        /// <summary>
        /// Appends an empty paragraph followed by 8 pt (160 twentieths) of spacing to separate
        /// blocks in the body.
        /// </summary>
        private void AddSpacerParagraph(Body body)
        {
            body.Append(
                new Paragraph(
                    new ParagraphProperties(new SpacingBetweenLines { After = "160" }),
                    new Run(new Text(string.Empty))));
        }

        /// <summary>
        /// Null or empty input gives an empty string. Otherwise an x followed by any of three
        /// listed characters becomes x followed by U+0304.
        /// </summary>
        private static string NormalizeDocxText(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            // Keep the macron as an independent combining mark for Word.
            return input
                .Replace("x\u84c5", "x\u0304")
                .Replace("x\u02c9", "x\u0304")
                .Replace("x\u00af", "x\u0304");
        }

        /// <summary>
        /// 1440 twips per inch divided by 25.4 mm gives about 56.69 twips per mm, so 25.4 mm is
        /// 1440.
        /// </summary>
        private static int MmToTwip(double mm)
        {
            return (int)Math.Round(mm * 56.6929133858);
        }

        /// <summary>
        /// 914400 EMU per inch divided by 25.4 gives exactly 36000 EMU per mm, so 10 mm is 360000.
        /// </summary>
        private static long MmToEmu(double mm)
        {
            return (long)Math.Round(mm * 36000d);
        }

        /// <summary>
        /// Accepts "color" or "color|label", splitting at the first pipe. "#FF0000|Red" yields red
        /// and "Red". "Blue" fails to parse, and since it has no label the whole trimmed text
        /// "Blue" becomes the label. On failure the out color is White from TryParseHexColor, or
        /// Empty for blank input.
        /// </summary>
        private static bool TryParseColorPayload(string value, out Color color, out string label)
        {
            color = Color.Empty;
            label = string.Empty;
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            string normalized = value.Trim();
            string payload = normalized;
            int separatorIndex = normalized.IndexOf('|');
            if (separatorIndex >= 0)
            {
                payload = normalized.Substring(0, separatorIndex).Trim();
                label = normalized.Substring(separatorIndex + 1).Trim();
            }

            if (TryParseHexColor(payload, out color))
            {
                return true;
            }

            if (string.IsNullOrWhiteSpace(label))
            {
                label = normalized;
            }

            return false;
        }

        /// <summary>
        /// Accepts an optional leading # and then exactly 6 (RRGGBB, fully opaque) or 8 (AARRGGBB)
        /// hex digits. Anything else, such as "#FFF", returns false with White as the out value.
        /// </summary>
        private static bool TryParseHexColor(string value, out Color color)
        {
            color = Color.White;
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }
            ReadOnlySpan<char> span = value.Trim().AsSpan();
            if (span.Length == 0)
            {
                return false;
            }

            if (span[0] == '#')
            {
                span = span[1..];
            }

            if ((span.Length != 6 && span.Length != 8) ||
                !int.TryParse(span.ToString(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int raw))
            {
                return false;
            }

            if (span.Length == 6)
            {
                color = Color.FromArgb(255, (raw >> 16) & 0xFF, (raw >> 8) & 0xFF, raw & 0xFF);
            }
            else
            {
                // Eight digits above 7FFFFFFF parse as a negative int. The masks still extract
                // each byte correctly, so "80FF0000" gives alpha 0x80 and red 0xFF.
                color = Color.FromArgb((raw >> 24) & 0xFF, (raw >> 16) & 0xFF, (raw >> 8) & 0xFF, raw & 0xFF);
            }

            return true;
        }

        /// <summary>
        /// The default file name combines the module file name with a ddMMyy_HHmmss timestamp.
        /// Cancelling the dialog exits without exporting. Any exception from the export is shown as
        /// a localized error message and is not rethrown.
        /// </summary>
        private void btnExportDocx_Click()
        {
            using SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Title = LocalizeText("PrintWordTitle"),
                Filter = "Word |*.docx",
                FileName = $"{Infrastructure.DbHelper.ModuleDeclare.fileNameWithoutExtension}_{DateTime.Now:ddMMyy_HHmmss}.docx"
            };

            if (saveFileDialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            try
            {
                ExportReportToDocx(saveFileDialog.FileName);
                ShowInfo("InfoWordExportSuccess", saveFileDialog.FileName);
            }
            catch (Exception ex)
            {
                ShowError("ErrorWordExport", ex.Message);
            }
        }

        /// <summary>
        /// Measures with GDI+ on a 1x1 bitmap and divides the pixel width by the horizontal DPI to
        /// get inches, then converts to mm. The size is clamped to at least 4 and defaults to 10
        /// when spec is null. Empty text is measured as a single space, so the result is never
        /// zero.
        /// </summary>
        private static double EstimateTextWidthMm(string text, FontSpec spec)
        {
            string family = spec?.FontFamily ?? string.Empty;
            if (string.IsNullOrWhiteSpace(family))
            {
                family = "Microsoft YaHei UI";
            }

            float sizeEm = (float)Math.Max(4d, spec?.Size ?? 10d);
            var style = spec?.Style ?? FontStyle.Regular;
            using (var bmp = new Bitmap(1, 1))
            using (var g = Graphics.FromImage(bmp))
            using (var font = new System.Drawing.Font(family, sizeEm, style))
            {
                string value = string.IsNullOrEmpty(text) ? " " : text;
                return g.MeasureString(value, font).Width / g.DpiX * 25.4;
            }
        }

        /// <summary>
        /// The dialog's returned selection is discarded on this path.
        /// </summary>
        private void CalFieldSelectedBtn_Click(object sender, EventArgs e)
        {
            OpenStatSelectionDialog();
        }

        /// <summary>
        /// Explicit interface implementation for the workbench. It passes the caller's current
        /// keys, while the private overload below passes null, and both reach the same core method.
        /// </summary>
        IReadOnlyList<string> CallaRio.Features.Charting.SectionWorkbench.ISummaryTableSelectionProvider.OpenStatSelectionDialog(IReadOnlyCollection<string> selectedKeys)
            => OpenStatSelectionDialogCore(selectedKeys);

        private IReadOnlyList<string> OpenStatSelectionDialog()
            => OpenStatSelectionDialogCore(null);
    }
}
