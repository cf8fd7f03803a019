/*
 * Edits the axis and unit choices of a plot box and reports changes to its host. LoadData fills
 * the X/Y axis and X/Y unit combo boxes from a JsonObject and selects the stored values; SaveData
 * builds a new JsonObject from the current selections, label texts, feature-dot flag and item
 * lists. Changes leave the control through two events: DataChanged for any selection change, and
 * CommandRequested for redraw, feature-dot toggling, cyclic analysis and axis changes. The
 * _showFeatureDots field is shared by LoadData, the switch click handler and SaveData.
 */
using System.Linq;
using System.Text.Json.Nodes;
using CallaRio.Features.Charting.SectionWorkbench;
using CallaRio.Localization;

namespace CallaRio.Controls.Workbench
{
    public partial class PlotBoxEditorControl : UserControl, ISectionContainerContentEditor
    {
        /// <summary>
        /// Holds the feature-dot state that SaveData writes and the toggle command sends; LoadData
        /// copies it to the switch.
        /// </summary>
        private bool _showFeatureDots = true;

        public PlotBoxEditorControl()
        {
            InitializeComponent();
            // Axis combos raise both DataChanged and an AxisSelectionChanged command, while the
            // unit combos raise only DataChanged. Selection changes made by SetSelection during
            // LoadData also fire these handlers.
            cboX.SelectedIndexChanged += (_, _) => NotifyAxisSelectionChanged();
            cboY.SelectedIndexChanged += (_, _) => NotifyAxisSelectionChanged();
            cboXUnit.SelectedIndexChanged += (_, _) => NotifyDataChanged();
            cboYUnit.SelectedIndexChanged += (_, _) => NotifyDataChanged();
        }

        public ComboBox XAxisComboBox => cboX;
        public ComboBox YAxisComboBox => cboY;
        public ComboBox XAxisUnitComboBox => cboXUnit;
        public ComboBox YAxisUnitComboBox => cboYUnit;
        public AntdUI.Label XAxisLabel => LabelXAxis;
        public AntdUI.Label YAxisLabel => LabelYAxis;
        public AntdUI.Label XAxisUnitLabel => LabelXUnit;
        public AntdUI.Label YAxisUnitLabel => LabelYUnit;
        public AntdUI.Button RedrawButton => ReDrawBtn;
        public AntdUI.Switch FeatureDotsButton => ShowFeatureDotBtn;
        public AntdUI.Button CyclicAnalysisButton => CyclicAnalysisBtn;

        public event EventHandler DataChanged;
        public event EventHandler<SectionEditorCommandEventArgs> CommandRequested;

        /// <summary>
        /// Stored values are read before the lists are rebuilt, then added to their lists if
        /// absent, then selected. A missing or non-boolean ShowFeatureDots counts as true. Example:
        /// XItems ["Time","time",""] with XAxis "Strain" leaves cboX holding "Time" and "Strain",
        /// with "Strain" selected.
        /// </summary>
        public void LoadData(JsonObject data)
        {
            _showFeatureDots = ReadBoolean(data, "ShowFeatureDots", true);
            ShowFeatureDotBtn.Checked = _showFeatureDots;
            string? xAxis = ReadString(data, "XAxis");
            string? yAxis = ReadString(data, "YAxis");
            string? xUnit = ReadString(data, "XAxisUnit");
            string? yUnit = ReadString(data, "YAxisUnit");

            LoadCombo(cboX, ReadItems(data, "XItems"));
            LoadCombo(cboY, ReadItems(data, "YItems"));
            LoadCombo(cboXUnit, ReadItems(data, "XUnits"));
            LoadCombo(cboYUnit, ReadItems(data, "YUnits"));

            // Lookup here uses string equality, so it is case-sensitive, unlike the
            // case-insensitive de-duplication in LoadCombo.
            EnsureSelectionItem(cboX, xAxis);
            EnsureSelectionItem(cboY, yAxis);
            EnsureSelectionItem(cboXUnit, xUnit);
            EnsureSelectionItem(cboYUnit, yUnit);

            SetSelection(cboX, xAxis);
            SetSelection(cboY, yAxis);
            SetSelection(cboXUnit, xUnit);
            SetSelection(cboYUnit, yUnit);
            // Label texts are overwritten with localized strings, and SaveData stores those texts.
            ApplyLocalization();
            // Raised once at the end even when nothing changed.
            NotifyDataChanged();
        }
        public void ApplyLocalization()
        {
            LabelXAxis.Text = LocalizationProvider.T("ChartAxisXAxisLabel");
            LabelYAxis.Text = LocalizationProvider.T("ChartAxisYAxisLabel");
            LabelXUnit.Text = LocalizationProvider.T("ChartAxisXUnitLabel");
            LabelYUnit.Text = LocalizationProvider.T("ChartAxisYUnitLabel");
            featureDotsLabel.Text = LocalizationProvider.T("CharShowFeatureDotBtnTooltip");
        }

