/*
 * Keeps the chart form's parameter selection and the sample colour cells in step with its data. A
 * selection is held twice, as the ordered list _selectedParameterOrder and the set
 * _selectedParameters built from it, and is copied into _config.SelectedParameters when a config
 * exists. BuildTransferItems fills the transfer dialog, and ApplyTransferSelection sends the
 * dialog's result to the selected-parameter list box and then rebinds the sample table. The
 * detail-table provider path turns the same result into ordered DetailTableTransferRow records.
 * Selected keys are matched to descriptors by field, then by title, then by tree label, and
 * otherwise fall back to the key itself.
 */
using AntdUI;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.WindowsForms;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Text.Json;
using System.Windows.Forms;
using CallaRio.Controls.Selection;
using static CallaRio.Features.Charting.SampleTableBuilder;
using CallaRio.Features.Charting.SectionWorkbench;
using CallaRio.Rendering;
namespace CallaRio
{
    public partial class ChartForm
    {
        /// <summary>
        /// Passing selectedFields replaces the stored selection first, while passing null keeps the
        /// current selection and only redraws the list. The list box is always cleared, so when
        /// _selectedParameters is null it ends up empty.
        /// </summary>
        private void UpdateSelectedParameterList(IEnumerable<ParameterDescriptor> descriptors, IEnumerable<string> selectedFields = null)
        {
            if (selectedFields != null)
            {
                // The ordered list is the source, and the set is rebuilt from it with the same
                // comparer so that membership checks agree with the order's keys.
                _selectedParameterOrder = NormalizeParameterOrder(selectedFields);
                _selectedParameters = new HashSet<string>(_selectedParameterOrder, ParameterComparer);
                if (_config != null)
                {
                    _config.SelectedParameters = new List<string>(_selectedParameterOrder);
                }
            }

            lstSelectedParameters.Items.Clear();

            var list = descriptors?.ToList() ?? new List<ParameterDescriptor>();
            // Descriptor Field values must be distinct under ParameterComparer, or ToDictionary
            // throws. This map gives the label shown when a selected key is a field name.
            var descriptorMap = list.ToDictionary(d => d.Field, d => d.TreeLabel, ParameterComparer);
            // Titles and tree labels are trimmed and grouped, so when two descriptors share one,
            // the first in list order wins and ToDictionary never sees a duplicate key.
            var titleMap = list.Where(d => !string.IsNullOrWhiteSpace(d.Title))
                               .GroupBy(d => d.Title.Trim(), ParameterComparer)
                               .ToDictionary(g => g.Key, g => g.First(), ParameterComparer);
            var treeLabelMap = list.Where(d => !string.IsNullOrWhiteSpace(d.TreeLabel))
                                   .GroupBy(d => d.TreeLabel.Trim(), ParameterComparer)
                                   .ToDictionary(g => g.Key, g => g.First(), ParameterComparer);

            if (_selectedParameters != null)
            {
                IEnumerable<string> orderedFields;
                // An empty order falls back to enumerating the set, whose order HashSet does not
                // define. Otherwise the saved order is used, filtered to the fields still in the
                // set.
                if (_selectedParameterOrder.Count > 0)
                {
                    orderedFields = _selectedParameterOrder.Where(field => _selectedParameters.Contains(field));
                }
                else
                {
                    orderedFields = _selectedParameters;
                }
                AddSelectedItems(orderedFields, descriptorMap, titleMap, treeLabelMap);
            }
        }

        /// <summary>
        /// Adds one list entry per non-blank key and resolves each key in a fixed priority: field
        /// name, then title, then tree label, then the trimmed key itself. For example, " Load " is
        /// trimmed to "Load". If no descriptor has Field Load but one has the title Load, that
        /// descriptor's TreeLabel is shown.
        /// </summary>
        private void AddSelectedItems(IEnumerable<string> orderedFields,
            IReadOnlyDictionary<string, string> descriptorMap,
            IReadOnlyDictionary<string, ParameterDescriptor> titleMap,
            IReadOnlyDictionary<string, ParameterDescriptor> treeLabelMap)
        {
            foreach (var field in orderedFields)
            {
                var key = field?.Trim();
                if (string.IsNullOrWhiteSpace(key))
                {
                    continue;
                }

                if (descriptorMap.TryGetValue(key, out var label))
                {
                    lstSelectedParameters.Items.Add(label);
                    continue;
                }

                if (titleMap.TryGetValue(key, out var titleDescriptor))
                {
                    lstSelectedParameters.Items.Add(titleDescriptor.TreeLabel);
                    continue;
                }

                if (treeLabelMap.TryGetValue(key, out var treeDescriptor))
                {
                    lstSelectedParameters.Items.Add(treeDescriptor.TreeLabel);
                    continue;
                }

                // Unresolved keys still get an entry, so a selection naming a parameter that has
                // no descriptor stays visible.
                lstSelectedParameters.Items.Add(key);
            }
        }

