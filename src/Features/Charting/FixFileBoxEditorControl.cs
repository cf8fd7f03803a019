/*
 * Edits a list of fixed header rows in a two-column grid, where each row holds a key, a label and
 * a value. The grid is bound through a BindingSource to a BindingList that can be swapped out.
 * LoadData turns a JSON object's Rows array into a new list, adding one blank row when the array
 * is empty, and SaveData writes the non-blank rows back in the same Key/Label/Value shape. Each
 * path that replaces or edits the list goes through BindGrid, which reattaches the binding,
 * refreshes the headers and raises DataChanged. The add button either hands off to a
 * CommandRequested subscriber or opens a checklist built from the host ChartForm's text parameters
 * plus two standard entries. The delete and move buttons detach the grid, change the list in
 * place, rebind and then select a clamped row.
 */
using AntdUI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Windows.Forms;
using CallaRio.Controls;
using CallaRio.Features.Charting.SectionWorkbench;
using CallaRio.Infrastructure;
using CallaRio.Localization;

namespace CallaRio.Features.Charting
{
    /// <summary>
    /// 统一样本参数资料编辑器，负责管理表头固定信息字段。
    /// </summary>
    public class FixFileBoxEditorControl : UserControl, ISectionContainerContentEditor
    {
        private System.ComponentModel.IContainer? components = null;
        private DataGridView fixFileGrid;
        private PageHeader fixFileHeaderBar;
        private AntdUI.Button fixFileDeleteButton;
        private AntdUI.Button fixFileAddButton;
        private AntdUI.Button fixFileMoveDownButton;
        private AntdUI.Button fixFileMoveUpButton;
        private TableLayoutPanel fixFileLayout;

        /// <summary>
        /// The single binding source between the grid and the current list, reused across every
        /// rebind.
        /// </summary>
        private readonly BindingSource _binding = new BindingSource();
        /// <summary>
        /// The list being edited. BindFields and LoadData replace it, and the ListChanged
        /// subscription is moved to each new list so that edits to it rebind the grid.
        /// </summary>
        private BindingList<ChartForm.FieldViewModel> _fields = new BindingList<ChartForm.FieldViewModel>();

        public FixFileBoxEditorControl()
        {
            InitializeComponent();
            Dock = DockStyle.Fill;
            InitializeGrid();
        }

        public event EventHandler? DataChanged;
        public event EventHandler<SectionEditorCommandEventArgs>? CommandRequested;

        /// <summary>
        /// When set, this host is used instead of the form found by walking up the control tree.
        /// </summary>
        internal ChartForm? HostChartForm { get; set; }

        /// <summary>
        /// Private aliases used by the handlers and helpers below; the public properties that
        /// follow expose the same controls to the host.
        /// </summary>
        private DataGridView dgvFixfile => fixFileGrid;
        private PageHeader windowBar => fixFileHeaderBar;
        private AntdUI.Button FixDelBtn => fixFileDeleteButton;
        private AntdUI.Button FixAddBtn => fixFileAddButton;
        private AntdUI.Button FixItemDown => fixFileMoveDownButton;
        private AntdUI.Button FixItemUp => fixFileMoveUpButton;

        public PageHeader HeaderBar => fixFileHeaderBar;
        public DataGridView Grid => fixFileGrid;
        public AntdUI.Button FixItemUpButton => fixFileMoveUpButton;
        public AntdUI.Button FixItemDownButton => fixFileMoveDownButton;
        public AntdUI.Button FixAddButton => fixFileAddButton;
        public AntdUI.Button FixDeleteButton => fixFileDeleteButton;

        public void ApplyLocalization()
        {
            fixFileHeaderBar.Text = LocalizationProvider.T("ChartSectionFixedInfo");
            UpdateColumnHeaders();
        }

        public void BindFields(BindingList<ChartForm.FieldViewModel> fields)
        {
            // Rebinding the same list only refreshes the grid, which avoids subscribing the
            // ListChanged handler twice.
            if (ReferenceEquals(_fields, fields))
            {
                BindGrid();
                return;
            }

            // The old list is unsubscribed first, so later edits to it no longer rebind this grid.
            _fields.ListChanged -= Fields_ListChanged;
            _fields = fields;
            _fields.ListChanged += Fields_ListChanged;
            BindGrid();
        }

