/*
 * Sets up the language dropdown and resolves raw language selections into a language id and a
 * culture code. It applies localized text to axis channels, panels and the preview toolbar, and
 * runs a guided tour. BuildTourSteps collects steps for visible controls and section-tree nodes.
 * StartGuidedTour opens a Tour whose callback turns each step index into a highlight rectangle
 * through TrySetTourTarget, and ShowTourPopover shows that step's localized text. _tourSession and
 * _tourPopover are shared state; CloseTourSession clears both and is reached from Escape, from an
 * out-of-range index and from OnFormClosed. Notification helpers and form-close cleanup complete
 * the partial class.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text.Json;
using System.Windows.Forms;
using AntdUI;
using DocumentFormat.OpenXml.Packaging;
using CallaRio.Controls;
using CallaRio.Features.Charting.SectionWorkbench;
using Form = System.Windows.Forms.Form;
using CallaRio.Infrastructure.DbHelper;
using CallaRio.Localization;
using LocalizationProvider = CallaRio.Localization.LocalizationProvider;
using CallaRio.Models.SectionWorkbench;

namespace CallaRio
{
    public partial class ChartForm : Window, IDetailTableTransferProvider, ISummaryTableSelectionProvider
    {
        /// <summary>
        /// Each item's value is a language id, and the current ModuleDeclare.LangugeID is then
        /// selected. _suppressLanguageSelection is raised around that assignment so the
        /// programmatic pick can be told apart from a user's. The finally block lowers it even if
        /// the assignment throws.
        /// </summary>
        private void InitializeLanguageDropdown()
        {
            if (btn_global is null) return;

            var items = new[]
            {
                new SelectItem("中文", 0),
                new SelectItem("English", 1),
                new SelectItem("Русский", 8),
                new SelectItem("Polski", 7)
            };

            btn_global.Items.Clear();
            btn_global.Items.AddRange(items);

            _suppressLanguageSelection = true;
            try
            {
                btn_global.SelectedValue = ModuleDeclare.LangugeID;
            }
            finally
            {
                _suppressLanguageSelection = false;
            }
        }

        /// <summary>
        /// Overwrites the first three entries of the shared ModuleDeclare.AxisChannelName array
        /// with localized names and their channel ids. The array must already hold at least three
        /// entries.
        /// </summary>
        private void ApplyLocalizedAxisChannelNames()
        {
            ModuleDeclare.AxisChannelName[0].Name = GetLocalizedFixedAxisChannelName(ModuleDeclare.CD_TIME);
            ModuleDeclare.AxisChannelName[0].ParamId = ModuleDeclare.CD_TIME;
            ModuleDeclare.AxisChannelName[1].Name = GetLocalizedFixedAxisChannelName(ModuleDeclare.CD_LOAD);
            ModuleDeclare.AxisChannelName[1].ParamId = ModuleDeclare.CD_LOAD;
            ModuleDeclare.AxisChannelName[2].Name = GetLocalizedFixedAxisChannelName(ModuleDeclare.CD_POSI);
            ModuleDeclare.AxisChannelName[2].ParamId = ModuleDeclare.CD_POSI;
        }

        /// <summary>
        /// Any channel id other than the three fixed ones yields an empty string.
        /// </summary>
        private static string GetLocalizedFixedAxisChannelName(int channelId)
        {
            return channelId switch
            {
                ModuleDeclare.CD_TIME => LocalizationProvider.T("AxisTime"),
                ModuleDeclare.CD_LOAD => LocalizationProvider.T("AxisLoad"),
                ModuleDeclare.CD_POSI => LocalizationProvider.T("AxisDisplacement"),
                _ => string.Empty
            };
        }

        /// <summary>
        /// The child editors localize themselves first. The header bar, axis labels and tooltips
        /// are then set here, so these values take precedence over anything the children assigned.
        /// </summary>
        private void ApplyLocalizedPanelLabels()
        {
            ApplyPreviewToolbarLocalization();
            sectionTreeEditor?.ApplyLocalization();

            fixfile.ApplyLocalization();
            _plotEditor.ApplyLocalization();

            fixfile.HeaderBar.Text = LocalizationProvider.T("ChartSectionFixedInfo");
            LabelXAxis.Text = LocalizationProvider.T("ChartAxisXAxisLabel");
            LabelYAxis.Text = LocalizationProvider.T("ChartAxisYAxisLabel");
            LabelXUnit.Text = LocalizationProvider.T("ChartAxisXUnitLabel");
            LabelYUnit.Text = LocalizationProvider.T("ChartAxisYUnitLabel");

            tooltipBottom.SetTip(fixfile.FixAddButton, LocalizationProvider.T("ChartAddFixedFieldTooltip"));
            tooltipBottom.SetTip(fixfile.FixDeleteButton, LocalizationProvider.T("ChartDeleteFixedFieldTooltip"));
            tooltipBottom.SetTip(fixfile.FixItemDownButton, LocalizationProvider.T("ChartMoveDownTooltip"));
            tooltipBottom.SetTip(fixfile.FixItemUpButton, LocalizationProvider.T("ChartMoveUpTooltip"));
            tooltipBottom.SetTip(_plotEditor.RedrawButton, LocalizationProvider.T("ChartRedrawTooltip"));
            tooltipBottom.SetTip(_plotEditor.FeatureDotsButton, LocalizationProvider.T("CharShowFeatureDotBtnTooltip"));
            tooltipBottom.SetTip(_plotEditor.CyclicAnalysisButton, LocalizationProvider.T("ChartCyclicAnalysisTooltip"));
        }

        /// <summary>
        /// Each tooltip copies its button's text, so the Text values must be assigned before the
        /// tooltip lines.
        /// </summary>
        private void ApplyPreviewToolbarLocalization()
        {
            btnNodeHighlight.Text = LocalizationProvider.T("PreviewNodeHighlight");
            btnNodeHighlight.ToolTipText = btnNodeHighlight.Text;
            btnPrevPage.Text = LocalizationProvider.T("PrintDialogPrevPage");
            btnNextPage.Text = LocalizationProvider.T("PrintDialogNextPage");
            btnZoomOut.Text = LocalizationProvider.T("PrintDialogZoomOut");
            btnZoomIn.Text = LocalizationProvider.T("PrintDialogZoomIn");
            btnZoomReset.Text = LocalizationProvider.T("PrintDialogZoomReset");
            btnZoomAuto.Text = LocalizationProvider.T("PrintDialogZoomAuto");
            btnPrevPage.ToolTipText = btnPrevPage.Text;
            btnNextPage.ToolTipText = btnNextPage.Text;
            btnZoomOut.ToolTipText = btnZoomOut.Text;
            btnZoomIn.ToolTipText = btnZoomIn.Text;
            btnZoomReset.ToolTipText = btnZoomReset.Text;
            btnZoomAuto.ToolTipText = btnZoomAuto.Text;
        }

        /// <summary>
        /// With no session, the click starts a tour; otherwise it advances the current one. If Next
        /// throws, the reference is dropped without calling Close, so the next click starts a fresh
        /// tour.
        /// </summary>
        private void HelpBtn_Click( object? sender, EventArgs e)
        {
            if (_tourSession is null)
            {
                StartGuidedTour();
                return;
            }

            try
            {
                _tourSession.Next();
            }
            catch
            {
                _tourSession = null;
            }
        }

        /// <summary>
        /// Escape is consumed only while a tour is running; otherwise the key passes through
        /// untouched.
        /// </summary>
        private void ChartForm_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Escape || _tourSession is null)
                return;

            CloseTourSession();
            e.Handled = true;
            e.SuppressKeyPress = true;
        }

        /// <summary>
        /// The step list is captured by both callbacks, so indexes reported by the tour refer to
        /// it. An empty list opens no tour at all.
        /// </summary>
        private void StartGuidedTour()
        {
            List<TourStepDefinition> steps = BuildTourSteps();
            if (steps.Count == 0)
                return;

            _tourSession = Tour.open(new Tour.Config(this,
                result =>
                {
                    // An index outside 0 to steps.Count - 1 closes the whole session.
                    if (result.Index < 0 || result.Index >= steps.Count)
                    {
                        CloseTourSession();
                        return;
                    }

                    // A step whose target has no usable area is skipped by advancing at once.
                    if (!TrySetTourTarget(result, steps[result.Index]))
                        _tourSession?.Next();
                },
                info => ShowTourPopover(info, steps))
            {
            });
        }

        /// <summary>
        /// Call order here is tour order. Controls that are null, disposed or hidden are left out
        /// when the list is built. Node steps are added whenever sectionTreeEditor exists, and
        /// their rectangles are found only when the step is reached. The move-up and move-down
        /// buttons share the same title and content keys.
        /// </summary>
        private List<TourStepDefinition> BuildTourSteps()
        {
            var steps = new List<TourStepDefinition>();
            AddTourControl(steps, PrintWord, "TourStepPrintWordTitle", "TourStepPrintWordContent");
            AddTourControl(steps, PrintPdf, "TourStepPrintPdfTitle", "TourStepPrintPdfContent");
            AddTourControl(steps, OpenCtd, "TourStepOpenTitle", "TourStepOpenContent");
            AddTourControl(steps, templateSelector, "TourStepTemplateTitle", "TourStepTemplateContent");
            AddTourControl(steps, MubanEdit, "TourStepTemplateEditTitle", "TourStepTemplateEditContent");
            AddTourControl(steps, MubanDel, "TourStepTemplateDeleteTitle", "TourStepTemplateDeleteContent");
            AddTourControl(steps, MubanSave, "TourStepTemplateSaveTitle", "TourStepTemplateSaveContent");
            AddTourControl(steps, btn_global, "TourStepLanguageTitle", "TourStepLanguageContent");
            AddTourControl(steps, HelpBtn, "TourStepHelpTitle", "TourStepHelpContent");
            AddTourNode(steps, SectionNodeType.InfoSection, "TourStepFixedInfoTitle", "TourStepFixedInfoContent");
            AddTourNode(steps, SectionNodeType.DetailTable, "TourStepParametersTitle", "TourStepParametersContent");
            AddTourNode(steps, SectionNodeType.PlotSection, "TourStepAxisTitle", "TourStepAxisContent");
            AddTourNode(steps, SectionNodeType.SummaryTable, "TourStepStatsTitle", "TourStepStatsContent");
            AddTourNode(steps, SectionNodeType.ImageSection, "TourStepImageSectionTitle", "TourStepImageSectionContent");
            AddTourNode(steps, SectionNodeType.NoteSection, "TourStepNoteSectionTitle", "TourStepNoteSectionContent");
            AddTourNode(steps, SectionNodeType.SignatureSection, "TourStepSignatureSectionTitle", "TourStepSignatureSectionContent");
            AddTourNode(steps, SectionNodeType.PageSettings, "TourStepPageSettingsTitle", "TourStepPageSettingsContent");
            AddTourNode(steps, SectionNodeType.Header, "TourStepHeaderTitle", "TourStepHeaderContent");
            AddTourNode(steps, SectionNodeType.Footer, "TourStepFooterTitle", "TourStepFooterContent");
            AddTourControl(steps, sectionTreeEditor?.TourAddContainerButton, "TourStepAddContainerTitle", "TourStepAddContainerContent");
            AddTourControl(steps, sectionTreeEditor?.TourEditButton, "TourStepSectionEditTitle", "TourStepSectionEditContent");
            AddTourControl(steps, sectionTreeEditor?.TourDeleteButton, "TourStepSectionDeleteTitle", "TourStepSectionDeleteContent");
            AddTourControl(steps, sectionTreeEditor?.TourMoveUpButton, "TourStepSectionOrderTitle", "TourStepSectionOrderContent");
            AddTourControl(steps, sectionTreeEditor?.TourMoveDownButton, "TourStepSectionOrderTitle", "TourStepSectionOrderContent");
            return steps;
        }

        /// <summary>
        /// Hidden, disposed and null controls get no step. These checks reflect the moment the list
        /// is built.
        /// </summary>
        private static void AddTourControl(List<TourStepDefinition> steps, Control? control, string titleKey, string contentKey)
        {
            if (control is null || control.IsDisposed || !control.Visible)
                return;

            steps.Add(new TourStepDefinition(control, null, titleKey, contentKey, null));
        }

        /// <summary>
        /// Sources are tried in order: the RegionProvider, then the target control's bounds, then
        /// the fixed Region. The first with positive width and height wins. Returning false makes
        /// the caller skip the step.
        /// </summary>
        private bool TrySetTourTarget(Tour.Result result, TourStepDefinition step)
        {
            Rectangle? region = null;
            if (step.RegionProvider is not null)
                region = step.RegionProvider();

            if (!region.HasValue && step.Target is not null && !step.Target.IsDisposed && step.Target.Visible && step.Target.Width > 0 && step.Target.Height > 0)
                region = BuildHighlightRectangle(step.Target);

            if (!region.HasValue && step.Region.HasValue && step.Region.Value.Width > 0 && step.Region.Value.Height > 0)
                region = step.Region.Value;

            if (region.HasValue && region.Value.Width > 0 && region.Value.Height > 0)
            {
                result.Set(region.Value);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Turns the control's screen bounds into coordinates relative to the form's Location. When
        /// maximized, the gap between the client origin and Location is also subtracted. Example: a
        /// control at screen (300,200) with Location (100,50) gives (200,150). If maximized with
        /// the client origin at (108,81), the offset is (8,31) and the result is (192,119).
        /// </summary>
        private Rectangle? BuildHighlightRectangle(Control control)
        {
            if (control.Width <= 0 || control.Height <= 0)
                return null;

            Rectangle screen = control.RectangleToScreen(new Rectangle(Point.Empty, control.Size));
            Point pos = new Point(screen.Left - Location.X, screen.Top - Location.Y);

            if (WindowState == FormWindowState.Maximized)
            {
                Point clientOrigin = PointToScreen(Point.Empty);
                Point offset = new Point(clientOrigin.X - Location.X, clientOrigin.Y - Location.Y);
                pos = new Point(pos.X - offset.X, pos.Y - offset.Y);
            }

            return new Rectangle(pos, screen.Size);
        }

        /// <summary>
        /// Any earlier popover is closed first, so at most one is open. Nothing is shown when the
        /// rectangle is missing or the index falls outside the list.
        /// </summary>
        private void ShowTourPopover(Tour.Popover info, IReadOnlyList<TourStepDefinition> steps)
        {
            CloseTourPopover();

            if (!info.Rect.HasValue || info.Index < 0 || info.Index >= steps.Count)
                return;

            TourStepDefinition step = steps[info.Index];
            string title = LocalizationProvider.T(step.TitleKey);
            string content = LocalizationProvider.T(step.ContentKey);
            Control panel = BuildTourPopoverContent(title, content, info.Index + 1, steps.Count);
            Rectangle target = info.Rect.Value;
            // The anchor is clamped inside the client area and capped at 80x40. Example: client
            // 1000x700 and target (980,690,200,60) give left clamp(980,8,912)=912, top
            // clamp(690,8,652)=652 and size 80x40.
            Rectangle anchor = new Rectangle(
                Math.Clamp(target.Left, 8, Math.Max(8, ClientSize.Width - 88)),
                Math.Clamp(target.Top, 8, Math.Max(8, ClientSize.Height - 48)),
                Math.Min(target.Width, 80),
                Math.Min(target.Height, 40));

            // Anchors in the lower half are moved up by 156, but never above 0. Continuing the
            // example, top 652 is more than 350, so it becomes 496.
            if (anchor.Top > ClientSize.Height / 2)
            {
                int preferredHeight = 156;
                anchor = new Rectangle(anchor.Left, Math.Max(0, anchor.Top - preferredHeight), anchor.Width, anchor.Height);
            }

            var config = new Popover.Config(info.Form, panel)
            {
                Offset = anchor,
                Focus = false
            };
            _tourPopover = Popover.open(config);
        }

        /// <summary>
        /// Builds a panel 260 wide and TourPopoverHeight tall. The bold title shows the 1-based
        /// step number and the total, for example "Title (3/24)".
        /// </summary>
        private Control BuildTourPopoverContent(string title, string content, int index, int total)
        {
            var panel = new System.Windows.Forms.Panel
            {
                AutoSize = false,
                BackColor = Color.White,
                Padding = new Padding(12),
                Size = new Size(260, TourPopoverHeight)
            };

            var label = new System.Windows.Forms.Label
            {
                Dock = DockStyle.Top,
                Height = 28,
                Font = new Font(Font ?? SystemFonts.DefaultFont, FontStyle.Bold),
                Text = $"{title} ({index}/{total})",
                TextAlign = ContentAlignment.MiddleLeft
            };

            var desc = new System.Windows.Forms.Label
            {
                Dock = DockStyle.Fill,
                AutoSize = false,
                Text = content,
                TextAlign = ContentAlignment.TopLeft
            };

            // The description is added before the label. WinForms docks the last-added control
            // first, so the label takes the top 28 pixels and the description fills the rest.
            panel.Controls.Add(desc);
            panel.Controls.Add(label);
            return panel;
        }

        /// <summary>
        /// The popover goes first. A failing Close on the session is ignored, and the session
        /// reference is cleared in every case.
        /// </summary>
        private void CloseTourSession()
        {
            CloseTourPopover();

            if (_tourSession is not null)
            {
                try
                {
                    _tourSession.Close();
                }
                catch
                {
                    // ignore
                }

                _tourSession = null;
            }
        }

        /// <summary>
        /// The field is cleared even when the popover was already disposed.
        /// </summary>
        private void CloseTourPopover()
        {
            if (_tourPopover is not null && !_tourPopover.IsDisposed)
            {
                _tourPopover.Close();
            }

            _tourPopover = null;
        }

        /// <summary>
        /// The outputs start as the current language, so a false return leaves them pointing at it.
        /// Attempts run in order: an int is normalized directly, a string goes through code lookup,
        /// an object with a Value property is resolved recursively on that value, and an
        /// IFormattable is formatted with the invariant culture and then looked up.
        /// </summary>
        private static bool TryResolveLanguageSelection(object? rawValue, out int languageId, out string cultureCode)
        {
            languageId = ModuleDeclare.LangugeID;
            cultureCode = ResolveCultureCode(languageId);

            if (rawValue is null)
                return false;

            if (rawValue is int intValue)
            {
                languageId = ModuleFunction.NormalizeLanguageIdExternal(intValue);
                cultureCode = ResolveCultureCode(languageId);
                return true;
            }

            if (rawValue is string rawText && TryMapLanguageCode(rawText, out languageId, out cultureCode))
                return true;

            if (rawValue.GetType().GetProperty("Value") is { } valueProperty &&
                TryResolveLanguageSelection(valueProperty.GetValue(rawValue), out languageId, out cultureCode))
            {
                return true;
            }

            if (rawValue is IFormattable formattable &&
                TryMapLanguageCode(formattable.ToString(null, System.Globalization.CultureInfo.InvariantCulture), out languageId, out cultureCode))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Lookups run in order: the trimmed text as given, then its lower-case form, then an
        /// integer parse. For example, " EN " is trimmed to "EN", and if that key is absent, "en"
        /// is tried. When a lookup matches, the trimmed text is the culture fallback if the id has
        /// no culture entry.
        /// </summary>
        private static bool TryMapLanguageCode(string? code, out int languageId, out string cultureCode)
        {
            languageId = ModuleDeclare.LangugeID;
            cultureCode = ResolveCultureCode(languageId);

            if (string.IsNullOrWhiteSpace(code))
                return false;

            string trimmed = code.Trim();
            if (LanguageCodeLookup.TryGetValue(trimmed, out int mapped))
            {
                languageId = mapped;
                cultureCode = ResolveCultureCode(languageId, trimmed);
                return true;
            }

            string normalized = trimmed.ToLowerInvariant();
            if (LanguageCodeLookup.TryGetValue(normalized, out mapped))
            {
                languageId = mapped;
                cultureCode = ResolveCultureCode(languageId, trimmed);
                return true;
            }

            if (int.TryParse(trimmed, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int numericLanguage))
            {
                languageId = ModuleFunction.NormalizeLanguageIdExternal(numericLanguage);
                cultureCode = ResolveCultureCode(languageId);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the mapped culture when it is non-blank, then the non-blank fallback, and lastly
        /// the current UI culture name.
        /// </summary>
        private static string ResolveCultureCode(int languageId, string? fallback = null)
        {
            if (LanguageCultureLookup.TryGetValue(languageId, out string? culture) && !string.IsNullOrWhiteSpace(culture))
                return culture;

            if (!string.IsNullOrWhiteSpace(fallback))
                return fallback;

            return System.Globalization.CultureInfo.CurrentUICulture.Name;
        }

        /// <summary>
        /// The warning is shown as a notification, and None is always returned, so callers receive
        /// no user choice from it.
        /// </summary>
        private DialogResult ShowWarning(string key, params object[] args)
        {
            ShowNotification(Notification.warn, "PromptWarningTitle", key, args);
            return DialogResult.None;
        }

        /// <summary>
        /// The rectangle is computed only when the step is reached, so it follows the tree's layout
        /// at that moment. The coordinate conversion matches BuildHighlightRectangle. A missing or
        /// zero-size node returns null, and with no Target or Region set, TrySetTourTarget then
        /// fails and the step is skipped.
        /// </summary>
        private void AddTourNode(List<TourStepDefinition> steps, SectionNodeType type, string titleKey, string contentKey)
        {
            if (sectionTreeEditor is null)
                return;

            steps.Add(new TourStepDefinition(null, null, titleKey, contentKey, () =>
            {
                Rectangle? localRect = sectionTreeEditor.GetTourNodeRectangle(type);
                if (!localRect.HasValue || localRect.Value.Width <= 0 || localRect.Value.Height <= 0)
                    return null;

                Rectangle screen = sectionTreeEditor.RectangleToScreen(localRect.Value);
                Point pos = new Point(screen.Left - Location.X, screen.Top - Location.Y);

                if (WindowState == FormWindowState.Maximized)
                {
                    Point clientOrigin = PointToScreen(Point.Empty);
                    Point offset = new Point(clientOrigin.X - Location.X, clientOrigin.Y - Location.Y);
                    pos = new Point(pos.X - offset.X, pos.Y - offset.Y);
                }

                return new Rectangle(pos, screen.Size);
            }));
        }

        private DialogResult ShowInfo(string key, params object[] args)
        {
            ShowNotification(Notification.info, "PromptInfoTitle", key, args);
            return DialogResult.None;
        }

        /// <summary>
        /// Nothing is shown once the form is disposed or before its handle exists. The title is
        /// localized by key, and the message goes through LocalizeText with args. The notification
        /// is aligned top-right and uses the form's font.
        /// </summary>
        private void ShowNotification(Action<Form, string, string, TAlignFrom, Font, int?> notification, string titleKey, string messageKey, object[] args)
        {
            if (IsDisposed || !IsHandleCreated)
                return;

            notification(
                this,
                LocalizationProvider.T(titleKey),
                LocalizeText(messageKey, args),
                TAlignFrom.TR,
                Font,
                4);
        }

        /// <summary>
        /// Unlike the notification helpers, this opens a modal message box and returns the button
        /// the user chose.
        /// </summary>
        private DialogResult ShowQuestion(string key, MessageBoxButtons buttons, params object[] args)
        {
            return MessageBox.Show(
                this,
                LocalizeText(key, args),
                LocalizationProvider.T("PromptInfoTitle"),
                buttons,
                MessageBoxIcon.Question);
        }

        /// <summary>
        /// The message is shown as given, without localization; only the title is localized. None
        /// is returned even when nothing is shown.
        /// </summary>
        private DialogResult ShowRawError(string message)
        {
            if (!IsDisposed && IsHandleCreated)
            {
                Notification.error(
                    this,
                    LocalizationProvider.T("PromptErrorTitle"),
                    message,
                    TAlignFrom.TR,
                    Font,
                    4);
            }
            return DialogResult.None;
        }

        /// <summary>
        /// The tour is closed first. The timer is stopped before it is disposed. The database and
        /// preview document references are set to null after disposal, and _updateLifetime is
        /// cancelled before base.OnFormClosed runs.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            CloseTourSession();
            _selectionPreviewTimer.Stop();
            _selectionPreviewTimer.Dispose();
            _db?.Dispose();
            _db = null;
            DisposeColorSwatches();
            _previewDocument?.Dispose();
            _previewDocument = null;
            _updateLifetime.Cancel();
            base.OnFormClosed(e);
        }
    }
}
