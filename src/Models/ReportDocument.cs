/*
 * Enums for report content alignment and table cell kinds.
 */
namespace CallaRio.Models;

public enum ContentAlignment
{
    Left,
    Center,
    Right
}

public enum TableCellKind
{
    Text,
    ColorSwatch
}
