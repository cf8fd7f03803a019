namespace CallaRio.Models;

/// <summary>
/// 表格数据集合
/// </summary>
/// <param name="Title">表格标题</param>
/// <param name="Columns">列定义集合</param>
/// <param name="Rows">行数据集合</param>
public record TableSection(string Title, IReadOnlyList<TableColumn> Columns, IReadOnlyList<TableRow> Rows);

/// <summary>
/// 表格列定义
/// </summary>
/// <param name="Header">列标题</param>
/// <param name="WidthMm">列宽（毫米）</param>
/// <param name="Alignment">单元格对齐方式</param>
/// <param name="CellKind">单元格渲染类型</param>
public record TableColumn(
    string Header,
    double WidthMm,
    ContentAlignment Alignment = ContentAlignment.Left,
    TableCellKind CellKind = TableCellKind.Text);
