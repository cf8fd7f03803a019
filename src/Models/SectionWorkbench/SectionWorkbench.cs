/*
 * Holds an editable report layout: a document with a schema version, free-form JSON settings and a
 * flat list of section nodes, each with an optional parent id, an order value and its own JSON
 * data.
 */
using System.Text.Json.Nodes;

namespace CallaRio.Models.SectionWorkbench;

public sealed class ReportWorkbenchDocument
{
    public int SchemaVersion { get; set; } = 2;

    public JsonObject? Settings { get; set; }

    public List<ReportSectionNode> Sections { get; set; } = [];
}

public sealed class ReportSectionNode
{
    public string Id { get; set; } = string.Empty;

    public string? ParentId { get; set; }

    public SectionNodeType Type { get; set; }

    public string DisplayName { get; set; } = string.Empty;

    public int Order { get; set; }

    public bool Visible { get; set; } = true;

    public bool TitleVisible { get; set; } = true;

    public SectionEditorKind EditorKind { get; set; }

    public JsonObject? Data { get; set; }

    /// <summary>
    /// Data is deep-copied by writing it to a JSON string and parsing it back. The clone therefore
    /// gets its own JsonObject, since a JsonNode can belong to only one parent.
    /// </summary>
    public ReportSectionNode Clone() => new()
    {
        Id = Id,
        ParentId = ParentId,
        Type = Type,
        DisplayName = DisplayName,
        Order = Order,
        Visible = Visible,
        TitleVisible = TitleVisible,
        EditorKind = EditorKind,
        Data = Data is null ? null : JsonNode.Parse(Data.ToJsonString()) as JsonObject,
    };
}