        /// <summary>
        /// Rebuilds the colour cells from sampleCurves. Each row whose specimen name matches a
        /// curve's SampleName gets that curve's colour, and every other row is cleared. The sample
        /// table must have a colour column, and the report detail table is updated the same way
        /// only when it has one too.
        /// </summary>
        private void ApplySampleColors()
        {
            if (_sampleTable == null || !_sampleTable.Columns.Contains(ColumnColor))
            {
                return;
            }

            // Name matching ignores case. A later curve with the same name overwrites an earlier
            // one, and alpha is forced to 255 so the stored colours are opaque.
            var colorMap = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase);
            foreach (var info in sampleCurves)
            {
                if (string.IsNullOrWhiteSpace(info.SampleName))
                {
                    continue;
                }

                var color = Color.FromArgb(255, info.CurveColor.R, info.CurveColor.G, info.CurveColor.B);
                colorMap[info.SampleName] = color;
            }

            var colorColumn = _sampleTable.Columns[ColumnColor];
            if (colorColumn == null)
            {
                return;
            }
            // The column type decides how a colour is stored: as a Color value, or as a small
            // bitmap when the column holds images. A column of any other type is left unchanged.
            var supportsColor = (colorColumn.DataType == typeof(Color));
            var supportsImage = typeof(Image).IsAssignableFrom(colorColumn.DataType);

            foreach (DataRow row in _sampleTable.Rows)
            {
                // Without a specimen column every row gets an empty name. That name never matches,
                // because blank sample names were skipped above, so all rows are cleared.
                var specimen = _sampleTable.Columns.Contains(ColumnSpecimen) ? row[ColumnSpecimen]?.ToString() ?? string.Empty : string.Empty;
                if (colorMap.TryGetValue(specimen, out var color))
                {
                    if (supportsColor)
                    {
                        row[ColumnColor] = color;
                    }
                    else if (supportsImage)
                    {
                        // 遗留：旧网格以 Image 作为颜色列
                        if (row[ColumnColor] is Image oldImage)
                        {
                            // The previous swatch bitmap is disposed before the cell is
                            // overwritten, so its GDI+ resources are released rather than left to
                            // the finalizer.
                            oldImage.Dispose();
                        }
                        row[ColumnColor] = ColorSwatchHelper.CreateBitmap(color, 16, 2);
                    }
                }
                else
                {
                    if (supportsColor)
                    {
                        // In a Color column, Color.Empty marks an unmatched row, while image
                        // columns get DBNull instead.
                        row[ColumnColor] = Color.Empty;
                    }
                    else if (supportsImage)
                    {
                        if (row[ColumnColor] is Image oldImage)
                        {
                            oldImage.Dispose();
                        }
                        row[ColumnColor] = DBNull.Value;
                    }
                }
            }

            // The detail table reuses colorMap, so both tables show the same colour for a given
            // specimen.
            if (_reportDetailTable != null && _reportDetailTable.Columns.Contains(ColumnColor))
            {
                var colorColumnDetail = _reportDetailTable.Columns[ColumnColor];
                if (colorColumnDetail == null)
                {
                    return;
                }
                var detailSupportsColor = colorColumnDetail.DataType == typeof(Color);
                var detailSupportsImage = typeof(Image).IsAssignableFrom(colorColumnDetail.DataType);
                foreach (DataRow row in _reportDetailTable.Rows)
                {
                    var specimen = _reportDetailTable.Columns.Contains(ColumnSpecimen) ? row[ColumnSpecimen]?.ToString() ?? string.Empty : string.Empty;
                    if (colorMap.TryGetValue(specimen, out var color))
                    {
                        if (detailSupportsColor)
                        {
                            row[ColumnColor] = color;
                        }
                        else if (detailSupportsImage)
                        {
                            if (row[ColumnColor] is Image oldDetail)
                            {
                                oldDetail.Dispose();
                            }
                            row[ColumnColor] = ColorSwatchHelper.CreateBitmap(color, 16, 2);
                        }
                    }
                    else
                    {
                        if (detailSupportsColor)
                        {
                            row[ColumnColor] = Color.Empty;
                        }
                        else if (detailSupportsImage)
                        {
                            if (row[ColumnColor] is Image oldDetail)
                            {
                                oldDetail.Dispose();
                            }
                            row[ColumnColor] = DBNull.Value;
                        }
                    }
                }
                sampleGrid?.Refresh();
            }
        }