        public void LoadData(JsonObject data)
        {
            var fields = new BindingList<ChartForm.FieldViewModel>();
            var rows = ReadRows(data).ToList();
            // With no stored rows the grid still starts with one empty row. SaveData drops that
            // row again unless the user fills in a label or a value.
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

        public JsonObject SaveData()
        {
            var rows = new JsonArray();
            foreach (var field in _fields)
            {
                // Rows whose label and value are both blank are left out, whatever their Key
                // holds.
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

            // The output shape {"Rows":[{"Key","Label","Value"}]} is the shape ReadRows reads
            // back, so a save followed by a load keeps keys, labels and values.
            return new JsonObject
            {
                ["Rows"] = rows
            };
        }

        /// <summary>
        /// Any add, remove, move or item change in the bound list rebuilds the binding and, through
        /// BindGrid, raises DataChanged.
        /// </summary>
        private void Fields_ListChanged(object? sender, ListChangedEventArgs e)
        {
            BindGrid();
        }

        private void BindGrid()
        {
            // Columns must exist before the data source is attached, because AutoGenerateColumns
            // is off and the grid would otherwise bind with no columns.
            EnsureColumns();
            _binding.DataSource = _fields;
            dgvFixfile.DataSource = _binding;
            UpdateColumnHeaders();
            dgvFixfile.Refresh();
            // Every rebind raises DataChanged, so loads, swaps and list edits all notify the host
            // through this one place.
            DataChanged?.Invoke(this, EventArgs.Empty);
        }

        private void RebindGrid(int? selectIndex = null)
        {
            // Clearing both data sources before BindGrid makes the grid rebuild its rows from the
            // list instead of keeping the old binding state.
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
            // Only the two columns built in EnsureColumns are shown, so Key stays hidden. Rows the
            // user types into the new-row line get no Key from this control.
            dgvFixfile.AutoGenerateColumns = false;
            dgvFixfile.AllowUserToAddRows = true;
            dgvFixfile.AllowUserToDeleteRows = false;
            dgvFixfile.AllowUserToResizeRows = false;
            dgvFixfile.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvFixfile.MultiSelect = false;
            dgvFixfile.EditMode = DataGridViewEditMode.EditOnEnter;
            dgvFixfile.DataError += DgvFixfile_DataError;
        }

        private void EnsureColumns()
        {
            // Two columns means the grid is already built; any other count clears the grid and
            // builds the label and value columns again.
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
            // ApplyLocalization can run before any binding has created the columns, so headers are
            // set only once both columns exist.
            if (dgvFixfile.Columns.Count < 2)
            {
                return;
            }

            dgvFixfile.Columns[0].HeaderText = LocalizationProvider.T("FixFileColumnField");
            dgvFixfile.Columns[1].HeaderText = LocalizationProvider.T("FixFileColumnValue");
        }

        private static IEnumerable<FieldRowData> ReadRows(JsonObject? data)
        {
            // Null data, a missing Rows property, or a Rows value that is not an array yields no
            // rows. Inside the array, entries that are not objects are skipped and missing
            // properties become empty strings.
            if (data?["Rows"] is not JsonArray rows)
            {
                yield break;
            }

            foreach (var node in rows.OfType<JsonObject>())
            {
                yield return new FieldRowData(
                    node["Key"]?.ToString() ?? string.Empty,
                    node["Label"]?.ToString() ?? string.Empty,
                    node["Value"]?.ToString() ?? string.Empty);
            }
        }

        /// <summary>
        /// 表头参数按钮：统一打开参数穿梭器选择参与参数。
        /// </summary>
        private void FixAddBtn_Click(object sender, EventArgs e)
        {
            // A host that listens for commands gets the parameter-transfer request instead, and
            // the local checklist dialog does not open.
            if (CommandRequested != null)
            {
                CommandRequested.Invoke(this, new SectionEditorCommandEventArgs(SectionEditorCommandKind.OpenParameterTransfer));
                return;
            }
            AddTextFieldsFromParameters();
        }

        /// <summary>
        /// 删除当前选中的样本参数资料行。
        /// </summary>
        private void FixDelBtn_Click(object sender, EventArgs e)
        {
            // Does nothing when the binding has no current item, for example an empty list.
            if (_binding.Current != null)
            {
                RemoveField();
            }
        }

        /// <summary>
        /// 将当前样本参数资料行下移一位。
        /// </summary>
        private void FixItemDown_Click(object sender, EventArgs e)
        {
            MoveSelectedRow(dgvFixfile, 1);
        }

        /// <summary>
        /// 将当前样本参数资料行上移一位。
        /// </summary>
        private void FixItemUp_Click(object sender, EventArgs e)
        {
            MoveSelectedRow(dgvFixfile, -1);
        }

        private void AddTextFieldsFromParameters()
        {
            // Without a host, the descriptor list stays empty and the dialog offers only the two
            // standard entries.
            var host = GetHostForm();
            var actionName = LocalizeText("ActionAddTextParameter");
            if (host != null && !host.EnsureTemplateDataReady(actionName))
            {
                return;
            }

            var descriptors = host?.ParameterDescriptors ?? new List<SampleTableBuilder.ParameterDescriptor>();
            // An empty descriptor list makes the host build its sample table once, and then the
            // descriptors are read again.
            if (descriptors.Count == 0 && host != null)
            {
                host.BindSampleTable();
                descriptors = host.ParameterDescriptors ?? new List<SampleTableBuilder.ParameterDescriptor>();
            }

            descriptors = descriptors
                .Where(IsTextInputDescriptor)
                .Where(d => d.ParamId > 0)
                .ToList();

            // ParamIds must be unique after filtering, because ToDictionary throws on a duplicate
            // key.
            var descriptorByParamId = descriptors.Count == 0
                ? new Dictionary<int, SampleTableBuilder.ParameterDescriptor>()
                : descriptors.ToDictionary(d => d.ParamId);

            // Keys already in the grid are trimmed and compared without regard to case, so
            // parameters already present are not offered again.
            var existingKeys = new HashSet<string>(
                _fields.Select(field => field.Key?.Trim() ?? string.Empty).Where(key => !string.IsNullOrWhiteSpace(key)),
                StringComparer.OrdinalIgnoreCase);

            var items = descriptors.Count == 0
                ? new List<TransferItem>()
                : descriptors
                .Where(descriptor =>
                {
                    return !existingKeys.Contains(descriptor.Field);
                })
                .Select(descriptor =>
                {
                    var label = descriptor.GetTreeLabel(DbHelper.ModuleDeclare.LangugeID);
                    var id = descriptor.ParamId.ToString(CultureInfo.InvariantCulture);
                    return new TransferItem(label, id) { ID = id, Name = label, Tag = descriptor };
                })
                .OrderBy(item => item.Text, StringComparer.CurrentCultureIgnoreCase)
                .ToList();

            // The two standard entries go in front of the sorted parameters. When both are
            // missing, the order is StdCode at 0 and Standard at 1. When StdCode is already
            // present, Standard goes at 0.
            if (!existingKeys.Contains("__StdCode"))
            {
                items.Insert(0, new TransferItem(LocalizeText("InfoTemplateStd"), "__StdCode"));
            }
            if (!existingKeys.Contains("__Standard"))
            {
                items.Insert(existingKeys.Contains("__StdCode") ? 0 : 1, new TransferItem(LocalizeText("InfoTemplateType"), "__Standard"));
            }

            // The list can be empty only when both standard keys already exist and no parameter is
            // left to offer.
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

            var selected = dialog.SelectedKeys ?? Array.Empty<string>();
            if (selected.Count == 0)
            {
                return;
            }

            var addedAny = false;
            foreach (var selection in selected)
            {
                // The standard-code entry takes its value from the active template, or from the
                // global search info when the template has none.
                if (string.Equals(selection, "__StdCode", StringComparison.OrdinalIgnoreCase))
                {
                    addedAny |= AddFixedTextField(selection, LocalizeText("InfoTemplateStd"), ResolveStandardCode(host));
                    continue;
                }

                if (string.Equals(selection, "__Standard", StringComparison.OrdinalIgnoreCase))
                {
                    var standardLabel = TemplateStandardHelper.GetLabel(ResolveStandardKey(host));
                    addedAny |= AddFixedTextField(selection, LocalizeText("InfoTemplateType"), standardLabel);
                    continue;
                }

                // Selections that are blank, not a number, or not among the filtered descriptors
                // are skipped without notice.
                if (string.IsNullOrWhiteSpace(selection) ||
                    !int.TryParse(selection, out var paramId) ||
                    !descriptorByParamId.TryGetValue(paramId, out var descriptor))
                {
                    continue;
                }

                var displayName = descriptor.GetLocalizedTitle(DbHelper.ModuleDeclare.LangugeID);
                var key = descriptor.Field;
                // The value is the first non-blank sample value in the parameter's column. When
                // there is none, it falls back to the user's stored default, and when that is
                // missing too it stays empty.
                var value = TryGetFirstSampleValue(host, key);
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = ResolveUserParameterDefault(paramId);
                }

                addedAny |= AddFixedTextField(key, displayName, value);
            }
            if (addedAny)
            {
                // Rebinds once after the whole batch and selects the last row, where the most
                // recent addition sits.
                RebindGrid(_fields.Count - 1);
            }
        }

        private static bool IsTextInputDescriptor(SampleTableBuilder.ParameterDescriptor descriptor)
        {
            // Only descriptors with InputType 20 or 30 are offered by the add dialog.
            return descriptor.InputType == 20
                || descriptor.InputType == 30;
        }

        private static ChartForm? GetHostForm(Control control, ChartForm? overrideHost)
            => overrideHost ?? control.FindForm() as ChartForm;

        private ChartForm? GetHostForm() => GetHostForm(this, HostChartForm);

        /// <summary>
        /// Rows are scanned in table order, and DBNull or blank cells are skipped. The result is
        /// null when the table, the field name or the column is missing.
        /// </summary>
        private static string? TryGetFirstSampleValue(ChartForm? host, string fieldName)
        {
            var table = host?.SampleTable;
            if (table == null || string.IsNullOrWhiteSpace(fieldName) || !table.Columns.Contains(fieldName))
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

        private static string? ResolveUserParameterDefault(int paramId)
        {
            // The first parameter whose ParamID matches wins. A blank value gives null, and
            // AddFixedTextField stores null as an empty string.
            var parameters = DbHelper.ModuleDeclare.SearchDataInfo.UserParm;
            if (parameters == null || parameters.Length == 0)
            {
                return null;
            }

            foreach (var parameter in parameters)
            {
                if (parameter.ParamID != paramId)
                {
                    continue;
                }

                return string.IsNullOrWhiteSpace(parameter.ParamValue) ? null : parameter.ParamValue.Trim();
            }

            return null;
        }

        private static string NormalizeInfoFieldLabel(string? label, string? value)
        {
            var normalizedLabel = (label ?? string.Empty).Trim();
            var normalizedValue = (value ?? string.Empty).Trim();
            // The label is returned only trimmed when either part is blank or the label does not
            // end with the value, compared without regard to case. A label equal to its value
            // becomes empty.
            if (string.IsNullOrWhiteSpace(normalizedLabel) ||
                string.IsNullOrWhiteSpace(normalizedValue) ||
                !normalizedLabel.EndsWith(normalizedValue, StringComparison.OrdinalIgnoreCase))
            {
                return normalizedLabel;
            }

            // Cuts the value's length off the end, then strips trailing whitespace and the ASCII
            // colon, the full-width colon, the hyphen and the en dash.
            return normalizedLabel[..^normalizedValue.Length]
                .TrimEnd()
                .TrimEnd(':', '：', '-', '–')
                .Trim();
        }

        /// <summary>
        /// A blank active template code on the host, or no host at all, falls back to the global
        /// search info's code.
        /// </summary>
        private static string ResolveStandardCode(ChartForm? host)
            => string.IsNullOrWhiteSpace(host?.ActiveTemplateStandardCode)
                ? DbHelper.ModuleDeclare.SearchDataInfo.StandardCode ?? string.Empty
                : host!.ActiveTemplateStandardCode!;

        private static string ResolveStandardKey(ChartForm? host)
            => string.IsNullOrWhiteSpace(host?.ActiveTemplateStandardKey)
                ? DbHelper.ModuleDeclare.SearchDataInfo.StandardName ?? string.Empty
                : host!.ActiveTemplateStandardKey!;

        private static string LocalizeText(string key, params object[] args)
        {
            // Without arguments the localized text is returned as it is. With arguments it is used
            // as a format string under the current UI culture.
            return args == null || args.Length == 0
                ? LocalizationProvider.T(key)
                : string.Format(CultureInfo.CurrentUICulture, LocalizationProvider.T(key), args);
        }

        private bool AddFixedTextField(string id, string displayName, string? value)
        {
            // Keys are matched without regard to case. A duplicate adds nothing and returns false,
            // so callers can OR the results to learn whether anything changed.
            if (_fields.Any(field => string.Equals(field.Key, id, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }

            var item = new ChartForm.FieldViewModel
            {
                Key = id,
                DisplayName = displayName,
                Input = value ?? string.Empty
            };

            // The item is added to the list the binding currently points at when that list is a
            // BindingList, and to _fields otherwise. Either way the grid is rebound and the new
            // last row is selected.
            if (_binding.DataSource is BindingList<ChartForm.FieldViewModel> currentSource)
            {
                currentSource.Add(item);
                BindGrid();
                SelectRowSafely(currentSource.Count - 1);
                DataChanged?.Invoke(this, EventArgs.Empty);
                return true;
            }

            _fields.Add(item);
            BindGrid();
            SelectRowSafely(_fields.Count - 1);
            DataChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// 从资料列表中移除当前选中项。
        /// </summary>
        private void RemoveField()
        {
            if (_binding.Current == null)
            {
                return;
            }

            if (_binding.DataSource is not BindingList<ChartForm.FieldViewModel> currentSource)
            {
                return;
            }

            // The binding position is clamped into the list. For example, position 4 in a 3-item
            // list removes index 2.
            var oldIndex = Math.Max(0, Math.Min(_binding.Position, currentSource.Count - 1));
            if (oldIndex >= currentSource.Count)
            {
                return;
            }

            // Both data sources are cleared before the list changes, and BindGrid reattaches them
            // afterwards.
            dgvFixfile.DataSource = null;
            _binding.DataSource = null;
            currentSource.RemoveAt(oldIndex);
            // After the last item is removed, the grid is rebound empty and its selection cleared,
            // so no stale row stays highlighted.
            if (currentSource.Count == 0)
            {
                BindGrid();
                dgvFixfile.ClearSelection();
                DataChanged?.Invoke(this, EventArgs.Empty);
                return;
            }

            // Selection stays at the same index, moved up when the removed item was last. For
            // example, removing index 2 of 3 selects index 1.
            var newIndex = Math.Min(oldIndex, currentSource.Count - 1);
            BindGrid();
            SelectRowSafely(newIndex);
            DataChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// 上移或下移当前选中的资料行。
        /// </summary>
        private void MoveSelectedRow(DataGridView grid, int direction)
        {
            if (_binding.DataSource is not BindingList<ChartForm.FieldViewModel> currentSource || currentSource.Count == 0)
            {
                return;
            }

            var oldIndex = Math.Max(0, Math.Min(_binding.Position, currentSource.Count - 1));
            if (oldIndex < 0 || oldIndex >= currentSource.Count)
            {
                return;
            }

            // direction is +1 or -1. A move past either end does nothing; for example, moving up
            // from index 0 gives -1 and returns.
            var newIndex = oldIndex + direction;
            if (newIndex < 0 || newIndex >= currentSource.Count)
            {
                return;
            }

            dgvFixfile.DataSource = null;
            _binding.DataSource = null;
            // The item is taken out and inserted at the new index, which swaps it with its
            // neighbour before the grid is rebound.
            var item = currentSource[oldIndex];
            currentSource.RemoveAt(oldIndex);
            currentSource.Insert(newIndex, item);
            BindGrid();
            SelectRowSafely(newIndex);
            DataChanged?.Invoke(this, EventArgs.Empty);
        }

        private void SelectRowSafely(int index)
        {
            // Rows.Count includes the grid's new-row line while AllowUserToAddRows is on, so a
            // clamped index can land on that line.
            if (dgvFixfile.Columns.Count == 0 || dgvFixfile.Rows.Count == 0)
            {
                return;
            }

            // The requested row is clamped into range and the current column is kept. For example,
            // index 5 with 3 rows selects row 2.
            var safeRow = Math.Max(0, Math.Min(index, dgvFixfile.Rows.Count - 1));
            var safeColumn = 0;
            if (dgvFixfile.CurrentCell != null)
            {
                safeColumn = Math.Max(0, Math.Min(dgvFixfile.CurrentCell.ColumnIndex, dgvFixfile.Columns.Count - 1));
            }

            // Errors from setting the current cell or the scroll position are caught and ignored,
            // so selection stays best-effort.
            try
            {
                dgvFixfile.ClearSelection();
                dgvFixfile.CurrentCell = dgvFixfile.Rows[safeRow].Cells[safeColumn];
                dgvFixfile.FirstDisplayedScrollingRowIndex = safeRow;
            }
            catch
            {
            }
        }

        /// <summary>
        /// 抑制资料网格的编辑异常。
        /// </summary>
        private void DgvFixfile_DataError(object? sender, DataGridViewDataErrorEventArgs e)
        {
            // Setting ThrowException to false stops the grid from throwing when a cell value fails
            // to convert or commit.
            e.ThrowException = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a two-row layout: a 32-pixel header bar with the four icon buttons docked right,
        /// and the grid filling the rest. Each button's Click handler is wired here.
        /// </summary>
        private void InitializeComponent()
        {
            fixFileGrid = new DataGridView();
            fixFileHeaderBar = new PageHeader();
            fixFileDeleteButton = new AntdUI.Button();
            fixFileAddButton = new AntdUI.Button();
            fixFileMoveDownButton = new AntdUI.Button();
            fixFileMoveUpButton = new AntdUI.Button();
            fixFileLayout = new TableLayoutPanel();
            ((ISupportInitialize)fixFileGrid).BeginInit();
            fixFileHeaderBar.SuspendLayout();
            fixFileLayout.SuspendLayout();
            SuspendLayout();
            // 
            // fixFileGrid
            // 
            fixFileGrid.BackgroundColor = System.Drawing.SystemColors.ButtonHighlight;
            fixFileGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            fixFileGrid.Dock = DockStyle.Fill;
            fixFileGrid.Location = new System.Drawing.Point(3, 35);
            fixFileGrid.Name = "fixFileGrid";
            fixFileGrid.RowHeadersWidth = 51;
            fixFileGrid.Size = new System.Drawing.Size(532, 254);
            fixFileGrid.TabIndex = 0;
            // 
            // fixFileHeaderBar
            // 
            fixFileHeaderBar.BackgroundImageLayout = ImageLayout.Stretch;
            fixFileHeaderBar.CloseSize = 60;
            fixFileHeaderBar.Controls.Add(fixFileDeleteButton);
            fixFileHeaderBar.Controls.Add(fixFileAddButton);
            fixFileHeaderBar.Controls.Add(fixFileMoveDownButton);
            fixFileHeaderBar.Controls.Add(fixFileMoveUpButton);
            fixFileHeaderBar.DividerMargin = 3;
            fixFileHeaderBar.DividerShow = true;
            fixFileHeaderBar.Dock = DockStyle.Fill;
            fixFileHeaderBar.IconRatio = 2f;
            fixFileHeaderBar.Location = new System.Drawing.Point(3, 3);
            fixFileHeaderBar.MinimumSize = new System.Drawing.Size(0, 25);
            fixFileHeaderBar.Name = "fixFileHeaderBar";
            fixFileHeaderBar.ShowButton = true;
            fixFileHeaderBar.ShowIcon = true;
            fixFileHeaderBar.Size = new System.Drawing.Size(532, 26);
            fixFileHeaderBar.SubText = "";
            fixFileHeaderBar.TabIndex = 17;
            fixFileHeaderBar.Text = "CallaRio";
            // 
            // fixFileDeleteButton
            // 
            fixFileDeleteButton.Dock = DockStyle.Right;
            fixFileDeleteButton.Ghost = true;
            fixFileDeleteButton.IconRatio = 1.2f;
            fixFileDeleteButton.IconSvg = "MinusOutlined";
            fixFileDeleteButton.Location = new System.Drawing.Point(232, 0);
            fixFileDeleteButton.Name = "fixFileDeleteButton";
            fixFileDeleteButton.Radius = 0;
            fixFileDeleteButton.Size = new System.Drawing.Size(30, 26);
            fixFileDeleteButton.TabIndex = 17;
            fixFileDeleteButton.WaveSize = 0;
            fixFileDeleteButton.Click += FixDelBtn_Click;
            // 
            // fixFileAddButton
            // 
            fixFileAddButton.Dock = DockStyle.Right;
            fixFileAddButton.Ghost = true;
            fixFileAddButton.IconRatio = 1.2f;
            fixFileAddButton.IconSvg = "PlusOutlined";
            fixFileAddButton.Location = new System.Drawing.Point(262, 0);
            fixFileAddButton.Name = "fixFileAddButton";
            fixFileAddButton.Radius = 0;
            fixFileAddButton.Size = new System.Drawing.Size(30, 26);
            fixFileAddButton.TabIndex = 16;
            fixFileAddButton.WaveSize = 0;
            fixFileAddButton.Click += FixAddBtn_Click;
            // 
            // fixFileMoveDownButton
            // 
            fixFileMoveDownButton.Dock = DockStyle.Right;
            fixFileMoveDownButton.Ghost = true;
            fixFileMoveDownButton.IconRatio = 1.2f;
            fixFileMoveDownButton.IconSvg = "DownOutlined";
            fixFileMoveDownButton.Location = new System.Drawing.Point(292, 0);
            fixFileMoveDownButton.Name = "fixFileMoveDownButton";
            fixFileMoveDownButton.Radius = 0;
            fixFileMoveDownButton.Size = new System.Drawing.Size(30, 26);
            fixFileMoveDownButton.TabIndex = 15;
            fixFileMoveDownButton.WaveSize = 0;
            fixFileMoveDownButton.Click += FixItemDown_Click;
            // 
            // fixFileMoveUpButton
            // 
            fixFileMoveUpButton.Dock = DockStyle.Right;
            fixFileMoveUpButton.Ghost = true;
            fixFileMoveUpButton.IconRatio = 1.2f;
            fixFileMoveUpButton.IconSvg = "UpOutlined";
            fixFileMoveUpButton.Location = new System.Drawing.Point(322, 0);
            fixFileMoveUpButton.Name = "fixFileMoveUpButton";
            fixFileMoveUpButton.Radius = 0;
            fixFileMoveUpButton.Size = new System.Drawing.Size(30, 26);
            fixFileMoveUpButton.TabIndex = 14;
            fixFileMoveUpButton.WaveSize = 0;
            fixFileMoveUpButton.Click += FixItemUp_Click;
            // 
            // fixFileLayout
            // 
            fixFileLayout.ColumnCount = 1;
            fixFileLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            fixFileLayout.Controls.Add(fixFileHeaderBar, 0, 0);
            fixFileLayout.Controls.Add(fixFileGrid, 0, 1);
            fixFileLayout.Dock = DockStyle.Fill;
            fixFileLayout.Location = new System.Drawing.Point(0, 0);
            fixFileLayout.Name = "fixFileLayout";
            fixFileLayout.RowCount = 2;
            fixFileLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 32f));
            fixFileLayout.RowStyles.Add(new RowStyle());
            fixFileLayout.Size = new System.Drawing.Size(538, 292);
            fixFileLayout.TabIndex = 18;
            // 
            // FixFileBoxEditorControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7f, 17f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(fixFileLayout);
            Name = "FixFileBoxEditorControl";
            Size = new System.Drawing.Size(538, 292);
            ((ISupportInitialize)fixFileGrid).EndInit();
            fixFileHeaderBar.ResumeLayout(false);
            fixFileLayout.ResumeLayout(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// Raw strings read from one stored JSON row. ReadRows never puts null in any of the three
        /// fields.
        /// </summary>
        private sealed record FieldRowData(string Key, string Label, string Value);
    }
}
