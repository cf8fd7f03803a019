/*
 * Builds and repairs the report workbench's section tree, which is stored as a flat list of nodes
 * linked by ParentId and sorted among siblings by Order. ReportWorkbenchCatalog holds the fixed
 * rules for each node type: which child types it may hold, whether it counts as a container, its
 * default editor and its default display name. ReportWorkbenchDocumentFactory uses those rules to
 * create a default document and to add children. It also upgrades older documents in place.
 * EnsureReportTitleNode adds a ReportTitle node, takes the title from legacy places, updates
 * Settings and renumbers the root's children, then raises SchemaVersion.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CallaRio.Models.SectionWorkbench
{
    public static class ReportWorkbenchCatalog
    {
        /// <summary>
        /// Lists the child types each parent type may hold; types without an entry, such as
        /// ReportTitle or any leaf item, may hold none.
        /// </summary>
        private static readonly ReadOnlyDictionary<SectionNodeType, SectionNodeType[]> ChildMap = new(new Dictionary<SectionNodeType, SectionNodeType[]>
        {
            [SectionNodeType.Root] = new[]
            {
                SectionNodeType.PageSettings,
                SectionNodeType.Header,
                SectionNodeType.ReportTitle,
                SectionNodeType.InfoSection,
                SectionNodeType.DetailTable,
                SectionNodeType.SummaryTable,
                SectionNodeType.PlotSection,
                SectionNodeType.ImageSection,
                SectionNodeType.SignatureSection,
                SectionNodeType.Footer,
                SectionNodeType.NoteSection
            },
            [SectionNodeType.InfoSection] = new[] { SectionNodeType.InfoField },
            [SectionNodeType.DetailTable] = new[] { SectionNodeType.DetailColumn },
            [SectionNodeType.SummaryTable] = new[] { SectionNodeType.SummaryItem },
            [SectionNodeType.PlotSection] = new[] { SectionNodeType.PlotSeries },
            [SectionNodeType.ImageSection] = new[] { SectionNodeType.ImageItem },
            [SectionNodeType.SignatureSection] = new[] { SectionNodeType.SignatureItem },
            [SectionNodeType.Footer] = new[] { SectionNodeType.FooterItem },
            [SectionNodeType.NoteSection] = new[] { SectionNodeType.NoteItem }
        });

        /// <summary>
        /// Starts from every ChildMap key, including Root, and adds PageSettings and Header, which
        /// have no child types; the HashSet ignores the types already present.
        /// </summary>
        private static readonly HashSet<SectionNodeType> ContainerTypes = new(ChildMap.Keys)
        {
            SectionNodeType.PageSettings,
            SectionNodeType.Header,
            SectionNodeType.SignatureSection,
            SectionNodeType.NoteSection
        };

        public static bool IsContainer(SectionNodeType type)
        {
            return ContainerTypes.Contains(type);
        }

        public static IReadOnlyList<SectionNodeType> GetChildTypes(SectionNodeType parentType)
        {
            // Unknown or leaf types get an empty array rather than null, so callers can loop over
            // the result without a check.
            return ChildMap.TryGetValue(parentType, out var childTypes) ? childTypes : Array.Empty<SectionNodeType>();
        }

        public static SectionEditorKind GetDefaultEditorKind(SectionNodeType type)
        {
            return type switch
            {
                SectionNodeType.Root => SectionEditorKind.None,
                SectionNodeType.PageSettings => SectionEditorKind.Json,
                SectionNodeType.Header => SectionEditorKind.Json,
                SectionNodeType.ReportTitle => SectionEditorKind.Text,
                SectionNodeType.InfoSection => SectionEditorKind.Json,
                SectionNodeType.DetailTable => SectionEditorKind.Json,
                SectionNodeType.SummaryTable => SectionEditorKind.Json,
                SectionNodeType.PlotSection => SectionEditorKind.Json,
                SectionNodeType.ImageSection => SectionEditorKind.Json,
                SectionNodeType.SignatureSection => SectionEditorKind.Json,
                SectionNodeType.Footer => SectionEditorKind.Json,
                SectionNodeType.NoteSection => SectionEditorKind.Text,
                SectionNodeType.InfoField => SectionEditorKind.Text,
                SectionNodeType.DetailColumn => SectionEditorKind.Text,
                SectionNodeType.SummaryItem => SectionEditorKind.Text,
                SectionNodeType.PlotSeries => SectionEditorKind.Choice,
                SectionNodeType.ImageItem => SectionEditorKind.Text,
                SectionNodeType.SignatureItem => SectionEditorKind.Text,
                SectionNodeType.FooterItem => SectionEditorKind.Text,
                SectionNodeType.NoteItem => SectionEditorKind.Text,
                _ => SectionEditorKind.None
            };
        }

        /// <summary>
        /// Gives the base name for index 0 or 1 and appends the index otherwise; for example,
        /// DetailTable with index 3 gives the base name followed by " 3".
        /// </summary>
        public static string GetDefaultDisplayName(SectionNodeType type, int index)
        {
            var baseName = type switch
            {
                SectionNodeType.Root => "根节点",
                SectionNodeType.PageSettings => "页面设置",
                SectionNodeType.Header => "页眉",
                SectionNodeType.ReportTitle => "试验报告",
                SectionNodeType.InfoSection => "基础信息",
                SectionNodeType.DetailTable => "明细表",
                SectionNodeType.SummaryTable => "统计表",
                SectionNodeType.PlotSection => "绘图区",
                SectionNodeType.ImageSection => "图片区",
                SectionNodeType.SignatureSection => "签字区",
                SectionNodeType.Footer => "页脚",
                SectionNodeType.NoteSection => "备注区",
                SectionNodeType.InfoField => "信息项",
                SectionNodeType.DetailColumn => "明细列",
                SectionNodeType.SummaryItem => "统计项",
                SectionNodeType.PlotSeries => "曲线项",
                SectionNodeType.ImageItem => "图片项",
                SectionNodeType.SignatureItem => "签字项",
                SectionNodeType.FooterItem => "页脚项",
                SectionNodeType.NoteItem => "备注项",
                _ => "区块"
            };

            return index <= 1 ? baseName : $"{baseName} {index}";
        }
    }

    public static class ReportWorkbenchDocumentFactory
    {
        public const int CurrentSchemaVersion = 2;

        /// <summary>
        /// Swaps the Order values of the root's first two children only when, sorted by Order,
        /// Header comes first and PageSettings second; any other layout, a missing root or fewer
        /// than two children returns false and changes nothing.
        /// </summary>
        public static bool MovePageSettingsBeforeHeaderForLegacyDefaults(ReportWorkbenchDocument document)
        {
            if (document?.Sections == null)
            {
                return false;
            }

            var root = document.Sections.FirstOrDefault(node =>
                node.Type == SectionNodeType.Root && string.IsNullOrWhiteSpace(node.ParentId));
            if (root == null)
            {
                return false;
            }

            var children = document.Sections
                .Where(node => string.Equals(node.ParentId, root.Id, StringComparison.OrdinalIgnoreCase))
                .OrderBy(node => node.Order)
                .ToList();
            if (children.Count < 2 ||
                children[0].Type != SectionNodeType.Header ||
                children[1].Type != SectionNodeType.PageSettings)
            {
                return false;
            }

            var header = children[0];
            var pageSettings = children[1];
            // Each node takes the other's old Order, so for orders 0 and 1 the Header becomes 1
            // and PageSettings becomes 0.
            var headerOrder = children[1].Order;
            var pageSettingsOrder = children[0].Order;
            header.Order = headerOrder;
            pageSettings.Order = pageSettingsOrder;
            return true;
        }

        /// <summary>
        /// Builds a root plus ten visible top-level sections, whose orders run 0 to 9 in the order
        /// of the AddChild calls. EnsureReportTitleNode then inserts the title after Header and
        /// renumbers the children, so Header stays at 1, the title takes 2 and InfoSection moves to
        /// 3.
        /// </summary>
        public static ReportWorkbenchDocument CreateDefault(JsonObject settings = null)
        {
            var document = new ReportWorkbenchDocument
            {
                Settings = settings
            };

            var rootId = Guid.NewGuid().ToString("N");
            // The root is hidden and has no parent; every lookup of the root below finds it by
            // Type Root and a blank ParentId.
            document.Sections.Add(new ReportSectionNode
            {
                Id = rootId,
                ParentId = null,
                Type = SectionNodeType.Root,
                DisplayName = "根节点",
                Order = 0,
                Visible = false,
                TitleVisible = false,
                EditorKind = SectionEditorKind.None,
                Data = new JsonObject()
            });

            AddChild(document, rootId, SectionNodeType.PageSettings, visible: true);
            AddChild(document, rootId, SectionNodeType.Header, visible: true);
            AddChild(document, rootId, SectionNodeType.InfoSection, visible: true);
            AddChild(document, rootId, SectionNodeType.DetailTable, visible: true);
            AddChild(document, rootId, SectionNodeType.PlotSection, visible: true);
            AddChild(document, rootId, SectionNodeType.SummaryTable, visible: true);
            AddChild(document, rootId, SectionNodeType.ImageSection, visible: true);
            AddChild(document, rootId, SectionNodeType.NoteSection, visible: true);
            AddChild(document, rootId, SectionNodeType.SignatureSection, visible: true);
            AddChild(document, rootId, SectionNodeType.Footer, visible: true);
            EnsureReportTitleNode(document);
            return document;
        }

        /// <summary>
        /// Returns false without changes when SchemaVersion is current and a ReportTitle already
        /// exists under the root; otherwise it normalizes and returns whether anything changed.
        /// </summary>
        public static bool EnsureReportTitleNode(ReportWorkbenchDocument document)
        {
            if (document?.Sections == null)
            {
                return false;
            }

            var root = document.Sections.FirstOrDefault(node =>
                node.Type == SectionNodeType.Root && string.IsNullOrWhiteSpace(node.ParentId));
            if (root == null)
            {
                return false;
            }

            var changed = false;
            // Ties in Order are broken by DisplayName, so the renumbering below keeps a stable
            // sequence even when orders repeat.
            var rootChildren = document.Sections
                .Where(node => string.Equals(node.ParentId, root.Id, StringComparison.OrdinalIgnoreCase))
                .OrderBy(node => node.Order)
                .ThenBy(node => node.DisplayName, StringComparer.OrdinalIgnoreCase)
                .ToList();
            var titleNode = rootChildren.FirstOrDefault(node => node.Type == SectionNodeType.ReportTitle);
            var normalizingLegacyDocument = document.SchemaVersion < CurrentSchemaVersion || titleNode == null;
            if (!normalizingLegacyDocument)
            {
                return false;
            }

            var infoNode = rootChildren.FirstOrDefault(node => node.Type == SectionNodeType.InfoSection);
            var legacyTitle = ResolveLegacyReportTitle(document, rootChildren, infoNode);
            if (titleNode == null)
            {
                // A new title is visible only when the info section, if there is one, was visible
                // and showed its title; with no info section it defaults to visible.
                titleNode = new ReportSectionNode
                {
                    Id = Guid.NewGuid().ToString("N"),
                    ParentId = root.Id,
                    Type = SectionNodeType.ReportTitle,
                    DisplayName = legacyTitle,
                    Visible = (infoNode?.Visible ?? true) && (infoNode?.TitleVisible ?? true),
                    TitleVisible = true,
                    EditorKind = SectionEditorKind.Text,
                    Data = new JsonObject()
                };
                document.Sections.Add(titleNode);
                rootChildren.Add(titleNode);
                changed = true;
            }

            // When the info section's own name was the title it carried, the section is renamed to
            // its default name, so the same text does not appear twice.
            if (infoNode != null &&
                !IsKnownInfoSectionName(infoNode.DisplayName) &&
                !string.IsNullOrWhiteSpace(legacyTitle) &&
                string.Equals(
                    infoNode.DisplayName?.Trim(),
                    legacyTitle.Trim(),
                    StringComparison.OrdinalIgnoreCase))
            {
                // Counts the info sections at or before this one by Order, with a minimum of 1;
                // the first info section therefore gets the plain base name.
                var infoIndex = Math.Max(
                    1,
                    rootChildren.Count(node => node.Type == SectionNodeType.InfoSection && node.Order <= infoNode.Order));
                infoNode.DisplayName = ReportWorkbenchCatalog.GetDefaultDisplayName(SectionNodeType.InfoSection, infoIndex);
                changed = true;
            }

            if (normalizingLegacyDocument && document.Settings != null)
            {
                // Writes both titles into Settings; SetString reports a change only when the
                // stored text differs.
                changed |= SetString(document.Settings, "reportTitle", titleNode.DisplayName);
                if (infoNode != null)
                {
                    changed |= SetString(document.Settings, "infoSectionTitle", infoNode.DisplayName ?? string.Empty);
                }
            }

            // The title is taken out and inserted again so that its position is computed fresh,
            // whether the title is new or already there.
            var ordered = rootChildren
                .Where(node => !string.Equals(node.Id, titleNode.Id, StringComparison.OrdinalIgnoreCase))
                .ToList();
            var headerIndex = ordered.FindIndex(node => node.Type == SectionNodeType.Header);
            var infoIndexPosition = ordered.FindIndex(node => node.Type == SectionNodeType.InfoSection);
            // The title goes right after Header; without a Header it goes just before the first
            // InfoSection; with neither it goes first. Math.Clamp keeps the index inside the list.
            var insertIndex = headerIndex >= 0
                ? headerIndex + 1
                : infoIndexPosition >= 0
                    ? infoIndexPosition
                    : 0;
            ordered.Insert(Math.Clamp(insertIndex, 0, ordered.Count), titleNode);

            // Renumbers the root's children as 0, 1, 2 and so on, which closes gaps and
            // duplicates, and flags a change only where an Order actually moves.
            for (var index = 0; index < ordered.Count; index++)
            {
                if (ordered[index].Order != index)
                {
                    ordered[index].Order = index;
                    changed = true;
                }
            }

            if (document.SchemaVersion < CurrentSchemaVersion)
            {
                document.SchemaVersion = CurrentSchemaVersion;
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Picks the title by priority: a non-default info section name, then a non-default
        /// infoSectionTitle in Settings, then ReportTitle from the Header's Data, and finally the
        /// default ReportTitle name.
        /// </summary>
        private static string ResolveLegacyReportTitle(
            ReportWorkbenchDocument document,
            IReadOnlyList<ReportSectionNode> rootChildren,
            ReportSectionNode infoNode)
        {
            if (!string.IsNullOrWhiteSpace(infoNode?.DisplayName) && !IsKnownInfoSectionName(infoNode.DisplayName))
            {
                return infoNode.DisplayName.Trim();
            }

            var settingsInfoTitle = ReadString(document.Settings, "infoSectionTitle", "InfoSectionTitle");
            if (!string.IsNullOrWhiteSpace(settingsInfoTitle) && !IsKnownInfoSectionName(settingsInfoTitle))
            {
                return settingsInfoTitle.Trim();
            }

            var headerNode = rootChildren.FirstOrDefault(node => node.Type == SectionNodeType.Header);
            var headerTitle = ReadString(headerNode?.Data, "ReportTitle", "reportTitle");
            if (!string.IsNullOrWhiteSpace(headerTitle))
            {
                return headerTitle.Trim();
            }

            return ReportWorkbenchCatalog.GetDefaultDisplayName(SectionNodeType.ReportTitle, 1);
        }

        /// <summary>
        /// Returns the text of the first property, in the object's own order, whose key matches any
        /// of the given names ignoring case; it returns null when data is null or nothing matches.
        /// </summary>
        private static string ReadString(JsonObject data, params string[] names)
        {
            if (data == null)
            {
                return null;
            }

            foreach (var pair in data)
            {
                if (names.Any(name => string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase)))
                {
                    return pair.Value?.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// Reuses an existing key's casing, so an existing "ReportTitle" key is overwritten and no
        /// second "reportTitle" key is added. A missing key counts as empty, so writing an empty
        /// string to it returns false and adds nothing.
        /// </summary>
        private static bool SetString(JsonObject data, string name, string value)
        {
            var actualName = data.Select(pair => pair.Key)
                .FirstOrDefault(key => string.Equals(key, name, StringComparison.OrdinalIgnoreCase)) ?? name;
            if (string.Equals(data[actualName]?.ToString() ?? string.Empty, value, StringComparison.Ordinal))
            {
                return false;
            }

            data[actualName] = value;
            return true;
        }

        /// <summary>
        /// Matches one of the fixed names exactly, ignoring case, or a name followed by a space and
        /// a positive integer. For example "Basic Information 2" matches, while "Basic Information
        /// 0" or "Basic Information x" does not.
        /// </summary>
        private static bool IsKnownInfoSectionName(string value)
        {
            var normalized = value?.Trim() ?? string.Empty;
            return new[]
            {
                "\u57fa\u7840\u4fe1\u606f",
                "Basic Information",
                "Info Section",
                "Info Fields",
                "\u041e\u0441\u043d\u043e\u0432\u043d\u0430\u044f \u0438\u043d\u0444\u043e\u0440\u043c\u0430\u0446\u0438\u044f",
                "Informacje podstawowe"
            }.Any(name =>
                string.Equals(normalized, name, StringComparison.OrdinalIgnoreCase) ||
                normalized.StartsWith(name + " ", StringComparison.OrdinalIgnoreCase) &&
                int.TryParse(normalized[(name.Length + 1)..], out var suffix) &&
                suffix > 0);
        }

        /// <summary>
        /// The numeric suffix counts existing siblings of the same type under the same parent, so a
        /// second DetailTable under the root gets index 2. Comparing ParentId values with
        /// string.Equals also treats null as equal to null, so top-level siblings are counted.
        /// </summary>
        public static ReportSectionNode AddChild(ReportWorkbenchDocument document, string parentId, SectionNodeType type, bool visible = true)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            var index = document.Sections.Count(x => string.Equals(x.ParentId, parentId, StringComparison.OrdinalIgnoreCase) && x.Type == type) + 1;
            var node = new ReportSectionNode
            {
                Id = Guid.NewGuid().ToString("N"),
                ParentId = parentId,
                Type = type,
                DisplayName = ReportWorkbenchCatalog.GetDefaultDisplayName(type, index),
                Order = GetNextOrder(document, parentId),
                Visible = visible,
                TitleVisible = true,
                EditorKind = ReportWorkbenchCatalog.GetDefaultEditorKind(type),
                Data = CreateDefaultData(type)
            };

            document.Sections.Add(node);
            return node;
        }

        /// <summary>
        /// Only NoteSection and NoteItem get preset keys; every other type starts with an empty
        /// object.
        /// </summary>
        private static JsonObject CreateDefaultData(SectionNodeType type)
        {
            return type switch
            {
                SectionNodeType.NoteSection => new JsonObject
                {
                    ["NoteTitle"] = "备注",
                    ["NoteText"] = string.Empty,
                    ["NoteIsRichText"] = false,
                    ["NoteRtf"] = string.Empty
                },
                SectionNodeType.NoteItem => new JsonObject
                {
                    ["NoteText"] = string.Empty,
                    ["NoteIsRichText"] = false,
                    ["NoteRtf"] = string.Empty
                },
                _ => new JsonObject()
            };
        }

        /// <summary>
        /// Returns one more than the highest Order among the parent's children; with no children,
        /// DefaultIfEmpty(-1) gives 0, and orders 0, 1 and 5 give 6.
        /// </summary>
        public static int GetNextOrder(ReportWorkbenchDocument document, string parentId)
        {
            return document.Sections
                .Where(x => string.Equals(x.ParentId, parentId, StringComparison.OrdinalIgnoreCase))
                .Select(x => x.Order)
                .DefaultIfEmpty(-1)
                .Max() + 1;
        }
    }
}
