/*
 * Adapts NoteForm to the section-edit dialog contract. The constructor reads title, text, RTF and
 * the rich-text flag from the node's data, trying alternative keys for each, and passes them to a
 * new NoteForm. After ShowDialog, DisplayName and Data read back the form's current values, and
 * the node itself is not modified here. The wrapper owns the form and disposes it in Dispose.
 */
using System.Text.Json.Nodes;
using CallaRio.Localization;
using CallaRio.Models.SectionWorkbench;

namespace CallaRio.Features.Charting.SectionWorkbench
{
    internal sealed class NoteSectionEditorDialog : ISectionNodeEditDialog, IDisposable
    {
        private readonly ReportSectionNode _node;
        /// <summary>
        /// Created once in the constructor and reused for every ShowDialog call until Dispose.
        /// </summary>
        private readonly NoteForm _form;
        private readonly string _defaultRtf;
        private readonly bool _defaultIsRichText;
        private readonly string _defaultTitle;

        public NoteSectionEditorDialog(ReportSectionNode node)
        {
            _node = node ?? throw new ArgumentNullException(nameof(node));

            // 读取原有标题与配置
            _defaultTitle = LocalizationProvider.ResolveDefaultResourceValue("PrintDialogShowNoteCansu", ReadText(node.Data, "NoteTitle", "Title"));

            // Each field takes the first non-blank key in the order listed, for example NoteText
            // before Text before Content.
            var initialText = ReadText(node.Data, "NoteText", "Text", "Content");
            _defaultRtf = ReadText(node.Data, "NoteRtf", "Rtf");
            _defaultIsRichText = ReadBool(node.Data, "NoteIsRichText", "IsRichText", "RichText");

            // 创建 NoteForm
            _form = new NoteForm(_defaultTitle, initialText, _defaultIsRichText, _defaultRtf);
            // Order is shown one-based and floored at 1, so Order 0 gives 1.
            _form.Text = SectionNodeLocalization.ResolveDisplayName(node.Type, node.DisplayName, Math.Max(1, node.Order + 1));
        }

        public string DisplayName
        {
            get
            {
                // 优先用 NoteForm 中填写的标题
                if (!string.IsNullOrWhiteSpace(_form.NoteTitle)) return _form.NoteTitle;
                // A blank title in the form falls back to the node's current name.
                return _node.DisplayName;
            }
        }

        public SectionEditorKind EditorKind => _node.EditorKind;
        public bool IsVisible => _node.Visible;

        public JsonObject Data
        {
            get
            {
                // RTF is kept only when the rich-text flag is on, and plain notes store an empty
                // string.
                return new JsonObject
                {
                    ["NoteTitle"] = _form.NoteTitle,
                    ["NoteText"] = _form.InputText,
                    ["NoteIsRichText"] = _form.IsRichText,
                    ["NoteRtf"] = _form.IsRichText ? _form.InputRtf : string.Empty
                };
            }
        }

        public DialogResult ShowDialog(IWin32Window owner)
        {
            return _form.ShowDialog(owner);
        }

        public void Dispose()
        {
            _form?.Dispose();
        }

        private static string ReadText(JsonObject? data, params string[] keys)
        {
            if (data == null) return string.Empty;
            foreach (var key in keys)
            {
                var value = data[key]?.ToString();
                if (!string.IsNullOrWhiteSpace(value)) return value.Trim();
            }
            return string.Empty;
        }

        /// <summary>
        /// Keys are tried in order, and a missing or unparseable value moves on to the next. So if
        /// NoteIsRichText is absent and IsRichText is "1", the result is true. When no key has a
        /// usable value, the result is false.
        /// </summary>
        private static bool ReadBool(JsonObject? data, params string[] keys)
        {
            if (data == null) return false;
            foreach (var key in keys)
            {
                var value = data[key]?.ToString();
                if (bool.TryParse(value, out var boolValue)) return boolValue;
                if (string.Equals(value, "1", StringComparison.OrdinalIgnoreCase)) return true;
                if (string.Equals(value, "0", StringComparison.OrdinalIgnoreCase)) return false;
            }
            return false;
        }
    }
}