        /// <summary>
        /// Sets every colour cell of the sample table to DBNull, and does nothing when the table or
        /// its colour column is absent.
        /// </summary>
        private void DisposeColorSwatches()
        {
            if (_sampleTable == null || !_sampleTable.Columns.Contains(ColumnColor))
            {
                return;
            }

            foreach (DataRow row in _sampleTable.Rows)
            {
                row[ColumnColor] = DBNull.Value;
            }
        }

        private void btnTransferSelect_Click(object sender, EventArgs e)
        {
            OpenParameterTransferDialog();
        }

        /// <summary>
        /// Returns null when there is nothing to offer or the dialog is not confirmed with OK, and
        /// in that case the current selection is untouched. On OK the chosen keys are applied to
        /// the form before they are returned, so callers receive keys already in effect.
        /// </summary>
        private IReadOnlyCollection<string> OpenParameterTransferDialog(
            IReadOnlyCollection<string> selectedKeys = null)
        {
            var items = BuildTransferItems(selectedKeys);
            if (items.Count == 0)
            {
                return null;
            }

            using var form = new CheckListBoxForm();
            form.SetItems(items);

            if (form.ShowDialog(this) != DialogResult.OK)
            {
                return null;
            }

            ApplyTransferSelection(form.SelectedKeys);
            return form.SelectedKeys;
        }

        /// <summary>
        /// A cancelled or empty dialog yields null, which BuildDetailRowsFromSelection turns into
        /// an empty array, so callers get a list rather than null.
        /// </summary>
        IReadOnlyList<DetailTableTransferRow> IDetailTableTransferProvider.OpenDetailParameterTransfer(IReadOnlyCollection<string> selectedKeys)
        {
            return BuildDetailRowsFromSelection(OpenParameterTransferDialog(selectedKeys));
        }

        /// <summary>
        /// Turns chosen keys into detail rows that carry the raw key, a display name, the resolved
        /// field and a zero-based sort index, in the order NormalizeParameterOrder returns. For
        /// keys ["Force", "X"], where only Force is a field and its tree label is "Peak force", the
        /// rows are (Force, Peak force, Force, 0) and (X, X, X, 1).
        /// </summary>
        private IReadOnlyList<DetailTableTransferRow> BuildDetailRowsFromSelection(
            IReadOnlyCollection<string> selectedKeys)
        {
            // With no keys or no descriptors there is nothing to resolve, so an empty array is
            // returned.
            if (selectedKeys == null || selectedKeys.Count == 0 || _parameterDescriptors == null || _parameterDescriptors.Count == 0)
            {
                return Array.Empty<DetailTableTransferRow>();
            }

            var descriptorMap = _parameterDescriptors.ToDictionary(
                d => d.Field,
                d => d,
                ParameterComparer);
            var titleMap = _parameterDescriptors.Where(d => !string.IsNullOrWhiteSpace(d.Title))
                                               .GroupBy(d => d.Title.Trim(), ParameterComparer)
                                               .ToDictionary(g => g.Key, g => g.First(), ParameterComparer);
            var treeLabelMap = _parameterDescriptors.Where(d => !string.IsNullOrWhiteSpace(d.TreeLabel))
                                                   .GroupBy(d => d.TreeLabel.Trim(), ParameterComparer)
                                                   .ToDictionary(g => g.Key, g => g.First(), ParameterComparer);

            var rows = new List<DetailTableTransferRow>();
            var sortIndex = 0;
            foreach (var raw in NormalizeParameterOrder(selectedKeys))
            {
                string displayName;
                string field = string.Empty;

                // Resolution follows the same priority as AddSelectedItems. In each case the
                // display name falls back to the descriptor's Field when its TreeLabel is blank.
                if (descriptorMap.TryGetValue(raw, out var descriptor))
                {
                    displayName = string.IsNullOrWhiteSpace(descriptor.TreeLabel)
                        ? descriptor.Field
                        : descriptor.TreeLabel;
                    field = descriptor.Field;
                }
                else if (titleMap.TryGetValue(raw, out var titleDescriptor))
                {
                    displayName = string.IsNullOrWhiteSpace(titleDescriptor.TreeLabel)
                        ? titleDescriptor.Field
                        : titleDescriptor.TreeLabel;
                    field = titleDescriptor.Field;
                }
                else if (treeLabelMap.TryGetValue(raw, out var treeDescriptor))
                {
                    displayName = string.IsNullOrWhiteSpace(treeDescriptor.TreeLabel)
                        ? treeDescriptor.Field
                        : treeDescriptor.TreeLabel;
                    field = treeDescriptor.Field;
                }
                else
                {
                    // An unknown key is kept as both the name and the field, so the caller still
                    // gets a row for it.
                    displayName = raw;
                    field = raw;
                }

                rows.Add(new DetailTableTransferRow(raw, displayName, field, sortIndex++));
            }

            return rows;
        }

