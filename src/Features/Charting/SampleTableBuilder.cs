/*
 * Builds a DataTable for charting, with one row per requested sample and one column per parameter
 * found in a SQLite test database. Build opens the database read-only and merges parameter
 * metadata from ModuleDeclare.SearchDataInfo with localized names and symbols from the InputList,
 * CalcList and OutputList tables. It then reads ParamValue rows into a map of column field to row
 * key (the invariant TestNo text) to value, and falls back to four Meta_ columns when no parameter
 * rows were collected. Each column gets a caption built from symbol, title and unit, plus a
 * ParameterDescriptor stored under the table's "ParameterColumns" extended property. Cell values
 * go through unit conversion before being written, and database failures are swallowed so the
 * table holds whatever was collected.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using CallaRio.Infrastructure.Data;
using CallaRio.Infrastructure.DbHelper;
using CallaRio.Localization;
using CallaRio.Models;

namespace CallaRio.Features.Charting;

/// <summary>
/// Holds no state of its own: every collection Build fills is a local passed into the helpers, so
/// concurrent calls share only the static ModuleDeclare settings they read.
/// </summary>
static class SampleTableBuilder
{
    /// <summary>
    /// ParamValue.ParamId values that FetchSampleMeta queries to fill the Meta_Area, Meta_GaugeExt
    /// and Meta_GaugeCross fallback columns.
    /// </summary>
    private const int PID_AREA = 135178;
    private const int PID_GAUGEEXT = 69702;
    private const int PID_PARALLEL_LENGTH = 69722;

    /// <summary>
    /// Language indexes whose displayName{i}/displaySymbol{i} and DisplayName{i} columns are
    /// queried. The order matters: after the preferred language, BuildLanguagePriority takes these
    /// in this order, and a preferred id outside this set is replaced by 0.
    /// </summary>
    private static readonly int[] SupportedLanguageIds = { 0, 1, 8, 7 };
    /// <summary>
    /// Returns the bare skeleton when dbPath is blank or samples is null or empty. Otherwise it
    /// adds one row per entry in samples, including duplicates, and each duplicate gets the same
    /// values because rows are keyed by TestNo.
    /// </summary>
    public static DataTable Build(string dbPath, IReadOnlyList<SampleKey> samples)
    {
        // The skeleton is created before the guard so even the early return carries the 颜色, 试样 and
        // TestNo columns and an empty ParameterColumns list.
        var table = CreateSkeleton();
        if (string.IsNullOrWhiteSpace(dbPath) || samples == null || samples.Count == 0)
        {
            return table;
        }

        // descriptorOrder holds (ParamId, Field, Title) in first-seen order and fixes the column
        // order. descriptorIndex maps a ParamId to its position in that list.
        var descriptorOrder = new List<(int ParamId, string Field, string Title)>();
        var descriptorIndex = new Dictionary<int, int>();
        // Column field to (row key to value). A null inner value means the database held a blank
        // value, which is written as DBNull just like a missing key.
        var valuesByField = new Dictionary<string, Dictionary<string, object?>>(StringComparer.OrdinalIgnoreCase);
        // TestNo text to SpecimenID. It is filled from the database first, and SearchFileInfo only
        // adds keys that are still missing.
        var specimenLookup = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var fieldMetadata = new Dictionary<string, ParameterMetadata>(StringComparer.OrdinalIgnoreCase);
        // These are declared outside the try so whatever was gathered before a database exception
        // is still used to build columns and rows.
        Dictionary<int, ParameterMetadata> paramMetadata = new();
        HashSet<int> initialParamIds = new();

        try
        {
            using var db = new SqlDb(dbPath, readOnly: true);
            // The order matters: paramMetadata must exist before BuildFromDatabase, which reads it
            // for column titles and copies entries into fieldMetadata.
            paramMetadata = BuildParamMetadata(db);
            PopulateSpecimenLookup(db, samples, specimenLookup);
            initialParamIds = LoadInitiallySelectedParamIds(db);
            BuildFromDatabase(db, samples.ToList(), descriptorOrder, descriptorIndex, valuesByField, paramMetadata, fieldMetadata);

            // Reached when no ParamValue row matched the requested TestNos or both value queries
            // failed.
            if (descriptorOrder.Count == 0)
            {
                AppendMetaFallback(db, samples, descriptorOrder, valuesByField);
            }
        }
        catch
        {

        }

        var parameterDescriptors = new List<ParameterDescriptor>();

        if (descriptorOrder.Count > 0)
        {
            foreach (var descriptor in descriptorOrder)
            {
                // The column is typed object because a cell may hold a double, trimmed text, or
                // whatever ConvertReportValue returns.
                var column = table.Columns.Add(descriptor.Field, typeof(object));

                // metadata stays null for Meta_ fallback columns and for parameters missing from
                // SearchDataInfo. Such columns get the plain title as caption and the default
                // numbers below in their descriptor.
                fieldMetadata.TryGetValue(descriptor.Field, out var metadata);
                string caption = BuildColumnCaption(descriptor.Title, metadata);
                column.Caption = caption;

                // An empty selection set, whether no rows were selected or every list query
                // failed, marks every column as initially selected.
                bool initiallySelected = initialParamIds.Count == 0 || initialParamIds.Contains(descriptor.ParamId);
                string symbol = metadata?.GetLocalizedSymbol(ModuleDeclare.LangugeID) ?? metadata?.Symbol ?? string.Empty;
                string unit = metadata?.Unit ?? string.Empty;
                parameterDescriptors.Add(new ParameterDescriptor(
                    descriptor.ParamId,
                    descriptor.Field,
                    descriptor.Title,
                    caption,
                    symbol,
                    unit,
                    metadata?.InputType ?? 10,
                    metadata?.ModifyType ?? 20,
                    metadata?.ModifyRule ?? 40,
                    metadata?.FormatFlag ?? false,
                    metadata?.FormatValue ?? 0,
                    initiallySelected,
                    metadata));
            }
        }

        // Replaces the empty list that CreateSkeleton stored. Its order matches the parameter
        // columns that follow the three fixed columns.
        table.ExtendedProperties["ParameterColumns"] = parameterDescriptors;

        if (ModuleDeclare.SearchFileInfo != null)
        {
            foreach (var info in ModuleDeclare.SearchFileInfo)
            {
                // Only fills gaps: a TestNo whose database SpecimenID was blank is already stored
                // as an empty string, so it blocks the SearchFileInfo value here, and the row
                // logic later falls back to the sample label.
                if (!string.IsNullOrWhiteSpace(info.SampleNo) && !specimenLookup.ContainsKey(info.SampleNo))
                {
                    specimenLookup[info.SampleNo] = info.SpecimenID ?? string.Empty;
                }
            }
        }    

        // Maps each ParamID of 0 or more to the ParamName of its first UserParm entry. The map is
        // null when UserParm is null, and the specimen search then relies on ParamId 0 and the
        // column titles.
        var paramNameById = ModuleDeclare.SearchDataInfo.UserParm?
            .Where(p => p.ParamID >= 0)
            .GroupBy(p => p.ParamID)
            .ToDictionary(g => g.Key, g => g.First().ParamName ?? string.Empty);

        // Picks the first column, in column order, whose ParamId is 0 or whose column title or
        // UserParm name passes LooksLikeSpecimenTitle. It is null when none qualifies, and the
        // specimen-column branch below is then skipped.
        var specimenField = descriptorOrder
            .Select(d => new { d.ParamId, d.Field, d.Title })
            .Where(d => d.ParamId == 0 || LooksLikeSpecimenTitle(d.Title) ||
                        (paramNameById != null && paramNameById.TryGetValue(d.ParamId, out var pn) && LooksLikeSpecimenTitle(pn)))
            .Select(d => d.Field)
            .FirstOrDefault();

        // 逐 sample 生成数据表每一行
        foreach (var sample in samples)
        {
            var row = table.NewRow();
            // The color is left empty here; Build never assigns one.
            row["颜色"] = DBNull.Value;

            // 添加 TestNo 列值
            string testNoString = sample.TestNo.ToString(CultureInfo.InvariantCulture);
            // Must match the keys written by BuildFromDatabase and AppendMetaFallback, which all
            // come from BuildRowKey; TestNo 42 gives "42".
            string key = BuildRowKey(sample.TestNo);
            row["TestNo"] = testNoString;

            // 处理试样编号列
            string specimenLabel = sample.Label;
            // Label precedence: first a non-blank formatted value from the specimen column, then a
            // non-blank SpecimenID from the lookup, then sample.Label, and finally the TestNo
            // text. For example, with no specimen value, an empty lookup entry and a blank label,
            // TestNo 42 is labelled "42".
            bool specimenApplied = false;

            if (!string.IsNullOrWhiteSpace(specimenField) &&
                valuesByField.TryGetValue(specimenField, out var specValues) &&
                specValues.TryGetValue(key, out var specValue) &&
                TryFormatLabel(specValue, out var formatted))
            {
                specimenLabel = formatted;
                specimenApplied = true;
            }

            if (!specimenApplied && specimenLookup.TryGetValue(testNoString, out var fromLookup) && !string.IsNullOrWhiteSpace(fromLookup))
            {
                specimenLabel = fromLookup;
            }
            else if (string.IsNullOrWhiteSpace(specimenLabel))
            {
                specimenLabel = testNoString;
            }
            // Localization is applied to the final label whichever source it came from.
            row["试样"] =SpecimenLabelLocalizer.Localize(specimenLabel);

            // 处理参数列值（使用原始解析结果）
            foreach (var descriptor in descriptorOrder)
            {
                // A present, non-null value is converted. A missing key or a stored null (blank
                // database text) becomes DBNull.
                if (valuesByField.TryGetValue(descriptor.Field, out var values) &&
                    values.TryGetValue(key, out var value) &&
                    value is not null)
                {
                    // 参数处理（带单位换算和格式化）
                    if (fieldMetadata.TryGetValue(descriptor.Field, out var meta) &&
                        TryProcessValue(value, meta, out var processedValue))
                    {
                        // TryProcessValue returns true on every path, so the raw value is written
                        // only when the column has no field metadata, as with the Meta_ fallback
                        // columns.
                        row[descriptor.Field] = processedValue;
                    }
                    else
                    {
                        row[descriptor.Field] = value;
                    }
                }
                else
                {
                    row[descriptor.Field] = DBNull.Value;
                }
            }

            table.Rows.Add(row);
        }

        return table;

    }

    /// <summary>
    /// Fills specimenLookup with trimmed SpecimenIDs, storing an empty string when the ID is blank.
    /// Keys are the TestNo text read back from TestRunList, which Build matches against the
    /// invariant TestNo string. A query failure leaves the map unchanged.
    /// </summary>
    private static void PopulateSpecimenLookup(SqlDb db, IReadOnlyList<SampleKey> samples, Dictionary<string, string> specimenLookup)
    {
        if (samples == null || samples.Count == 0)
        {
            return;
        }

        var testNos = samples
            .Select(s => s.TestNo)
            .Distinct()
            .ToList();

        if (testNos.Count == 0)
        {
            return;
        }

        // Distinct integer TestNos joined as invariant text; samples with TestNo 3, 5, 3 give
        // "3,5".
        string inClause = string.Join(",", testNos.Select(n => n.ToString(CultureInfo.InvariantCulture)));
        string sql = $"SELECT TestNo, SpecimenID FROM TestRunList WHERE TestNo IN ({inClause})";

        try
        {
            var rows = SqliteQueryHelper.Execute(db.Handle, sql).Rows;
            foreach (DataRow row in rows)
            {
                var key = row["TestNo"]?.ToString();
                if (string.IsNullOrWhiteSpace(key))
                {
                    continue;
                }

                var specimen = row["SpecimenID"]?.ToString();
                // A later row for the same TestNo overwrites an earlier one.
                specimenLookup[key] = string.IsNullOrWhiteSpace(specimen)
                    ? string.Empty
                    : specimen.Trim();
            }
        }
        catch
        {
            // 查询失败时保持空映射，后续使用 sample.Label 作为兜底
        }
    }

    /// <summary>
    /// 构建参数元数据字典
    /// </summary>
    private static Dictionary<int, ParameterMetadata> BuildParamMetadata(SqlDb db)
    {
        // The metadata is keyed by ParamID.
        var metadata = new Dictionary<int, ParameterMetadata>();

        // Assignment is by key, so for the same ParamID a ResultParm entry replaces a CalParam
        // one, which replaces a UserParm one.
        AppendMetadata(ModuleDeclare.SearchDataInfo.UserParm, metadata);
        AppendMetadata(ModuleDeclare.SearchDataInfo.CalParam, metadata);
        AppendMetadata(ModuleDeclare.SearchDataInfo.ResultParm, metadata);

        if (db != null)
        {
            PopulateLocalizedMetadata(db, metadata);
        }

        return metadata;
    }

    /// <summary>
    /// Adds per-language titles and symbols only to ParamIds already present in metadata; database
    /// rows for any other id are skipped.
    /// </summary>
    private static void PopulateLocalizedMetadata(SqlDb db, Dictionary<int, ParameterMetadata> metadata)
    {
        if (metadata == null || metadata.Count == 0)
        {
            return;
        }

        var tableNames = new[] { "InputList", "CalcList", "OutputList" };
        var languageIds = SupportedLanguageIds;
        // Shared across all three tables, so each (ParamName, language) pair is translated at most
        // once per call.
        var translationCache = new Dictionary<(string Text, int LanguageId), string>();

        foreach (var tableName in tableNames)
        {
            // ✅ 动态生成字段列表
            var displayColumns = string.Join(", ",
                languageIds.SelectMany(i => new[] { $"displayName{i}", $"displaySymbol{i}" }));

            // Every displayName{i}/displaySymbol{i} pair for 0, 1, 8 and 7 is selected, so a table
            // lacking any one of these columns fails the whole query and is skipped.
            var query = $"SELECT ParamId, ParamName, {displayColumns} FROM {tableName};";

            DataTable table;
            try
            {
                table = SqliteQueryHelper.Execute(db.Handle, query);
            }
            catch
            {
                // 若某张表不存在或失败，跳过本地化，保持计算阶段的 Title 兜底
                continue;
            }

            foreach (DataRow row in table.Rows)
            {
                if (!int.TryParse(row["ParamId"]?.ToString(), out var paramId) || !metadata.TryGetValue(paramId, out var meta))
                {
                    continue;
                }

                // ParamName is the base text used for translation when a displayName column is
                // blank.
                string baseText = row["ParamName"]?.ToString()?.Trim() ?? string.Empty;

                foreach (int langId in languageIds)
                {
                    string col = $"displayName{langId}";

                    // 显示名称
                    if (table.Columns.Contains(col))
                    {
                        var raw = row[col]?.ToString();
                        // A blank display name is filled by translating ParamName for that
                        // language's culture. When the translation is blank, the untranslated
                        // ParamName is cached and used instead.
                        if (string.IsNullOrWhiteSpace(raw) && !string.IsNullOrWhiteSpace(baseText))
                        {
                            var key = (baseText, langId);
                            if (!translationCache.TryGetValue(key, out var translated))
                            {
                                var culture = LocalizationProvider.GetCultureForLanguage(langId);
                                translated = ParameterLocalization.Lookup(baseText, culture);
                                translationCache[key] = string.IsNullOrWhiteSpace(translated) ? baseText : translated;
                            }
                            raw = translationCache[key];
                        }
                        // SetLocalizedTitle ignores blank text, so a row with a blank name and
                        // blank ParamName leaves any earlier title in place. For the same ParamId,
                        // a non-blank title from a later table (CalcList, then OutputList)
                        // overwrites an earlier one.
                        meta.SetLocalizedTitle(langId, raw);
                    }

                    // 显示符号
                    string symbolCol = $"displaySymbol{langId}";
                    if (table.Columns.Contains(symbolCol))
                    {
                        // Symbols come only from the database with no translation fallback, and
                        // blank ones are ignored.
                        meta.SetLocalizedSymbol(langId, row[symbolCol]?.ToString());
                    }
                }
            }
        }
    }

    /// <summary>
    /// 处理参数值（单位换算、格式化等）
    /// </summary>
    private static bool TryProcessValue(object? value, ParameterMetadata? metadata, out object? processed)
    {
        // Returns true on every path. Values with no metadata or that are not numeric pass through
        // unchanged; numeric ones are sent to ConvertReportValue with the offset and coefficient
        // narrowed to float.
        processed = DBNull.Value;

        if (metadata == null)
        {
            // 没有元数据，直接返回原始值
            processed = value;
            return true;
        }

        // 尝试转换为数字
        if (!TryParseDouble(value, out var numeric))
        {
            // 非数字值直接返回
            processed = value;
            return true;
        }

        // 使用 ModuleFunction.ConvertReportValue 进行单位换算和格式化
        var convertedValue = ModuleFunction.ConvertReportValue(
            numeric,
            metadata.UnitClass,
            metadata.Unit,
            Convert.ToSingle(metadata.UnitOffset),
            Convert.ToSingle(metadata.UnitCoefficient),
            metadata.ModifyType,
            metadata.ModifyRule,
            metadata.FormatFlag,
            metadata.FormatValue);

        // The converted result replaces the parsed number; for example, the text "1,234.5" is
        // first parsed as 1234.5 because NumberStyles.Any allows thousands separators.
        processed = convertedValue;
        return true;
    }

    /// <summary>
    /// 尝试格式化标签值
    /// </summary>
    private static bool TryFormatLabel(object? value, out string result)
    {
        // A blank string matches no earlier case and string is not IFormattable, so it reaches the
        // default branch and returns false with an empty result.
        switch (value)
        {
            case null:
                result = string.Empty;
                return false;
            case string s when !string.IsNullOrWhiteSpace(s):
                result = s.Trim();
                return true;
            case double d:
                // The "G" format drops trailing zeros: 12.0 becomes "12" and 0.5 becomes "0.5".
                result = d.ToString("G", CultureInfo.InvariantCulture);
                return true;
            // Covers other numeric and date types, formatted with the invariant culture.
            case IFormattable formattable:
                result = formattable.ToString(null, CultureInfo.InvariantCulture);
                return true;
            default:
                {
                    var text = value.ToString();
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        result = text.Trim();
                        return true;
                    }

                    result = string.Empty;
                    return false;
                }
        }
    }

    /// <summary>
    /// 判断标题是否像试样标题
    /// </summary>
    private static bool LooksLikeSpecimenTitle(string? title)
    {
        // A blank title never counts as a specimen title.
        if (string.IsNullOrWhiteSpace(title))
        {
            return false;
        }

        // Specimen words match by substring after removing spaces and underscores; a Latin id word
        // must end a word. "Sample No" matches, while "Specimen" alone has no id word and does not.
        var normalized = title.Replace(" ", string.Empty)
                             .Replace("_", string.Empty)
                             .ToLowerInvariant();

        // Both word sets must match unless the whole normalized title is one of the exact forms
        // below.
        bool hasSpecimenWord =
            normalized.Contains("specimen") ||
            normalized.Contains("sample") ||
            normalized.Contains("试样") ||
            normalized.Contains("试件") ||
            normalized.Contains("样品");

        // Splits on every non-letter of the original title; char.IsLetter also keeps Chinese
        // characters inside tokens. "Specimen_ID" gives the tokens specimen and id, which pass;
        // "Sample Number" gives sample and number, and neither ends in id or no, so it fails.
        var latinTokens = new string(title.Select(c => char.IsLetter(c) ? char.ToLowerInvariant(c) : ' ').ToArray())
            .Split(' ', StringSplitOptions.RemoveEmptyEntries);

        bool hasIdWord =
            latinTokens.Any(t => t.EndsWith("id", StringComparison.Ordinal)) ||
            normalized.Contains("编号") ||
            normalized.Contains("號") ||
            normalized.Contains("号") ||
            latinTokens.Any(t => t.EndsWith("no", StringComparison.Ordinal));

        // The exact-match forms, e.g. 试样ID, pass even when the word checks above do not.
        return (hasSpecimenWord && hasIdWord) || normalized is "specimenid" or "sampleid" or "试样id" or "试样编号" or "样品编号";
    }

    /// <summary>
    /// 构建列标题（包含单位）
    /// </summary>
    private static string BuildColumnCaption(string fallbackTitle, ParameterMetadata? metadata)
    {
        // Without metadata the caption is the title on a single line; every other path returns two
        // lines.
        if (metadata == null)
        {
            return fallbackTitle;
        }

        int languageId = ModuleDeclare.LangugeID;
        string title = metadata.GetLocalizedTitle(languageId, fallbackTitle);
        string? symbol = metadata.GetLocalizedSymbol(languageId);
        // The unit is not localized; only the title and symbol follow the language.
        string? unit = metadata.Unit?.Trim();

        // 优先展示符号 + 单位
        if (!string.IsNullOrEmpty(symbol) && !string.IsNullOrEmpty(unit))
        {
            // For example, symbol "σ" and unit "MPa" give "σ\n(MPa)"; with only the symbol the
            // result is "σ\n" followed by the title.
            return $"{symbol}\n({unit})";
        }
        // 次选：符号 + 名称
        if (!string.IsNullOrEmpty(symbol))
        {
            return $"{symbol}\n{title}";
        }
        // 再次选：名称 + 单位
        if (!string.IsNullOrEmpty(unit))
        {
            // With only a unit the caption is the title over "(unit)"; with neither, the second
            // line holds a single space, so the caption always has two lines.
            return $"{title}\n({unit})";
        }

        // 兜底
        return $"{title}\n ";
    }

    /// <summary>
    /// 创建表结构骨架
    /// </summary>
    private static DataTable CreateSkeleton()
    {
        // Build writes the fixed columns by their names 颜色, 试样 and TestNo, so renaming them here
        // requires the same change in Build. Only the captions are localized.
        var table = new DataTable();

        var colorColumn = table.Columns.Add("颜色", typeof(Color));
        colorColumn.Caption = "颜色";

        // The column name stays fixed, while its caption follows ModuleDeclare.LangugeID.
        var specimenColumn = table.Columns.Add("试样", typeof(string));
        specimenColumn.Caption =SpecimenLabelLocalizer.GetLocalizedTerm(ModuleDeclare.LangugeID);

        // 添加必要的 TestNo 列用于绘图匹配
        var testNoColumn = table.Columns.Add("TestNo", typeof(string));
        testNoColumn.Caption = "TestNo";

        // 预留参数列描述存储
        table.ExtendedProperties["ParameterColumns"] = new List<ParameterDescriptor>();

        return table;
    }

    /// <summary>
    /// 加载默认勾选的参数ID集合
    /// </summary>
    private static HashSet<int> LoadInitiallySelectedParamIds(SqlDb db)
    {
        var set = new HashSet<int>();
        // SQLite matches table names case-insensitively. A failing table is skipped, and the
        // result is the union of selected ParamIds across the tables that succeeded.
        var tables = new[] { "InputList", "OutPutList", "CalcList" };

        foreach (var table in tables)
        {
            // COALESCE counts a NULL IsSelected as selected.
            string query = $"SELECT ParamId FROM {table} WHERE COALESCE(IsSelected, 1) = 1";
            try
            {
                var rows = SqliteQueryHelper.Execute(db.Handle, query).Rows;
                foreach (DataRow row in rows)
                {
                    if (int.TryParse(row["ParamId"]?.ToString(), out var paramId))
                    {
                        set.Add(paramId);
                    }
                }
            }
            catch
            {
                continue;
            }
        }

        return set;
    }

    /// <summary>
    /// 从数据库构建数据
    /// </summary>
    private static void BuildFromDatabase(
        SqlDb db,
        List<SampleKey> samples,
        List<(int ParamId, string Field, string Title)> descriptorOrder,
        Dictionary<int, int> descriptorIndex,
        Dictionary<string, Dictionary<string, object?>> valuesByField,
        Dictionary<int, ParameterMetadata> paramMetadata,
        Dictionary<string, ParameterMetadata> fieldMetadata)

    {
        // 获取唯一的 TestNo 列表
        var uniqueSamples = samples.Distinct().ToList();

        // Duplicate samples are removed; only their TestNos are used afterwards.
        var testNos = uniqueSamples
            .Select(s => s.TestNo)
            .Distinct()
            .ToList();

        if (testNos.Count == 0)
        {
            return;
        }

        // Rows whose TestNo text does not parse, or was not requested, are dropped below.
        var testNoSet = new HashSet<int>(testNos);

        string inClause = string.Join(",", testNos.Select(n => n.ToString(CultureInfo.InvariantCulture)));

        DataTable table;
        // Puts the normalized preferred id first and the remaining supported ids after it in their
        // declared order. For example, a preference normalizing to 8 gives [8, 0, 1, 7], and an
        // unsupported one gives [0, 1, 8, 7].
        List<int> BuildLanguagePriority(int preferredIndex)
        {
            int normalized = ModuleFunction.NormalizeLanguageIdExternal(preferredIndex);
            if (!SupportedLanguageIds.Contains(normalized))
            {
                normalized = 0;
            }

            var priority = new List<int> { normalized };
            foreach (int id in SupportedLanguageIds)
            {
                if (id != normalized)
                {
                    priority.Add(id);
                }
            }
            return priority;
        }



        // Alias "il" with order [8, 0, 1, 7] gives "il.DisplayName8, il.DisplayName0,
        // il.DisplayName1, il.DisplayName7". Inside COALESCE the first non-NULL wins, and an empty
        // string counts as non-NULL.
        string BuildDisplayExpression(string alias, IReadOnlyList<int> order)
        {
            return string.Join(", ", order.Select(index => $"{alias}.DisplayName{index}"));
        }

        // The same priority is used for both InputList and OutputList names.
        var inPriority = BuildLanguagePriority(ModuleDeclare.LangugeID);
        
        var displayNameInExpr = BuildDisplayExpression("il", inPriority);
        var displayNameOutExpr = BuildDisplayExpression("ol", inPriority);

        // RawValue is ParamValue cast to text, or ParamText when ParamValue is NULL. The name
        // comes from InputList, then OutputList, then '参数' followed by the id; CalcList is not
        // joined here.
        var combinedQuery = $@"
WITH in_params AS (
    SELECT il.ParamId,
           COALESCE({displayNameInExpr}) AS DisplayName
    FROM InputList il
),
out_params AS (
    SELECT ol.ParamId,
           COALESCE({displayNameOutExpr}) AS DisplayName
    FROM OutputList ol
)
SELECT
    v.TestNo,
    v.ParamId,
    COALESCE(CAST(v.ParamValue AS TEXT), v.ParamText) AS RawValue,
    COALESCE(in_params.DisplayName, out_params.DisplayName, '参数' || v.ParamId) AS ParamName
FROM ParamValue v
LEFT JOIN in_params  ON in_params.ParamId  = v.ParamId
LEFT JOIN out_params ON out_params.ParamId = v.ParamId
WHERE v.TestNo IN ({inClause});
";

        try
        {
            table = SqliteQueryHelper.Execute(db.Handle, combinedQuery);
        }
        catch
        {
            // Used when the joined query fails, for example when a list table or DisplayName
            // column is missing. Names are then only '参数' followed by the id.
            var fallbackQuery = $@"
SELECT
    v.TestNo,
    v.ParamId,
    COALESCE(CAST(v.ParamValue AS TEXT), v.ParamText) AS RawValue,
    '参数' || v.ParamId AS ParamName
FROM ParamValue v
WHERE v.TestNo IN ({inClause});
";
            try
            {
                table = SqliteQueryHelper.Execute(db.Handle, fallbackQuery);
            }
            catch
            {
                // If both queries fail nothing is collected, so Build falls back to the Meta_
                // columns.
                return;
            }
        }

        // Without ORDER BY, rows arrive in SQLite's order, and each column appears at its
        // parameter's first row.
        foreach (DataRow row in table.Rows)

        {
            if (!int.TryParse(row["ParamId"]?.ToString(), out var paramId))
            {
                continue;
            }

            if (!int.TryParse(row["TestNo"]?.ToString(), out var testNo) || !testNoSet.Contains(testNo))
            {
                continue;
            }

            // 统一构造 rowKey
            var rowKey = BuildRowKey(testNo);

            // 原始字段定义
            string field;
            // The first sighting of a ParamId creates a column named Param_{id}. Its title is the
            // metadata's localized title if metadata exists, otherwise ResolveDisplayName of the
            // SQL name, otherwise "参数 {id}" with a space.
            if (!descriptorIndex.TryGetValue(paramId, out var descriptorIdx))
            {
                field = $"Param_{paramId}";
                var paramName = row["ParamName"]?.ToString();
                string resolved;
                if (paramMetadata.TryGetValue(paramId, out var meta) && meta != null)
                {
                    resolved = meta.GetLocalizedTitle(ModuleDeclare.LangugeID, meta.Title);
                    row["ParamName"] = resolved;
                }
                else
                {
                    var localizedName = ModuleFunction.ResolveDisplayName(paramName);
                    if (!string.IsNullOrWhiteSpace(localizedName))
                    {
                        localizedName = localizedName.Trim();
                        row["ParamName"] = localizedName;
                        resolved = localizedName;
                    }
                    else
                    {
                        resolved = $"参数 {paramId}";
                    }
                }

                if (paramMetadata.TryGetValue(paramId, out var nameMeta) && nameMeta != null)

                {
                    // Recording the metadata per field is what lets Build caption the column and
                    // run unit conversion on its values.
                    fieldMetadata[field] = nameMeta;
                }

                descriptorOrder.Add((paramId, field, resolved));
                descriptorIdx = descriptorOrder.Count - 1;
                descriptorIndex[paramId] = descriptorIdx;
            }
            else
            {
                field = descriptorOrder[descriptorIdx].Field;
                // Later rows for a known column add metadata only if the field has none yet.
                if (paramMetadata.TryGetValue(paramId, out var existing) && !fieldMetadata.ContainsKey(field))
                {
                    fieldMetadata[field] = existing;
                }
            }

            if (!valuesByField.TryGetValue(field, out var fieldDict))
            {
                fieldDict = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
                valuesByField[field] = fieldDict;
            }

            // The first value per TestNo and column wins; later duplicates, such as rows
            // multiplied by duplicate list entries in the join, are ignored.
            if (!fieldDict.ContainsKey(rowKey))
            {
                var paramValueText = row["RawValue"]?.ToString();

                // Blank text becomes null, numeric text becomes a double ("12.50" gives 12.5), and
                // any other text is trimmed.
                if (string.IsNullOrWhiteSpace(paramValueText))
                {
                    // 值为空：存储 null（前端视为缺失），绝不存任何默认值
                    fieldDict[rowKey] = null;
                }
                else if (TryParseDouble(paramValueText, out var numericValue))

                {
                    fieldDict[rowKey] = numericValue;
                }
                else
                {
                    fieldDict[rowKey] = paramValueText.Trim();
                }
            }
        }
    }

    /// <summary>
    /// 从Meta字段添加备选数据
    /// </summary>
    private static void AppendMetaFallback(
        SqlDb db,
        IReadOnlyList<SampleKey> samples,
        List<(int ParamId, string Field, string Title)> descriptorOrder,
        Dictionary<string, Dictionary<string, object?>> valuesByField)
    {
        // 只添加通用物理参数的 Meta 字段
        var metaFields = new (string Field, string Title, Func<SampleMeta, double?> Selector)[]
        {
            ("Meta_Area",        "截面积 (mm²)",   m => m.AreaMm2),
            ("Meta_GaugeExt",    "引伸计标距 (mm)", m => m.GaugeExtMm),
            ("Meta_GaugeCross",  "平行长度 (mm)",   m => m.ParallelLengthMm),
            ("Meta_DeformSwitch","切换行号",        m => m.DeformSwitch > 0 ? m.DeformSwitch : null),
        };

        // Called only when descriptorOrder is empty, so the synthetic ids are -1000, -1001, -1002
        // and -1003. These columns get no fieldMetadata, so their captions are the plain titles
        // and their values are not converted.
        foreach (var extra in metaFields)
        {
            descriptorOrder.Add((-1000 - descriptorOrder.Count, extra.Field, extra.Title));
            // Keys compare case-insensitively, matching the field map Build created.
            if (!valuesByField.ContainsKey(extra.Field))
            {
                valuesByField[extra.Field] = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
            }
        }

        // 逐个试样读取 Meta 数据
        foreach (var sample in samples)
        {
            // Runs one query per sample, so duplicate samples query the same TestNo again and
            // store the same values.
            var meta = FetchSampleMeta(db, sample.TestNo);
            var key = BuildRowKey(sample.TestNo);

            foreach (var extra in metaFields)
            {
                var value = extra.Selector(meta);
                // Missing values are not stored, so Build writes DBNull for them; a DeformSwitch
                // of 0 or less counts as missing.
                if (value.HasValue)
                {
                    valuesByField[extra.Field][key] = value.Value;   // 存放有效数值
                }
            }
        }
    }

    /// <summary>
    /// 读取单个 TestNo 对应的 Meta 字段（面积、标距、平行长度等）。
    /// </summary>
    private static SampleMeta FetchSampleMeta(SqlDb db, int testNo)
    {
        // Each scalar subquery yields NULL when nothing matches. That NULL converts to empty text,
        // which TryParseDouble rejects, so the field stays null.
        var meta = new SampleMeta();

        // 这里读取的4个字段都是通用物理参数，保留 Meta 字段
        string query = $@"
SELECT
  (SELECT ParamValue FROM ParamValue WHERE TestNo={testNo} AND ParamId={PID_AREA}     LIMIT 1) AS Area,
  (SELECT ParamValue FROM ParamValue WHERE TestNo={testNo} AND ParamId={PID_GAUGEEXT} LIMIT 1) AS GaugeExt,
  (SELECT ParamValue FROM ParamValue WHERE TestNo={testNo} AND ParamId={PID_PARALLEL_LENGTH}  LIMIT 1) AS GaugeCross,
  (SELECT DeformSwitch FROM TestRunList WHERE TestNo={testNo} LIMIT 1) AS DeformSwitch;
";
        // PID_AREA      = 135178 → 截面积（mm²）
        // PID_GAUGEEXT  =  69702 → 引伸计标距（mm）
        // PID_PARALLEL_LENGTH   =  69722 → 平行长度（mm）

        DataTable table;
        try
        {
            table = SqliteQueryHelper.Execute(db.Handle, query);
        }
        catch
        {
            // On failure the doubles stay null and DeformSwitch stays 0, which the fallback treats
            // as absent.
            return meta; // 读取失败返回空数据
        }

        if (table.Rows.Count == 0)
        {
            return meta; // 没有数据也返回空
        }

        var row = table.Rows[0];

        if (TryParseDouble(row["Area"], out var area))
        {
            meta.AreaMm2 = area;
        }

        if (TryParseDouble(row["GaugeExt"], out var gaugeExt))
        {
            meta.GaugeExtMm = gaugeExt;
        }

        if (TryParseDouble(row["GaugeCross"], out var parallelLength))
        {
            meta.ParallelLengthMm = parallelLength;
        }

        // Parsed as an integer from its text; text that is not an integer leaves the default 0.
        if (int.TryParse(row["DeformSwitch"]?.ToString(), out var deformSwitch))
        {
            meta.DeformSwitch = deformSwitch;
        }

        return meta;
    }

    /// <summary>
    /// 构造行键
    /// </summary>
    private static string BuildRowKey(int testNo) => testNo.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// 判断值是否可解析为数字
    /// </summary>
    private static bool TryParseDouble(object? value, out double numeric)
    {
        // A null or DBNull value converts to empty text and returns false with numeric set to 0.
        numeric = default;
        var text = Convert.ToString(value, CultureInfo.InvariantCulture);
        // NumberStyles.Any with the invariant culture accepts thousands separators, exponents and
        // surrounding spaces; "1,234.5" parses as 1234.5.
        return !string.IsNullOrWhiteSpace(text) && double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out numeric);
    }

   
    #region 内部类型

    /// <summary>
    /// 参数元数据
    /// </summary>
    internal sealed class ParameterMetadata
    {
        /// <summary>
        /// A mutable bag filled by AppendMetadata and enriched by PopulateLocalizedMetadata.
        /// UnitCoefficient defaults to 1.0 so an unset coefficient does not scale values to zero.
        /// </summary>
        public string Title { get; set; } = string.Empty;
        public string Unit { get; set; } = string.Empty;
        public string Symbol { get; set; } = string.Empty;
        public int UnitClass { get; set; }
        public double UnitCoefficient { get; set; } = 1.0;
        public double UnitOffset { get; set; }
        public bool FormatFlag { get; set; }
        public int FormatValue { get; set; }
        public int ModifyRule { get; set; }
        public int ModifyType { get; set; }
        public double ModifyValue { get; set; }
        public int InputType { get; set; }
        /// <summary>
        /// Keys are language ids normalized by the setters, and the getters look them up in the
        /// order given by GetLanguageFallbackOrderExternal.
        /// </summary>
        private readonly Dictionary<int, string> _titleMap = new();
        private readonly Dictionary<int, string> _symbolMap = new();

        /// <summary>
        /// Blank text is ignored, so an entry is never cleared; a later non-blank text replaces an
        /// earlier one.
        /// </summary>
        public void SetLocalizedTitle(int languageId, string? text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            int normalized = ModuleFunction.NormalizeLanguageIdExternal(languageId);
            _titleMap[normalized] = text.Trim();

        }

        public void SetLocalizedSymbol(int languageId, string? text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            int normalized = ModuleFunction.NormalizeLanguageIdExternal(languageId);
            _symbolMap[normalized] = text.Trim();
        }

        /// <summary>
        /// Tries each candidate language in fallback order, then the untranslated Title, and only
        /// then the caller's fallback.
        /// </summary>
        public string GetLocalizedTitle(int languageId, string fallback)
        {
            foreach (int candidate in ModuleFunction.GetLanguageFallbackOrderExternal(languageId))
            {
                if (_titleMap.TryGetValue(candidate, out var text) && !string.IsNullOrWhiteSpace(text))
                {
                    return text;
                }
            }

            if (!string.IsNullOrWhiteSpace(Title))
            {
                return Title;
            }

            return fallback;
        }

        /// <summary>
        /// Same search as for titles, falling back to Symbol and then to null.
        /// </summary>
        public string? GetLocalizedSymbol(int languageId)
        {
            foreach (int candidate in ModuleFunction.GetLanguageFallbackOrderExternal(languageId))
            {
                if (_symbolMap.TryGetValue(candidate, out var text) && !string.IsNullOrWhiteSpace(text))
                {
                    return text;
                }
            }

            if (!string.IsNullOrWhiteSpace(Symbol))
            {
                return Symbol;
            }

            return null;
        }
    }

    /// <summary>
    /// 参数描述符
    /// </summary>
    internal sealed class ParameterDescriptor
    {
        /// <summary>
        /// A per-column snapshot stored in the table's ParameterColumns list. Symbol and unit are
        /// never null, and the shared Metadata reference is kept so titles can be localized again
        /// later.
        /// </summary>
        public ParameterDescriptor(
            int paramId,
            string field,
            string title,
            string caption,
            string symbol,
            string unit,
            int inputType,
            int modifyType,
            int modifyRule,
            bool formatFlag,
            int formatValue,
            bool isInitiallySelected,
            ParameterMetadata? metadata = null)
        {
            ParamId = paramId;
            Field = field;
            Title = title;
            Caption = caption;
            this.Symbol = symbol ?? string.Empty;
            Unit = unit ?? string.Empty;
            InputType = inputType;
            ModifyType = modifyType;
            ModifyRule = modifyRule;
            FormatFlag = formatFlag;
            FormatValue = formatValue;
            IsInitiallySelected = isInitiallySelected;
            Metadata = metadata;
        }

        public int ParamId { get; }
        public string Field { get; }
        public string Title { get; }
        public string Caption { get; }
        public string Symbol { get; }
        public string Unit { get; }
        public int InputType { get; }
        public int ModifyType { get; }
        public int ModifyRule { get; }
        public bool FormatFlag { get; }
        public int FormatValue { get; }
        public bool IsInitiallySelected { get; }
        public ParameterMetadata? Metadata { get; }

        public string GetLocalizedTitle(int languageId)
        {
            // Without metadata, or when the metadata has no title, the descriptor's Title is used.
            return Metadata?.GetLocalizedTitle(languageId, Title) ?? Title;
        }

        public string? GetLocalizedSymbol(int languageId)
        {
            // The metadata lookup already falls back to its own Symbol; the descriptor's Symbol
            // snapshot is only the next fallback.
            string? value = Metadata?.GetLocalizedSymbol(languageId);
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            if (!string.IsNullOrWhiteSpace(Symbol))
            {
                return Symbol;
            }

            return null;
        }

        /// <summary>
        /// Reads ModuleDeclare.LangugeID on every access, so the label follows language changes.
        /// </summary>
        public string TreeLabel => GetTreeLabel(ModuleDeclare.LangugeID);

        public string GetTreeLabel(int languageId)
        {
            string title = GetLocalizedTitle(languageId);
            string? symbol = GetLocalizedSymbol(languageId);

            // A blank symbol yields the title alone, without empty parentheses.
            if (!string.IsNullOrWhiteSpace(symbol))
            {
                // 类似： "应力值 (σ)"
                return $"{title} ({symbol})";
            }

            return title;
        }
    }

    /// <summary>
    /// 追加元数据到字典
    /// </summary>
    private static void AppendMetadata(
        PublicStructure.UserAndResultParam[]? parameters,
        Dictionary<int, ParameterMetadata> metadata)
    {
        // A null array adds nothing.
        if (parameters == null)
        {
            return;
        }

        foreach (var param in parameters)
        {
            // ParamID 0 is never added to the metadata, so such a column gets no caption metadata
            // or conversion.
            if (param.ParamID == 0)
            {
                continue;
            }

            // Assignment by key lets a later entry with the same ParamID replace an earlier one. A
            // coefficient whose magnitude is at most double.Epsilon is replaced by 1.0; 0 becomes
            // 1.0, while 0.001 is kept.
            metadata[param.ParamID] = new ParameterMetadata
            {
                Title = param.ParamName ?? string.Empty,
                Unit = param.ParamUnit ?? string.Empty,
                Symbol = param.ParamSymbol ?? string.Empty,
                UnitClass = param.UnitClass,
                UnitCoefficient = Math.Abs(param.UnitCoeffi) > double.Epsilon ? param.UnitCoeffi : 1.0,
                UnitOffset = param.UnitOffset,
                FormatFlag = param.FormatFlag,
                FormatValue = param.FormatValue,
                ModifyRule = param.ModifyRule,
                ModifyType = param.ModifyType,
                ModifyValue = param.ModifyValue,
                InputType = param.InputType
            };
        }
    }

    /// <summary>
    /// 样品元数据缓存（对应一个 TestNo）
    /// </summary>
    private sealed class SampleMeta
    {
        /// <summary>
        /// A null field means the value was missing or did not parse; AppendMetaFallback then
        /// stores nothing for it.
        /// </summary>
        public double? AreaMm2;       // 截面积，单位 mm²
        public double? GaugeExtMm;    // 引伸计标距，单位 mm
        public double? ParallelLengthMm;  // 平行长度，单位 mm
        /// <summary>
        /// A plain int defaulting to 0, which AppendMetaFallback treats the same as a missing
        /// value.
        /// </summary>
        public int DeformSwitch;    // 变形切换行号
    }
    #endregion
}
