/*
 * Converts between the form's live editing state and a FieldConfig. BuildCurrentConfigSnapshot
 * copies fields, header mode, the parameter and stat selections and titles into a new config, and
 * ApplyConfig does the reverse: it fills null members with defaults, pushes values into controls,
 * the report view model and the workbench, then refreshes the summary and preview. LoadConfig
 * clears the template choice and reloads templates from the profile. Field list changes rebind the
 * fixed-info editor, and a row paint handler draws a progress fill.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CallaRio.Localization;
using CallaRio.Models.SectionWorkbench;
using AntdUI;


namespace CallaRio
{
    public partial class ChartForm
    {
        /// <summary>
        /// The snapshot always has SchemaVersion 1, null PrintOptions and an empty
        /// SelectedTemplateId, whatever the current state holds. Parameters come from the ordered
        /// list when it has entries, and otherwise from the _selectedParameters set in that set's
        /// enumeration order. With neither, the list is empty.
        /// </summary>
        private FieldConfig BuildCurrentConfigSnapshot()
        {
            return new FieldConfig
            {
                SchemaVersion = 1,
                Fields = _fields.Select(f => new FieldItem
                {
                    Key = f.Key,
                    DisplayName = f.DisplayName,
                    DefaultValue = f.Input
                }).ToList(),
                PrintOptions = null,
                AxisDefaults = _config?.AxisDefaults ?? new AxisDefaults(),
                UseSymbolHeader = _headerDisplayMode == HeaderDisplayMode.SymbolWithUnit,
                SelectedParameters = (_selectedParameterOrder.Count > 0)
                    ? new List<string>(_selectedParameterOrder)
                    : (_selectedParameters?.ToList() ?? new List<string>()),
                SelectedStats = _selectedStatKeys.Count > 0
                    ? _selectedStatKeys.ToList()
                    : new List<string>(),
                ReportTitle = ResolveReportTitle(),
                InfoSectionTitle = ResolveInfoSectionTitle(),
                EnableSummary = _showSummaryStats,
                SelectedTemplateId = string.Empty
            };
        }


        private void LoadConfig()
        {
            _selectedTemplateId = null;
            ReloadTemplatesFromProfile();
        }
        /// <summary>
        /// The passed config is changed in place: null members are defaulted and field keys are
        /// normalized and written back. It is then kept as _config, so the caller's object and
        /// _config are the same instance.
        /// </summary>
        private void ApplyConfig(FieldConfig config)
        {
            // Every collection and string member gets a non-null default here, so the code below
            // can enumerate and read them without null checks.
            _config = config ?? new FieldConfig();
            _config.Fields ??= new List<FieldItem>();
            _config.AxisDefaults ??= new AxisDefaults();
            _config.SelectedParameters ??= new List<string>();
            _config.SelectedStats ??= new List<string>();
            _config.ReportTitle ??= string.Empty;
            _config.InfoSectionTitle ??= "基础信息";
            _config.SelectedTemplateId ??= string.Empty;

            _headerDisplayMode = _config.UseSymbolHeader ? HeaderDisplayMode.SymbolWithUnit : HeaderDisplayMode.TitleWithSymbol;

            // Blank stat keys are dropped. _hasCustomStatSelection is true only if at least one
            // non-blank key survives.
            _selectedStatKeys.Clear();
            foreach (string key in _config.SelectedStats.Where(static s => !string.IsNullOrWhiteSpace(s)))
                _selectedStatKeys.Add(key);
            _hasCustomStatSelection = _selectedStatKeys.Count > 0;
            _showSummaryStats = _config.EnableSummary;
            UpdateSummaryPanelVisibility();

            _infoSectionTitle = _config.InfoSectionTitle;

            // The flag is true only while the text box is set from the config and is lowered
            // straight after. Code that reads _suppressInfoTitleChange can use it to tell this
            // load apart from user typing.
            _suppressInfoTitleChange = true;

            infoTitleInput.Text = _infoSectionTitle;


            _suppressInfoTitleChange = false;
            AdjustInfoTitleWidth();

            _reportViewModel.InfoSectionTitle = ResolveInfoSectionTitle();
            _reportViewModel.ReportTitle = ResolveReportTitle();
            // A blank or whitespace template id is stored as null rather than as an empty string.
            _selectedTemplateId = string.IsNullOrWhiteSpace(_config.SelectedTemplateId) ? null : _config.SelectedTemplateId;

            // While the flag is set, Fields_ListChanged returns early. The clear and each Add
            // therefore do not rebind fixfile one by one; it is bound once, after the loop.
            _suppressFieldEvents = true;
            _fields.Clear();
            for (int i = 0; i < _config.Fields.Count; i++)
            {
                FieldItem item = _config.Fields[i];
                // The index is passed so the key can be normalized by position. Writing the result
                // back to item keeps the config and the view models in agreement.
                string normalizedKey = NormalizeFieldKey(item.Key, i);
                item.Key = normalizedKey;
                _fields.Add(new FieldViewModel
                {
                    Key = normalizedKey,
                    DisplayName = item.DisplayName,
                    Input = item.DefaultValue
                });
            }
            _suppressFieldEvents = false;

            _binding.DataSource = _fields;
            fixfile.BindFields(_fields);
            ApplyFixFileColumnHeaders();

            SyncWorkbenchInfoNodesFromFields();

            ApplyPrintingPreferences(_config.PrintOptions);

            // A non-empty list is normalized. If nothing survives normalization, the set becomes
            // null and the order list is the empty result. The set uses ParameterComparer, so its
            // membership tests follow that comparer rather than default string equality.
            if (_config.SelectedParameters.Count > 0)
            {
                _selectedParameterOrder = NormalizeParameterOrder(_config.SelectedParameters);
                _selectedParameters = _selectedParameterOrder.Count > 0
                    ? new HashSet<string>(_selectedParameterOrder, ParameterComparer)
                    : null;
            }
            else
            {
                _selectedParameterOrder.Clear();
                _selectedParameters = null;
            }

            // These refreshes run last, after every piece of state above has been assigned from
            // the config.
            RefreshSummaryTableSelection();
            RefreshPreview(force: false);
            SyncWorkbenchContainerDataFromState();
        }





        /// <summary>
        /// Draws a progress fill on one row, scaled by rowProgress. Example: a row 400 px wide at
        /// rowProgress 0.25 gets a 100 px fill, and rowProgress also sets the alpha.
        /// </summary>
        private void sampleGrid_RowPaint(object sender, TablePaintRowEventArgs e)
        {
            // Only the row at progressRowIndex is painted, and only when rowProgress is above
            // zero, so a progress of 0 draws nothing.
            if (progressRowIndex == e.RowIndex && rowProgress > 0)
            {
                e.g.Fill(
                    Style.rgba(Style.Db.SuccessBorder, rowProgress),
                    new Rectangle(e.Rect.X, e.Rect.Y, (int)(e.Rect.Width * rowProgress), e.Rect.Height)
                );
            }
        }


        /// <summary>
        /// Only structural changes (add, delete, reset) rebind the fields. In-place item edits do
        /// not. All changes are ignored while ApplyConfig repopulates the list.
        /// </summary>
        private void Fields_ListChanged(object? sender, System.ComponentModel.ListChangedEventArgs e)
        {
            if (_suppressFieldEvents)
                return;

            if (e.ListChangedType == System.ComponentModel.ListChangedType.ItemAdded
                || e.ListChangedType == System.ComponentModel.ListChangedType.ItemDeleted
                || e.ListChangedType == System.ComponentModel.ListChangedType.Reset)
            {
                fixfile.BindFields(_fields);
            }
        }
        /// <summary>
        /// The axis combos are filled without keeping any earlier selection.
        /// </summary>
        private void InitializeAxisCombos()
        {
            RefreshAxisComboItems(preserveSelection: false);
        }
    }
}
