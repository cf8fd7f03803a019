using System.Data;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using CallaRio.Infrastructure.Data;
using CallaRio.Infrastructure.DbHelper;
using CallaRio.Localization;
using CallaRio.Models.SectionWorkbench;

namespace CallaRio.Infrastructure.Export;

/// <summary>
/// Two jobs around one report: the report-profile store (the saved templates in
/// reportProfile.json) and the curve extractor, which turns the loaded test database into plot
/// series.
/// <para>
/// The profile is a JSON object whose "Templates" array holds <see cref="TemplateItem"/>s with
/// their property names as written here; names are read ignoring case. Any other top-level
/// members are kept as they are when the profile is saved again. A missing or empty file is an
/// empty profile.
/// </para>
/// <para>
/// Curve points are stored in the unit described by the series' coefficient: a point is the raw
/// database value divided by <see cref="CurveSeries.XUnitCoeff"/> (or YUnitCoeff). The plot
/// multiplies by that coefficient and divides by the selected unit's, so the series may carry any
/// unit of the channel's class. Unit offsets are not applied, because that scaling is purely
/// multiplicative.
/// </para>
/// </summary>
public sealed class ModuleJsonReadandWrite
{
    /// <summary>
    /// The curve every report starts with: load (4097) over crosshead displacement (4098), the
    /// program's default axes.
    /// </summary>
    private const int DefaultXChannel = ModuleDeclare.CD_POSI;
    private const int DefaultYChannel = ModuleDeclare.CD_LOAD;

    // ParamValue ids of the specimen geometry the stress and strain formulas need, as in
    // SampleTableBuilder: cross-section area (mm²), extensometer gauge length and parallel length
    // (mm).
    private const int ParamIdArea = 135178;
    private const int ParamIdGaugeLength = 69702;
    private const int ParamIdParallelLength = 69722;


    /// <summary>
    /// ModuleChannelCal keeps its formula lists, cache and switch state in static fields, and the
    /// module data are process-wide, so extractions run one at a time. An extraction abandoned by
    /// a caller's timeout still holds this until it ends.
    /// </summary>
    private static readonly object ComputeLock = new();

