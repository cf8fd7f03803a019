/*
 * Loads a test project from a SQLite database file into the shared static state held by
 * ModuleDeclare. That state covers the input, calculated and result parameter lists, the settings
 * row, the axis channels, the test-run list and the curve samples of each run. A native wrapper
 * does the database work: the path is turned into a NUL-terminated UTF-8 buffer, the database is
 * opened, and each query is opened, stepped and closed before the handle is released. Unit names
 * and factors come from per-language registry tables through a cache in ModuleDeclare, and each
 * language is tried in a fixed fallback order. ReadTestproject and GetRecordCount only read lists
 * that an earlier OpenDataAndTemplate or LoadDatabase filled. The file also repairs mis-decoded
 * display text, converts and rounds report values, and offers small file and directory helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace CallaRio.Infrastructure.DbHelper
{
    public static class ModuleFunction
    {
        /// <summary>
        /// Zero value for ModifyRule and ModifyType. ApplyModifyAndFormat treats a zero rule as
        /// rule 40, which is a step of 0.01.
        /// </summary>
        public const int MODIFY_TYPE_NONE = 0;

        /// <summary>
        /// Internal language ids. ModuleDeclare.LangugeID holds one of these, and the registry
        /// stores unit tables under a subkey named by the same number.
        /// </summary>
        private const int ZH_HANS = 0;
        private const int EN_US = 1;
        private const int ZH_HANT = 2;
        private const int FR_FR = 3;
        private const int DE_DE = 4;
        private const int IT_IT = 5;
        private const int JA_JP = 6;
        private const int PL_PL = 7;
        private const int RU_RU = 8;
        private const int ES_ES = 9;
        private const int PT_PT = 10;
        private const int TH_TH = 11;
        private const int AR_SA = 12;

        /// <summary>
        /// Only these four ids are normalized to and tried as fallbacks, in this order. Any other
        /// id, such as FR_FR, is treated as ZH_HANS by NormalizeLanguageId.
        /// </summary>
        private static readonly int[] SupportedLanguageIds = { ZH_HANS, EN_US, RU_RU, PL_PL };

        /// <summary>
        /// Win32 call that returns the user's UI language as a LANGID. GetSystemLanuageID maps that
        /// value onto the internal ids above.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern ushort GetUserDefaultUILanguage();

        /// <summary>
        /// Registers the code-page encodings, so that Encoding.GetEncoding("GB2312") works on .NET
        /// Core and later. Without this, those calls throw, and the text-repair helpers drop to
        /// their catch branches and fallbacks.
        /// </summary>
        static ModuleFunction()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// A blank path is ignored. DirectoryInfo.Create also builds any missing parent folders,
        /// and an existing folder is left alone.
        /// </summary>
        public static void NewDires(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            DirectoryInfo dInfo = new DirectoryInfo(path);
            if (!dInfo.Exists)
            {
                dInfo.Create();
            }
        }

        /// <summary>
        /// Deletes recursively, so everything under the folder goes with it. A blank or missing
        /// path does nothing.
        /// </summary>
        public static void DelDirs(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            DirectoryInfo dInfo = new DirectoryInfo(path);
            if (dInfo.Exists)
            {
                dInfo.Delete(true);
            }
        }

        /// <summary>
        /// The Hidden flag is ORed onto the current attributes, so read-only and other flags stay
        /// set. A path that doesn't exist makes the attribute calls throw, and that exception
        /// reaches the caller.
        /// </summary>
        public static void HideFile(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            FileInfo fInfo = new FileInfo(path);
            File.SetAttributes(path, fInfo.Attributes | FileAttributes.Hidden);
        }

        /// <summary>
        /// Returns 1 when the file exists and 0 otherwise, including for null, empty or directory
        /// paths, since File.Exists returns false for those.
        /// </summary>
        public static int JudgeFileExit(string filename)
        {
            return File.Exists(filename) ? 1 : 0;
        }

        /// <summary>
        /// Full open path. It resets the shared state, loads every table, then reloads curves
        /// through GetTestDataFromDb, and returns true only if nothing threw. errNumber records the
        /// last stage reached, and the error dialog shows it.
        /// </summary>
        public static bool OpenDataAndTemplate(string inFileName, int inType = MODIFY_TYPE_NONE)
        {
            int errNumber = 0;

            try
            {
                if (string.IsNullOrWhiteSpace(inFileName))
                {
                    return false;
                }

                // A path that names an existing directory is rejected before any state is reset,
                // so the data loaded earlier stays intact.
                if (new DirectoryInfo(inFileName).Exists)
                {
                    return false;
                }

                errNumber = -1;
                // The open only goes ahead while ModuleDeclare.dbInitOK is zero. Any other value
                // returns false with no state changed and no dialog.
                if (ModuleDeclare.dbInitOK != 0L)
                {
                    return false;
                }

                // All shared results are cleared before the database opens. If the open fails
                // afterwards, callers see empty lists rather than the previous project's data. The
                // unit cache is also rebuilt for the current language before parameters resolve
                // their units.
                ModuleDeclare.SansMachineFilePath = inFileName;
                ModuleDeclare.SearchDirPath = Path.GetDirectoryName(inFileName) ?? string.Empty;
                ModuleDeclare.SearchDataInfo = default(PublicStructure.TestProjectParam);
                ModuleDeclare.SearchFileInfo = new List<PublicStructure.SearchFile>();
                Array.Clear(ModuleDeclare.MainCurve, 0, ModuleDeclare.MainCurve.Length);
                ModuleDeclare.strUnitName = Array.Empty<string>();
                LoadUnitsFromRegistry(ModuleDeclare.LangugeID);

                // The native open takes a NUL-terminated byte string. The extra zero byte at the
                // end of ansiBuffer is that terminator. CreateUtf8Pointer builds the same buffer
                // for the other open paths.
                byte[] filePathBytes = Encoding.UTF8.GetBytes(inFileName);
                byte[] ansiBuffer = new byte[filePathBytes.Length + 1];
                Array.Copy(filePathBytes, ansiBuffer, filePathBytes.Length);
                errNumber = 1;

                IntPtr pstr = Marshal.AllocHGlobal(ansiBuffer.Length);
                long dbHandle = 0L;
                try
                {
                    Marshal.Copy(ansiBuffer, 0, pstr, ansiBuffer.Length);
                    errNumber = 2;

                    // On failure the method returns false with no dialog. The finally below still
                    // frees the unmanaged path buffer.
                    if (SqliteDbHelper.sdb_open_db(pstr, out dbHandle) != SqliteDbHelper.SDB_OK)
                    {
                        return false;
                    }

                    try
                    {
                        errNumber = 3;
                        // AppendSpecimenParameter must run after LoadUserParameters, because it
                        // extends the array that call just built. It adds nothing when the input
                        // list came back empty.
                        LoadUserParameters(dbHandle);
                        AppendSpecimenParameter();

                        errNumber = 4;
                        LoadCalcParameters(dbHandle);

                        errNumber = 5;
                        LoadResultParameters(dbHandle);

                        errNumber = 6;
                        LoadSetting(dbHandle);
                        // Set after LoadSetting, because every field of SearchDataInfo was reset
                        // earlier and LoadSetting only fills the standard fields. The project name
                        // is the file name without its extension, e.g. "C:\data\run7.db" gives
                        // "run7".
                        ModuleDeclare.SearchDataInfo.TestProjectName = System.IO.Path.GetFileNameWithoutExtension(inFileName);

                        errNumber = 7;
                        // Channel information is read only on this path; LoadDatabase skips it.
                        LoadChannelInformation(dbHandle);

                        errNumber = 8;
                        // LoadTestRunList replaces SearchFileInfo, so the curve load below sees
                        // exactly the runs read from TestRunList.
                        LoadTestRunList(dbHandle);

                        if (ModuleDeclare.SearchFileInfo.Count > 0)
                        {
                            errNumber = 9;
                            LoadCurveData(dbHandle, ModuleDeclare.SearchFileInfo);
                        }
                    }
                    finally
                    {
                        // Closing sits in a finally, so the handle is released even when a loader
                        // throws. The outer catch then reports the exception with the current
                        // errNumber.
                        SqliteDbHelper.sdb_close_db(dbHandle);
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(pstr);
                }

                if (ModuleDeclare.SearchFileInfo.Count > 0)
                {
                    errNumber = 10;
                    // Opens the file a second time and loads the curves of every listed run again
                    // into MainCurve, overwriting the slots filled just above.
                    GetTestDataFromDb(inFileName, ModuleDeclare.SearchFileInfo.Count);
                }

                return true;
            }
            catch (Exception ex)
            {
                ShowOpenDataError(ex, errNumber);
                return false;
            }
        }

        /// <summary>
        /// String overload of the unit lookup. Both arguments are parsed with the invariant
        /// culture, and text that isn't a whole number returns false with outUnit empty, outCoeffi
        /// 1 and outOffset 0.
        /// </summary>
        public static bool GetUniAndCoeffi(
            string inUnitClass,
            string inUnitIndex,
            ref string outUnit,
            ref float outCoeffi,
            ref float outOffset)
        {
            outUnit = string.Empty;
            outCoeffi = 1f;
            outOffset = 0f;

            try
            {
                if (!int.TryParse(inUnitClass, NumberStyles.Integer, CultureInfo.InvariantCulture, out int unitClass) ||
                    !int.TryParse(inUnitIndex, NumberStyles.Integer, CultureInfo.InvariantCulture, out int unitIndex))
                {
                    return false;
                }

                ResolveUnitInfo(unitClass, unitIndex, out var unitName, out var coefficient, out var offset);
                outUnit = unitName;
                outCoeffi = coefficient;
                outOffset = offset;
                // Success means a unit name was found. A class of zero or less, or a negative
                // index, makes ResolveUnitInfo return an empty name, so the result is false.
                return !string.IsNullOrEmpty(unitName);
            }
            catch (Exception ex)
            {
                ShowUnitError("GetUniAndCoeffi", ex);
                return false;
            }
        }

        /// <summary>
        /// Reloads the curve samples for the first inTestCount entries of SearchFileInfo, using its
        /// own database handle. It relies on SearchFileInfo having been filled by an earlier load.
        /// </summary>
        public static bool GetTestDataFromDb(string inFileName, int inTestCount)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(inFileName) || inTestCount <= 0)
                {
                    return false;
                }

                IntPtr inFileNameStr = IntPtr.Zero;
                long dbHandle;

                try
                {
                    inFileNameStr = CreateUtf8Pointer(inFileName);
                    if (SqliteDbHelper.sdb_open_db(inFileNameStr, out dbHandle) != SqliteDbHelper.SDB_OK)
                    {
                        return false;
                    }

                    try
                    {
                        // A count larger than the run list is clamped. For example, 10 requested
                        // with 4 runs loads 4 curves, into MainCurve slots 0 to 3.
                        IReadOnlyList<PublicStructure.SearchFile> selectedFiles = ModuleDeclare.SearchFileInfo.Take(Math.Min(inTestCount, ModuleDeclare.SearchFileInfo.Count)).ToList();
                        if (selectedFiles.Count == 0)
                        {
                            return false;
                        }

                        LoadCurveData(dbHandle, selectedFiles);
                        return true;
                    }
                    finally
                    {
                        SqliteDbHelper.sdb_close_db(dbHandle);
                    }
                }
                finally
                {
                    if (inFileNameStr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(inFileNameStr);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the native calls, is shown in a dialog and
                // turned into a false return.
                MessageBox.Show($"GetTestDataFromDbErr={ex.Message}{ex.Source}", "GetTestDataFromDb", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Builds ModuleDeclare.strUnitName from the unit names used by the input, calculated and
        /// result parameters, in the order they are first met. Names are compared without regard to
        /// case.
        /// </summary>
        public static bool ReadTestproject()
        {
            try
            {
                string previousUnit = string.Empty;
                List<string> distinctUnits = new List<string>();

                if (ModuleDeclare.SearchDataInfo.UserParm != null && ModuleDeclare.SearchDataInfo.UserParm.Length > 0)
                {
                    for (int j = 0; j < ModuleDeclare.SearchDataInfo.UserParm.Length; j++)
                    {
                        PublicStructure.UserAndResultParam parameter = ModuleDeclare.SearchDataInfo.UserParm[j];
                        // Parameters without a unit are skipped, and they do not reset
                        // previousUnit. In a unit sequence like "a", "", "a" the second "a" counts
                        // as a repeat.
                        if (string.IsNullOrEmpty(parameter.ParamUnit))
                        {
                            continue;
                        }

                        // In the input list only a name equal to the one just before it is
                        // skipped. The same name appearing later, after a different one, is added
                        // again. The two lists below also check the whole of distinctUnits.
                        if (!string.Equals(previousUnit, parameter.ParamUnit, StringComparison.OrdinalIgnoreCase))
                        {
                            previousUnit = parameter.ParamUnit;
                            if (!string.IsNullOrEmpty(previousUnit))
                            {
                                distinctUnits.Add(previousUnit);
                            }
                        }
                    }
                }

                // previousUnit is reset between lists, so the first unit of each list always goes
                // through the full duplicate scan.
                previousUnit = string.Empty;
                bool isNewUnit = false;

                if (ModuleDeclare.SearchDataInfo.CalParam != null && ModuleDeclare.SearchDataInfo.CalParam.Length > 0)
                {
                    for (int i = 0; i < ModuleDeclare.SearchDataInfo.CalParam.Length; i++)
                    {
                        PublicStructure.UserAndResultParam parameter = ModuleDeclare.SearchDataInfo.CalParam[i];
                        if (string.IsNullOrEmpty(parameter.ParamUnit))
                        {
                            continue;
                        }

                        if (!string.Equals(previousUnit, parameter.ParamUnit, StringComparison.OrdinalIgnoreCase))
                        {
                            previousUnit = parameter.ParamUnit;
                            isNewUnit = true;

                            foreach (string existing in distinctUnits)
                            {
                                if (string.Equals(previousUnit, existing, StringComparison.OrdinalIgnoreCase))
                                {
                                    isNewUnit = false;
                                    break;
                                }
                            }

                            if (isNewUnit && !string.IsNullOrEmpty(previousUnit))
                            {
                                distinctUnits.Add(previousUnit);
                            }
                        }
                    }
                }

                previousUnit = string.Empty;
                if (ModuleDeclare.SearchDataInfo.ResultParm != null && ModuleDeclare.SearchDataInfo.ResultParm.Length > 0)
                {
                    for (int x = 0; x < ModuleDeclare.SearchDataInfo.ResultParm.Length; x++)
                    {
                        PublicStructure.UserAndResultParam parameter = ModuleDeclare.SearchDataInfo.ResultParm[x];
                        if (string.IsNullOrEmpty(parameter.ParamUnit))
                        {
                            continue;
                        }

                        if (!string.Equals(previousUnit, parameter.ParamUnit, StringComparison.OrdinalIgnoreCase))
                        {
                            previousUnit = parameter.ParamUnit;
                            isNewUnit = true;

                            foreach (string existing in distinctUnits)
                            {
                                if (string.Equals(previousUnit, existing, StringComparison.OrdinalIgnoreCase))
                                {
                                    isNewUnit = false;
                                    break;
                                }
                            }

                            if (isNewUnit && !string.IsNullOrEmpty(previousUnit))
                            {
                                distinctUnits.Add(previousUnit);
                            }
                        }
                    }
                }

                // When no parameter has a unit, strUnitName keeps its earlier value, which the
                // open paths reset to an empty array.
                if (distinctUnits.Count > 0)
                {
                    ModuleDeclare.strUnitName = distinctUnits.ToArray();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the "TestReady" value from the machine-wide environment key and returns it as
        /// text. If the key or value is missing, or the value isn't a string, the result is an
        /// empty string.
        /// </summary>
        public static string RegGetString()
        {
            string testReady = string.Empty;

            try
            {
                using RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment");
                if (key != null)
                {
                    if (key.GetValue("TestReady") is string value && !string.IsNullOrEmpty(value))
                    {
                        // Registry strings can carry a trailing NUL. Everything from the first
                        // '\0' on is dropped, so "abc\0xyz" becomes "abc".
                        int nullIdx = value.IndexOf('\0');
                        testReady = nullIdx >= 0 ? value[..nullIdx] : value;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"RegGetStringErr={ex.Message}{ex.Source}", "RegGetString", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return testReady;
        }

        /// <summary>
        /// Fills listBox with one label per loaded run and returns the runs' SampleNo values in the
        /// same order. Items are added after whatever the box already holds, so the positions match
        /// only when the box starts empty.
        /// </summary>
        public static ArrayList GetRecordCount(string fileName, CheckedListBox listBox)
        {
            ArrayList list = new ArrayList();

            try
            {
                if (ModuleDeclare.SearchFileInfo.Count > 0)
                {
                    for (int i = 0; i < ModuleDeclare.SearchFileInfo.Count; i++)
                    {
                        // The label depends on the language. ZH_HANS and unlisted languages show
                        // the specimen id, while EN_US and RU_RU show a 1-based running number,
                        // e.g. the third run is "No. 3".
                        switch (ModuleDeclare.LangugeID)
                        {
                            case ZH_HANS:
                                listBox?.Items.Add(ModuleDeclare.SearchFileInfo[i].SpecimenID);
                                break;
                            case EN_US:
                                listBox?.Items.Add($"No. {i + 1}");
                                break;
                            case RU_RU:
                                listBox?.Items.Add($"перв. {i + 1}");
                                break;
                            default:
                                listBox?.Items.Add(ModuleDeclare.SearchFileInfo[i].SpecimenID);
                                break;
                        }

                        list.Add(ModuleDeclare.SearchFileInfo[i].SampleNo);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"GetRecordCountErr={ex.Message}{ex.Source}", "GetRecordCount", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return list;
        }

        /// <summary>
        /// A numeric "Language" value in the current-user units key is returned as it is and takes
        /// priority. Otherwise the OS UI language is mapped, and an unknown or failed lookup gives
        /// ZH_HANS.
        /// </summary>
        public static int GetSystemLanuageID()
        {
            try
            {
                using RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\ElvoDex\TestReady\Units", false);
                if (key != null)
                {
                    object value = key.GetValue("Language");
                    // The stored value goes through ToString and int.TryParse, so text that isn't
                    // numeric falls through to the OS language rather than throwing.
                    if (value != null && int.TryParse(value.ToString(), out int languageId))
                    {
                        return languageId;
                    }
                }

                uint language = GetUserDefaultUILanguage();
                return language switch
                {
                    2052 => ZH_HANS,
                    1033 => EN_US,
                    1028 => ZH_HANT,
                    1036 => FR_FR,
                    1031 => DE_DE,
                    1040 => IT_IT,
                    1041 => JA_JP,
                    1045 => PL_PL,
                    1049 => RU_RU,
                    3082 => ES_ES,
                    2070 => PT_PT,
                    1054 => TH_TH,
                    1025 => AR_SA,
                    _ => ZH_HANS
                };
            }
            catch (Exception ex)
            {
                MessageBox.Show($"GetSystemLanuageIDErr={ex.Message}{ex.Source}", "GetSystemLanuageID", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return ZH_HANS;
            }
        }

        /// <summary>
        /// Rebuilds the whole unit cache for the given language and its fallbacks. It returns true
        /// when at least one unit class was loaded.
        /// </summary>
        public static bool LoadUnitFormReg(int inLanguageID)
        {
            try
            {
                LoadUnitsFromRegistry(inLanguageID);
                return ModuleDeclare.UnitLists.Count > 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"LoadUnitFormRegErr={ex.Message}{ex.Source}", "LoadUnitFormReg", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Reloads a single unit class from the registry for the given language, replacing that
        /// class's cached list. Errors are shown in a dialog instead of being thrown.
        /// </summary>
        public static void ReleasRegKey(int inLanguageID, RegistryKey key1, int unitClass)
        {
            try
            {
                LoadRegistryUnit(inLanguageID, unitClass);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"ReleasRegKeyErr={ex.Message}{ex.Source}", "ReleasRegKey", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Public wrapper over CacheUnit that stores one unit in the ModuleDeclare cache and the
        /// matching per-class array. LoadRegistryUnit calls it for each value it parses.
        /// </summary>
        public static void SetUnitToList(int unitClass, int index, string unitName, float unitCoeffi, float unitOffset)
        {
            try
            {
                CacheUnit(unitClass, index, unitName, unitCoeffi, unitOffset);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"SetUnitToListErr={ex.Message}{ex.Source}", "SetUnitToList", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Integer overload. It follows the same rules as the string version, minus the parsing
        /// step, and fills the outputs through ResolveUnitInfo.
        /// </summary>
        public static bool GetUniAndCoeffi(
            int inUnitClass,
            int inUnitIndex,
            ref string outUnit,
            ref float outCoeffi,
            ref float outOffset)
        {
            outUnit = string.Empty;
            outCoeffi = 1f;
            outOffset = 0f;

            try
            {
                ResolveUnitInfo(inUnitClass, inUnitIndex, out var unitName, out var coefficient, out var offset);
                outUnit = unitName;
                outCoeffi = coefficient;
                outOffset = offset;
                return !string.IsNullOrEmpty(unitName);
            }
            catch (Exception ex)
            {
                ShowUnitError("GetUniAndCoeffi", ex);
                return false;
            }
        }

        /// <summary>
        /// Finds a unit in the given class by name, ignoring case, and returns its coefficient as
        /// invariant-culture text, e.g. 0.001 becomes "0.001". A blank or unknown name returns "0",
        /// which ResolveUnitCoefficient treats as not found.
        /// </summary>
        public static string GetCoeffi(int inUnitClass, string inUnitName)
        {
            if (string.IsNullOrWhiteSpace(inUnitName))
            {
                return "0";
            }

            foreach (var unit in ModuleDeclare.GetUnitList(inUnitClass))
            {
                if (string.Equals(unit.UnitName, inUnitName, StringComparison.OrdinalIgnoreCase))
                {
                    return unit.Coefficient.ToString(CultureInfo.InvariantCulture);
                }
            }

            return "0";
        }
        /// <summary>
        /// Returns the name of the first value stored under the installation key. The hard-coded
        /// default is kept when the key is missing, has no values, or reading it throws.
        /// </summary>
        public static string GetSoftWarePath()
        {
            string path = @"D:\Program Files (x86)\TestReady_MGC_x64";

            try
            {
                using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                    @"Software\ElvoDex\TestReady\Installation", false);

                if (key != null)
                {
                    var name = key.GetValueNames();
                    if (name.Length > 0)
                    {
                        path = name[0];
                    }
                }
            }
            catch { }

            return path;
        }

        /// <summary>
        /// Same reset and table loads as OpenDataAndTemplate, without the dbInitOK check, the extra
        /// specimen parameter, channel loading or the second curve pass. Exceptions are not caught
        /// and reach the caller, but the handle and path buffer are still released.
        /// </summary>
        public static bool LoadDatabase(string databasePath)
        {
            if (string.IsNullOrWhiteSpace(databasePath))
            {
                return false;
            }

            ModuleDeclare.SansMachineFilePath = databasePath;
            ModuleDeclare.SearchDirPath = Path.GetDirectoryName(databasePath) ?? string.Empty;
            ModuleDeclare.SearchDataInfo = default(PublicStructure.TestProjectParam);
            ModuleDeclare.SearchFileInfo = new List<PublicStructure.SearchFile>();
            Array.Clear(ModuleDeclare.MainCurve, 0, ModuleDeclare.MainCurve.Length);
            ModuleDeclare.strUnitName = Array.Empty<string>();
            LoadUnitsFromRegistry(ModuleDeclare.LangugeID);

            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = CreateUtf8Pointer(databasePath);
                if (SqliteDbHelper.sdb_open_db(ptr, out long handle) != SqliteDbHelper.SDB_OK)
                {
                    return false;
                }

                try
                {
                    LoadUserParameters(handle);
                    LoadCalcParameters(handle);
                    LoadResultParameters(handle);
                    LoadSetting(handle);
                    LoadTestRunList(handle);
                    if (ModuleDeclare.SearchFileInfo.Count > 0)
                    {
                        LoadCurveData(handle, ModuleDeclare.SearchFileInfo);
                    }
                }
                finally
                {
                    SqliteDbHelper.sdb_close_db(handle);
                }
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }

            return true;
        }

        /// <summary>
        /// Fills SearchDataInfo.UserParm from InPutList. The array is sized from count(*) first,
        /// and the rows are read in a second query.
        /// </summary>
        private static void LoadUserParameters(long connectionHandle)
        {
            int count = ExecuteCount(connectionHandle, "SELECT count(*) FROM InPutList");
            // When the count is zero or the count query fails, an empty array is assigned rather
            // than null. ReadTestproject and AppendSpecimenParameter both check for this.
            ModuleDeclare.SearchDataInfo.UserParm = count > 0 ? new PublicStructure.UserAndResultParam[count] : Array.Empty<PublicStructure.UserAndResultParam>();

            if (count <= 0)
            {
                return;
            }

            if (SqliteDbHelper.sdb_open_query(connectionHandle, "SELECT ParamID,UnitClass,UnitIndex,InputType,displayName0,displaySymbol0,displayName1,displaySymbol1,displayName8,displaySymbol8,ModifyRule,ModifyType,ParamName FROM InPutList", out long recordHandle) != SqliteDbHelper.SDB_OK)
            {
                return;
            }

            try
            {
                // The loop stops at whichever comes first, the last row or a full array. If fewer
                // rows arrive than were counted, the trailing slots keep default values with a
                // null name.
                for (int index = 0; SqliteDbHelper.sdb_move_next(recordHandle) == SqliteDbHelper.SDB_ROW && index < ModuleDeclare.SearchDataInfo.UserParm.Length; index++)
                {
                    var item = CreateParameterFromRecord(recordHandle);
                    item.Index = index;
                    ModuleDeclare.SearchDataInfo.UserParm[index] = item;
                }
            }
            finally
            {
                SqliteDbHelper.sdb_close_query(recordHandle);
            }
        }

        /// <summary>
        /// Adds one extra input parameter for the specimen id, after the rows loaded from the
        /// database. Its Index equals the old length, so with 5 loaded parameters it is stored at
        /// index 5 and the array grows to 6.
        /// </summary>
        private static void AppendSpecimenParameter()
        {
            if (ModuleDeclare.SearchDataInfo.UserParm == null || ModuleDeclare.SearchDataInfo.UserParm.Length == 0)
            {
                return;
            }

            int oldLength = ModuleDeclare.SearchDataInfo.UserParm.Length;
            // Array.Resize copies into a new array and assigns it back through the ref. Any copy
            // of the old UserParm reference taken before this call does not see the added entry.
            Array.Resize(ref ModuleDeclare.SearchDataInfo.UserParm, oldLength + 1);
            var specimenParam = new PublicStructure.UserAndResultParam
            {
                Index = oldLength,
                ParamID = 0x00,
                ParamName = ModuleDeclare.LangugeID switch
                {
                    ZH_HANS => "试样id",
                    EN_US => "SpecimenId",
                    RU_RU => "Удостоверение образца",
                    _ => "SpecimenId"
                },
                ParamUnit = string.Empty,
                UnitClass = 0,
                UnitIndex = 0,
                UnitCoeffi = 1f,
                UnitOffset = 1f,
                InputType = 0x14,
                ModifyRule = MODIFY_TYPE_NONE,
                ModifyType = MODIFY_TYPE_NONE
            };

            ModuleDeclare.SearchDataInfo.UserParm[oldLength] = specimenParam;

        }

        /// <summary>
        /// Same pattern as LoadUserParameters, for CalcList. The query puts a constant 10 in the
        /// InputType column, so every calculated parameter gets InputType 10.
        /// </summary>
        private static void LoadCalcParameters(long connectionHandle)
        {
            int count = ExecuteCount(connectionHandle, "SELECT count(*) FROM CalcList");
            ModuleDeclare.SearchDataInfo.CalParam = count > 0 ? new PublicStructure.UserAndResultParam[count] : Array.Empty<PublicStructure.UserAndResultParam>();

            if (count <= 0)
            {
                return;
            }

            if (SqliteDbHelper.sdb_open_query(connectionHandle, "SELECT ParamID,UnitClass,UnitIndex,10 AS InputType,displayName0,displaySymbol0,displayName1,displaySymbol1,displayName8,displaySymbol8,ModifyRule,ModifyType,ParamName FROM CalcList", out long recordHandle) != SqliteDbHelper.SDB_OK)
            {
                return;
            }

            try
            {
                for (int index = 0; SqliteDbHelper.sdb_move_next(recordHandle) == SqliteDbHelper.SDB_ROW && index < ModuleDeclare.SearchDataInfo.CalParam.Length; index++)
                {
                    var item = CreateParameterFromRecord(recordHandle);
                    item.Index = index;
                    ModuleDeclare.SearchDataInfo.CalParam[index] = item;
                }
            }
            finally
            {
                SqliteDbHelper.sdb_close_query(recordHandle);
            }
        }

        /// <summary>
        /// Same pattern, for OutPutList, with two more columns at positions 13 and 14. COALESCE
        /// makes a NULL IsSelected count as selected and a NULL IsShowDot count as off.
        /// </summary>
        private static void LoadResultParameters(long connectionHandle)
        {
            int count = ExecuteCount(connectionHandle, "SELECT count(*) FROM OutPutList");
            ModuleDeclare.SearchDataInfo.ResultParm = count > 0 ? new PublicStructure.UserAndResultParam[count] : Array.Empty<PublicStructure.UserAndResultParam>();

            if (count <= 0)
            {
                return;
            }

            if (SqliteDbHelper.sdb_open_query(connectionHandle, "SELECT ParamID,UnitClass,UnitIndex,10 AS InputType,displayName0,displaySymbol0,displayName1,displaySymbol1,displayName8,displaySymbol8,ModifyRule,ModifyType,ParamName,COALESCE(IsSelected,1),COALESCE(IsShowDot,0) FROM OutPutList", out long recordHandle) != SqliteDbHelper.SDB_OK)
            {
                return;
            }

            try
            {
                for (int index = 0; SqliteDbHelper.sdb_move_next(recordHandle) == SqliteDbHelper.SDB_ROW && index < ModuleDeclare.SearchDataInfo.ResultParm.Length; index++)
                {
                    var item = CreateParameterFromRecord(recordHandle);
                    // Any non-zero integer counts as true. Text that isn't numeric reads as 0
                    // through ReadInt, so it counts as false.
                    item.IsSelected = ReadInt(recordHandle, 13) != 0;
                    item.IsShowDot = ReadInt(recordHandle, 14) != 0;
                    item.Index = index;
                    ModuleDeclare.SearchDataInfo.ResultParm[index] = item;
                }
            }
            finally
            {
                SqliteDbHelper.sdb_close_query(recordHandle);
            }
        }

        /// <summary>
        /// Maps one row of the shared parameter query shape: 0 ParamID, 1 UnitClass, 2 UnitIndex, 3
        /// InputType, 4 to 9 the name and symbol pairs for three languages, 10 ModifyRule, 11
        /// ModifyType, 12 ParamName. All three list queries must keep this column order.
        /// </summary>
        private static PublicStructure.UserAndResultParam CreateParameterFromRecord(long recordHandle)
        {
            var param = new PublicStructure.UserAndResultParam
            {
                ParamID = ReadInt(recordHandle, 0),
                UnitClass = ReadInt(recordHandle, 1),
                UnitIndex = ReadInt(recordHandle, 2),
                InputType = ReadInt(recordHandle, 3),
                ParamName = ResolveLocalizedParamName(ResolveParameterDisplayName(recordHandle), ReadString(recordHandle, 12).Trim(), ReadInt(recordHandle, 0)),
                ParamSymbol = ResolveParameterDisplaySymbol(recordHandle),
                ModifyRule = ReadInt(recordHandle, 10),
                ModifyType = ReadInt(recordHandle, 11),
                ParamValue = string.Empty,
                ParamUnit = string.Empty,
                UnitOffset = 0f,
                UnitCoeffi = 1f
            };

            // The unit fields are filled after the object is built, since they depend on UnitClass
            // and UnitIndex. An unresolved unit leaves an empty name, coefficient 1 and offset 0.
            ResolveUnitInfo(param.UnitClass, param.UnitIndex, out var unitName, out var unitCoefficient, out var unitOffset);
            param.ParamUnit = unitName;
            param.UnitCoeffi = unitCoefficient;
            param.UnitOffset = unitOffset;
            return param;
        }

        /// <summary>
        /// Only the first row of Setting is used. With no rows, or a failed query, the standard
        /// name and code keep their reset values.
        /// </summary>
        private static void LoadSetting(long connectionHandle)
        {
            if (SqliteDbHelper.sdb_open_query(connectionHandle, "SELECT Standard,StdCode FROM Setting", out long recordHandle) != SqliteDbHelper.SDB_OK)
            {
                return;
            }

            try
            {
                if (SqliteDbHelper.sdb_move_next(recordHandle) == SqliteDbHelper.SDB_ROW)
                {
                    ModuleDeclare.SearchDataInfo.StandardName = ReadString(recordHandle, 0);
                    ModuleDeclare.SearchDataInfo.StandardCode = ReadString(recordHandle, 1);
                }

            }
            finally
            {
                SqliteDbHelper.sdb_close_query(recordHandle);
            }
        }

        /// <summary>
        /// Fills ModuleDeclare.AxisChannelName from the sample channels. Slots 0 to 2 are updated
        /// only when their existing ParamId matches a row, slot 3 holds the CD_EXTN channel, and
        /// slots 4 and up take the remaining rows in order.
        /// </summary>
        private static void LoadChannelInformation(long connectionHandle)
        {
            if (SqliteDbHelper.sdb_open_query(connectionHandle, "SELECT channelid,UnitClass,UnitIndex,displayName0,displayName1,displayName8,ChannelCellList FROM ChannelList where IsSample=1", out long record) != SqliteDbHelper.SDB_OK)
            {
                return;
            }

            try
            {
                int nextCustomIndex = 4;
                // Only the custom slots from 4 up are cleared first. Slots 0 to 3 keep their
                // earlier contents unless a row updates them.
                for (int i = 4; i < ModuleDeclare.AxisChannelName.Length; i++)
                {
                    ModuleDeclare.AxisChannelName[i] = new ModuleDeclare.AxisStu();
                }

                while (SqliteDbHelper.sdb_move_next(record) == SqliteDbHelper.SDB_ROW)
                {
                    // A channelid that isn't a whole number becomes 0. It then only matches a
                    // fixed slot whose ParamId is also 0, otherwise it takes a custom slot.
                    if (!int.TryParse(ReadString(record, 0), NumberStyles.Integer, CultureInfo.InvariantCulture, out int channelId))
                    {
                        channelId = 0;
                    }
                    bool matched = false;

                    if (channelId == ModuleDeclare.CD_EXTN)
                    {
                        UpdateAxisChannel(ref ModuleDeclare.AxisChannelName[3], record, channelId);
                        matched = true;
                    }
                    else
                    {
                        for (int index = 0; index < 3; index++)
                        {
                            if (ModuleDeclare.AxisChannelName[index].ParamId == channelId)
                            {
                                UpdateAxisChannel(ref ModuleDeclare.AxisChannelName[index], record, channelId);
                                matched = true;
                                break;
                            }
                        }
                    }

                    // When the custom slots run out, further unmatched rows are dropped. For
                    // example, with 8 slots, rows beyond the fourth unmatched one are ignored.
                    if (!matched && nextCustomIndex < ModuleDeclare.AxisChannelName.Length)
                    {
                        UpdateAxisChannel(ref ModuleDeclare.AxisChannelName[nextCustomIndex], record, channelId);
                        nextCustomIndex++;
                    }
                }
            }
            finally
            {
                SqliteDbHelper.sdb_close_query(record);
            }
        }

        /// <summary>
        /// Copies one ChannelList row into a slot. It uses columns 1 and 2 for the unit, 6 for the
        /// cell list, and 3 to 5 for the localized name. The unit offset from the lookup is not
        /// stored.
        /// </summary>
        private static void UpdateAxisChannel(ref ModuleDeclare.AxisStu channel, long recordHandle, int channelId)
        {
            int unitClass = ReadInt(recordHandle, 1);
            int unitIndex = ReadInt(recordHandle, 2);

            channel.ParamId = channelId;
            channel.ChannelId = channel.ParamId;
            channel.UnitClass = unitClass.ToString(CultureInfo.InvariantCulture);
            channel.UnitIndex = unitIndex;
            channel.ChannelCellList = ReadString(recordHandle, 6);
            channel.Name = ResolveChannelDisplayName(recordHandle);

            ResolveUnitInfo(unitClass, unitIndex, out var unitName, out var coefficient, out var _);
            channel.UnitName = unitName;
            channel.UnitCoeffi = coefficient;
        }

        /// <summary>
        /// Rebuilds SearchFileInfo from TestRunList, one entry per row read. When the table is
        /// empty, or either query fails, the list is left empty.
        /// </summary>
        private static void LoadTestRunList(long connectionHandle)
        {
            int count = ExecuteCount(connectionHandle, "SELECT count(*) FROM TestRunList");
            ModuleDeclare.SearchFileInfo = new List<PublicStructure.SearchFile>(count > 0 ? count : 0);

            if (count <= 0)
            {
                return;
            }

            if (SqliteDbHelper.sdb_open_query(connectionHandle, "SELECT TestNo,SpecimenID,DeformSwitch,StartTime,FinishTime FROM TestRunList", out long recordHandle) != SqliteDbHelper.SDB_OK)
            {
                return;
            }

            try
            {
                while (SqliteDbHelper.sdb_move_next(recordHandle) == SqliteDbHelper.SDB_ROW)
                {
                    var item = new PublicStructure.SearchFile
                    {
                        SampleNo = ReadString(recordHandle, 0),
                        SpecimenID = ReadString(recordHandle, 1),
                        DeformSwitch = ReadInt(recordHandle, 2),
                        StartTime = ConvertUnixTime(ReadInt64(recordHandle, 3)),
                        FinishTime = ConvertUnixTime(ReadInt64(recordHandle, 4))
                    };
                    // The Filename is derived from the test number alone, e.g. SampleNo "12" gives
                    // "12.xml".
                    item.Filename = $"{item.SampleNo}.xml";
                    ModuleDeclare.SearchFileInfo.Add(item);
                }
            }
            finally
            {
                SqliteDbHelper.sdb_close_query(recordHandle);
            }
        }

        /// <summary>
        /// Loads the samples of each run from the table named by its SampleNo. At most
        /// MainCurve.Length runs are read, so with 3 slots and 5 runs only the first 3 are loaded.
        /// </summary>
        private static void LoadCurveData(long connectionHandle, IReadOnlyList<PublicStructure.SearchFile> files)
        {
            int targetCount = Math.Min(files.Count, ModuleDeclare.MainCurve.Length);
            for (int fileIndex = 0; fileIndex < targetCount; fileIndex++)
            {
                var curve = files[fileIndex];
                var columns = GetColumnNames(connectionHandle, curve.SampleNo);
                var innerStruct = new PublicStructure.CurveInnerStruct
                {
                    TestNo = curve.SampleNo,
                    SampleData = new List<PublicStructure.CurveInnerData>()
                };

                // A run whose table has no readable columns, or whose query fails, still gets a
                // slot holding an empty sample list. This keeps MainCurve indexes lined up with
                // the run list.
                if (columns.Count == 0)
                {
                    ModuleDeclare.MainCurve[fileIndex] = innerStruct;
                    continue;
                }

                // The table name is bracket-quoted, with each ']' doubled, so a name such as "a]b"
                // becomes "[a]]b]" and can't end the identifier early.
                string sql = $"SELECT {BuildColumnProjection(columns)} FROM [{curve.SampleNo?.Replace("]", "]]")}]";
                if (SqliteDbHelper.sdb_open_query(connectionHandle, sql, out long recordHandle) != SqliteDbHelper.SDB_OK)
                {
                    ModuleDeclare.MainCurve[fileIndex] = innerStruct;
                    continue;
                }

                try
                {
                    int rowIndex = 0;
                    while (SqliteDbHelper.sdb_move_next(recordHandle) == SqliteDbHelper.SDB_ROW)
                    {
                        var dataPoint = new PublicStructure.CurveInnerData
                        {
                            DeformSwitch = curve.DeformSwitch
                        };

                        for (int i = 0; i < columns.Count; i++)
                        {
                            // Only columns whose names parse as integers carry data. Other
                            // columns, such as an "id" column, are skipped.
                            if (int.TryParse(columns[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out int columnId))
                            {
                                AssignCurveValue(ref dataPoint, columnId, recordHandle, i);
                            }
                        }

                        // From row DeformSwitch onward the extensometer reading is forced to zero,
                        // after it was assigned above. For example, with DeformSwitch 300, rows 0
                        // to 299 keep their value and row 300 on reads 0. A value of 0 or less
                        // turns this off.
                        if (curve.DeformSwitch > 0 && rowIndex >= curve.DeformSwitch)
                        {
                            dataPoint.fExtensometerValue = 0f;
                        }

                        innerStruct.SampleData.Add(dataPoint);
                        rowIndex++;
                    }
                }
                finally
                {
                    SqliteDbHelper.sdb_close_query(recordHandle);
                }

                ModuleDeclare.MainCurve[fileIndex] = innerStruct;
            }
        }

        /// <summary>
        /// Stores one column value into the field chosen by the column id. Every id is read as a
        /// double and narrowed to float, and ids with no case below are ignored.
        /// </summary>
        private static void AssignCurveValue(ref PublicStructure.CurveInnerData dataPoint, int columnId, long recordHandle, int columnIndex)
        {
            float value = Convert.ToSingle(SqliteDbHelper.sdb_column_double(recordHandle, columnIndex));
            switch (columnId)
            {
                case 0x1000:
                    dataPoint.fPlayTime = value;
                    break;
                case 0x1001:
                    dataPoint.fLoadValue = value;
                    break;
                case 0x1002:
                    dataPoint.fPositionValue = value;
                    break;
                case 0x1003:
                    dataPoint.fExtensometerValue = value;
                    break;
                case 0x10C8:
                    dataPoint.fcmd = value;
                    break;
                case 0x10CA:
                    dataPoint.fout = value;
                    break;
                case 0x1004:
                    dataPoint.fSensorValue3 = value;
                    break;
                case 0x1005:
                    dataPoint.fSensorValue4 = value;
                    break;
                case 0x1006:
                    dataPoint.fSensorValue5 = value;
                    break;
                case 0x1007:
                    dataPoint.fSensorValue6 = value;
                    break;
                case 0x1008:
                    dataPoint.fSensorValue7 = value;
                    break;
                case 0x1009:
                    dataPoint.fSensorValue8 = value;
                    break;
                case 0x100A:
                    dataPoint.fSensorValue9 = value;
                    break;
                case 0x100B:
                    dataPoint.fSensorValue10 = value;
                    break;
                case 0x100C:
                    dataPoint.fSensorValue11 = value;
                    break;
                case 0x100D:
                    dataPoint.fSensorValue12 = value;
                    break;
                case 0x100E:
                    dataPoint.fSensorValue13 = value;
                    break;
                case 0x100F:
                    dataPoint.fSensorValue14 = value;
                    break;
                case 0x1010:
                    dataPoint.fSensorValue15 = value;
                    break;
                case 0x1064:
                    dataPoint.fBigDeformUpValue = value;
                    break;
                case 0x1065:
                    dataPoint.fBigDeformDnValue = value;
                    break;
                case 0x1066:
                    dataPoint.fExntendDevice1 = value;
                    break;
                case 0x1067:
                    dataPoint.fExntendDevice2 = value;
                    break;
                case 0x1068:
                    dataPoint.fExntendDevice3 = value;
                    break;
                case 0x1069:
                    dataPoint.fExntendDevice4 = value;
                    break;
                case 0x106A:
                    dataPoint.fExntendDevice5 = value;
                    break;
                case 0x106B:
                    dataPoint.fExntendDevice6 = value;
                    break;
                case 0x2800:
                    dataPoint.fAutoExtensometer = value;
                    break;
                case 0x2810:
                    dataPoint.fVideoExtensometer = value;
                    break;
                case 0x2818:
                    dataPoint.fVideoExtensometerH = value;
                    break;
                case 0x4000:
                    dataPoint.fGaugeStrain1 = value;
                    break;
                case 0x4001:
                    dataPoint.fGaugeStrain2 = value;
                    break;
                // Ids 0x2100 to 0x214F map in order to fTemperature1 to fTemperature80: the offset
                // from 0x2100 plus one gives the field number, e.g. 0x210A gives 11.
                case 0x2100:
                    dataPoint.fTemperature1 = value;
                    break;
                case 0x2101:
                    dataPoint.fTemperature2 = value;
                    break;
                case 0x2102:
                    dataPoint.fTemperature3 = value;
                    break;
                case 0x2103:
                    dataPoint.fTemperature4 = value;
                    break;
                case 0x2104:
                    dataPoint.fTemperature5 = value;
                    break;
                case 0x2105:
                    dataPoint.fTemperature6 = value;
                    break;
                case 0x2106:
                    dataPoint.fTemperature7 = value;
                    break;
                case 0x2107:
                    dataPoint.fTemperature8 = value;
                    break;
                case 0x2108:
                    dataPoint.fTemperature9 = value;
                    break;
                case 0x2109:
                    dataPoint.fTemperature10 = value;
                    break;
                case 0x210A:
                    dataPoint.fTemperature11 = value;
                    break;
                case 0x210B:
                    dataPoint.fTemperature12 = value;
                    break;
                case 0x210C:
                    dataPoint.fTemperature13 = value;
                    break;
                case 0x210D:
                    dataPoint.fTemperature14 = value;
                    break;
                case 0x210E:
                    dataPoint.fTemperature15 = value;
                    break;
                case 0x210F:
                    dataPoint.fTemperature16 = value;
                    break;
                case 0x2110:
                    dataPoint.fTemperature17 = value;
                    break;
                case 0x2111:
                    dataPoint.fTemperature18 = value;
                    break;
                case 0x2112:
                    dataPoint.fTemperature19 = value;
                    break;
                case 0x2113:
                    dataPoint.fTemperature20 = value;
                    break;
                case 0x2114:
                    dataPoint.fTemperature21 = value;
                    break;
                case 0x2115:
                    dataPoint.fTemperature22 = value;
                    break;
                case 0x2116:
                    dataPoint.fTemperature23 = value;
                    break;
                case 0x2117:
                    dataPoint.fTemperature24 = value;
                    break;
                case 0x2118:
                    dataPoint.fTemperature25 = value;
                    break;
                case 0x2119:
                    dataPoint.fTemperature26 = value;
                    break;
                case 0x211A:
                    dataPoint.fTemperature27 = value;
                    break;
                case 0x211B:
                    dataPoint.fTemperature28 = value;
                    break;
                case 0x211C:
                    dataPoint.fTemperature29 = value;
                    break;
                case 0x211D:
                    dataPoint.fTemperature30 = value;
                    break;
                case 0x211E:
                    dataPoint.fTemperature31 = value;
                    break;
                case 0x211F:
                    dataPoint.fTemperature32 = value;
                    break;
                case 0x2120:
                    dataPoint.fTemperature33 = value;
                    break;
                case 0x2121:
                    dataPoint.fTemperature34 = value;
                    break;
                case 0x2122:
                    dataPoint.fTemperature35 = value;
                    break;
                case 0x2123:
                    dataPoint.fTemperature36 = value;
                    break;
                case 0x2124:
                    dataPoint.fTemperature37 = value;
                    break;
                case 0x2125:
                    dataPoint.fTemperature38 = value;
                    break;
                case 0x2126:
                    dataPoint.fTemperature39 = value;
                    break;
                case 0x2127:
                    dataPoint.fTemperature40 = value;
                    break;
                case 0x2128:
                    dataPoint.fTemperature41 = value;
                    break;
                case 0x2129:
                    dataPoint.fTemperature42 = value;
                    break;
                case 0x212A:
                    dataPoint.fTemperature43 = value;
                    break;
                case 0x212B:
                    dataPoint.fTemperature44 = value;
                    break;
                case 0x212C:
                    dataPoint.fTemperature45 = value;
                    break;
                case 0x212D:
                    dataPoint.fTemperature46 = value;
                    break;
                case 0x212E:
                    dataPoint.fTemperature47 = value;
                    break;
                case 0x212F:
                    dataPoint.fTemperature48 = value;
                    break;
                case 0x2130:
                    dataPoint.fTemperature49 = value;
                    break;
                case 0x2131:
                    dataPoint.fTemperature50 = value;
                    break;
                case 0x2132:
                    dataPoint.fTemperature51 = value;
                    break;
                case 0x2133:
                    dataPoint.fTemperature52 = value;
                    break;
                case 0x2134:
                    dataPoint.fTemperature53 = value;
                    break;
                case 0x2135:
                    dataPoint.fTemperature54 = value;
                    break;
                case 0x2136:
                    dataPoint.fTemperature55 = value;
                    break;
                case 0x2137:
                    dataPoint.fTemperature56 = value;
                    break;
                case 0x2138:
                    dataPoint.fTemperature57 = value;
                    break;
                case 0x2139:
                    dataPoint.fTemperature58 = value;
                    break;
                case 0x213A:
                    dataPoint.fTemperature59 = value;
                    break;
                case 0x213B:
                    dataPoint.fTemperature60 = value;
                    break;
                case 0x213C:
                    dataPoint.fTemperature61 = value;
                    break;
                case 0x213D:
                    dataPoint.fTemperature62 = value;
                    break;
                case 0x213E:
                    dataPoint.fTemperature63 = value;
                    break;
                case 0x213F:
                    dataPoint.fTemperature64 = value;
                    break;
                case 0x2140:
                    dataPoint.fTemperature65 = value;
                    break;
                case 0x2141:
                    dataPoint.fTemperature66 = value;
                    break;
                case 0x2142:
                    dataPoint.fTemperature67 = value;
                    break;
                case 0x2143:
                    dataPoint.fTemperature68 = value;
                    break;
                case 0x2144:
                    dataPoint.fTemperature69 = value;
                    break;
                case 0x2145:
                    dataPoint.fTemperature70 = value;
                    break;
                case 0x2146:
                    dataPoint.fTemperature71 = value;
                    break;
                case 0x2147:
                    dataPoint.fTemperature72 = value;
                    break;
                case 0x2148:
                    dataPoint.fTemperature73 = value;
                    break;
                case 0x2149:
                    dataPoint.fTemperature74 = value;
                    break;
                case 0x214A:
                    dataPoint.fTemperature75 = value;
                    break;
                case 0x214B:
                    dataPoint.fTemperature76 = value;
                    break;
                case 0x214C:
                    dataPoint.fTemperature77 = value;
                    break;
                case 0x214D:
                    dataPoint.fTemperature78 = value;
                    break;
                case 0x214E:
                    dataPoint.fTemperature79 = value;
                    break;
                case 0x214F:
                    dataPoint.fTemperature80 = value;
                    break;
                // Ids 0x2000 to 0x200F map in order to fMicroValue1 to fMicroValue16.
                case 0x2000:
                    dataPoint.fMicroValue1 = value;
                    break;
                case 0x2001:
                    dataPoint.fMicroValue2 = value;
                    break;
                case 0x2002:
                    dataPoint.fMicroValue3 = value;
                    break;
                case 0x2003:
                    dataPoint.fMicroValue4 = value;
                    break;
                case 0x2004:
                    dataPoint.fMicroValue5 = value;
                    break;
                case 0x2005:
                    dataPoint.fMicroValue6 = value;
                    break;
                case 0x2006:
                    dataPoint.fMicroValue7 = value;
                    break;
                case 0x2007:
                    dataPoint.fMicroValue8 = value;
                    break;
                case 0x2008:
                    dataPoint.fMicroValue9 = value;
                    break;
                case 0x2009:
                    dataPoint.fMicroValue10 = value;
                    break;
                case 0x200A:
                    dataPoint.fMicroValue11 = value;
                    break;
                case 0x200B:
                    dataPoint.fMicroValue12 = value;
                    break;
                case 0x200C:
                    dataPoint.fMicroValue13 = value;
                    break;
                case 0x200D:
                    dataPoint.fMicroValue14 = value;
                    break;
                case 0x200E:
                    dataPoint.fMicroValue15 = value;
                    break;
                case 0x200F:
                    dataPoint.fMicroValue16 = value;
                    break;
                // Ids 0x4002 to 0x4010 continue the two strain cases above, giving fGaugeStrain3
                // to fGaugeStrain17.
                case 0x4002:
                    dataPoint.fGaugeStrain3 = value;
                    break;
                case 0x4003:
                    dataPoint.fGaugeStrain4 = value;
                    break;
                case 0x4004:
                    dataPoint.fGaugeStrain5 = value;
                    break;
                case 0x4005:
                    dataPoint.fGaugeStrain6 = value;
                    break;
                case 0x4006:
                    dataPoint.fGaugeStrain7 = value;
                    break;
                case 0x4007:
                    dataPoint.fGaugeStrain8 = value;
                    break;
                case 0x4008:
                    dataPoint.fGaugeStrain9 = value;
                    break;
                case 0x4009:
                    dataPoint.fGaugeStrain10 = value;
                    break;
                case 0x400A:
                    dataPoint.fGaugeStrain11 = value;
                    break;
                case 0x400B:
                    dataPoint.fGaugeStrain12 = value;
                    break;
                case 0x400C:
                    dataPoint.fGaugeStrain13 = value;
                    break;
                case 0x400D:
                    dataPoint.fGaugeStrain14 = value;
                    break;
                case 0x400E:
                    dataPoint.fGaugeStrain15 = value;
                    break;
                case 0x400F:
                    dataPoint.fGaugeStrain16 = value;
                    break;
                case 0x4010:
                    dataPoint.fGaugeStrain17 = value;
                    break;
                // Ids 0x101C to 0x1025 map in order to fComSensorValue1 to fComSensorValue10.
                case 0x101C:
                    dataPoint.fComSensorValue1 = value;
                    break;
                case 0x101D:
                    dataPoint.fComSensorValue2 = value;
                    break;
                case 0x101E:
                    dataPoint.fComSensorValue3 = value;
                    break;
                case 0x101F:
                    dataPoint.fComSensorValue4 = value;
                    break;
                case 0x1020:
                    dataPoint.fComSensorValue5 = value;
                    break;
                case 0x1021:
                    dataPoint.fComSensorValue6 = value;
                    break;
                case 0x1022:
                    dataPoint.fComSensorValue7 = value;
                    break;
                case 0x1023:
                    dataPoint.fComSensorValue8 = value;
                    break;
                case 0x1024:
                    dataPoint.fComSensorValue9 = value;
                    break;
                case 0x1025:
                    dataPoint.fComSensorValue10 = value;
                    break;
            }
        }

        /// <summary>
        /// Reads a table's column names from the result metadata of a one-row query. The row values
        /// are never used. A failed query, for example on a missing table, returns an empty list.
        /// </summary>
        private static List<string> GetColumnNames(long connectionHandle, string tableName)
        {
            List<string> columns = new List<string>();
            string sql = $"SELECT * FROM [{tableName?.Replace("]", "]]")}] LIMIT 1";

            if (SqliteDbHelper.sdb_open_query(connectionHandle, sql, out long recordHandle) != SqliteDbHelper.SDB_OK)
            {
                return columns;
            }

            try
            {
                int count = (int)SqliteDbHelper.sdb_column_count(recordHandle);
                for (int i = 0; i < count; i++)
                {
                    IntPtr pStr = SqliteDbHelper.sdb_column_name16(recordHandle, i);
                    // Names are read through the UTF-16 column-name call. A zero pointer or a
                    // whitespace name is skipped, so the list may be shorter than the column
                    // count.
                    string name = pStr != IntPtr.Zero ? Marshal.PtrToStringUni(pStr) ?? string.Empty : string.Empty;
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        columns.Add(name);
                    }
                }
            }
            finally
            {
                SqliteDbHelper.sdb_close_query(recordHandle);
            }

            return columns;
        }

        /// <summary>
        /// Joins names into a SELECT list, each one bracket-quoted with ']' doubled. For example,
        /// "x" and "a]b" give "[x],[a]]b]". An empty input gives an empty string.
        /// </summary>
        private static string BuildColumnProjection(IEnumerable<string> columnNames)
        {
            StringBuilder builder = new StringBuilder();
            bool first = true;
            foreach (string name in columnNames)
            {
                if (!first)
                {
                    builder.Append(',');
                }

                builder.Append('[');
                builder.Append(name?.Replace("]", "]]"));
                builder.Append(']');
                first = false;
            }

            return builder.ToString();
        }

        /// <summary>
        /// Runs a single-value query and returns its first column as an int. A failed query, an
        /// empty result or text that isn't numeric all give 0, which the list loaders treat as an
        /// empty table.
        /// </summary>
        private static int ExecuteCount(long connectionHandle, string sql)
        {
            if (SqliteDbHelper.sdb_open_query(connectionHandle, sql, out long recordHandle) != SqliteDbHelper.SDB_OK)
            {
                return 0;
            }

            try
            {
                if (SqliteDbHelper.sdb_move_next(recordHandle) == SqliteDbHelper.SDB_ROW)
                {
                    return ReadInt(recordHandle, 0);
                }
            }
            finally
            {
                SqliteDbHelper.sdb_close_query(recordHandle);
            }

            return 0;
        }

        private static string ResolveParameterDisplayName(long recordHandle)
        {
            return ResolveParameterDisplayValue(recordHandle, columns => columns.nameIndex);
        }

        private static string ResolveParameterDisplaySymbol(long recordHandle)
        {
            return ResolveParameterDisplayValue(recordHandle, columns => columns.symbolIndex);
        }

        /// <summary>
        /// Tries the current language first, then the fallbacks, and returns the first value that
        /// isn't blank. PL_PL has no columns here, so it is skipped. A value that looks garbled is
        /// read again as raw bytes before the blank check.
        /// </summary>
        private static string ResolveParameterDisplayValue(long recordHandle, Func<(int nameIndex, int symbolIndex), int> columnPicker)
        {
            foreach (int languageId in GetLanguageFallbackOrder(ModuleDeclare.LangugeID))
            {
                if (!TryGetParameterDisplayColumns(languageId, out int nameIndex, out int symbolIndex))
                {
                    continue;
                }

                int columnIndex = columnPicker((nameIndex, symbolIndex));
                string value = ReadString(recordHandle, columnIndex);
                // LooksLikeGarbledText also returns true for an empty string, so an empty UTF-16
                // read is always retried as bytes.
                if (LooksLikeGarbledText(value))
                {
                    value = ReadAnsiString(recordHandle, columnIndex);
                }

                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value.Trim();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Maps a language to the name and symbol column positions in the parameter query. Only
        /// ZH_HANS, EN_US and RU_RU have columns.
        /// </summary>
        private static bool TryGetParameterDisplayColumns(int languageId, out int nameIndex, out int symbolIndex)
        {
            switch (languageId)
            {
                case ZH_HANS:
                    nameIndex = 4;
                    symbolIndex = 5;
                    return true;
                case EN_US:
                    nameIndex = 6;
                    symbolIndex = 7;
                    return true;
                case RU_RU:
                    nameIndex = 8;
                    symbolIndex = 9;
                    return true;
                default:
                    nameIndex = -1;
                    symbolIndex = -1;
                    return false;
            }
        }

        /// <summary>
        /// Same fallback walk as ResolveParameterDisplayValue, over the three name columns of the
        /// channel query at positions 3 to 5.
        /// </summary>
        private static string ResolveChannelDisplayName(long recordHandle)
        {
            foreach (int languageId in GetLanguageFallbackOrder(ModuleDeclare.LangugeID))
            {
                if (!TryGetChannelDisplayColumn(languageId, out int columnIndex))
                {
                    continue;
                }

                string value = ReadString(recordHandle, columnIndex);
                if (LooksLikeGarbledText(value))
                {
                    value = ReadAnsiString(recordHandle, columnIndex);
                }

                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value.Trim();
                }
            }

            return string.Empty;
        }

        private static bool TryGetChannelDisplayColumn(int languageId, out int columnIndex)
        {
            switch (languageId)
            {
                case ZH_HANS:
                    columnIndex = 3;
                    return true;
                case EN_US:
                    columnIndex = 4;
                    return true;
                case RU_RU:
                    columnIndex = 5;
                    return true;
                default:
                    columnIndex = -1;
                    return false;
            }
        }

        /// <summary>
        /// Order of preference: the localized display name read from the row, then a lookup of
        /// ParamName, then ParamName itself. paramId is not used in the result.
        /// </summary>
        private static string ResolveLocalizedParamName(string candidate, string paramName, int paramId)
        {
            if (!string.IsNullOrWhiteSpace(candidate))
            {
                return candidate;
            }

            if (!string.IsNullOrWhiteSpace(paramName))
            {
                string localized = CallaRio.Localization.ParameterLocalization.Lookup(paramName, null);
                if (!string.IsNullOrWhiteSpace(localized))
                {
                    return localized;
                }

                return paramName;
            }

            return string.Empty;
        }

        /// <summary>
        /// Every output starts at its neutral value: empty name, coefficient 1, offset 0. Lookups
        /// then go cache first and registry second, and a registry hit is written back into the
        /// cache.
        /// </summary>
        private static void ResolveUnitInfo(int unitClass, int unitIndex, out string unitName, out float coefficient, out float offset)
        {
            unitName = string.Empty;
            coefficient = 1f;
            offset = 0f;

            // A class of 0 or less never resolves, so parameters with UnitClass 0 always have no
            // unit.
            if (unitClass <= 0 || unitIndex < 0)
            {
                return;
            }

            // The cache is filled lazily when empty, so lookups made before any open still see the
            // registry tables.
            if (ModuleDeclare.UnitLists.Count == 0)
            {
                LoadUnitsFromRegistry(ModuleDeclare.LangugeID);
            }

            if (TryGetUnitFromCache(unitClass, unitIndex, out unitName, out coefficient, out offset))
            {
                return;
            }

            if (TryGetUnitFromRegistry(unitClass, unitIndex, out unitName, out coefficient, out offset))
            {
                CacheUnit(unitClass, unitIndex, unitName, coefficient, offset);
            }
        }

        /// <summary>
        /// Clears the unit cache, then loads every numeric class subkey for the first language in
        /// the fallback order that has any. For example, with language 8 and only language 0
        /// present in the registry, language 8 is tried, finds nothing, and language 0 is used.
        /// </summary>
        private static void LoadUnitsFromRegistry(int languageId)
        {
            try
            {
                ModuleDeclare.ClearUnitLists();

                foreach (int candidate in GetLanguageFallbackOrder(languageId))
                {
                    using RegistryKey baseKey = Registry.CurrentUser.OpenSubKey($"Software\\ElvoDex\\TestReady\\Units\\{candidate}", false);
                    if (baseKey == null)
                    {
                        continue;
                    }

                    foreach (string subKeyName in baseKey.GetSubKeyNames())
                    {
                        if (int.TryParse(subKeyName, NumberStyles.Integer, CultureInfo.InvariantCulture, out int unitClass))
                        {
                            LoadRegistryUnit(candidate, unitClass);
                        }
                    }

                    if (ModuleDeclare.UnitLists.Count > 0)
                    {
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Loads one class table. Each numeric value name is a unit index and its data is
        /// "name,coefficient,offset". The array is sized by the largest index, so indexes 0 and 5
        /// give a length of 6 with empty gaps in between.
        /// </summary>
        private static void LoadRegistryUnit(int languageId, int unitClass)
        {
            using RegistryKey key = Registry.CurrentUser.OpenSubKey($"Software\\ElvoDex\\TestReady\\Units\\{languageId}\\{unitClass}", false);
            if (key == null)
            {
                return;
            }

            string[] valueNames = key.GetValueNames();
            if (valueNames == null || valueNames.Length == 0)
            {
                return;
            }

            int maxIndex = -1;
            foreach (string valueName in valueNames)
            {
                if (int.TryParse(valueName, NumberStyles.Integer, CultureInfo.InvariantCulture, out int unitIndex) && unitIndex > maxIndex)
                {
                    maxIndex = unitIndex;
                }
            }

            if (maxIndex < 0)
            {
                return;
            }

            var entries = new ModuleDeclare.UnitListItem[maxIndex + 1];
            foreach (string valueName in valueNames)
            {
                if (!int.TryParse(valueName, NumberStyles.Integer, CultureInfo.InvariantCulture, out int unitIndex) || unitIndex < 0)
                {
                    continue;
                }

                // The value is read back through the parsed index's own text. For a name like "05"
                // that is "5", a different value name, and the entry is then skipped.
                if (!TryParseUnitValue(key.GetValue(unitIndex.ToString()) as string ?? string.Empty, out string unitName, out float coefficient, out float offset))
                {
                    continue;
                }

                if (unitIndex >= entries.Length)
                {
                    Array.Resize(ref entries, unitIndex + 1);
                }

                entries[unitIndex] = new ModuleDeclare.UnitListItem
                {
                    UnitName = unitName,
                    UnitIndex = unitIndex,
                    Coefficient = coefficient,
                    Offset = offset
                };

                // Each unit is also pushed through SetUnitToList into the per-unit cache and the
                // per-class arrays. SetUnitList afterwards replaces the class's cached list with
                // the complete array.
                SetUnitToList(unitClass, unitIndex, unitName, coefficient, offset);
            }

            ModuleDeclare.SetUnitList(unitClass, entries);
        }

        /// <summary>
        /// Hits only when the class is cached, the index is in range and the stored name isn't
        /// empty. Gaps in the array count as misses.
        /// </summary>
        private static bool TryGetUnitFromCache(int unitClass, int unitIndex, out string unitName, out float coefficient, out float offset)
        {
            unitName = string.Empty;
            coefficient = 1f;
            offset = 0f;

            if (ModuleDeclare.UnitLists.TryGetValue(unitClass, out var entries) && unitIndex >= 0 && unitIndex < entries.Length)
            {
                var item = entries[unitIndex];
                if (!string.IsNullOrEmpty(item.UnitName))
                {
                    unitName = item.UnitName;
                    coefficient = item.Coefficient;
                    offset = item.Offset;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads a single value from the registry, trying each fallback language. It is used for
        /// units missing from the cache, so results can come from a language other than the one
        /// loaded.
        /// </summary>
        private static bool TryGetUnitFromRegistry(
            int unitClass,
            int unitIndex,
            out string unitName,
            out float coefficient,
            out float offset)
        {
            unitName = string.Empty;
            coefficient = 1f;
            offset = 0f;

            foreach (int languageCandidate in GetLanguageFallbackOrder(ModuleDeclare.LangugeID))
            {
                using RegistryKey key = Registry.CurrentUser.OpenSubKey($"Software\\ElvoDex\\TestReady\\Units\\{languageCandidate}\\{unitClass}", false);
                if (key == null)
                {
                    continue;
                }

                if (TryParseUnitValue(key.GetValue(unitIndex.ToString()) as string ?? string.Empty, out unitName, out coefficient, out offset))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Wraps the values in a UnitListItem and stores it in the ModuleDeclare cache and in the
        /// class array matching unitClass.
        /// </summary>
        private static void CacheUnit(int unitClass, int unitIndex, string unitName, float coefficient, float offset)
        {
            var unit = new ModuleDeclare.UnitListItem
            {
                UnitName = unitName,
                UnitIndex = unitIndex,
                Coefficient = coefficient,
                Offset = offset
            };

            ModuleDeclare.CacheUnitItem(unitClass, unit);
            SyncLegacyUnitArray(unitClass, unit);
        }

        /// <summary>
        /// Mirrors a unit into the named array for its class, classes 0 to 35. Units of other
        /// classes live only in the ModuleDeclare cache.
        /// </summary>
        private static void SyncLegacyUnitArray(int unitClass, ModuleDeclare.UnitListItem? item)
        {
            if (item == null)
            {
                return;
            }

            var unit = item.Value;
            switch (unitClass)
            {
                case 0:
                    AssignUnit(ref ModuleDeclare.NonoUnit, unit);
                    break;
                case 1:
                    AssignUnit(ref ModuleDeclare.NumberUnit, unit);
                    break;
                case 2:
                    AssignUnit(ref ModuleDeclare.TimeUnit, unit);
                    break;
                case 3:
                    AssignUnit(ref ModuleDeclare.LengthUnit, unit);
                    break;
                case 4:
                    AssignUnit(ref ModuleDeclare.LengthRateUnit, unit);
                    break;
                case 5:
                    AssignUnit(ref ModuleDeclare.LengthRate2Unit, unit);
                    break;
                case 6:
                    AssignUnit(ref ModuleDeclare.LoadUnit, unit);
                    break;
                case 7:
                    AssignUnit(ref ModuleDeclare.LoadRateUnit, unit);
                    break;
                case 8:
                    AssignUnit(ref ModuleDeclare.StressUnit, unit);
                    break;
                case 9:
                    AssignUnit(ref ModuleDeclare.StressRateUnit, unit);
                    break;
                case 10:
                    AssignUnit(ref ModuleDeclare.StrainUnit, unit);
                    break;
                case 11:
                    AssignUnit(ref ModuleDeclare.StrainRateUnit, unit);
                    break;
                case 12:
                    AssignUnit(ref ModuleDeclare.AngleUnit, unit);
                    break;
                case 13:
                    AssignUnit(ref ModuleDeclare.AngleRateUnit, unit);
                    break;
                case 14:
                    AssignUnit(ref ModuleDeclare.AngleRate2Unit, unit);
                    break;
                case 15:
                    AssignUnit(ref ModuleDeclare.TemperatureUnit, unit);
                    break;
                case 16:
                    AssignUnit(ref ModuleDeclare.TemperatureRateUnit, unit);
                    break;
                case 17:
                    AssignUnit(ref ModuleDeclare.RatioUnit, unit);
                    break;
                case 18:
                    AssignUnit(ref ModuleDeclare.AreaUnit, unit);
                    break;
                case 19:
                    AssignUnit(ref ModuleDeclare.VolmunUnit, unit);
                    break;
                case 20:
                    AssignUnit(ref ModuleDeclare.MassUnit, unit);
                    break;
                case 21:
                    AssignUnit(ref ModuleDeclare.DensityUnit, unit);
                    break;
                case 22:
                    AssignUnit(ref ModuleDeclare.VotageUnit, unit);
                    break;
                case 23:
                    AssignUnit(ref ModuleDeclare.SensitivityUnit, unit);
                    break;
                case 24:
                    AssignUnit(ref ModuleDeclare.CurrentUnit, unit);
                    break;
                case 25:
                    AssignUnit(ref ModuleDeclare.ResistancerUnit, unit);
                    break;
                case 26:
                    AssignUnit(ref ModuleDeclare.FrequenCyUnit, unit);
                    break;
                case 27:
                    AssignUnit(ref ModuleDeclare.PowerRUnit, unit);
                    break;
                case 28:
                    AssignUnit(ref ModuleDeclare.EnergyUnit, unit);
                    break;
                case 29:
                    AssignUnit(ref ModuleDeclare.TorqueUnit, unit);
                    break;
                case 30:
                    AssignUnit(ref ModuleDeclare.SideStressUnit, unit);
                    break;
                case 31:
                    AssignUnit(ref ModuleDeclare.SideStressRateUnit, unit);
                    break;
                case 32:
                    AssignUnit(ref ModuleDeclare.LinerDensityLinerUnit, unit);
                    break;
                case 33:
                    AssignUnit(ref ModuleDeclare.LinerstressUnit, unit);
                    break;
                case 34:
                    AssignUnit(ref ModuleDeclare.LinerstressRateUnit, unit);
                    break;
                case 35:
                    AssignUnit(ref ModuleDeclare.InertiaPolarUnit, unit);
                    break;
            }
        }

        /// <summary>
        /// Grows the target so that UnitIndex fits. Array.Resize allocates a new array when target
        /// is null. For example, index 3 on a 2-element array resizes it to 4.
        /// </summary>
        private static void AssignUnit(ref ModuleDeclare.UnitListItem[] target, ModuleDeclare.UnitListItem? item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            var unit = item.Value;
            int index = unit.UnitIndex;
            if (target == null || target.Length <= index)
            {
                Array.Resize(ref target, index + 1);
            }

            target[index] = unit;
        }

        /// <summary>
        /// Splits on commas and uses the first three parts, ignoring any others. "abc,2.5,0.1"
        /// gives name "abc", coefficient 2.5 and offset 0.1. A number that won't parse becomes 0
        /// without failing the parse.
        /// </summary>
        private static bool TryParseUnitValue(string? rawValue, out string unitName, out float coefficient, out float offset)
        {
            unitName = string.Empty;
            coefficient = 1f;
            offset = 0f;

            if (string.IsNullOrWhiteSpace(rawValue))
            {
                return false;
            }

            string[] parts = rawValue.Split(',');
            if (parts.Length < 3)
            {
                return false;
            }

            unitName = parts[0];
            coefficient = ParseFloat(parts[1]);
            offset = ParseFloat(parts[2]);
            return true;
        }

        /// <summary>
        /// Shows the open error in the current language. Unlisted languages get a generic English
        /// message that includes the stage number.
        /// </summary>
        private static void ShowOpenDataError(Exception ex, int errNumber)
        {
            string message = ModuleDeclare.LangugeID switch
            {
                ZH_HANS => $"打开采样数据或模板数据错误！错误号={ex.Message},ErrNumber={errNumber}",
                EN_US => $"Error opening sample data or template data! Error number={ex.Message}, ErrNumber={errNumber}",
                RU_RU => $"Откройте выборочные данные или шаблоны для ошибки данных! ошибка {ex.Message}, ErrNumber={errNumber}",
                _ => $"OpenDataAndTemplate error: {ex.Message}, ErrNumber={errNumber}"
            };

            MessageBox.Show(message, "OpenDataAndTemplate", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private static void ShowUnitError(string operationName, Exception ex)
        {
            string message = ModuleDeclare.LangugeID switch
            {
                ZH_HANS => $"读取单位数据错误！错误号={operationName}Err:{ex.Message}",
                EN_US => $"Reading unit data error! Wrong number={operationName}Err:{ex.Message}",
                RU_RU => $"Ошибка единицы данных! Неправильный номер.={operationName}Err:{ex.Message}",
                _ => $"{operationName} error: {ex.Message}"
            };

            MessageBox.Show(message, operationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Reads a public instance "Items" property by reflection and returns it when it is an
        /// IList. Otherwise, and for null, it returns null.
        /// </summary>
        private static IList? GetItemsCollection(object? comboObject)
        {
            if (comboObject == null)
            {
                return null;
            }

            if (comboObject.GetType().GetProperty("Items", BindingFlags.Public | BindingFlags.Instance)?.GetValue(comboObject) is IList items)
            {
                return items;
            }

            return null;
        }

        private static void ClearItems(IList? items)
        {
            if (items == null)
            {
                return;
            }

            // A public parameterless Clear found by reflection is preferred over the IList one.
            // IList.Clear is used only when no such method exists.
            var clearMethod = items.GetType().GetMethod("Clear", BindingFlags.Public | BindingFlags.Instance);
            if (clearMethod != null && clearMethod.GetParameters().Length == 0)
            {
                clearMethod.Invoke(items, Array.Empty<object>());
                return;
            }

            items.Clear();
        }

        private static void AddComboItem(IList? items, string text)
        {
            if (items == null || string.IsNullOrEmpty(text))
            {
                return;
            }

            // Prefers the collection's own one-argument Add. When its parameter type isn't string
            // or object, an instance of that type is built, its Label set to the text, and that
            // instance added. Any failure in that step falls back to adding the plain string.
            var addMethod = items.GetType().GetMethod("Add", BindingFlags.Public | BindingFlags.Instance);
            if (addMethod == null)
            {
                items.Add(text);
                return;
            }

            ParameterInfo[] parameters = addMethod.GetParameters();
            if (parameters.Length != 1)
            {
                items.Add(text);
                return;
            }

            Type? parameterType = parameters[0].ParameterType;
            if (parameterType == typeof(string) || parameterType == typeof(object))
            {
                addMethod.Invoke(items, new object[] { text });
                return;
            }

            try
            {
                // Activator.CreateInstance needs a public parameterless constructor. Types without
                // one throw, and the empty catch below sends the text to IList.Add instead.
                object? item = Activator.CreateInstance(parameterType);
                if (item != null)
                {
                    var labelProperty = parameterType.GetProperty("Label", BindingFlags.Instance | BindingFlags.Public);
                    if (labelProperty != null && labelProperty.CanWrite)
                    {
                        labelProperty.SetValue(item, text);
                    }

                    addMethod.Invoke(items, new object[] { item });
                    return;
                }
            }
            catch
            {
            }

            items.Add(text);
        }

        /// <summary>
        /// Parses with the invariant culture, so "1.5" works in every locale. Null or invalid text
        /// gives 0.
        /// </summary>
        private static float ParseFloat(string? value)
        {
            if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
            {
                return result;
            }

            return 0f;
        }

        /// <summary>
        /// Yields the normalized language first, then the remaining supported ids in
        /// SupportedLanguageIds order, each once. For example, 8 gives 8, 0, 1, 7, and an
        /// unsupported 5 gives 0, 1, 8, 7.
        /// </summary>
        private static IEnumerable<int> GetLanguageFallbackOrder(int languageId)
        {
            HashSet<int> seen = new HashSet<int>();
            int normalized = NormalizeLanguageId(languageId);
            if (seen.Add(normalized))
            {
                yield return normalized;
            }

            foreach (int supported in SupportedLanguageIds)
            {
                if (seen.Add(supported))
                {
                    yield return supported;
                }
            }
        }

        /// <summary>
        /// Builds a NUL-terminated UTF-8 copy of the text in unmanaged memory. The caller owns the
        /// pointer and must pass it to Marshal.FreeHGlobal. A null text gives a buffer holding only
        /// the terminator.
        /// </summary>
        private static IntPtr CreateUtf8Pointer(string text)
        {
            byte[] inBytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            byte[] ansiBuffer = new byte[inBytes.Length + 1];
            Array.Copy(inBytes, ansiBuffer, inBytes.Length);

            IntPtr ptr = Marshal.AllocHGlobal(ansiBuffer.Length);
            Marshal.Copy(ansiBuffer, 0, ptr, ansiBuffer.Length);
            return ptr;
        }

        /// <summary>
        /// Values of 0 or less, which include unreadable ones, give an empty string. Other values
        /// become seconds past the epoch, shifted forward by a fixed 8 hours, e.g. 0 plus 3600
        /// seconds gives "1970-01-01 09:00:00".
        /// </summary>
        private static string ConvertUnixTime(long seconds)
        {
            if (seconds <= 0)
            {
                return string.Empty;
            }

            DateTime utc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return utc.AddSeconds(seconds).AddHours(8).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the column as UTF-16 text and parses it as a whole number. Empty text, decimals
        /// such as "1.5" and out-of-range values all give 0.
        /// </summary>
        private static int ReadInt(long recordHandle, int columnIndex)
        {
            if (!int.TryParse(ReadString(recordHandle, columnIndex), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
            {
                return 0;
            }

            return value;
        }

        private static long ReadInt64(long recordHandle, int columnIndex)
        {
            if (!long.TryParse(ReadString(recordHandle, columnIndex), NumberStyles.Integer, CultureInfo.InvariantCulture, out long value))
            {
                return 0L;
            }

            return value;
        }

        /// <summary>
        /// Reads a column as UTF-16 text. A zero pointer from the native call gives an empty string
        /// rather than null.
        /// </summary>
        private static string ReadString(long recordHandle, int columnIndex)
        {
            IntPtr ptr = SqliteDbHelper.sdb_column_text16(recordHandle, columnIndex);
            return ptr != IntPtr.Zero ? Marshal.PtrToStringUni(ptr) ?? string.Empty : string.Empty;
        }

        /// <summary>
        /// Reads the column as raw bytes and decodes them through PtrToMultiEncodingString. It is
        /// used when the UTF-16 read looks garbled.
        /// </summary>
        private static string ReadAnsiString(long recordHandle, int columnIndex)
        {
            IntPtr ptr = SqliteDbHelper.sdb_column_text(recordHandle, columnIndex);
            return ptr != IntPtr.Zero ? PtrToMultiEncodingString(ptr) : string.Empty;
        }

        /// <summary>
        /// Returns languageId when it is in SupportedLanguageIds, and ZH_HANS for anything else.
        /// </summary>
        private static int NormalizeLanguageId(int languageId)
        {
            foreach (int supported in SupportedLanguageIds)
            {
                if (supported == languageId)
                {
                    return supported;
                }
            }

            return ZH_HANS;
        }

        public static int NormalizeLanguageIdExternal(int languageId) => NormalizeLanguageId(languageId);

        public static IEnumerable<int> GetLanguageFallbackOrderExternal(int languageId)
        {
            foreach (int languageCandidate in GetLanguageFallbackOrder(languageId))
            {
                yield return languageCandidate;
            }
        }

        /// <summary>
        /// 将采样数据库中受编码问题影响的显示文本恢复为可读字符串。
        /// </summary>
        public static string ResolveDisplayName(string rawText)
        {
            // Text that already contains CJK ideographs is returned trimmed. Otherwise a GB2312
            // reinterpretation replaces it when that produces ideographs, or when the original
            // looks garbled. All other text comes back trimmed.
            if (string.IsNullOrWhiteSpace(rawText))
            {
                return string.Empty;
            }

            string original = rawText.Trim();
            if (ContainsCjk(original))
            {
                return original;
            }

            string candidate = ReinterpretAnsiString(original);
            if (!string.IsNullOrWhiteSpace(candidate))
            {
                string normalizedCandidate = candidate.Trim();
                if (!string.Equals(normalizedCandidate, original, StringComparison.Ordinal) && ContainsCjk(normalizedCandidate))
                {
                    return normalizedCandidate;
                }
            }

            if (LooksLikeGarbledText(original))
            {
                return string.IsNullOrWhiteSpace(candidate) ? original : candidate.Trim();
            }

            return original;
        }

        /// <summary>
        /// ISO-8859-1 turns each char up to U+00FF into one byte. Those bytes are then decoded as
        /// GB2312, which rebuilds text whose bytes were first decoded one per char. Chars above
        /// U+00FF come out as '?' in this step.
        /// </summary>
        private static string ReinterpretAnsiString(string garbled)
        {
            try
            {
                byte[] lossless = Encoding.GetEncoding("ISO-8859-1").GetBytes(garbled);
                return Encoding.GetEncoding("GB2312").GetString(lossless);
            }
            catch
            {
                try
                {
                    byte[] fallback = Encoding.Default.GetBytes(garbled);
                    return Encoding.GetEncoding("GB2312").GetString(fallback);
                }
                catch
                {
                    return garbled;
                }
            }
        }

        /// <summary>
        /// Empty text counts as garbled. Otherwise the text is garbled when replacement chars reach
        /// a quarter of its length, with at least one needed, e.g. 2 in an 8-char string. Any
        /// control char other than CR, LF or tab also makes it garbled.
        /// </summary>
        private static bool LooksLikeGarbledText(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }

            int replacementCount = value.Count(ch => ch == '\uFFFD');
            if (replacementCount >= Math.Max(1, value.Length / 4))
            {
                return true;
            }

            foreach (char ch in value)
            {
                if (char.IsControl(ch) && ch != '\r' && ch != '\n' && ch != '\t')
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks the CJK Unified Ideographs block and Extension A only. Kana, Hangul and
        /// full-width punctuation don't count.
        /// </summary>
        private static bool ContainsCjk(string value)
        {
            foreach (char ch in value)
            {
                if ((ch >= '\u4E00' && ch <= '\u9FFF') || (ch >= '\u3400' && ch <= '\u4DBF'))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Copies bytes up to the first zero byte, then decodes them as strict UTF-8, which throws
        /// on invalid sequences. On that exception it tries GB2312, and then the default encoding
        /// if GB2312 fails.
        /// </summary>
        private static string PtrToMultiEncodingString(IntPtr pointer)
        {
            if (pointer == IntPtr.Zero)
            {
                return string.Empty;
            }

            int length = 0;
            while (Marshal.ReadByte(pointer, length) != 0)
            {
                length++;
            }

            if (length == 0)
            {
                return string.Empty;
            }

            byte[] bytes = new byte[length];
            Marshal.Copy(pointer, bytes, 0, length);

            try
            {
                return new UTF8Encoding(false, true).GetString(bytes);
            }
            catch (DecoderFallbackException)
            {
                try
                {
                    return Encoding.GetEncoding("GB2312").GetString(bytes);
                }
                catch
                {
                    return Encoding.Default.GetString(bytes);
                }
            }
        }

        /// <summary>
        /// 将数据库原始值换算为报表展示值。
        /// </summary>
        public static double ConvertReportValue(
            double rawValue,
            int unitClass,
            string unitName,
            float unitOffset,
            float unitCoefficient,
            int modifyType,
            int modifyRule,
            bool formatFlag,
            int formatValue)
        {
            // Formula: (rawValue + unitOffset) / coefficient. For example, raw 2500 with offset 0
            // and coefficient 1000 gives 2.5. A coefficient of zero, or close enough to it, leaves
            // the raw value unchanged, offset included.
            double coefficient = ResolveUnitCoefficient(unitClass, unitName, unitCoefficient);
            double converted = Math.Abs(coefficient) > double.Epsilon
                ? (rawValue + unitOffset) / coefficient
                : rawValue;

            return ApplyModifyAndFormat(converted, modifyType, modifyRule, formatFlag, formatValue);
        }

        /// <summary>
        /// A non-zero coefficient passed in is used as it is. Otherwise the unit name is looked up
        /// in its class, and a missing, zero or unparsable result gives 1.
        /// </summary>
        private static double ResolveUnitCoefficient(int unitClass, string unitName, double fallbackCoefficient)
        {
            if (Math.Abs(fallbackCoefficient) > double.Epsilon)
            {
                return fallbackCoefficient;
            }

            if (unitClass <= 0 || string.IsNullOrWhiteSpace(unitName))
            {
                return 1d;
            }

            string coefficientText = GetCoeffi(unitClass, unitName);
            if (double.TryParse(coefficientText, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsedCoefficient)
                && Math.Abs(parsedCoefficient) > double.Epsilon)
            {
                return parsedCoefficient;
            }

            return 1d;
        }

        /// <summary>
        /// ModifyType 10 rounds half to even and 20 rounds half away from zero, both to the step
        /// set by modifyRule. Any other type falls back to decimal-place rounding when formatFlag
        /// is set.
        /// </summary>
        private static double ApplyModifyAndFormat(double value, int modifyType, int modifyRule, bool formatFlag, int formatValue)
        {
            if (modifyRule == MODIFY_TYPE_NONE)
            {
                // A zero rule becomes rule 40, a step of 0.01. This is why the 0 case in
                // ResolveModifyFactor is not reached from here.
                modifyRule = 40;
            }

            return modifyType switch
            {
                10 => RoundByRule(value, modifyRule, MidpointRounding.ToEven),
                20 => RoundByRule(value, modifyRule, MidpointRounding.AwayFromZero),
                _ => ApplyFormatFallback(value, formatFlag, formatValue)
            };
        }

        private static double ApplyFormatFallback(double value, bool formatFlag, int formatValue)
        {
            if (!formatFlag || formatValue < 0)
            {
                return value;
            }

            // Rounds to formatValue decimal places. Math.Round throws when digits exceed 15, so
            // larger format values raise ArgumentOutOfRangeException.
            return Round45(value, formatValue);
        }

        /// <summary>
        /// 四舍五入扩展方法。
        /// </summary>
        public static double Round45(double value, int digits)
        {
            // Negative digits are raised to 0, so a value of -2 rounds to a whole number.
            // Midpoints round away from zero, e.g. 2.5 gives 3 and -2.5 gives -3.
            digits = Math.Max(0, digits);
            return Math.Round(value, digits, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Rounds to a multiple of the step. For example, 2.3 with step 0.5 gives 4.6, which rounds
        /// to 5, and 5 times 0.5 gives 2.5. A step of zero or less, from an unknown rule, returns
        /// the value unchanged.
        /// </summary>
        private static double RoundByRule(double value, int modifyRule, MidpointRounding mode)
        {
            decimal factor = ResolveModifyFactor(modifyRule);
            if (factor <= 0m)
            {
                return value;
            }

            // The math is done in decimal, so steps like 0.01 are exact. Casting NaN, infinity or
            // a value outside the decimal range to decimal throws OverflowException.
            decimal normalized = (decimal)value / factor;
            decimal rounded = Math.Round(normalized, 0, mode) * factor;
            return (double)rounded;
        }

        /// <summary>
        /// Maps a rule code to its rounding step. 10 to 120 give steps from 0.1 down to 0.0005, and
        /// 1010 to 1120 give steps from 1 up to 5000. 0 maps to 0 and any other code to -1, and
        /// RoundByRule leaves the value unrounded for both.
        /// </summary>
        private static decimal ResolveModifyFactor(int modifyRule)
        {
            return modifyRule switch
            {
                10 => 0.1m,
                20 => 0.2m,
                30 => 0.5m,
                40 => 0.01m,
                50 => 0.02m,
                60 => 0.05m,
                70 => 0.001m,
                80 => 0.002m,
                90 => 0.005m,
                100 => 0.0001m,
                110 => 0.0002m,
                120 => 0.0005m,
                1010 => 1m,
                1020 => 2m,
                1030 => 5m,
                1040 => 10m,
                1050 => 20m,
                1060 => 50m,
                1070 => 100m,
                1080 => 200m,
                1090 => 500m,
                1100 => 1000m,
                1110 => 2000m,
                1120 => 5000m,
                0 => 0m,
                _ => -1m
            };
        }
    }
}