        /// <summary>
        /// Builds the dialog's items: the selected parameters first, in saved order and marked as
        /// targets, then every remaining descriptor in descriptor order. Without descriptors the
        /// list is empty, which makes OpenParameterTransferDialog return without showing the
        /// dialog.
        /// </summary>
        private List<TransferItem> BuildTransferItems(IReadOnlyCollection<string> selectedKeys = null)
        {
            var items = new List<TransferItem>();
            if (_parameterDescriptors == null)
            {
                return items;
            }

            var descriptorMap = _parameterDescriptors.ToDictionary(
                d => d.Field,
                d => d,
                ParameterComparer);

            // Explicit keys, trimmed and with blanks dropped, take precedence. A null or empty
            // argument falls back to the form's current selection, or to an empty set when there
            // is none.
            var selection = selectedKeys != null && selectedKeys.Count > 0
                ? new HashSet<string>(selectedKeys
                    .Where(field => !string.IsNullOrWhiteSpace(field))
                    .Select(field => field.Trim()), ParameterComparer)
                : _selectedParameters ?? new HashSet<string>(ParameterComparer);

            var added = new HashSet<string>(ParameterComparer);
            // When a saved order exists, a selected field missing from it is not placed here. It
            // still comes out of the second loop marked as a target, after the ordered ones.
            var orderedFields = _selectedParameterOrder.Count > 0
                ? _selectedParameterOrder.Where(field => selection.Contains(field))
                : selection;
            foreach (var field in orderedFields)
            {
                // Selected keys with no matching descriptor Field are dropped, so the dialog
                // offers only known parameters.
                if (!descriptorMap.TryGetValue(field, out var descriptor))
                {
                    continue;
                }

                // added records the fields already emitted, so the second loop skips them and no
                // parameter appears twice.
                if (added.Add(field))
                {
                    items.Add(CreateTransferItem(descriptor, isTarget: true));
                }
            }

            foreach (var descriptor in _parameterDescriptors)
            {
                if (!added.Add(descriptor.Field))
                {
                    continue;
                }

                items.Add(CreateTransferItem(descriptor, isTarget: selection.Contains(descriptor.Field)));
            }

            return items;
        }

        /// <summary>
        /// The visible label falls back to the field name when the tree label is blank, and the
        /// field also serves as ID and Name.
        /// </summary>
        private static TransferItem CreateTransferItem(ParameterDescriptor descriptor, bool isTarget)
        {
            var label = string.IsNullOrWhiteSpace(descriptor.TreeLabel)
                ? descriptor.Field
                : descriptor.TreeLabel;
            var field = descriptor.Field;

            return new TransferItem(label, field)
            {
                ID = field,
                Name = field,
                IsTarget = isTarget
            };
        }

        /// <summary>
        /// Stores the new selection before refreshing the list box and rebinding the sample table.
        /// The config receives a separate list, so later reassignments of _selectedParameterOrder
        /// do not reach it.
        /// </summary>
        private void ApplyTransferSelection(IReadOnlyCollection<string> selectedKeys)
        {
            _selectedParameterOrder = NormalizeParameterOrder(selectedKeys);
            _selectedParameters = new HashSet<string>(_selectedParameterOrder, ParameterComparer);

            if (_config != null)
            {
                _config.SelectedParameters = new List<string>(_selectedParameterOrder);
            }

            // Without descriptors the list box is not refreshed, but the sample table is still
            // rebound.
            if (_parameterDescriptors != null)
            {
                UpdateSelectedParameterList(_parameterDescriptors, _selectedParameterOrder);
            }

            BindSampleTable();
        }

        /// <summary>
        /// Trims a non-blank key, and gives a null, empty or whitespace key a positional name
        /// instead. For example, (" Load ", 3) gives "Load" and ("  ", 3) gives "field_3".
        /// </summary>
        private static string NormalizeFieldKey(string key, int index)
        {
            if (!string.IsNullOrWhiteSpace(key))
            {
                return key.Trim();
            }

            return $"field_{index}";
        }
    }
}