        public JsonObject SaveData()
        {
            // With no selected item, the combo's Text is used. Item lists go through BuildItems,
            // so the blank placeholder from LoadCombo is not saved and a list that loaded empty
            // saves as an empty array.
            return new JsonObject
            {
                ["XAxis"] = cboX.SelectedItem?.ToString() ?? cboX.Text,
                ["YAxis"] = cboY.SelectedItem?.ToString() ?? cboY.Text,
                ["XAxisUnit"] = cboXUnit.SelectedItem?.ToString() ?? cboXUnit.Text,
                ["YAxisUnit"] = cboYUnit.SelectedItem?.ToString() ?? cboYUnit.Text,
                ["XAxisLabel"] = LabelXAxis.Text,
                ["YAxisLabel"] = LabelYAxis.Text,
                ["XUnitLabel"] = LabelXUnit.Text,
                ["YUnitLabel"] = LabelYUnit.Text,
                ["ShowFeatureDots"] = _showFeatureDots,
                ["XItems"] = BuildItems(cboX),
                ["YItems"] = BuildItems(cboY),
                ["XUnits"] = BuildItems(cboXUnit),
                ["YUnits"] = BuildItems(cboYUnit)
            };
        }

        private void ReDrawBtn_Click(object sender, EventArgs e)
        {
            CommandRequested?.Invoke(this, new SectionEditorCommandEventArgs(SectionEditorCommandKind.RedrawPreview));
        }

        private void ShowFeatureDotBtn_Click(object sender, EventArgs e)
        {
            // The field, not the switch's Checked value, is flipped and sent as the command
            // argument.
            _showFeatureDots = !_showFeatureDots;
            CommandRequested?.Invoke(this, new SectionEditorCommandEventArgs(SectionEditorCommandKind.ToggleFeatureDots, _showFeatureDots));
        }

        private void CyclicAnalysisBtn_Click(object sender, EventArgs e)
        {
            CommandRequested?.Invoke(this, new SectionEditorCommandEventArgs(SectionEditorCommandKind.OpenCyclicCurveAnalysis));
        }
        /// <summary>
        /// Lazy sequence: empty when data is null or the key does not hold an array. Null elements
        /// become empty strings, which LoadCombo then drops.
        /// </summary>
        private static IEnumerable<string> ReadItems(JsonObject? data, string key)
        {
            if (data == null)
            {
                yield break;
            }

            if (data[key] is not JsonArray array)
            {
                yield break;
            }

            foreach (string item in array.Select(x => x?.ToString() ?? string.Empty))
            {
                yield return item;
            }
        }

        private static JsonArray BuildItems(ComboBox combo)
        {
            var array = new JsonArray();
            // Drops blank entries and case-insensitive duplicates, keeping the first spelling.
            foreach (string value in combo.Items.Cast<object>()
                         .Select(value => value?.ToString() ?? string.Empty)
                         .Where(value => !string.IsNullOrWhiteSpace(value))
                         .Distinct(StringComparer.OrdinalIgnoreCase))
            {
                array.Add(value);
            }

            return array;
        }

        private static string? ReadString(JsonObject? data, string key)
        {
            // Returns null when data or the key is missing; other nodes become their ToString
            // text.
            return data?[key]?.ToString();
        }

        private static bool ReadBoolean(JsonObject? data, string key, bool fallback)
        {
            // Falls back when the key is missing or the node is not a JsonValue convertible to
            // bool.
            return data?[key] is JsonValue value && value.TryGetValue(out bool result) ? result : fallback;
        }

        private static void LoadCombo(ComboBox combo, IEnumerable<string> items)
        {
            // Redraw stays suspended while the list is rebuilt, and the finally block always
            // resumes it.
            combo.BeginUpdate();
            try
            {
                combo.Items.Clear();
                foreach (string value in items
                             .Where(x => !string.IsNullOrWhiteSpace(x))
                             .Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    combo.Items.Add(value);
                }

                // Keeps at least one item, an empty string, in the list.
                if (combo.Items.Count == 0)
                {
                    combo.Items.Add(string.Empty);
                }
            }
            finally
            {
                combo.EndUpdate();
            }
        }

        private static void SetSelection(ComboBox combo, string? value)
        {
            // A blank value leaves the selection as it is, which after LoadCombo means no
            // selection.
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            int index = combo.Items.IndexOf(value);
            if (index >= 0)
            {
                combo.SelectedIndex = index;
            }
            else
            {
                combo.Items.Add(value);
                combo.SelectedItem = value;
            }
        }

        private static void EnsureSelectionItem(ComboBox combo, string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            if (!combo.Items.Contains(value))
            {
                combo.Items.Add(value);
            }
        }

        private void NotifyDataChanged()
        {
            DataChanged?.Invoke(this, EventArgs.Empty);
        }

        private void NotifyAxisSelectionChanged()
        {
            // DataChanged is raised before the command, so handlers of the command see the host
            // already notified.
            NotifyDataChanged();
            CommandRequested?.Invoke(this, new SectionEditorCommandEventArgs(SectionEditorCommandKind.AxisSelectionChanged));
        }

        private void windowBar_Click(object sender, EventArgs e)
        {

        }
    }
}