    private static readonly JsonSerializerOptions ProfileJsonOptions = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        // Chinese names and the like stay readable in the file.
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        // Section types are written by name, so adding enum members never shifts stored values.
        Converters = { new JsonStringEnumConverter() }
    };

    private static readonly JsonNodeOptions ProfileNodeOptions = new() { PropertyNameCaseInsensitive = true };

    private readonly string _profilePath;
    private readonly List<TemplateItem> _templates = new();
    private JsonObject _root = new(ProfileNodeOptions);

    public ModuleJsonReadandWrite(string profilePath)
    {
        _profilePath = profilePath ?? throw new ArgumentNullException(nameof(profilePath));
    }

    #region Report-profile store

    /// <summary>
    /// Reads the profile, replacing whatever this instance held. A missing or blank file loads as
    /// an empty profile. False means the file exists but cannot be read or is not a profile
    /// (malformed JSON, a root that is not an object, a "Templates" member that is not an array of
    /// templates); the instance is then empty.
    /// </summary>
    public bool Load()
    {
        _templates.Clear();
        _root = new JsonObject(ProfileNodeOptions);

        try
        {
            if (!File.Exists(_profilePath))
            {
                return true;
            }

            var text = File.ReadAllText(_profilePath, Encoding.UTF8);
            if (string.IsNullOrWhiteSpace(text))
            {
                return true;
            }

            if (JsonNode.Parse(text, ProfileNodeOptions) is not JsonObject root)
            {
                return false;
            }

            var templates = new List<TemplateItem>();
            switch (root["Templates"])
            {
                case null:
                    break;
                case JsonArray array:
                    foreach (var node in array)
                    {
                        // Null entries are skipped; anything else must be a template object.
                        if (node == null)
                        {
                            continue;
                        }

                        if (node is not JsonObject || node.Deserialize<TemplateItem>(ProfileJsonOptions) is not { } item)
                        {
                            return false;
                        }

                        templates.Add(item);
                    }

                    break;
                default:
                    return false;
            }

            _root = root;
            _templates.AddRange(templates);
            return true;
        }
        catch (Exception)
        {
            // Malformed JSON, a value of the wrong type, or a file that cannot be read.
            _templates.Clear();
            return false;
        }
    }

    /// <summary>
    /// Writes the templates back. Returns false when the file cannot be written.
    /// </summary>
    public bool Save()
    {
        try
        {
            _root["Templates"] = JsonSerializer.SerializeToNode(_templates, ProfileJsonOptions);

            var directory = Path.GetDirectoryName(Path.GetFullPath(_profilePath));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.WriteAllText(_profilePath, _root.ToJsonString(ProfileJsonOptions), new UTF8Encoding(false));
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// The stored items themselves, in file order: changes made to them are written by the next
    /// <see cref="Save"/>.
    /// </summary>
    public IEnumerable<TemplateItem> GetTemplates()
    {
        return _templates;
    }

    /// <summary>
    /// Finds a template by its TemplateKey (ignoring case) or by its ItemID in any Guid format
    /// ("N" is what the form uses). Null when none matches.
    /// </summary>
    public TemplateItem? GetTemplate(string id)
    {
        return _templates.FirstOrDefault(item => Matches(item, id));
    }

    /// <summary>
    /// Replaces the stored template with the same ItemID, or else the same TemplateKey, keeping
    /// its place in the list; an unknown template is appended. An item without an ItemID gets one.
    /// </summary>
    public void UpsertTemplate(TemplateItem item)
    {
        if (item == null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        if (item.ItemID == Guid.Empty)
        {
            item.ItemID = Guid.NewGuid();
        }

        var index = _templates.FindIndex(existing => existing.ItemID == item.ItemID);
        if (index < 0 && !string.IsNullOrWhiteSpace(item.TemplateKey))
        {
            index = _templates.FindIndex(existing => string.Equals(existing.TemplateKey, item.TemplateKey, StringComparison.OrdinalIgnoreCase));
        }

        if (index >= 0)
        {
            _templates[index] = item;
        }
        else
        {
            _templates.Add(item);
        }
    }

    /// <summary>
    /// Removes every template the id matches (see <see cref="GetTemplate"/>). True if any was
    /// removed.
    /// </summary>
    public bool RemoveTemplate(string id)
    {
        return _templates.RemoveAll(item => Matches(item, id)) > 0;
    }

    private static bool Matches(TemplateItem item, string id)
    {
        if (item == null || string.IsNullOrWhiteSpace(id))
        {
            return false;
        }

        id = id.Trim();
        if (!string.IsNullOrWhiteSpace(item.TemplateKey) && string.Equals(item.TemplateKey, id, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return item.ItemID != Guid.Empty && Guid.TryParse(id, out var guid) && guid == item.ItemID;
    }

    #endregion

    #region Curve extraction

    /// <summary>
    /// Builds the report's curves for the given test numbers, in their order (duplicates once):
    /// the default layout (load over displacement, each in its channel's own unit from the
    /// database), one series per specimen that has curve points, and the profile's templates.
    /// <paramref name="includeDisabled"/> also puts feature points on the curves for result
    /// parameters that are switched off in the database (IsSelected = 0) but marked to show a dot.
    /// The module data are loaded from <paramref name="dbPath"/> unless they already are.
    /// </summary>
    public ReportExtractionResult Extract(string dbPath, List<string> testNos, bool includeDisabled)
    {
        var result = new ReportExtractionResult
        {
            Templates = _templates.ToList()
        };

        lock (ComputeLock)
        {
            EnsureModuleData(dbPath);
            var source = new CurveSource(dbPath);

            var xAxis = source.DescribeChannel(DefaultXChannel);
            var yAxis = source.DescribeChannel(DefaultYChannel);
            var layout = new CurveItem
            {
                Name = yAxis.Name + "-" + xAxis.Name,
                XName = xAxis.Name,
                YName = yAxis.Name,
                XUnit = xAxis.Unit,
                YUnit = yAxis.Unit,
                XParamId = DefaultXChannel.ToString(CultureInfo.InvariantCulture),
                YParamId = DefaultYChannel.ToString(CultureInfo.InvariantCulture)
            };
            result.CurveLayout.Add(layout);

            var wanted = (testNos ?? new List<string>())
                .Where(testNo => !string.IsNullOrWhiteSpace(testNo))
                .Select(testNo => testNo.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            foreach (var testNo in wanted)
            {
                var specimen = source.GetSpecimen(testNo);
                if (specimen == null)
                {
                    continue;
                }

                var series = BuildSeries(source, specimen, layout.Name,
                    layout.XName, DefaultXChannel, layout.XUnit, xAxis.Coefficient,
                    layout.YName, DefaultYChannel, layout.YUnit, yAxis.Coefficient,
                    includeDisabled);
                if (series != null)
                {
                    result.CurveSeries.Add(series);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Builds one series per specimen in <paramref name="testNos"/> (database order) for the given
    /// channels. Points are the channel values divided by the given coefficients (a coefficient of
    /// zero or less counts as 1), and the series carry the given names, units and coefficients, so
    /// the plot finds them again by name and unit. Channels that cannot be computed give no series.
    /// </summary>
    public List<CurveSeries> BuildCurveSeriesForSelection(
        string dbPath,
        HashSet<string> testNos,
        string name,
        string xName,
        int xChannel,
        string xUnit,
        double xCoeff,
        string yName,
        int yChannel,
        string yUnit,
        double yCoeff)
    {
        var list = new List<CurveSeries>();
        if (testNos == null || testNos.Count == 0 || xChannel <= 0 || yChannel <= 0)
        {
            return list;
        }

        lock (ComputeLock)
        {
            EnsureModuleData(dbPath);

            var source = new CurveSource(dbPath);
            foreach (var testNo in source.TestNos)
            {
                if (!testNos.Contains(testNo))
                {
                    continue;
                }

                var specimen = source.GetSpecimen(testNo);
                var series = specimen == null
                    ? null
                    : BuildSeries(source, specimen, name, xName, xChannel, xUnit, xCoeff, yName, yChannel, yUnit, yCoeff, includeDisabled: false);
                if (series != null)
                {
                    list.Add(series);
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Loads the database into the module globals (parameters, runs and MainCurve) unless they
    /// already hold this file, as they do after the form's own load. Failures are thrown (no
    /// message box), since this runs on a pool thread.
    /// </summary>
    private static void EnsureModuleData(string dbPath)
    {
        if (string.IsNullOrWhiteSpace(dbPath))
        {
            throw new ArgumentException("Database path is not specified.", nameof(dbPath));
        }

        if (!File.Exists(dbPath))
        {
            throw new FileNotFoundException(LocalizationProvider.Format("ErrorLoadDatabase", dbPath), dbPath);
        }

        var loaded = ModuleDeclare.SansMachineFilePath;
        if (!string.IsNullOrWhiteSpace(loaded)
            && ModuleDeclare.SearchFileInfo is { Count: > 0 }
            && string.Equals(Path.GetFullPath(loaded), Path.GetFullPath(dbPath), StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        if (!ModuleFunction.LoadDatabase(dbPath))
        {
            throw new InvalidOperationException(LocalizationProvider.Format("ErrorLoadDatabase", dbPath));
        }
    }

    private static CurveSeries? BuildSeries(
        CurveSource source,
        Specimen specimen,
        string name,
        string xName,
        int xChannel,
        string xUnit,
        double xCoeff,
        string yName,
        int yChannel,
        string yUnit,
        double yCoeff,
        bool includeDisabled)
    {
        xCoeff = xCoeff > 0 ? xCoeff : 1d;
        yCoeff = yCoeff > 0 ? yCoeff : 1d;

        using var parameters = ParameterValueScope.Apply(specimen.ParameterTexts);
        if (!specimen.TryGetChannel(source.DbPath, xChannel, 0, out var xs)
            || !specimen.TryGetChannel(source.DbPath, yChannel, 1, out var ys))
        {
            return null;
        }

        var series = new CurveSeries
        {
            Name = name ?? string.Empty,
            TestNo = specimen.TestNo,
            XName = xName ?? string.Empty,
            YName = yName ?? string.Empty,
            XUnit = xUnit ?? string.Empty,
            YUnit = yUnit ?? string.Empty,
            XUnitCoeff = xCoeff,
            YUnitCoeff = yCoeff
        };

        for (var i = 0; i < xs.Length; i++)
        {
            if (double.IsFinite(xs[i]) && double.IsFinite(ys[i]))
            {
                series.Points.Add((xs[i] / xCoeff, ys[i] / yCoeff));
            }
        }

        if (series.Points.Count == 0)
        {
            return null;
        }

        AddFeaturePoints(source, specimen, series, xs, ys, includeDisabled);
        return series;
    }

    /// <summary>
    /// A result parameter marked IsShowDot becomes a dot where its channel (ResultParam.Channel)
    /// first reaches the specimen's value of it (ParamValue), interpolated between the two curve
    /// points around that crossing; when the channel never reaches the value, the nearest point is
    /// used. The first crossing is the right one for values met on the way up, such as proof
    /// strength, upper yield or maximum force.
    /// </summary>
    private static void AddFeaturePoints(CurveSource source, Specimen specimen, CurveSeries series, double[] xs, double[] ys, bool includeDisabled)
    {
        var resultParameters = ModuleDeclare.SearchDataInfo.ResultParm;
        if (resultParameters == null)
        {
            return;
        }

        var seen = new HashSet<int>();
        foreach (var parameter in resultParameters)
        {
            if (!parameter.IsShowDot || (!parameter.IsSelected && !includeDisabled) || parameter.ParamID <= 0 || !seen.Add(parameter.ParamID))
            {
                continue;
            }

            if (!source.ResultChannels.TryGetValue(parameter.ParamID, out var channel) || channel <= 0
                || !specimen.ParameterValues.TryGetValue(parameter.ParamID, out var target)
                || !specimen.TryGetChannel(source.DbPath, channel, 1, out var values))
            {
                continue;
            }

            if (!TryLocate(values, xs, ys, target, out var x, out var y))
            {
                continue;
            }

            var label = !string.IsNullOrWhiteSpace(parameter.ParamName)
                ? parameter.ParamName.Trim()
                : !string.IsNullOrWhiteSpace(parameter.ParamSymbol)
                    ? parameter.ParamSymbol.Trim()
                    : "#" + parameter.ParamID.ToString(CultureInfo.InvariantCulture);

            series.FeaturePoints.Add(new CurveFeaturePoint
            {
                ParamId = parameter.ParamID,
                Label = label,
                X = x / series.XUnitCoeff,
                Y = y / series.YUnitCoeff
            });
        }
    }

    private static bool TryLocate(double[] values, double[] xs, double[] ys, double target, out double x, out double y)
    {
        x = y = double.NaN;
        if (!double.IsFinite(target))
        {
            return false;
        }

        for (var i = 0; i + 1 < values.Length; i++)
        {
            double a = values[i], b = values[i + 1];
            if (!double.IsFinite(a) || !double.IsFinite(b) || !double.IsFinite(xs[i]) || !double.IsFinite(xs[i + 1]) || !double.IsFinite(ys[i]) || !double.IsFinite(ys[i + 1]))
            {
                continue;
            }

            if ((a - target) * (b - target) > 0)
            {
                continue;
            }

            var t = a == b ? 0d : (target - a) / (b - a);
            x = xs[i] + (xs[i + 1] - xs[i]) * t;
            y = ys[i] + (ys[i + 1] - ys[i]) * t;
            return true;
        }

        var best = -1;
        var bestDistance = double.MaxValue;
        for (var i = 0; i < values.Length; i++)
        {
            if (!double.IsFinite(values[i]) || !double.IsFinite(xs[i]) || !double.IsFinite(ys[i]))
            {
                continue;
            }

            var distance = Math.Abs(values[i] - target);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                best = i;
            }
        }

        if (best < 0)
        {
            return false;
        }

        x = xs[best];
        y = ys[best];
        return true;
    }

    /// <summary>
    /// One extraction's view of the database: the loaded curves by test number, the result
    /// parameters' channels, the channels' units and the parameter values by test number, read
    /// through one connection that is closed once they are read.
    /// </summary>
    private sealed class CurveSource
    {
        private readonly Dictionary<string, int> _curveIndex = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<int, (int UnitClass, int UnitIndex)> _channelUnits = new();
        private readonly Dictionary<string, List<string?[]>> _parameterRows = new(StringComparer.OrdinalIgnoreCase);

        public CurveSource(string dbPath)
        {
            DbPath = dbPath;

            // Formulas are re-read for this file, so a database rewritten at the same path is not
            // computed with stale ones.
            ModuleChannelCal.ClearChannelCache();

            var files = ModuleDeclare.SearchFileInfo ?? new List<PublicStructure.SearchFile>();
            var count = Math.Min(files.Count, ModuleDeclare.MainCurve.Length);
            for (var i = 0; i < count; i++)
            {
                var testNo = ModuleDeclare.MainCurve[i].TestNo;
                if (!string.IsNullOrWhiteSpace(testNo) && !_curveIndex.ContainsKey(testNo))
                {
                    _curveIndex[testNo] = i;
                    TestNos.Add(testNo);
                }
            }

            using var db = TryOpen(dbPath);

            foreach (var row in Query(db, "SELECT ParamId, Channel FROM ResultParam"))
            {
                if (TryParseInt(row[0], out var paramId) && TryParseInt(row[1], out var channel) && !ResultChannels.ContainsKey(paramId))
                {
                    ResultChannels[paramId] = channel;
                }
            }

            foreach (var row in Query(db, "SELECT channelid, UnitClass, UnitIndex FROM ChannelList WHERE IsSample=1"))
            {
                if (TryParseInt(row[0], out var channelId) && !_channelUnits.ContainsKey(channelId))
                {
                    TryParseInt(row[1], out var unitClass);
                    TryParseInt(row[2], out var unitIndex);
                    _channelUnits[channelId] = (unitClass, unitIndex);
                }
            }

            foreach (var row in Query(db, "SELECT TestNo, ParamId, ParamValue, ParamText FROM ParamValue"))
            {
                var key = TestNoKey(row[0]);
                if (!_parameterRows.TryGetValue(key, out var rows))
                {
                    _parameterRows[key] = rows = new List<string?[]>();
                }

                rows.Add(row);
            }
        }

        public string DbPath { get; }

        /// <summary>Test numbers with a loaded curve, in database order.</summary>
        public List<string> TestNos { get; } = new();

        public Dictionary<int, int> ResultChannels { get; } = new();

        /// <summary>
        /// A channel's name and its own unit. The name follows the form: the fixed names of time,
        /// load and displacement, then the loaded channel table's name, then "CH-id". The unit is
        /// the one the database's channel table gives the channel (UnitClass, UnitIndex), looked up
        /// in the unit tables; without one it is blank with coefficient 1.
        /// </summary>
        public (string Name, string Unit, double Coefficient) DescribeChannel(int channelId)
        {
            var name = channelId switch
            {
                ModuleDeclare.CD_TIME => LocalizationProvider.T("AxisTime"),
                ModuleDeclare.CD_LOAD => LocalizationProvider.T("AxisLoad"),
                ModuleDeclare.CD_POSI => LocalizationProvider.T("AxisDisplacement"),
                _ => string.Empty
            };
            if (string.IsNullOrWhiteSpace(name))
            {
                name = (ModuleDeclare.AxisChannelName ?? Array.Empty<ModuleDeclare.AxisStu>())
                    .Where(axis => axis.ParamId == channelId && !string.IsNullOrWhiteSpace(axis.Name))
                    .Select(axis => axis.Name)
                    .FirstOrDefault() ?? "CH-" + channelId.ToString(CultureInfo.InvariantCulture);
            }

            var unit = string.Empty;
            var coefficient = 1f;
            var offset = 0f;
            if (!_channelUnits.TryGetValue(channelId, out var unitKey)
                || !ModuleFunction.GetUniAndCoeffi(unitKey.UnitClass, unitKey.UnitIndex, ref unit, ref coefficient, ref offset))
            {
                return (name, string.Empty, 1d);
            }

            return (name, unit ?? string.Empty, coefficient > 0 ? coefficient : 1d);
        }

        public Specimen? GetSpecimen(string testNo)
        {
            if (!_curveIndex.TryGetValue(testNo, out var index))
            {
                return null;
            }

            var curve = ModuleDeclare.MainCurve[index];
            var file = ModuleDeclare.SearchFileInfo[index];
            var specimen = new Specimen(curve.TestNo, curve.SampleData ?? new List<PublicStructure.CurveInnerData>(), file.DeformSwitch);

            _parameterRows.TryGetValue(TestNoKey(testNo), out var rows);
            foreach (var row in rows ?? new List<string?[]>())
            {
                if (!TryParseInt(row[1], out var paramId) || specimen.ParameterTexts.ContainsKey(paramId))
                {
                    continue;
                }

                var text = !string.IsNullOrWhiteSpace(row[2]) ? row[2] : row[3] ?? string.Empty;
                specimen.ParameterTexts[paramId] = text;
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                {
                    specimen.ParameterValues[paramId] = value;
                }
            }

            specimen.Area = specimen.ParameterValues.TryGetValue(ParamIdArea, out var area) ? area : 0;
            specimen.GaugeLength = specimen.ParameterValues.TryGetValue(ParamIdGaugeLength, out var gauge) ? gauge : 0;
            specimen.ParallelLength = specimen.ParameterValues.TryGetValue(ParamIdParallelLength, out var parallel) ? parallel : 0;
            return specimen;
        }

        /// <summary>
        /// Rows as text. A query that cannot be prepared, such as one on a table this database
        /// lacks, gives no rows.
        /// </summary>
        private static List<string?[]> Query(SqlDb? db, string sql)
        {
            if (db == null)
            {
                return new List<string?[]>();
            }

            try
            {
                return SqliteQueryHelper.Execute(db.Handle, sql).Rows.Cast<DataRow>()
                    .Select(row => row.ItemArray.Select(value => value?.ToString()).ToArray())
                    .ToList();
            }
            catch (InvalidOperationException)
            {
                return new List<string?[]>();
            }
        }

        /// <summary>The database's connection; without one every query gives no rows.</summary>
        private static SqlDb? TryOpen(string dbPath)
        {
            try
            {
                return new SqlDb(dbPath);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>A test number as its rows are matched: numbers by value, text as it is.</summary>
        private static string TestNoKey(string? testNo)
        {
            return TryParseInt(testNo, out var number) ? number.ToString(CultureInfo.InvariantCulture) : testNo ?? string.Empty;
        }

        private static bool TryParseInt(string? text, out int value)
        {
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return true;
            }

            // Integers stored as REAL read back as "4097.0".
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var real)
                && real >= int.MinValue && real <= int.MaxValue && Math.Abs(real - Math.Round(real)) < 1e-9)
            {
                value = (int)Math.Round(real);
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// One specimen's curve rows, its parameter values and the channel values computed from them.
    /// </summary>
    private sealed class Specimen
    {
        private readonly Dictionary<int, double[]?> _channels = new();

        public Specimen(string testNo, List<PublicStructure.CurveInnerData> samples, int switchPoint)
        {
            TestNo = testNo;
            Samples = samples;
            SwitchPoint = switchPoint;
        }

        public string TestNo { get; }

        public List<PublicStructure.CurveInnerData> Samples { get; }

        public int SwitchPoint { get; }

        public double Area { get; set; }

        public double GaugeLength { get; set; }

        public double ParallelLength { get; set; }

        public Dictionary<int, string> ParameterTexts { get; } = new();

        public Dictionary<int, double> ParameterValues { get; } = new();

        /// <summary>
        /// The channel's raw value at every curve row (NaN where a row cannot be computed),
        /// through ModuleChannelCal's managed calculation; rate channels are the time derivative
        /// of their source channel. False when the channel cannot be computed at the first row,
        /// which is taken to mean the database has no formula for it.
        /// </summary>
        public bool TryGetChannel(string dbPath, int channelId, int axisType, out double[] values)
        {
            if (!_channels.TryGetValue(channelId, out var cached))
            {
                cached = Compute(dbPath, channelId, axisType);
                _channels[channelId] = cached;
            }

            values = cached ?? Array.Empty<double>();
            return cached != null;
        }

        private double[]? Compute(string dbPath, int channelId, int axisType)
        {
            var count = Samples.Count;
            if (count == 0 || channelId <= 0)
            {
                return null;
            }

            if (channelId >= ModuleDeclare.CHANNEL_RATE_BASE && channelId < ModuleDeclare.CHANNEL_CUSTOM_BASE)
            {
                return TryGetChannel(dbPath, channelId - ModuleDeclare.CHANNEL_RATE_BASE, axisType, out var sourceValues)
                    ? Differentiate(sourceValues)
                    : null;
            }

            // Strain channels record the extensometer reading at the switch point as they pass
            // it, so every channel is computed from the first row on with the state cleared.
            ModuleChannelCal.ResetSwitchState();
            var values = new double[count];
            for (var i = 0; i < count; i++)
            {
                if (ModuleChannelCal.TryComputeChannelValue(channelId, dbPath, axisType, Samples[i], i, GaugeLength, ParallelLength, Area, SwitchPoint, out var value))
                {
                    values[i] = value;
                }
                else if (i == 0)
                {
                    return null;
                }
                else
                {
                    values[i] = double.NaN;
                }
            }

            return values;
        }

        /// <summary>
        /// Central differences over the play time inside, one-sided at both ends; a time step of
        /// 1e-6 s or less gives 0 there.
        /// </summary>
        private double[] Differentiate(double[] source)
        {
            var count = source.Length;
            var rates = new double[count];
            if (count < 2)
            {
                return rates;
            }

            for (var i = 0; i < count; i++)
            {
                var before = Math.Max(0, i - 1);
                var after = Math.Min(count - 1, i + 1);
                var dt = (double)Samples[after].fPlayTime - Samples[before].fPlayTime;
                rates[i] = Math.Abs(dt) > 1e-6 ? (source[after] - source[before]) / dt : 0d;
            }

            return rates;
        }
    }

    /// <summary>
    /// Formulas that use user, calculated or result parameters read them from
    /// ModuleDeclare.SearchDataInfo, which holds no values per specimen. While a specimen is
    /// computed its values are put there, and the previous ones are restored afterwards.
    /// </summary>
    private sealed class ParameterValueScope : IDisposable
    {
        private readonly List<(PublicStructure.UserAndResultParam[] Array, int Index, string Value)> _saved = new();

        public static ParameterValueScope Apply(IReadOnlyDictionary<int, string> texts)
        {
            var scope = new ParameterValueScope();
            scope.Set(ModuleDeclare.SearchDataInfo.UserParm, texts);
            scope.Set(ModuleDeclare.SearchDataInfo.CalParam, texts);
            scope.Set(ModuleDeclare.SearchDataInfo.ResultParm, texts);
            return scope;
        }

        private void Set(PublicStructure.UserAndResultParam[]? parameters, IReadOnlyDictionary<int, string> texts)
        {
            if (parameters == null)
            {
                return;
            }

            for (var i = 0; i < parameters.Length; i++)
            {
                if (texts.TryGetValue(parameters[i].ParamID, out var text))
                {
                    _saved.Add((parameters, i, parameters[i].ParamValue));
                    parameters[i].ParamValue = text;
                }
            }
        }

        public void Dispose()
        {
            foreach (var (array, index, value) in _saved)
            {
                if (index < array.Length)
                {
                    array[index].ParamValue = value;
                }
            }

            _saved.Clear();
        }
    }

    #endregion

    #region Nested types

    /// <summary>
    /// What the report form draws and offers: the curve layout (default axes, with channel ids as
    /// text), the series built for it, and the profile's templates.
    /// </summary>
    public sealed class ReportExtractionResult
    {
        public List<CurveItem> CurveLayout { get; } = new();

        public List<CurveSeries> CurveSeries { get; } = new();

        public List<TemplateItem> Templates { get; set; } = new();
    }

    /// <summary>
    /// A saved report template as stored in the profile. Workbench is the template's section tree
    /// with its settings; ConfigJson is the older form of the settings, kept until the form
    /// migrates it into Workbench.
    /// </summary>
    public sealed class TemplateItem
    {
        public Guid ItemID { get; set; }

        public string TemplateKey { get; set; } = string.Empty;

        public string DisplayName { get; set; } = string.Empty;

        public string Standard { get; set; } = string.Empty;

        public string StdCode { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public bool IsDefault { get; set; }

        public bool IsStandardDefault { get; set; }

        public int IsTemplate { get; set; } = 1;

        public string? ConfigJson { get; set; }

        public ReportWorkbenchDocument? Workbench { get; set; }
    }

    /// <summary>
    /// One curve of the layout: axis names and units, and the axis channel ids as text.
    /// </summary>
    public sealed class CurveItem
    {
        public string Name { get; set; } = string.Empty;

        public string XName { get; set; } = string.Empty;

        public string YName { get; set; } = string.Empty;

        public string XUnit { get; set; } = string.Empty;

        public string YUnit { get; set; } = string.Empty;

        public string XParamId { get; set; } = string.Empty;

        public string YParamId { get; set; } = string.Empty;
    }

    /// <summary>
    /// One specimen's curve. A point value times its axis coefficient is the raw database value.
    /// </summary>
    public sealed class CurveSeries
    {
        public string Name { get; set; } = string.Empty;

        public string TestNo { get; set; } = string.Empty;

        public string XName { get; set; } = string.Empty;

        public string YName { get; set; } = string.Empty;

        public string XUnit { get; set; } = string.Empty;

        public string YUnit { get; set; } = string.Empty;

        public double XUnitCoeff { get; set; } = 1d;

        public double YUnitCoeff { get; set; } = 1d;

        public List<(double X, double Y)> Points { get; } = new();

        public List<CurveFeaturePoint> FeaturePoints { get; } = new();
    }

    /// <summary>
    /// A result parameter's dot on a curve, in the curve's units.
    /// </summary>
    public sealed class CurveFeaturePoint
    {
        public int ParamId { get; set; }

        public string Label { get; set; } = string.Empty;

        public double X { get; set; }

        public double Y { get; set; }
    }

    #endregion
}
