/*
 * Edits a list of fixed label/value text rows for a chart section, shown in a two-column grid
 * bound to a BindingList of ChartForm.FieldViewModel through a BindingSource. LoadData turns a
 * JsonObject with a "Rows" array into a fresh list, SaveData writes the non-blank rows back in the
 * same shape, and BindFields lets a caller hand in its own list instead. Loading, adding, removing
 * and moving rows all end in BindGrid, which reattaches the list, relabels the columns and raises
 * DataChanged; edits to the list itself also reach BindGrid through Fields_ListChanged. The add
 * button either raises CommandRequested for a subscriber or, with none, opens a checklist of text
 * parameters from the host ChartForm plus two built-in tokens and adds the chosen ones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Windows.Forms;
using CallaRio.Controls.Selection;
using CallaRio.Features.Charting;
using CallaRio.Features.Charting.SectionWorkbench;
using CallaRio.Infrastructure.DbHelper;
using CallaRio.Localization;

namespace CallaRio.Controls.Workbench
{
    public class FixFileBoxEditorControl : UserControl, ISectionContainerContentEditor
    {
        /// <summary>
        /// Sits between _fields and the grid; its Current and Position give the selected row that
        /// delete and move act on.
        /// </summary>
        private readonly BindingSource _binding = new();
        /// <summary>
        /// The list being edited; Fields_ListChanged is attached only to the list held here, so
        /// every swap unsubscribes the old list first.
        /// </summary>
        private BindingList<ChartForm.FieldViewModel> _fields = new();

        public FixFileBoxEditorControl()
        {
            // Controls must exist before InitializeGrid configures the grid.
            InitializeComponent();
            Dock = DockStyle.Fill;
            InitializeGrid();
        }

        /// <summary>
        /// When set, this host wins over the form found by FindForm, so the control can be used
        /// where its containing form is not a ChartForm.
        /// </summary>
        internal ChartForm HostChartForm { get; set; }

        public AntdUI.PageHeader HeaderBar => fixFileHeaderBar;
        public DataGridView Grid => fixFileGrid;
        public AntdUI.Button FixItemUpButton => fixFileMoveUpButton;
        public AntdUI.Button FixItemDownButton => fixFileMoveDownButton;
        public AntdUI.Button FixAddButton => fixFileAddButton;
        public AntdUI.Button FixDeleteButton => fixFileDeleteButton;

        private DataGridView dgvFixfile => fixFileGrid;
        private AntdUI.PageHeader windowBar => fixFileHeaderBar;
        private AntdUI.Button FixDelBtn => fixFileDeleteButton;
        private AntdUI.Button FixAddBtn => fixFileAddButton;
        private AntdUI.Button FixItemDown => fixFileMoveDownButton;
        private AntdUI.Button FixItemUp => fixFileMoveUpButton;

        /// <summary>
        /// Raised at the end of BindGrid and again by the add, remove and move paths, so one user
        /// action can raise it more than once.
        /// </summary>
        public event EventHandler DataChanged;
        /// <summary>
        /// Only its presence matters to the add button: with a subscriber the add is delegated,
        /// without one the parameter dialog opens here.
        /// </summary>
        public event EventHandler<SectionEditorCommandEventArgs> CommandRequested;

        public void ApplyLocalization()
        {
            fixFileHeaderBar.Text = LocalizationProvider.T("ChartSectionFixedInfo");
            UpdateColumnHeaders();
        }

        /// <summary>
        /// Passing the list already held only rebinds, which keeps the ListChanged handler from
        /// being attached twice; a new list is used as is, so grid edits change the caller's list.
        /// </summary>
        public void BindFields(BindingList<ChartForm.FieldViewModel> fields)
        {
            if (ReferenceEquals(_fields, fields))
            {
                BindGrid();
                return;
            }

            _fields.ListChanged -= Fields_ListChanged;
            _fields = fields;
            _fields.ListChanged += Fields_ListChanged;
            BindGrid();
        }

        /// <summary>
        /// The previous list is replaced, not merged, and always with at least one row.
        /// </summary>
        public void LoadData(JsonObject data)
        {
            var fields = new BindingList<ChartForm.FieldViewModel>();
            var rows = ReadRows(data).ToList();
            // An empty or missing "Rows" still yields one blank row so the grid shows an editable
            // line; SaveData drops it again while it stays blank.
            if (rows.Count == 0)
            {
                rows.Add(new FieldRowData(string.Empty, string.Empty, string.Empty));
            }

            foreach (var row in rows)
            {
                fields.Add(new ChartForm.FieldViewModel
                {
                    Key = row.Key,
                    DisplayName = NormalizeInfoFieldLabel(row.Label, row.Value),
                    Input = row.Value
                });
            }

            _fields.ListChanged -= Fields_ListChanged;
            _fields = fields;
            _fields.ListChanged += Fields_ListChanged;
            BindGrid();
        }

        /// <summary>
        /// Rows whose label and value are both blank are left out regardless of Key; nulls are
        /// written as empty strings so ReadRows can read the output back.
        /// </summary>
        public JsonObject SaveData()
        {
            var rows = new JsonArray();
            foreach (var field in _fields)
            {
                if (string.IsNullOrWhiteSpace(field.DisplayName) && string.IsNullOrWhiteSpace(field.Input))
                {
                    continue;
                }

                rows.Add(new JsonObject
                {
                    ["Key"] = field.Key ?? string.Empty,
                    ["Label"] = field.DisplayName ?? string.Empty,
                    ["Value"] = field.Input ?? string.Empty
                });
            }

            return new JsonObject
            {
                ["Rows"] = rows
            };
        }

        /// <summary>
        /// Any add, remove, move or item change on the bound list rebinds the grid and raises
        /// DataChanged.
        /// </summary>
        private void Fields_ListChanged(object sender, ListChangedEventArgs e)
        {
            BindGrid();
        }

        /// <summary>
        /// EnsureColumns runs first so the DisplayName and Input columns exist before the data
        /// source is attached and the headers are set.
        /// </summary>
        private void BindGrid()
        {
            EnsureColumns();
            _binding.DataSource = _fields;
            dgvFixfile.DataSource = _binding;
            UpdateColumnHeaders();
            dgvFixfile.Refresh();
            DataChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Clearing both data sources before BindGrid makes the grid rebuild its rows from the
        /// list, then the requested row is selected.
        /// </summary>
        private void RebindGrid(int? selectIndex = null)
        {
            dgvFixfile.DataSource = null;
            _binding.DataSource = null;
            BindGrid();

            if (selectIndex.HasValue)
            {
                SelectRowSafely(selectIndex.Value);
            }
        }

        private void InitializeGrid()
        {
            // With generation off, only the two columns built by EnsureColumns are shown; the
            // user-add row gives a blank line for new entries.
            dgvFixfile.AutoGenerateColumns = false;
            dgvFixfile.AllowUserToAddRows = true;
            dgvFixfile.AllowUserToDeleteRows = false;
            dgvFixfile.AllowUserToResizeRows = false;
            dgvFixfile.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvFixfile.MultiSelect = false;
            dgvFixfile.EditMode = DataGridViewEditMode.EditOnEnter;
            // Conversion errors from cell edits are suppressed by DgvFixfile_DataError.
            dgvFixfile.DataError += DgvFixfile_DataError;
        }

        /// <summary>
        /// Only the column count is checked, so any two existing columns are kept as they are.
        /// </summary>
        private void EnsureColumns()
        {
            if (dgvFixfile.Columns.Count == 2)
            {
                return;
            }

            dgvFixfile.Columns.Clear();
            dgvFixfile.Columns.Add(new DataGridViewTextBoxColumn
            {
                DataPropertyName = nameof(ChartForm.FieldViewModel.DisplayName),
                AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill
            });
            dgvFixfile.Columns.Add(new DataGridViewTextBoxColumn
            {
                DataPropertyName = nameof(ChartForm.FieldViewModel.Input),
                AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill
            });
        }

        private void UpdateColumnHeaders()
        {
            if (dgvFixfile.Columns.Count < 2)
            {
                return;
            }

            dgvFixfile.Columns[0].HeaderText = LocalizationProvider.T("FixFileColumnField");
            dgvFixfile.Columns[1].HeaderText = LocalizationProvider.T("FixFileColumnValue");
        }

        /// <summary>
        /// Lazy: missing data or a non-array "Rows" yields nothing, non-object entries are skipped
        /// and missing properties become empty strings.
        /// </summary>
        private static IEnumerable<FieldRowData> ReadRows(JsonObject data)
        {
            if (data is null || data["Rows"] is not JsonArray rows)
            {
                yield break;
            }

            foreach (var row in rows.OfType<JsonObject>())
            {
                yield return new FieldRowData(
                    row["Key"]?.ToString() ?? string.Empty,
                    row["Label"]?.ToString() ?? string.Empty,
                    row["Value"]?.ToString() ?? string.Empty);
            }
        }

        private void FixAddBtn_Click(object sender, EventArgs e)
        {
            if (CommandRequested is null)
            {
                AddTextFieldsFromParameters();
                return;
            }

            CommandRequested(this, new SectionEditorCommandEventArgs(SectionEditorCommandKind.OpenParameterTransfer));
        }

        /// <summary>
        /// Nothing is removed when the binding source has no current row.
        /// </summary>
        private void FixDelBtn_Click(object sender, EventArgs e)
        {
            if (_binding.Current is null)
            {
                return;
            }

            RemoveField();
        }

        private void FixItemDown_Click(object sender, EventArgs e)
        {
            // Direction +1 moves the selected row down, -1 moves it up.
            MoveSelectedRow(dgvFixfile, 1);
        }

        private void FixItemUp_Click(object sender, EventArgs e)
        {
            MoveSelectedRow(dgvFixfile, -1);
        }

        private void AddTextFieldsFromParameters()
        {
            var host = GetHostForm();
            // With a host whose template data is not ready the add is abandoned; without any host
            // it continues with no parameters, offering only the two built-in tokens.
            if (host is not null && !host.EnsureTemplateDataReady(LocalizeText("ActionAddTextParameter")))
            {
                return;
            }

            var descriptors = host?.ParameterDescriptors ?? new List<SampleTableBuilder.ParameterDescriptor>();
            // An empty descriptor list makes the host build its sample table once, and the
            // descriptors are read again.
            if (descriptors.Count == 0 && host is not null)
            {
                host.BindSampleTable();
                descriptors = host.ParameterDescriptors ?? new List<SampleTableBuilder.ParameterDescriptor>();
            }

            // Keeps descriptors accepted by IsTextInputDescriptor that have a positive ParamId.
            descriptors = descriptors
                .Where(IsTextInputDescriptor)
                .Where(d => d.ParamId > 0)
                .ToList();

            // Maps the dialog's tokens back to descriptors; ToDictionary throws if two descriptors
            // share a ParamId.
            var descriptorById = descriptors.Count == 0
                ? new Dictionary<int, SampleTableBuilder.ParameterDescriptor>()
                : descriptors.ToDictionary(d => d.ParamId);

            // Keys already in the grid, trimmed and compared ignoring case; blank keys are
            // ignored.
            var existingKeys = new HashSet<string>(
                _fields.Select(field => field.Key?.Trim() ?? string.Empty)
                    .Where(key => !string.IsNullOrWhiteSpace(key)),
                StringComparer.OrdinalIgnoreCase);
            // Parameters whose Field is already a key are not offered; each item's token is its
            // ParamId in invariant form, and items are sorted by their text.
            var items = descriptors.Count == 0
                ? new List<TransferItem>()
                : descriptors
                    .Where(descriptor => !existingKeys.Contains(descriptor.Field))
                    .Select(descriptor =>
                    {
                        var label = descriptor.GetTreeLabel(ModuleDeclare.LangugeID);
                        var token = descriptor.ParamId.ToString(CultureInfo.InvariantCulture);
                        return new TransferItem(label, token)
                        {
                            ID = token,
                            Name = label,
                            Tag = descriptor
                        };
                    })
                    .OrderBy(item => item.Text, StringComparer.CurrentCultureIgnoreCase)
                    .ToList();

            if (!existingKeys.Contains("__StdCode"))
            {
                items.Insert(0, new TransferItem(LocalizeText("InfoTemplateStd"), "__StdCode"));
            }

            if (!existingKeys.Contains("__Standard"))
            {
                // With neither built-in present the order is __StdCode at 0, then __Standard at 1,
                // then the parameters; if __StdCode already exists, __Standard goes to 0.
                items.Insert(existingKeys.Contains("__StdCode") ? 0 : 1, new TransferItem(LocalizeText("InfoTemplateType"), "__Standard"));
            }

            // Empty only when both built-in keys exist and no parameter is left to offer.
            if (items.Count == 0)
            {
                return;
            }

            using var dialog = new CheckListBoxForm();
            dialog.SetItems(items);
            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            // A null selection counts as none.
            var selectedKeys = dialog.SelectedKeys ?? Array.Empty<string>();
            if (selectedKeys.Count == 0)
            {
                return;
            }

            bool addedAny = false;
            foreach (var token in selectedKeys)
            {
                if (string.Equals(token, "__StdCode", StringComparison.OrdinalIgnoreCase))
                {
                    // The value is the host's template standard code, falling back to the global
                    // search data.
                    addedAny |= AddFixedTextField(token, LocalizeText("InfoTemplateStd"), ResolveStandardCode(host));
                    continue;
                }

                if (string.Equals(token, "__Standard", StringComparison.OrdinalIgnoreCase))
                {
                    var standardName = TemplateStandardHelper.GetLabel(ResolveStandardKey(host));
                    addedAny |= AddFixedTextField(token, LocalizeText("InfoTemplateType"), standardName);
                    continue;
                }

                // Tokens that are not integers or not in descriptorById are skipped.
                if (string.IsNullOrWhiteSpace(token) || !int.TryParse(token, out var paramId) || !descriptorById.TryGetValue(paramId, out var descriptor))
                {
                    continue;
                }

                var title = descriptor.GetLocalizedTitle(ModuleDeclare.LangugeID);
                var identity = descriptor.Field;
                // The first non-blank sample cell for the field wins; otherwise the user parameter
                // default is used, and the result may still be null.
                var value = TryGetFirstSampleValue(host, identity);
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = ResolveUserParameterDefault(paramId);
                }

                // The row key is the descriptor's Field, the same value the offer list was
                // filtered against, not the ParamId token.
                addedAny |= AddFixedTextField(identity, title, value);
            }

            if (addedAny)
            {
                // Reselects the last row after the adds.
                RebindGrid(_fields.Count - 1);
            }
        }

        private static bool IsTextInputDescriptor(SampleTableBuilder.ParameterDescriptor descriptor)
        {
            return descriptor.InputType == 20 || descriptor.InputType == 30;
        }

        /// <summary>
        /// Returns null when there is no override and the containing form is not a ChartForm.
        /// </summary>
        private static ChartForm GetHostForm(Control control, ChartForm overrideHost)
        {
            return overrideHost ?? control.FindForm() as ChartForm;
        }

        private ChartForm GetHostForm()
        {
            return GetHostForm(this, HostChartForm);
        }

        /// <summary>
        /// Scans rows in order, skipping DBNull and blank cells, and returns the first value
        /// trimmed; null when there is no table, no field name or no such column.
        /// </summary>
        private static string TryGetFirstSampleValue(ChartForm host, string fieldName)
        {
            var table = host?.SampleTable;
            if (table is null || string.IsNullOrWhiteSpace(fieldName) || !table.Columns.Contains(fieldName))
            {
                return null;
            }

            foreach (DataRow row in table.Rows)
            {
                if (row[fieldName] == DBNull.Value)
                {
                    continue;
                }

                var value = row[fieldName]?.ToString();
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value.Trim();
                }
            }

            return null;
        }

        /// <summary>
        /// The first option with a matching ParamID decides: a blank value there gives null even if
        /// a later option matches too.
        /// </summary>
        private static string ResolveUserParameterDefault(int paramId)
        {
            var values = ModuleDeclare.SearchDataInfo.UserParm;
            if (values is null || values.Length == 0)
            {
                return null;
            }

            foreach (var option in values)
            {
                if (option.ParamID != paramId)
                {
                    continue;
                }

                return string.IsNullOrWhiteSpace(option.ParamValue) ? null : option.ParamValue.Trim();
            }

            return null;
        }

        /// <summary>
        /// Strips a trailing copy of the value from the label: label "Batch: A12" with value "A12"
        /// loses "A12", then "Batch: " is trimmed to "Batch:" and the colon is removed, giving
        /// "Batch". A label equal to its value, ignoring case, becomes empty.
        /// </summary>
        private static string NormalizeInfoFieldLabel(string label, string value)
        {
            var normalizedLabel = (label ?? string.Empty).Trim();
            var normalizedValue = (value ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(normalizedLabel) ||
                string.IsNullOrWhiteSpace(normalizedValue) ||
                !normalizedLabel.EndsWith(normalizedValue, StringComparison.OrdinalIgnoreCase))
            {
                return normalizedLabel;
            }

            return normalizedLabel[..^normalizedValue.Length].TrimEnd().TrimEnd(':', '：', '-', '–').Trim();
        }

        /// <summary>
        /// The host's active code wins when not blank, else the global search data, else an empty
        /// string.
        /// </summary>
        private static string ResolveStandardCode(ChartForm host)
        {
            var standard = host?.ActiveTemplateStandardCode;
            if (string.IsNullOrWhiteSpace(standard))
            {
                standard = ModuleDeclare.SearchDataInfo.StandardCode;
            }

            return standard ?? string.Empty;
        }

        /// <summary>
        /// The host's active key wins when not blank, else the global standard name, else an empty
        /// string.
        /// </summary>
        private static string ResolveStandardKey(ChartForm host)
        {
            var standard = host?.ActiveTemplateStandardKey;
            return !string.IsNullOrWhiteSpace(standard)
                ? standard
                : ModuleDeclare.SearchDataInfo.StandardName ?? string.Empty;
        }

        /// <summary>
        /// Formats only when arguments are given, so a localized text containing braces comes back
        /// unchanged when called with none.
        /// </summary>
        private static string LocalizeText(string key, params object[] args)
        {
            if (args is null || args.Length == 0)
            {
                return LocalizationProvider.T(key);
            }

            return string.Format(CultureInfo.CurrentUICulture, LocalizationProvider.T(key), args);
        }

        /// <summary>
        /// Returns false without adding when a row already has this key, compared ignoring case; on
        /// success the new row is selected and true is returned.
        /// </summary>
        private bool AddFixedTextField(string id, string displayName, string value)
        {
            if (_fields.Any(field => string.Equals(field.Key, id, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }

            var field = new ChartForm.FieldViewModel
            {
                Key = id,
                DisplayName = displayName,
                Input = value ?? string.Empty
            };

            // Adds to the list the binding source currently shows when it is a BindingList,
            // otherwise to _fields.
            if (_binding.DataSource is BindingList<ChartForm.FieldViewModel> list)
            {
                list.Add(field);
                BindGrid();
                SelectRowSafely(list.Count - 1);
                DataChanged?.Invoke(this, EventArgs.Empty);
                return true;
            }

            _fields.Add(field);
            BindGrid();
            SelectRowSafely(_fields.Count - 1);
            DataChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        private void RemoveField()
        {
            if (_binding.Current is null)
            {
                return;
            }

            var list = _binding.DataSource as BindingList<ChartForm.FieldViewModel>;
            if (list is null)
            {
                return;
            }

            // Clamps the position into the list: Position 5 with three rows gives 2 and Position
            // -1 gives 0; with an empty list this gives 0, which the next check rejects.
            var index = Math.Max(0, Math.Min(_binding.Position, list.Count - 1));

            if (index < 0 || index >= list.Count)
            {
                return;
            }

            // Both data sources are detached before the list is edited; the list's ListChanged
            // handler still runs BindGrid on RemoveAt.
            dgvFixfile.DataSource = null;
            _binding.DataSource = null;
            list.RemoveAt(index);
            // When the last row is gone, the grid is rebound with no row selected.
            if (list.Count == 0)
            {
                BindGrid();
                dgvFixfile.ClearSelection();
                DataChanged?.Invoke(this, EventArgs.Empty);
                return;
            }

            // Selects the row that moved into the removed slot, or the new last row: removing
            // index 2 of three rows selects index 1.
            var selectIndex = Math.Min(index, list.Count - 1);
            BindGrid();
            SelectRowSafely(selectIndex);
            DataChanged?.Invoke(this, EventArgs.Empty);
        }

        private void MoveSelectedRow(DataGridView grid, int direction)
        {
            var list = _binding.DataSource as BindingList<ChartForm.FieldViewModel>;
            if (list is null || list.Count == 0)
            {
                return;
            }

            // Same clamping as RemoveField; a move never wraps, so moving the first row up or the
            // last row down does nothing.
            var currentIndex = Math.Max(0, Math.Min(_binding.Position, list.Count - 1));

            if (currentIndex < 0 || currentIndex >= list.Count)
            {
                return;
            }

            var targetIndex = currentIndex + direction;
            if (targetIndex < 0 || targetIndex >= list.Count)
            {
                return;
            }

            dgvFixfile.DataSource = null;
            _binding.DataSource = null;
            // Removing then inserting swaps adjacent rows: moving down from index 1 puts the item
            // at index 2 and the old index 2 at 1.
            var item = list[currentIndex];
            list.RemoveAt(currentIndex);
            list.Insert(targetIndex, item);
            BindGrid();
            SelectRowSafely(targetIndex);
            DataChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Clamps the row into the grid's rows and keeps the current column when there is one;
        /// exceptions from setting the current cell or scrolling are swallowed.
        /// </summary>
        private void SelectRowSafely(int index)
        {
            if (dgvFixfile.Columns.Count == 0 || dgvFixfile.Rows.Count == 0)
            {
                return;
            }

            var rowIndex = Math.Max(0, Math.Min(index, dgvFixfile.Rows.Count - 1));
            var currentColumn = 0;
            if (dgvFixfile.CurrentCell is not null)
            {
                currentColumn = Math.Max(0, Math.Min(dgvFixfile.CurrentCell.ColumnIndex, dgvFixfile.Columns.Count - 1));
            }

            try
            {
                dgvFixfile.ClearSelection();
                dgvFixfile.CurrentCell = dgvFixfile.Rows[rowIndex].Cells[currentColumn];
                dgvFixfile.FirstDisplayedScrollingRowIndex = rowIndex;
            }
            catch
            {
            }
        }

        private void DgvFixfile_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Keeps the grid from throwing on a bad cell value; the event is otherwise ignored.
            e.ThrowException = false;
        }

        /// <summary>
        /// One row as read from the "Rows" array, with missing values already turned into empty
        /// strings.
        /// </summary>
        private sealed record FieldRowData(string Key, string Label, string Value);

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.DataGridView fixFileGrid;
        private AntdUI.PageHeader fixFileHeaderBar;
        private AntdUI.Button fixFileDeleteButton;
        private AntdUI.Button fixFileAddButton;
        private AntdUI.Button fixFileMoveDownButton;
        private AntdUI.Button fixFileMoveUpButton;
        private System.Windows.Forms.TableLayoutPanel fixFileLayout;

        /// <summary>
        /// Releases the components container when there is one, then the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a one-column, two-row table: a header bar in a fixed 32-pixel row holding the
        /// four right-docked buttons, and the grid filling the rest; the button click handlers are
        /// wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.fixFileGrid = new System.Windows.Forms.DataGridView();
            this.fixFileHeaderBar = new AntdUI.PageHeader();
            this.fixFileDeleteButton = new AntdUI.Button();
            this.fixFileAddButton = new AntdUI.Button();
            this.fixFileMoveDownButton = new AntdUI.Button();
            this.fixFileMoveUpButton = new AntdUI.Button();
            this.fixFileLayout = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.fixFileGrid)).BeginInit();
            this.fixFileHeaderBar.SuspendLayout();
            this.fixFileLayout.SuspendLayout();
            this.SuspendLayout();
            //
            // fixFileGrid
            //
            this.fixFileGrid.BackgroundColor = System.Drawing.SystemColors.ButtonHighlight;
            this.fixFileGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.fixFileGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fixFileGrid.Location = new System.Drawing.Point(3, 35);
            this.fixFileGrid.Name = "fixFileGrid";
            this.fixFileGrid.RowHeadersWidth = 51;
            this.fixFileGrid.Size = new System.Drawing.Size(532, 254);
            this.fixFileGrid.TabIndex = 0;
            //
            // fixFileHeaderBar
            //
            this.fixFileHeaderBar.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.fixFileHeaderBar.CloseSize = 60;
            this.fixFileHeaderBar.Controls.Add(this.fixFileDeleteButton);
            this.fixFileHeaderBar.Controls.Add(this.fixFileAddButton);
            this.fixFileHeaderBar.Controls.Add(this.fixFileMoveDownButton);
            this.fixFileHeaderBar.Controls.Add(this.fixFileMoveUpButton);
            this.fixFileHeaderBar.DividerMargin = 3;
            this.fixFileHeaderBar.DividerShow = true;
            this.fixFileHeaderBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fixFileHeaderBar.IconRatio = 2F;
            this.fixFileHeaderBar.Location = new System.Drawing.Point(3, 3);
            this.fixFileHeaderBar.MinimumSize = new System.Drawing.Size(0, 25);
            this.fixFileHeaderBar.Name = "fixFileHeaderBar";
            this.fixFileHeaderBar.ShowButton = true;
            this.fixFileHeaderBar.ShowIcon = true;
            this.fixFileHeaderBar.Size = new System.Drawing.Size(532, 26);
            this.fixFileHeaderBar.SubText = "";
            this.fixFileHeaderBar.TabIndex = 17;
            this.fixFileHeaderBar.Text = "CallaRio";
            //
            // fixFileDeleteButton
            //
            this.fixFileDeleteButton.Dock = System.Windows.Forms.DockStyle.Right;
            this.fixFileDeleteButton.Ghost = true;
            this.fixFileDeleteButton.IconRatio = 1.2F;
            this.fixFileDeleteButton.IconSvg = "MinusOutlined";
            this.fixFileDeleteButton.Location = new System.Drawing.Point(232, 0);
            this.fixFileDeleteButton.Name = "fixFileDeleteButton";
            this.fixFileDeleteButton.Radius = 0;
            this.fixFileDeleteButton.Size = new System.Drawing.Size(30, 26);
            this.fixFileDeleteButton.TabIndex = 17;
            this.fixFileDeleteButton.WaveSize = 0;
            this.fixFileDeleteButton.Click += new System.EventHandler(this.FixDelBtn_Click);
            //
            // fixFileAddButton
            //
            this.fixFileAddButton.Dock = System.Windows.Forms.DockStyle.Right;
            this.fixFileAddButton.Ghost = true;
            this.fixFileAddButton.IconRatio = 1.2F;
            this.fixFileAddButton.IconSvg = "PlusOutlined";
            this.fixFileAddButton.Location = new System.Drawing.Point(262, 0);
            this.fixFileAddButton.Name = "fixFileAddButton";
            this.fixFileAddButton.Radius = 0;
            this.fixFileAddButton.Size = new System.Drawing.Size(30, 26);
            this.fixFileAddButton.TabIndex = 16;
            this.fixFileAddButton.WaveSize = 0;
            this.fixFileAddButton.Click += new System.EventHandler(this.FixAddBtn_Click);
            //
            // fixFileMoveDownButton
            //
            this.fixFileMoveDownButton.Dock = System.Windows.Forms.DockStyle.Right;
            this.fixFileMoveDownButton.Ghost = true;
            this.fixFileMoveDownButton.IconRatio = 1.2F;
            this.fixFileMoveDownButton.IconSvg = "DownOutlined";
            this.fixFileMoveDownButton.Location = new System.Drawing.Point(292, 0);
            this.fixFileMoveDownButton.Name = "fixFileMoveDownButton";
            this.fixFileMoveDownButton.Radius = 0;
            this.fixFileMoveDownButton.Size = new System.Drawing.Size(30, 26);
            this.fixFileMoveDownButton.TabIndex = 15;
            this.fixFileMoveDownButton.WaveSize = 0;
            this.fixFileMoveDownButton.Click += new System.EventHandler(this.FixItemDown_Click);
            //
            // fixFileMoveUpButton
            //
            this.fixFileMoveUpButton.Dock = System.Windows.Forms.DockStyle.Right;
            this.fixFileMoveUpButton.Ghost = true;
            this.fixFileMoveUpButton.IconRatio = 1.2F;
            this.fixFileMoveUpButton.IconSvg = "UpOutlined";
            this.fixFileMoveUpButton.Location = new System.Drawing.Point(322, 0);
            this.fixFileMoveUpButton.Name = "fixFileMoveUpButton";
            this.fixFileMoveUpButton.Radius = 0;
            this.fixFileMoveUpButton.Size = new System.Drawing.Size(30, 26);
            this.fixFileMoveUpButton.TabIndex = 14;
            this.fixFileMoveUpButton.WaveSize = 0;
            this.fixFileMoveUpButton.Click += new System.EventHandler(this.FixItemUp_Click);
            //
            // fixFileLayout
            //
            this.fixFileLayout.ColumnCount = 1;
            this.fixFileLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.fixFileLayout.Controls.Add(this.fixFileHeaderBar, 0, 0);
            this.fixFileLayout.Controls.Add(this.fixFileGrid, 0, 1);
            this.fixFileLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fixFileLayout.Location = new System.Drawing.Point(0, 0);
            this.fixFileLayout.Name = "fixFileLayout";
            this.fixFileLayout.RowCount = 2;
            this.fixFileLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
            this.fixFileLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.fixFileLayout.Size = new System.Drawing.Size(538, 292);
            this.fixFileLayout.TabIndex = 18;
            //
            // FixFileBoxEditorControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.fixFileLayout);
            this.Name = "FixFileBoxEditorControl";
            this.Size = new System.Drawing.Size(538, 292);
            ((System.ComponentModel.ISupportInitialize)(this.fixFileGrid)).EndInit();
            this.fixFileHeaderBar.ResumeLayout(false);
            this.fixFileLayout.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
