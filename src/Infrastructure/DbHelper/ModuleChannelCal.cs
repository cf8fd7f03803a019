/*
 * Evaluates channels from formulas stored in a SQLite file's ChannelList table, either one sample
 * at a time or over a whole curve. A channel id is resolved in one of three ways: read straight
 * from a sample field, taken as the time rate of another channel, or computed from a formula. A
 * formula is a function id plus cells naming constants, data channels, user parameters or
 * calculation parameters. Formulas are read through a cache keyed by file, channel and axis. The
 * single-point path passes the active formula through the static per-axis cell lists, swapping and
 * restoring them around each nested channel. Strain functions share SwitchExten and SwitchPos,
 * captured one frame before the switch point, so frames must run in order after ResetSwitchState.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using Support = CallaRio.Infrastructure.DbHelper;

namespace CallaRio.Infrastructure.DbHelper
{
    public static class ModuleChannelCal
    {
        // 通道计算常量
        public const int ChannelFuncBase = 0x00400000;          // 4194304
        /// <summary>
        /// These are the function ids that CalCunstomChannelValueRecursive switches on and that the
        /// batch path passes on as funcId. MinInner and MaxInner share the Min and Max cases. Any
        /// id without a case there yields 0.
        /// </summary>
        public const int ChannelFuncMinInner = 0x0040000A;      // 4194314
        public const int ChannelFuncMaxInner = 0x00400014;      // 4194324
        public const int ChannelFuncMin = 0x0040001C;           // 4194332
        public const int ChannelFuncMax = 0x0040001D;           // 4194333
        public const int ChannelFuncSum = 0x0040001E;           // 4194334
        public const int ChannelFuncSubstract = 0x00400028;     // 4194344
        public const int ChannelFuncSubstractAbs = 0x0040002A;  // 4194346
        public const int ChannelFuncMultiple = 0x0040002C;      // 4194348
        public const int ChannelFuncDivision = 0x00400030;      // 4194352
        public const int ChannelFuncAvg = 0x00400032;           // 4194354
        public const int ChannelFuncPlusMul = 0x0040003C;       // 4194364
        public const int ChannelFuncMinusMul = 0x00400046;      // 4194374
        public const int ChannelFuncPlusDiv = 0x00400050;       // 4194384
        public const int ChannelFuncMinusDiv = 0x0040005A;      // 4194394
        public const int ChannelFuncDeform = 0x004000C8;        // 4194504
        /// <summary>
        /// Strain, CombinedDeform and CombinedStrain are the functions whose single-point
        /// evaluation reads and writes the shared switch state. In the batch path, Strain and
        /// CombinedDeform also have their parameter arrays filled from the standard's parameter
        /// ids.
        /// </summary>
        public const int ChannelFuncStrain = 0x004000D2;        // 4194514
        public const int ChannelFuncCombinedDeform = 0x004000DC; // 4194524
        public const int ChannelFuncCombinedStrain = 0x004000E6; // 4194534
        public const int ChannelFuncStress = 0x004000F0;        // 4194544
        public const int ChannelFuncAbsolutePosi = 0x004000FA;  // 4194554

        //X_2d 运算类型
        public const int ChannelFuncXab = 0x004003E8;              //  id = a * b + c，其中a为第一个通道值，b为第二个通道值，c为第三个通道值
        public const int ChannelFuncXab1 = 0x004003F2;              //  id1 = a / b + c，其中a为第一个通道值，b为第二个通道值，c为第三个通道值

        /// <summary>
        /// One entry of a channel formula. ParamId selects the source kind: 10 constant, 20 data
        /// channel, 30 user parameter, 40 calculation or result parameter. Value is the constant or
        /// the id to look up. jisuanValue is set only for constant records of four or more fields,
        /// and then it replaces the lookup.
        /// </summary>
        public struct ChannelCell
        {
            /// <summary>
            /// Compared with 10, 20, 30 and 40 in GetParamValueRecursive, CalculateChannelBatch and
            /// CalculateChannelFormula. A cell of any other kind counts as 0 in the single-point
            /// path and is skipped when the batch path sorts cells.
            /// </summary>
            public int ParamId;
            /// <summary>
            /// Parsed as an int, so a fractional or non-numeric second field leaves it 0.
            /// </summary>
            public int Value;
            /// <summary>
            /// UnitClass and UnitIndex stay 0 unless the record has four or more fields.
            /// </summary>
            public int UnitClass;
            public int UnitIndex;
            public double? jisuanValue;
        }

        /// <summary>
        /// Holds the formula cells of the channel currently being evaluated, on the X axis (type 0)
        /// or the Y axis (type 1). GetChannelValuesRecursive reads these properties instead of
        /// taking the cells as a parameter. Callers therefore install a list before evaluating and
        /// put the previous one back afterwards.
        /// </summary>
        public static List<ChannelCell> ChannelCellListParamX { get; private set; }
        public static List<ChannelCell> ChannelCellListParamY { get; private set; }
        public static List<double> ChannelCellListX { get; private set; }
        public static List<double> ChannelCellListY { get; private set; }
        public static string FileName { get; private set; }

        // 通道缓存
        private static readonly Dictionary<string, Tuple<int, List<ChannelCell>>> ChannelCache = new Dictionary<string, Tuple<int, List<ChannelCell>>>();
        // Composite source channels currently being computed by CalculateChannelBatch.
        private static readonly HashSet<int> BatchChannelsInProgress = new HashSet<int>();
        /// <summary>
        /// SwitchExten and SwitchPos hold the extension and position captured at the frame before
        /// the switch point. Frames at or after the switch point rebuild deformation from them.
        /// They persist across calls until ResetSwitchState or ClearChannelCache clears them.
        /// </summary>
        public static float SwitchExten { get; private set; }
        public static float SwitchPos { get; private set; }

        /// <summary>
        /// Reads FuncId and ChannelCellList from the sample row (IsSample=1) of channelId. Every
        /// matching row is visited, so with several rows the last row's list wins. Its FuncId wins
        /// only if it parses; an unparseable FuncId keeps the earlier value, or 0. Returns true
        /// when at least one row was read, even if its list is empty.
        /// </summary>
        public static bool GetFunctionIDAndChannelList(string fileName, int channelId, out int functionId, out string channelList)
        {
            functionId = 0;
            channelList = string.Empty;

            bool found = false;
            IntPtr fileNamePtr = IntPtr.Zero;
            long dbHandle = 0;
            long queryHandle = 0;

            try
            {
                // The native open takes a pointer to NUL-terminated UTF-8 bytes. The name is
                // therefore copied into unmanaged memory with one extra zero byte, and a null name
                // becomes a lone terminator.
                byte[] utf8Bytes = Encoding.UTF8.GetBytes(fileName ?? string.Empty);
                byte[] terminatedBytes = new byte[utf8Bytes.Length + 1];
                Array.Copy(utf8Bytes, terminatedBytes, utf8Bytes.Length);
                fileNamePtr = Marshal.AllocHGlobal(terminatedBytes.Length);
                Marshal.Copy(terminatedBytes, 0, fileNamePtr, terminatedBytes.Length);

                // Returning from inside the try still runs the finally block, so the path buffer
                // is freed on every exit.
                if (SqliteDbHelper.sdb_open_db(fileNamePtr, out dbHandle) != SqliteDbHelper.SDB_OK)
                {
                    return false;
                }

                string sql = $"SELECT FuncId, ChannelCellList FROM ChannelList where IsSample=1 and channelid={channelId}";
                if (SqliteDbHelper.sdb_open_query(dbHandle, sql, out queryHandle) != SqliteDbHelper.SDB_OK)
                {
                    return false;
                }

                while (SqliteDbHelper.sdb_move_next(queryHandle) == SqliteDbHelper.SDB_ROW)
                {
                    // Both columns are fetched as UTF-16 text, so FuncId is parsed from its text
                    // form with the invariant culture.
                    IntPtr funcIdPtr = SqliteDbHelper.sdb_column_text16(queryHandle, 0);
                    IntPtr channelListPtr = SqliteDbHelper.sdb_column_text16(queryHandle, 1);

                    int parsedFunctionId;
                    if (int.TryParse(Marshal.PtrToStringUni(funcIdPtr), NumberStyles.Integer, CultureInfo.InvariantCulture, out parsedFunctionId))
                    {
                        functionId = parsedFunctionId;
                    }

                    channelList = Marshal.PtrToStringUni(channelListPtr) ?? string.Empty;
                    found = true;
                }

                return found;
            }
            finally
            {
                // Resources are released in reverse order of acquisition: query, then database,
                // then the path buffer. A zero handle means that step never succeeded, so it is
                // not closed.
                if (queryHandle != 0)
                {
                    SqliteDbHelper.sdb_close_query(queryHandle);
                }

                if (dbHandle != 0)
                {
                    SqliteDbHelper.sdb_close_db(dbHandle);
                }

                if (fileNamePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(fileNamePtr);
                }
            }
        }


        /// <summary>
        /// Splits the stored list into cells. Example: "20,4097|10,2" gives a data-channel cell for
        /// 4097 and a constant cell 2, and returns true. A single record without a comma, or
        /// records that all fail to parse, yield no cells and false. functionId is still set from
        /// the row in that case.
        /// </summary>
        public static bool ReadChannelList(int channelId, string fileName, int type, out int functionId, out List<ChannelCell> channelCells)
        {
            channelCells = new List<ChannelCell>();
            functionId = 0;

            string channelList;
            if (!GetFunctionIDAndChannelList(fileName, channelId, out functionId, out channelList))
            {
                return false;
            }

            // A row with an empty ChannelCellList still returns false, so callers drop the FuncId
            // read for it: ReadChannelListWithCache resets it to 0.
            if (string.IsNullOrEmpty(channelList))
            {
                // 对于复合计算通道，channelList可能为空
                // 这是正常的，因为FuncId指定了计算方式
                return false;
            }

            // 支持 | 分隔的多条记录
            if (channelList.IndexOf('|') >= 0)
            {
                // Blank or one-field pieces, such as the empty piece after a trailing '|', are
                // dropped by ParseChannelRecord without stopping the loop.
                string[] splitRecords = channelList.Split('|');
                foreach (string record in splitRecords)
                {
                    var cell = ParseChannelRecord(record);
                    if (cell.HasValue)
                    {
                        channelCells.Add(cell.Value);
                    }
                }
            }
            // 单条逗号分割的记录：ParamId,Value[,UnitClass,UnitIndex]
            else if (channelList.IndexOf(',') >= 0)
            {
                var cell = ParseChannelRecord(channelList);
                if (cell.HasValue)
                {
                    channelCells.Add(cell.Value);
                }
            }

            return channelCells.Count > 0;
        }

        /// <summary>
        /// Computes one channel's value for one sample, where dot is the frame index. type 1
        /// selects the Y-axis cell list and any other value selects X. Physical channels are read
        /// straight from the sample. Other ids need a formula with a positive function id and at
        /// least one cell; without one, only the two special strain ids have a fallback. Returns
        /// false with value 0 for a bad id or file name, a missing formula, or a NaN or infinite
        /// result. A circular formula throws InvalidOperationException, which reaches the caller.
        /// </summary>
        public static bool TryComputeChannelValue(int channelId, string fileName, int type, PublicStructure.CurveInnerData sampleData, int dot, double gaugeLength, double parallelLength, double area, int switchPoint, out double value, float coefficient = 1f)
        {
            value = 0;
            if (channelId <= 0)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(fileName))
            {
                return false;
            }

            int axisType = (type == 1) ? 1 : 0;
            if (IsPhysicalChannel(channelId))
            {
                value = GetDataChannelValue(fileName, channelId, sampleData, coefficient, gaugeLength, parallelLength, area, dot, switchPoint);
                return true;
            }

            int functionId;
            List<ChannelCell> channelCells;
            // A channel whose cell list is present but whose FuncId is 0 or less lands here too,
            // along with any channel whose read failed.
            if (!ReadChannelListWithCache(fileName, channelId, axisType, out functionId, out channelCells) || functionId <= 0 || channelCells == null || channelCells.Count == 0)
            {
                // Special strain fallback divides the deformation of the mapped physical channel
                // by gauge length, or by parallel length for a position mapping. Example:
                // deformation 0.5 with gauge length 50 gives 0.01. TryGetSpecialStrainComponents
                // also updates the switch state for this frame.
                if (IsSpecialStrainChannel(channelId))
                {
                    double deformationValue;
                    double divisor;
                    if (!TryGetSpecialStrainComponents(fileName, sampleData, gaugeLength, parallelLength, area, dot, switchPoint, out deformationValue, out divisor))
                    {
                        return false;
                    }

                    value = deformationValue / divisor;
                    return true;
                }

                return false;
            }

            // The evaluator reads its cells from the static per-axis list, so the formula is
            // installed there. The previous list is restored in finally, which keeps an outer
            // evaluation intact even when this one throws.
            var previousParams = axisType == 0 ? ChannelCellListParamX : ChannelCellListParamY;
            if (axisType == 0)
            {
                ChannelCellListParamX = channelCells;
            }
            else
            {
                ChannelCellListParamY = channelCells;
            }

            try
            {
                // Passing null starts a new cycle-detection chain for this top-level evaluation.
                value = CalCunstomChannelValueRecursive(fileName, functionId, sampleData, coefficient, axisType, gaugeLength, parallelLength, area, dot, switchPoint, null);
                // A NaN or infinite result, for example from an overflowing product, is reported
                // as failure with value 0.
                if (double.IsNaN(value) || double.IsInfinity(value))
                {
                    value = 0;
                    return false;
                }

                return true;
            }
            finally
            {
                if (axisType == 0)
                {
                    ChannelCellListParamX = previousParams;
                }
                else
                {
                    ChannelCellListParamY = previousParams;
                }
            }
        }

        /// <summary>
        /// Clears the captured switch values; CalculateChannelBatch calls this on entry. Without
        /// it, a pass that reaches switched frames without first evaluating the capture frame uses
        /// the previous pass's values.
        /// </summary>
        public static void ResetSwitchState()
        {
            SwitchExten = 0;
            SwitchPos = 0;
        }

        /// <summary>
        /// CD_STRAIN and CD_STRAIN_H are the ids that get a built-in computation when no usable
        /// formula is stored.
        /// </summary>
        public static bool IsSpecialStrainChannel(int channelId)
        {
            return channelId == Support.ModuleDeclare.CD_STRAIN || channelId == Support.ModuleDeclare.CD_STRAIN_H;
        }

        /// <summary>
        /// Gives deformation after the switch point: the captured extension plus the position
        /// change since capture, scaled by gauge over parallel length. Example: SwitchExten 0.5,
        /// SwitchPos 2.0, position 3.0, gauge 50 and parallel 100 give 0.5 + 1.0 × 0.5 = 1.0. If
        /// either length is 0 or less, the captured extension is returned unchanged.
        /// </summary>
        private static double BuildSwitchedDeformation(double currentPosition, double gaugeLength, double parallelLength)
        {
            if (gaugeLength > 0 && parallelLength > 0)
            {
                return SwitchExten + (currentPosition - SwitchPos) * (gaugeLength / parallelLength);
            }

            return SwitchExten;
        }

        /// <summary>
        /// Splits special strain into a deformation and a divisor for one frame. The physical
        /// channel is the first data-channel cell of CD_DEFORM's formula. When it is CD_POSI, that
        /// channel is divided by parallel length on every frame and the switch point is ignored.
        /// Otherwise the divisor is gauge length. Returns false when no physical channel is mapped
        /// or the chosen divisor is 0 or less.
        /// </summary>
        public static bool TryGetSpecialStrainComponents(string fileName, PublicStructure.CurveInnerData sampleData, double gaugeLength, double parallelLength, double area, int dot, int switchPoint, out double deformationValue, out double divisor)
        {
            deformationValue = 0;
            divisor = 0;

            int physicalChannel = Get65536PhysicalChannel(fileName);
            if (physicalChannel == 0)
            {
                return false;
            }

            bool usesParallelLength = physicalChannel == Support.ModuleDeclare.CD_POSI;

            // 转换点通过 SwitchExten / SwitchPos 保存：到达转换点前一帧时写入，
            // 之后的点使用这次缓存的值。
            if (!usesParallelLength && switchPoint > 0 && dot == switchPoint - 1)
            {
                // The capture uses the extensometer and position fields directly, whichever
                // physical channel is mapped. Example: with switchPoint 100, the capture happens
                // at dot 99 and dots 100 onward are switched.
                SwitchExten = sampleData.fExtensometerValue;
                SwitchPos = sampleData.fPositionValue;
            }

            // Switched frames rely on a capture made by an earlier call. If dot switchPoint − 1
            // was not evaluated in this pass, the values left by ResetSwitchState (0) or by an
            // earlier pass are used.
            if (!usesParallelLength && switchPoint > 0 && dot >= switchPoint)
            {
                deformationValue = BuildSwitchedDeformation(sampleData.fPositionValue, gaugeLength, parallelLength);
                divisor = gaugeLength;
                return divisor > 0;
            }

            // Before the switch point, or with no switch point, the mapped channel is read raw
            // with coefficient 1.
            deformationValue = GetDataChannelValue(fileName, physicalChannel, sampleData, 1.0f, gaugeLength, parallelLength, area, dot, switchPoint);
            divisor = usesParallelLength ? parallelLength : gaugeLength;
            return divisor > 0;
        }

        /// <summary>
        /// Applies functionId to the values of the active per-axis cell list (type 0 for X,
        /// otherwise Y), so the caller must install that list first. visitedChannels carries the
        /// chain of composite channels being expanded, and null starts a new chain. The result is 0
        /// when there are no values, for unknown function ids, and for the three-value functions
        /// when given fewer values or a near-zero divisor. The strain cases also read and write the
        /// shared switch state.
        /// </summary>
        public static double CalCunstomChannelValueRecursive(string fileName, int functionId, PublicStructure.CurveInnerData sampleData, float coefficient, int type, double gaugeLength, double parallelLength, double area, int dot, int switchPoint, HashSet<int> visitedChannels = null)
        {
            if (visitedChannels == null)
            {
                visitedChannels = new HashSet<int>();
            }

            try
            {
                // 获取通道值列表
                var channelValues = GetChannelValuesRecursive(fileName, sampleData, type, coefficient, gaugeLength, parallelLength, area, dot, switchPoint, visitedChannels);
                // Null means the active list was empty or unset.
                if (channelValues == null || channelValues.Count == 0)
                {
                    return 0;
                }

                // 根据功能ID执行相应的计算
                switch (functionId)
                {
                    case ChannelFuncMinInner:
                    case ChannelFuncMin:
                        {
                            // Min and Max start from the first value, so a single value is
                            // returned unchanged.
                            double minVal = channelValues[0];
                            for (int i = 1; i < channelValues.Count; i++)
                            {
                                if (channelValues[i] < minVal)
                                    minVal = channelValues[i];
                            }
                            return minVal;
                        }

                    case ChannelFuncMaxInner:
                    case ChannelFuncMax:
                        {
                            double maxVal = channelValues[0];
                            for (int i = 1; i < channelValues.Count; i++)
                            {
                                if (channelValues[i] > maxVal)
                                    maxVal = channelValues[i];
                            }
                            return maxVal;
                        }

                    case ChannelFuncXab: //  运算类型 ChannelFuncXab值为0x004003E8;
                                         //  id = a*b+c  a为第一个通道值，b为第二个通道值，c为第三个通道值
                        if (channelValues.Count >= 3)
                        {
                            return channelValues[0] * channelValues[1] + channelValues[2];
                        }
                        break;

                    case ChannelFuncXab1: //  运算类型 ChannelFuncXab1值为 0x004003F2;
                                          //  id = a/b+c  a为第一个通道值，b为第二个通道值，c为第三个通道值
                        if (channelValues.Count >= 3 && Math.Abs(channelValues[1]) > double.Epsilon)
                        {
                            return channelValues[0] / channelValues[1] + channelValues[2];
                        }
                        break;

                    case ChannelFuncSum:
                        {
                            double sum = 0;
                            for (int i = 0; i < channelValues.Count; i++)
                            {
                                sum += channelValues[i];
                            }
                            return sum;
                        }

                    // Subtracts every later value from the first. Example: [10, 3, 2] gives 5.
                    // ChannelFuncSubstractAbs returns the absolute value of the same result, so
                    // [2, 3, 4] gives 5.
                    case ChannelFuncSubstract:
                        {
                            double result = channelValues[0];
                            for (int i = 1; i < channelValues.Count; i++)
                            {
                                result -= channelValues[i];
                            }
                            return result;
                        }

                    case ChannelFuncSubstractAbs:
                        {
                            double result = channelValues[0];
                            for (int i = 1; i < channelValues.Count; i++)
                            {
                                result -= channelValues[i];
                            }
                            return Math.Abs(result);
                        }

                    // Product of all values; a single value is returned as is.
                    case ChannelFuncMultiple:
                        {
                            double product = channelValues[0];
                            for (int i = 1; i < channelValues.Count; i++)
                            {
                                product *= channelValues[i];
                            }
                            return product;
                        }

                    // Divides the first value by each later one in turn, and any divisor within
                    // double.Epsilon of zero makes the whole result 0. Example: [12, 2, 3] gives
                    // 2, while [12, 0, 3] gives 0.
                    case ChannelFuncDivision:
                        {
                            double result = channelValues[0];
                            for (int i = 1; i < channelValues.Count; i++)
                            {
                                if (Math.Abs(channelValues[i]) > double.Epsilon)
                                {
                                    result /= channelValues[i];
                                }
                                else
                                {
                                    return 0;
                                }
                            }
                            return result;
                        }

                    // Arithmetic mean of all values. Example: [1, 2, 6] gives 3.
                    case ChannelFuncAvg:
                        {
                            double sum = 0;
                            for (int i = 0; i < channelValues.Count; i++)
                            {
                                sum += channelValues[i];
                            }
                            return channelValues.Count == 0 ? 0 : sum / channelValues.Count;
                        }

                    // PlusMul and MinusMul need three values and compute (a + b) × c and (a − b) ×
                    // c. Example: [2, 3, 4] gives 20 and −4.
                    case ChannelFuncPlusMul:
                        if (channelValues.Count >= 3)
                        {
                            return (channelValues[0] + channelValues[1]) * channelValues[2];
                        }
                        break;

                    case ChannelFuncMinusMul:
                        if (channelValues.Count >= 3)
                        {
                            return (channelValues[0] - channelValues[1]) * channelValues[2];
                        }
                        break;

                    // PlusDiv and MinusDiv divide by the third value, which must be non-zero
                    // beyond double.Epsilon. Example: [6, 2, 4] gives 2 and 1.
                    case ChannelFuncPlusDiv:
                        if (channelValues.Count >= 3 && Math.Abs(channelValues[2]) > double.Epsilon)
                        {
                            return (channelValues[0] + channelValues[1]) / channelValues[2];
                        }
                        break;

                    case ChannelFuncMinusDiv:
                        if (channelValues.Count >= 3 && Math.Abs(channelValues[2]) > double.Epsilon)
                        {
                            return (channelValues[0] - channelValues[1]) / channelValues[2];
                        }
                        break;

                    case ChannelFuncDeform: // 变形  channelList一般仅为位移
                        // Returns the first value unchanged; any further cells are still evaluated
                        // but do not affect the result.
                        return channelValues[0];

                    // Value 0 is the deformation and value 1, when present, the position. Without
                    // a switch point the divisor is gauge length, or parallel length when gauge
                    // length is 0 or less. Example: deformation 0.5 with gauge 50 gives 0.01; with
                    // gauge 0 and parallel 100 it gives 0.005.
                    case ChannelFuncStrain:
                        {
                            double dValue = channelValues[0];
                            double dgaugeLength = gaugeLength;

                            if (switchPoint > 0)
                            {
                                if (dot <= switchPoint - 1)
                                {
                                    // The frame before the switch point stores deformation and
                                    // position in the shared state. SwitchPos becomes 0 when the
                                    // formula has no position cell.
                                    if (dot == switchPoint - 1)
                                    {
                                        SwitchExten = (float)dValue;
                                        SwitchPos = channelValues.Count > 1 ? (float)channelValues[1] : 0f;
                                    }
                                }
                                else
                                {
                                    // After the switch point, deformation is rebuilt from position
                                    // as (position − SwitchPos) / parallel × gauge + SwitchExten.
                                    // Without a position cell or a positive parallel length, the
                                    // raw deformation is kept.
                                    if (channelValues.Count > 1 && parallelLength > 0)
                                    {
                                        dValue = (channelValues[1] - SwitchPos) / parallelLength * gaugeLength + SwitchExten;
                                    }
                                }
                            }
                            else
                            {
                                // 使用平行段长度
                                if (dgaugeLength <= 0 && parallelLength > 0)
                                {
                                    dgaugeLength = parallelLength;
                                }
                            }

                            // A zero divisor gives 0 rather than infinity. With a switch point,
                            // the divisor is gauge length even when it is 0.
                            return Math.Abs(dgaugeLength) > double.Epsilon ? dValue / dgaugeLength : 0;
                        }

                    // Uses the same capture and rebuild as ChannelFuncStrain but returns the
                    // deformation itself. Example: SwitchExten 0.5, SwitchPos 2, position 3,
                    // parallel 100 and gauge 50 give (3 − 2) / 100 × 50 + 0.5 = 1.0.
                    case ChannelFuncCombinedDeform: // 复合变形
                        {
                            double dValue = channelValues[0];
                            if (switchPoint > 0)
                            {
                                if (dot <= switchPoint - 1)
                                {
                                    if (dot == switchPoint - 1)
                                    {
                                        SwitchExten = (float)dValue;
                                        SwitchPos = channelValues.Count > 1 ? (float)channelValues[1] : 0f;
                                    }
                                    return dValue;
                                }
                                else
                                {
                                    if (parallelLength > 0 && channelValues.Count > 1)
                                    {
                                        return (channelValues[1] - SwitchPos) / parallelLength * gaugeLength + SwitchExten;
                                    }
                                }
                            }
                            // Reached with no switch point, or after it when no position cell or
                            // positive parallel length is available.
                            return channelValues[0];
                        }

                    // Combined strain divides the same deformation by gauge length only. Parallel
                    // length is never the divisor here, and gauge length 0 or less gives 0.
                    case ChannelFuncCombinedStrain: // 复合应变
                        {
                            double dValue = channelValues[0];
                            if (switchPoint > 0)
                            {
                                if (dot <= switchPoint - 1)
                                {
                                    dValue = channelValues[0];
                                    if (dot == switchPoint - 1)
                                    {
                                        SwitchExten = (float)dValue;
                                        SwitchPos = channelValues.Count > 1 ? (float)channelValues[1] : 0f;
                                    }
                                }
                                else
                                {
                                    if (parallelLength > 0 && channelValues.Count > 1)
                                    {
                                        dValue = (channelValues[1] - SwitchPos) / parallelLength * gaugeLength + SwitchExten;
                                    }
                                }
                            }
                            return gaugeLength > 0 ? dValue / gaugeLength : 0;
                        }

                    // Value 0 is divided by area; with area 0 or less the raw value is returned.
                    case ChannelFuncStress:
                        {
                            double stressValue = channelValues[0];
                            return area > 0 ? stressValue / area : stressValue;
                        }

                    case ChannelFuncAbsolutePosi:
                        return Math.Abs(channelValues[0]);

                    default:
                        return 0;
                }
            }
            catch (Exception ex)
            {
                throw;
            }

            return 0;
        }

        /// <summary>
        /// Returns one value per cell of the active per-axis list, in cell order, so positional
        /// functions such as a × b + c depend on the stored order. A stored jisuanValue is used as
        /// is; other cells are resolved by kind. A zero coefficient is replaced by 1 before it is
        /// passed down. Returns null when the list is empty or unset.
        /// </summary>
        private static List<double> GetChannelValuesRecursive(string fileName, PublicStructure.CurveInnerData sampleData, int type, float coefficient, double gaugeLength, double parallelLength, double area, int dot, int switchPoint, HashSet<int> visitedChannels)
        {
            List<ChannelCell> channelCellList = type == 0 ? ChannelCellListParamX : ChannelCellListParamY;
            if (channelCellList == null || channelCellList.Count == 0)
            {
                return null;
            }
            if (Math.Abs(coefficient) < double.Epsilon)
            {
                coefficient = 1;
            }

            List<double> result = new List<double>();

            foreach (var param in channelCellList)
            {
                var currentParam = param;
                if (currentParam.jisuanValue.HasValue)
                {
                    result.Add(currentParam.jisuanValue.Value);
                }
                else
                {
                    double paramValue = GetParamValueRecursive(fileName, currentParam, sampleData, coefficient, type, gaugeLength, parallelLength, area, dot, switchPoint, visitedChannels);
                    result.Add(paramValue);
                }
            }

            return result;
        }

        /// <summary>
        /// Resolves one cell by kind. Data channels are read or computed recursively, while user
        /// and calculation parameters are looked up in the SearchDataInfo lists. An unknown kind
        /// contributes 0.
        /// </summary>
        private static double GetParamValueRecursive(string fileName, ChannelCell param, PublicStructure.CurveInnerData sampleData, float coefficient, int type, double gaugeLength, double parallelLength, double area, int dot, int switchPoint, HashSet<int> visitedChannels)
        {
            switch (param.ParamId)
            {
                case 10: // 常数
                    // A constant returns its integer Value. Fractional constants survive only
                    // through jisuanValue, which GetChannelValuesRecursive checks before calling
                    // here.
                    return param.Value;

                case 20: // 数据通道
                    return GetDataChannelValueRecursive(fileName, param.Value, sampleData, coefficient, type, gaugeLength, parallelLength, area, dot, switchPoint, visitedChannels);

                case 30: // 用户参数
                    return GetUserParamValue(param.Value);

                case 40: // 计算参数
                    return GetCalcOrResultParamValue(param.Value);

                default:
                    return 0;
            }
        }

        /// <summary>
        /// In this recursive path, the ids listed here and other physical channel ids are read
        /// straight from the sample. Every other id goes through the formula lookup, and one
        /// without a formula contributes 0.
        /// </summary>
        private static double GetDataChannelValueRecursive(string fileName, int channelId, PublicStructure.CurveInnerData sampleData, float coefficient, int type, double gaugeLength, double parallelLength, double area, int dot, int switchPoint, HashSet<int> visitedChannels)
        {
            // 基础数据通道直接返回
            switch (channelId)
            {
                case 0x1000: return sampleData.fPlayTime;           // FD_PLAY_TIME
                case 0x1001: return sampleData.fLoadValue;          // FD_LOAD_SRC
                case 0x1002: return sampleData.fPositionValue;      // FD_POSITION_SRC
                case 0x1003: return sampleData.fExtensometerValue;  // FD_EXTENSOMETER_SRC
                case 0x2810: return sampleData.fVideoExtensometer;  // FD_VIDEO_EXT
                case 0x2800: return sampleData.fAutoExtensometer;   // FD_AUTO_EXT
                case 0x4000: return sampleData.fGaugeStrain1;       // FD_EXT0_SRC
                case 0x4001: return sampleData.fGaugeStrain2;       // FD_EXT1_SRC
                default:
                    if (IsPhysicalChannel(channelId))
                    {
                        return GetDataChannelValue(fileName, channelId, sampleData, coefficient, gaugeLength, parallelLength, area, dot, switchPoint);
                    }

                    // 对于计算通道，需要递归计算和循环依赖检测
                    if (visitedChannels.Contains(channelId))
                    {
                        throw new InvalidOperationException($"检测到循环依赖的通道: {channelId}");
                    }

                    // visitedChannels holds only the current chain. The id is removed in finally,
                    // so a channel used by two sibling cells is computed twice without error,
                    // while a channel reached again through its own formula throws. Example: A = B
                    // + C with B = C × 2 is fine; A = B + 1 with B = A × 2 throws on the second A.
                    visitedChannels.Add(channelId);
                    try
                    {
                        int functionId = 0;
                        List<ChannelCell> subChannelList = new List<ChannelCell>(); // 每次都重新读取，确保使用正确的数据

                        // A channel with no readable formula skips to the final return of 0.
                        if (ReadChannelListWithCache(fileName, channelId, type, out functionId, out subChannelList))
                        {
                            // 保存当前通道列表
                            var savedParams = type == 0 ? ChannelCellListParamX : ChannelCellListParamY;

                            // 临时设置当前通道列表用于递归计算
                            if (type == 0)
                            {
                                ChannelCellListParamX = subChannelList;
                            }
                            else
                            {
                                ChannelCellListParamY = subChannelList;
                            }

                            // 递归计算
                            double result = CalCunstomChannelValueRecursive(fileName, functionId, sampleData, coefficient, type, gaugeLength, parallelLength, area, dot, switchPoint, visitedChannels);

                            // 恢复原始通道列表
                            if (type == 0)
                            {
                                ChannelCellListParamX = savedParams;
                            }
                            else
                            {
                                ChannelCellListParamY = savedParams;
                            }

                            return result;
                        }
                    }
                    finally
                    {
                        visitedChannels.Remove(channelId);
                    }
                    break;
            }

            return 0;
        }

        /// <summary>
        /// The cache key joins file, channel and axis, for example "a.db_4097_1". Both hits and
        /// stores copy the list, so a caller that changes or clears its list leaves the cached
        /// formula intact. Only successful reads are cached, so a channel without a formula is
        /// queried from the database again on every call.
        /// </summary>
        private static bool ReadChannelListWithCache(string fileName, int channelId, int type, out int functionId, out List<ChannelCell> channelCells)
        {
            string cacheKey = $"{fileName}_{channelId}_{type}";

            // 尝试从缓存获取
            if (ChannelCache.TryGetValue(cacheKey, out Tuple<int, List<ChannelCell>> cached))
            {
                functionId = cached.Item1;
                channelCells = new List<ChannelCell>(cached.Item2);
                return true;
            }

            // 从数据库读取
            if (ReadChannelList(channelId, fileName, type, out functionId, out channelCells))
            {
                // 缓存结果
                ChannelCache[cacheKey] = Tuple.Create(functionId, new List<ChannelCell>(channelCells));
                return true;
            }

            // 确保即使失败也初始化输出参数
            functionId = 0;
            channelCells = new List<ChannelCell>();
            return false;
        }

        /// <summary>
        /// Returns the first UserParm entry whose ParamID matches, parsed as a number. A missing
        /// entry, a null list or unparseable text all give 0, which cannot be told apart from a
        /// stored 0.
        /// </summary>
        private static double GetUserParamValue(int paramId)
        {
            // 查询：UserParm（用户参数）
            if (Support.ModuleDeclare.SearchDataInfo.UserParm != null)
            {
                foreach (var param in Support.ModuleDeclare.SearchDataInfo.UserParm)
                {
                    if (param.ParamID == paramId)
                    {
                        return SafeParseDouble(param.ParamValue);
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Searches CalParam before ResultParm, so an id present in both yields the CalParam value.
        /// An id found in neither gives 0.
        /// </summary>
        private static double GetCalcOrResultParamValue(int paramId)
        {
            if (Support.ModuleDeclare.SearchDataInfo.CalParam != null)
            {
                foreach (var param in Support.ModuleDeclare.SearchDataInfo.CalParam)
                {
                    if (param.ParamID == paramId)
                    {
                        return SafeParseDouble(param.ParamValue);
                    }
                }
            }

            if (Support.ModuleDeclare.SearchDataInfo.ResultParm != null)
            {
                foreach (var param in Support.ModuleDeclare.SearchDataInfo.ResultParm)
                {
                    if (param.ParamID == paramId)
                    {
                        return SafeParseDouble(param.ParamValue);
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Computes channelId for every sample into destChannel, one float per sample. Rate ids, at
        /// or above CHANNEL_RATE_BASE, are derived from another channel; physical ids are copied
        /// from the samples; other ids use their stored formula. For a formula, source channels
        /// become rows of a two-dimensional array, constants and calculation parameters form a
        /// parameter array, and ChannelCalculator.CalculateLogicChannel produces the result. Switch
        /// state is reset on entry, including on each nested call. An empty sample list gives
        /// ParameterError.
        /// </summary>
        public static ChannelCalculator.CalcResult CalculateChannelBatch(string fileName, int channelId, List<Support.PublicStructure.CurveInnerData> sampleData, int axisType, int switchPoint, double gaugeLength, double parallelLength, double area, IReadOnlyDictionary<int, float> paramValues, double bendingStrainCoeff, out float[] destChannel)
        {
            // destChannel is allocated before any check, so each error this method returns itself
            // leaves an array of the sample length, all zeros.
            destChannel = new float[sampleData.Count];
            ModuleChannelCal.ResetSwitchState();
            if (sampleData.Count == 0)
            {
                return ChannelCalculator.CalcResult.ParameterError;
            }

            // Rate ids are checked first, so an id at or above CHANNEL_RATE_BASE is never itself
            // treated as physical or looked up as a formula.
            if (channelId >= Support.ModuleDeclare.CHANNEL_RATE_BASE)
            {
                // 速率通道：先计算源通道，再按时间逐点差分 Δ(值)/Δ(时间)
                int srcChannelId = channelId - Support.ModuleDeclare.CHANNEL_RATE_BASE;
                float[] srcData = new float[sampleData.Count];
                // The source curve comes from a nested call with the same arguments. If that call
                // fails, the destination is zero-filled and CalculationError is returned.
                if (CalculateChannelBatch(fileName, srcChannelId, sampleData, axisType, switchPoint, gaugeLength, parallelLength, area, paramValues, bendingStrainCoeff, out srcData) != ChannelCalculator.CalcResult.Success)
                {
                    Array.Fill(destChannel, 0f);
                    return ChannelCalculator.CalcResult.CalculationError;
                }

                // The rate uses a forward difference at the first point, central differences
                // inside and a backward difference at the last. A time step within 1e-6 gives 0.
                // Example: times 0, 1, 2 with values 0, 2, 6 give 2, 3 and 4.
                int n = sampleData.Count;
                if (n == 1)
                {
                    destChannel[0] = 0f;
                }
                else if (n == 2)
                {
                    // With two points, both get the single slope between them.
                    float dt = (float)(sampleData[1].fPlayTime - sampleData[0].fPlayTime);
                    if (Math.Abs(dt) > 1e-6f)
                    {
                        float v = (srcData[1] - srcData[0]) / dt;
                        destChannel[0] = v;
                        destChannel[1] = v;
                    }
                    else
                    {
                        destChannel[0] = 0f;
                        destChannel[1] = 0f;
                    }
                }
                else
                {
                    float dt0 = (float)(sampleData[1].fPlayTime - sampleData[0].fPlayTime);
                    if (Math.Abs(dt0) > 1e-6f)
                    {
                        destChannel[0] = (srcData[1] - srcData[0]) / dt0;
                    }
                    else
                    {
                        destChannel[0] = 0f;
                    }

                    for (int i = 1; i < n - 1; i++)
                    {
                        float dt = (float)(sampleData[i + 1].fPlayTime - sampleData[i - 1].fPlayTime);
                        if (Math.Abs(dt) > 1e-6f)
                        {
                            float ds = (srcData[i + 1] - srcData[i - 1]);
                            destChannel[i] = ds / dt;
                        }
                        else
                        {
                            destChannel[i] = 0f;
                        }
                    }

                    float dtLast = (float)(sampleData[n - 1].fPlayTime - sampleData[n - 2].fPlayTime);
                    if (Math.Abs(dtLast) > 1e-6f)
                    {
                        destChannel[n - 1] = (srcData[n - 1] - srcData[n - 2]) / dtLast;
                    }
                    else
                    {
                        destChannel[n - 1] = 0f;
                    }
                }

                return ChannelCalculator.CalcResult.Success;
            }

            // 物理通道的处理
            if (IsPhysicalChannel(channelId))
            {
                // 物理通道：对每个数据点计算通道值
                for (int i = 0; i < sampleData.Count; i++)
                {
                    // Physical channels are read with coefficient 1, using the sample index as the
                    // frame number.
                    double value = GetDataChannelValue(fileName, channelId, sampleData[i], 1.0f, gaugeLength, parallelLength, area, i, switchPoint);
                    destChannel[i] = (float)value;
                }
                return ChannelCalculator.CalcResult.Success;
            }

            // 复合通道的处理
            string standardName = Support.ModuleDeclare.SearchDataInfo.StandardName ?? string.Empty;
            // standardName, taken from SearchDataInfo, selects the parameter ids used by the
            // stress and strain adjustments below. It is also passed to the final calculation.
            int functionId;
            List<ModuleChannelCal.ChannelCell> channelCells;
            if (!ReadChannelListWithCache(fileName, channelId, axisType, out functionId, out channelCells))
            {
                if (IsSpecialStrainChannel(channelId) || channelId == Support.ModuleDeclare.CD_DEFORM)
                {
                    // Without a formula, CD_DEFORM and the special strain ids are built from the
                    // physical channel mapped by CD_DEFORM's formula, and ParameterError is
                    // returned when none is mapped. Any other id without a formula gives
                    // FormulaNotFound.
                    int physicalChannel = Get65536PhysicalChannel(fileName);
                    if (physicalChannel == 0)
                    {
                        return ChannelCalculator.CalcResult.ParameterError;
                    }

                    bool usesParallelLength = physicalChannel == Support.ModuleDeclare.CD_POSI;
                    double dConverExten = 0;
                    double dConverPos = 0;
                    // switchPoint is 1-based: the capture comes from sample switchPoint − 1, and
                    // only samples with index switchPoint or higher are switched. A switch point
                    // beyond the sample count captures nothing and switches nothing.
                    if (switchPoint > 0 && switchPoint <= sampleData.Count)
                    {
                        int switchIndex = switchPoint - 1;
                        dConverExten = sampleData[switchIndex].fExtensometerValue;
                        dConverPos = sampleData[switchIndex].fPositionValue;
                        // Writing the shared state here lets BuildSwitchedDeformation, used for
                        // the strain ids below, see this capture.
                        SwitchExten = (float)dConverExten;
                        SwitchPos = (float)dConverPos;
                    }

                    for (int i = 0; i < sampleData.Count; i++)
                    {
                        // CD_DEFORM reads the extensometer field itself before the switch point
                        // and rebuilds from position after it. Example: a capture of 0.5 at
                        // position 2, then position 3 with gauge 50 and parallel 100, gives 1.0.
                        if (channelId == Support.ModuleDeclare.CD_DEFORM)
                        {
                            if (!usesParallelLength && switchPoint > 0 && i + 1 > switchPoint)
                            {
                                double currentPos = sampleData[i].fPositionValue;
                                if (gaugeLength > 0 && parallelLength > 0)
                                {
                                    destChannel[i] = (float)(dConverExten + (currentPos - dConverPos) * (gaugeLength / parallelLength));
                                }
                                else
                                {
                                    destChannel[i] = (float)dConverExten;
                                }
                            }
                            else
                            {
                                destChannel[i] = sampleData[i].fExtensometerValue;
                            }
                        }
                        else
                        {
                            // Strain ids divide the same deformation by gauge length, or by
                            // parallel length when the mapped channel is CD_POSI.
                            double deformationValue;
                            double divisor;
                            if (!usesParallelLength && switchPoint > 0 && i + 1 > switchPoint)
                            {
                                deformationValue = BuildSwitchedDeformation(sampleData[i].fPositionValue, gaugeLength, parallelLength);
                                divisor = gaugeLength;
                            }
                            else
                            {
                                deformationValue = GetDataChannelValue(fileName, physicalChannel, sampleData[i], 1.0f, gaugeLength, parallelLength, area, i, switchPoint);
                                divisor = usesParallelLength ? parallelLength : gaugeLength;
                            }

                            // A positive bendingStrainCoeff replaces the divisor. Example:
                            // deformation 0.5 gives 0.02 with coefficient 25, or 0.01 with no
                            // coefficient and gauge 50. With neither a coefficient nor a positive
                            // divisor, the point is 0.
                            if (bendingStrainCoeff > 0)
                            {
                                destChannel[i] = (float)(deformationValue / bendingStrainCoeff);
                            }
                            else if (divisor > 0)
                            {
                                destChannel[i] = (float)(deformationValue / divisor);
                            }
                            else
                            {
                                destChannel[i] = 0;
                            }
                        }
                    }

                    return ChannelCalculator.CalcResult.Success;
                }

                return ChannelCalculator.CalcResult.FormulaNotFound;
            }

            // A formula row whose FuncId is 0 or less gets the same fallback as a missing formula.
            // The difference is that other ids return ParameterError instead of FormulaNotFound.
            if (functionId <= 0 || channelCells == null || channelCells.Count == 0)
            {
                if (IsSpecialStrainChannel(channelId) || channelId == Support.ModuleDeclare.CD_DEFORM)
                {
                    int physicalChannel = Get65536PhysicalChannel(fileName);
                    if (physicalChannel == 0)
                    {
                        return ChannelCalculator.CalcResult.ParameterError;
                    }

                    bool usesParallelLength = physicalChannel == Support.ModuleDeclare.CD_POSI;
                    double dConverExten = 0;
                    double dConverPos = 0;
                    if (switchPoint > 0 && switchPoint <= sampleData.Count)
                    {
                        int switchIndex = switchPoint - 1;
                        dConverExten = sampleData[switchIndex].fExtensometerValue;
                        dConverPos = sampleData[switchIndex].fPositionValue;
                        SwitchExten = (float)dConverExten;
                        SwitchPos = (float)dConverPos;
                    }

                    for (int i = 0; i < sampleData.Count; i++)
                    {
                        if (channelId == Support.ModuleDeclare.CD_DEFORM)
                        {
                            if (!usesParallelLength && switchPoint > 0 && i + 1 > switchPoint)
                            {
                                double currentPos = sampleData[i].fPositionValue;
                                if (gaugeLength > 0 && parallelLength > 0)
                                {
                                    destChannel[i] = (float)(dConverExten + (currentPos - dConverPos) * (gaugeLength / parallelLength));
                                }
                                else
                                {
                                    destChannel[i] = (float)dConverExten;
                                }
                            }
                            else
                            {
                                destChannel[i] = sampleData[i].fExtensometerValue;
                            }
                        }
                        else
                        {
                            double deformationValue;
                            double divisor;
                            if (!usesParallelLength && switchPoint > 0 && i + 1 > switchPoint)
                            {
                                deformationValue = BuildSwitchedDeformation(sampleData[i].fPositionValue, gaugeLength, parallelLength);
                                divisor = gaugeLength;
                            }
                            else
                            {
                                deformationValue = GetDataChannelValue(fileName, physicalChannel, sampleData[i], 1.0f, gaugeLength, parallelLength, area, i, switchPoint);
                                divisor = usesParallelLength ? parallelLength : gaugeLength;
                            }

                            if (bendingStrainCoeff > 0)
                            {
                                destChannel[i] = (float)(deformationValue / bendingStrainCoeff);
                            }
                            else if (divisor > 0)
                            {
                                destChannel[i] = (float)(deformationValue / divisor);
                            }
                            else
                            {
                                destChannel[i] = 0;
                            }
                        }
                    }

                    return ChannelCalculator.CalcResult.Success;
                }

                return ChannelCalculator.CalcResult.ParameterError;
            }

            // Cells are split by kind in stored order. Data channels become source rows, constants
            // and calculation parameters fill the parameter array in the order they appear, and a
            // user parameter supplies text. If several user parameters appear, the last one's text
            // is kept, and cells of other kinds are skipped.
            List<uint> channelList = new List<uint>();
            List<float> paramValueList = new List<float>();
            string paramValueText = null;
            foreach (var cell in channelCells)
            {
                switch (cell.ParamId)
                {
                    case 20:
                        channelList.Add((uint)cell.Value);
                        break;
                    case 10:
                        paramValueList.Add(cell.Value);
                        break;
                    case 40:
                        // A calculation parameter's value comes from paramValues, falling back to
                        // evaluating its formula in the machine file.
                        float resolvedValue = GetParamValueFromDictionary(paramValues, (uint)cell.Value);
                        paramValueList.Add(resolvedValue);
                        break;
                    case 30:
                        paramValueText = GetParamValueTextFromDatabase((uint)cell.Value);
                        break;
                }
            }
            // 构建二维数组 [desVar][sampleNum]
            float[][] sourceChannels = ChannelCalculator.CreateChannelDataArray(channelList.Count, sampleData.Count);
            for (int i = 0; i < channelList.Count; i++)
            {
                // channelId is reused here for the source id; the method's own id is not read
                // again below.
                channelId = (int)channelList[i];
                if (IsPhysicalChannel(channelId))
                {
                    // 物理通道：对每个数据点计算
                    for (int j = 0; j < sampleData.Count; j++)
                    {
                        double value = GetDataChannelValue(fileName, channelId, sampleData[j], 1.0f, gaugeLength, parallelLength, area, j, switchPoint);
                        sourceChannels[i][j] = (float)value;
                    }
                }
                else
                {
                    // 复合通道：递归计算
                    float[] recursiveResult = new float[sampleData.Count];
                    // A nested composite source channel is computed as a full curve by this same
                    // method. If that fails, or the channel is already being computed further up,
                    // its row is zeroed and this formula still runs.
                    bool entered = BatchChannelsInProgress.Add(channelId);
                    try
                    {
                        if (entered && CalculateChannelBatch(fileName, channelId, sampleData, axisType, switchPoint, gaugeLength, parallelLength, area, paramValues, bendingStrainCoeff, out recursiveResult) == ChannelCalculator.CalcResult.Success)
                        {
                            Array.Copy(recursiveResult, sourceChannels[i], sampleData.Count);
                        }
                        else
                        {
                            Array.Fill(sourceChannels[i], 0f);
                        }
                    }
                    finally
                    {
                        if (entered)
                        {
                            BatchChannelsInProgress.Remove(channelId);
                        }
                    }
                }
            }

            float[] paramArray = paramValueList.ToArray();

            // The parameter array is adjusted per function before the final call, and functions
            // not listed below pass it unchanged.
            uint funcId = (uint)functionId;
            if (funcId == ChannelFuncStress)
            {
                if (paramArray.Length == 0)
                {
                    // Stress without stored parameters takes one value: the id that
                    // GetStressChannelParam gives for the standard, resolved through paramValues.
                    uint paramId = NativeMethods.GetStressChannelParam(standardName);
                    float paramValue = GetParamValueFromDictionary(paramValues, paramId);
                    paramArray = new float[] { paramValue };
                }
            }
            else if (funcId == ChannelFuncCombinedDeform)
            {
                // 读取当前标准引伸计的两个初始刚度参数，独立于公式中引用的参数 id，
                // 作为参数列表的前两项传给计算。
                uint param0 = NativeMethods.GetStrainChannelParam0(standardName);
                uint param1 = NativeMethods.GetStrainChannelParam1(standardName);
                float paramValue0 = GetParamValueFromDictionary(paramValues, param0);
                float paramValue1 = GetParamValueFromDictionary(paramValues, param1);
                paramArray = new float[] { paramValue0, paramValue1 };
            }
            else if (funcId == ChannelFuncStrain)
            {
                // Strain fills in missing parameters from the standard's two ids. With none stored
                // it takes both looked-up values; with one stored it keeps that one first and adds
                // the second id's value. Two or more are passed unchanged.
                if (paramArray.Length == 0)
                {
                    uint param0 = NativeMethods.GetStrainChannelParam0(standardName);
                    uint param1 = NativeMethods.GetStrainChannelParam1(standardName);
                    float paramValue0 = GetParamValueFromDictionary(paramValues, param0);
                    float paramValue1 = GetParamValueFromDictionary(paramValues, param1);
                    paramArray = new float[] { paramValue0, paramValue1 };
                }
                else if (paramArray.Length == 1)
                {
                    uint param1 = NativeMethods.GetStrainChannelParam1(standardName);
                    float paramValue1 = GetParamValueFromDictionary(paramValues, param1);
                    paramArray = new float[] { paramArray[0], paramValue1 };
                }
            }

            // The result code and the contents of destChannel come from
            // ChannelCalculator.CalculateLogicChannel, which receives switchPoint and the
            // user-parameter text unchanged.
            return ChannelCalculator.CalculateLogicChannel(
                standardName,
                funcId,
                destChannel,
                channelList.ToArray(),
                sourceChannels,
                sampleData.Count,
                switchPoint,
                paramArray,
                paramValueText);
        }

        /// <summary>
        /// Maps a channel id to its field in one sample record. Ids without a case, including gaps
        /// inside the physical ranges such as 0x102E, return 0. 0x2818 lies outside
        /// IsPhysicalChannel, so it is reached only where a caller passes it here directly, as the
        /// special strain paths do with the channel mapped from CD_DEFORM.
        /// </summary>
        public static double GetDataChannelValue(string fileName, int channelId, Support.PublicStructure.CurveInnerData sampleData, float coefficient, double gaugeLength, double parallelLength, double area, int dot, int switchPoint)
        {
            switch (channelId)
            {
                case 0x1000: // FD_PLAY_TIME
                    return sampleData.fPlayTime;
                case 0x1001: // FD_LOAD_SRC
                    return sampleData.fLoadValue;
                case 0x1002: // FD_POSITION_SRC
                    return sampleData.fPositionValue;
                case 0x1003: // FD_EXTENSOMETER_SRC
                    return sampleData.fExtensometerValue;
                case 0x1004: // FD_EXTERN_SRC_0
                    return sampleData.fSensorValue3;
                case 0x1005: // FD_EXTERN_SRC_1
                    return sampleData.fSensorValue4;
                case 0x1006: // FD_EXTERN_SRC_2
                    return sampleData.fSensorValue5;
                case 0x1007: // FD_EXTERN_SRC_3
                    return sampleData.fSensorValue6;
                case 0x1008: // FD_EXTERN_SRC_4
                    return sampleData.fSensorValue7;
                case 0x1009: // FD_EXTERN_SRC_5
                    return sampleData.fSensorValue8;
                case 0x100A: // FD_EXTERN_SRC_6
                    return sampleData.fSensorValue9;
                case 0x100B: // FD_EXTERN_SRC_7
                    return sampleData.fSensorValue10;
                case 0x100C: // FD_EXTERN_SRC_8
                    return sampleData.fSensorValue11;
                case 0x100D: // FD_EXTERN_SRC_9
                    return sampleData.fSensorValue12;
                case 0x100E: // FD_EXTERN_SRC_10
                    return sampleData.fSensorValue13;
                case 0x100F: // FD_EXTERN_SRC_11
                    return sampleData.fSensorValue14;
                case 0x1010: // FD_EXTERN_SRC_12
                    return sampleData.fSensorValue15;
                case 0x1011: // FD_EXTERN_SRC_13
                    return sampleData.fExntendDevice1;
                case 0x1012: // FD_EXTERN_SRC_14
                    return sampleData.fExntendDevice2;
                case 0x1013: // FD_EXTERN_SRC_15
                    return sampleData.fExntendDevice3;
                case 0x1014: // FD_EXTERN_SRC_16
                    return sampleData.fExntendDevice4;
                case 0x1015: // FD_EXTERN_SRC_17
                    return sampleData.fExntendDevice5;
                case 0x1016: // FD_EXTERN_SRC_18
                    return sampleData.fExntendDevice6;
                case 0x1017: // FD_BIGDEFORMUP
                    return sampleData.fBigDeformUpValue;
                case 0x1018: // FD_BIGDEFORMDN
                    return sampleData.fBigDeformDnValue;
                case 0x1019: // FD_AVGE
                    return sampleData.fAvgeValue;
                case 0x101A: // FD_STRESS
                    return sampleData.fStress;
                case 0x101B: // FD_STRAIN
                    return sampleData.fStrain;
                case 0x101C: // FD_DIGITALSENSOR0
                    return sampleData.fComSensorValue1;
                case 0x101D: // FD_DIGITALSENSOR1
                    return sampleData.fComSensorValue2;
                case 0x101E: // FD_DIGITALSENSOR2
                    return sampleData.fComSensorValue3;
                case 0x101F: // FD_DIGITALSENSOR3
                    return sampleData.fComSensorValue4;
                case 0x1020: // FD_DIGITALSENSOR4
                    return sampleData.fComSensorValue5;
                case 0x1021: // FD_DIGITALSENSOR5
                    return sampleData.fComSensorValue6;
                case 0x1022: // FD_DIGITALSENSOR6
                    return sampleData.fComSensorValue7;
                case 0x1023: // FD_DIGITALSENSOR7
                    return sampleData.fComSensorValue8;
                case 0x1024: // FD_DIGITALSENSOR8
                    return sampleData.fComSensorValue9;
                case 0x1025: // FD_DIGITALSENSOR9
                    return sampleData.fComSensorValue10;
                case 0x1026: // FD_VIDEO_EXT
                    return sampleData.fVideoExtensometer;
                case 0x1027: // FD_AUTO_EXT
                    return sampleData.fAutoExtensometer;
                case 0x1028: // FD_EXT0_SRC
                    return sampleData.fGaugeStrain1;
                case 0x1029: // FD_EXT1_SRC
                    return sampleData.fGaugeStrain2;
                case 0x102A: // FD_COMAVGE
                    return sampleData.fComAvge;
                case 0x102B: // FD_LOADSPEED
                    return sampleData.fLoadSpeed;
                case 0x102C: // FD_POSSPEED
                    return sampleData.fPositionSpeed;
                case 0x102D: // FD_EXTENSPEED
                    return sampleData.fExtensometerSpeed;
                case 0x10C8: // FD_TRANSDUCECMD
                    return sampleData.fcmd;
                case 0x10CA: // FD_SERVOOUT
                    return sampleData.fout;
                // 温度通道
                case 0x2100: // FD_TEMPERATURE_VALUE_0 (NUM 0)
                    // Temperature ids 0x2100 to 0x214F map in order to fTemperature1 to
                    // fTemperature80.
                    return sampleData.fTemperature1;
                case 0x2101: // FD_TEMPERATURE_VALUE_1 (NUM 1)
                    return sampleData.fTemperature2;
                case 0x2102: // FD_TEMPERATURE_VALUE_2 (NUM 2)
                    return sampleData.fTemperature3;
                case 0x2103: // FD_TEMPERATURE_VALUE_3 (NUM 3)
                    return sampleData.fTemperature4;
                case 0x2104: // FD_TEMPERATURE_VALUE_4 (NUM 4)
                    return sampleData.fTemperature5;
                case 0x2105: // FD_TEMPERATURE_VALUE_5 (NUM 5)
                    return sampleData.fTemperature6;
                case 0x2106: // FD_TEMPERATURE_VALUE_6 (NUM 6)
                    return sampleData.fTemperature7;
                case 0x2107: // FD_TEMPERATURE_VALUE_7 (NUM 7)
                    return sampleData.fTemperature8;
                case 0x2108: // FD_TEMPERATURE_VALUE_8 (NUM 8)
                    return sampleData.fTemperature9;
                case 0x2109: // FD_TEMPERATURE_VALUE_9 (NUM 9)
                    return sampleData.fTemperature10;
                case 0x210A: // FD_TEMPERATURE_VALUE_10 (NUM 10)
                    return sampleData.fTemperature11;
                case 0x210B: // FD_TEMPERATURE_VALUE_11 (NUM 11)
                    return sampleData.fTemperature12;
                case 0x210C: // FD_TEMPERATURE_VALUE_12 (NUM 12)
                    return sampleData.fTemperature13;
                case 0x210D: // FD_TEMPERATURE_VALUE_13 (NUM 13)
                    return sampleData.fTemperature14;
                case 0x210E: // FD_TEMPERATURE_VALUE_14 (NUM 14)
                    return sampleData.fTemperature15;
                case 0x210F: // FD_TEMPERATURE_VALUE_15 (NUM 15)
                    return sampleData.fTemperature16;
                case 0x2110: // FD_TEMPERATURE_VALUE_16 (NUM 16)
                    return sampleData.fTemperature17;
                case 0x2111: // FD_TEMPERATURE_VALUE_17 (NUM 17)
                    return sampleData.fTemperature18;
                case 0x2112: // FD_TEMPERATURE_VALUE_18 (NUM 18)
                    return sampleData.fTemperature19;
                case 0x2113: // FD_TEMPERATURE_VALUE_19 (NUM 19)
                    return sampleData.fTemperature20;
                case 0x2114: // FD_TEMPERATURE_VALUE_20 (NUM 20)
                    return sampleData.fTemperature21;
                case 0x2115: // FD_TEMPERATURE_VALUE_21 (NUM 21)
                    return sampleData.fTemperature22;
                case 0x2116: // FD_TEMPERATURE_VALUE_22 (NUM 22)
                    return sampleData.fTemperature23;
                case 0x2117: // FD_TEMPERATURE_VALUE_23 (NUM 23)
                    return sampleData.fTemperature24;
                case 0x2118: // FD_TEMPERATURE_VALUE_24 (NUM 24)
                    return sampleData.fTemperature25;
                case 0x2119: // FD_TEMPERATURE_VALUE_25 (NUM 25)
                    return sampleData.fTemperature26;
                case 0x211A: // FD_TEMPERATURE_VALUE_26 (NUM 26)
                    return sampleData.fTemperature27;
                case 0x211B: // FD_TEMPERATURE_VALUE_27 (NUM 27)
                    return sampleData.fTemperature28;
                case 0x211C: // FD_TEMPERATURE_VALUE_28 (NUM 28)
                    return sampleData.fTemperature29;
                case 0x211D: // FD_TEMPERATURE_VALUE_29 (NUM 29)
                    return sampleData.fTemperature30;
                case 0x211E: // FD_TEMPERATURE_VALUE_30 (NUM 30)
                    return sampleData.fTemperature31;
                case 0x211F: // FD_TEMPERATURE_VALUE_31 (NUM 31)
                    return sampleData.fTemperature32;
                case 0x2120: // FD_TEMPERATURE_VALUE_32 (NUM 32)
                    return sampleData.fTemperature33;
                case 0x2121: // FD_TEMPERATURE_VALUE_33 (NUM 33)
                    return sampleData.fTemperature34;
                case 0x2122: // FD_TEMPERATURE_VALUE_34 (NUM 34)
                    return sampleData.fTemperature35;
                case 0x2123: // FD_TEMPERATURE_VALUE_35 (NUM 35)
                    return sampleData.fTemperature36;
                case 0x2124: // FD_TEMPERATURE_VALUE_36 (NUM 36)
                    return sampleData.fTemperature37;
                case 0x2125: // FD_TEMPERATURE_VALUE_37 (NUM 37)
                    return sampleData.fTemperature38;
                case 0x2126: // FD_TEMPERATURE_VALUE_38 (NUM 38)
                    return sampleData.fTemperature39;
                case 0x2127: // FD_TEMPERATURE_VALUE_39 (NUM 39)
                    return sampleData.fTemperature40;
                case 0x2128: // FD_TEMPERATURE_VALUE_40 (NUM 40)
                    return sampleData.fTemperature41;
                case 0x2129: // FD_TEMPERATURE_VALUE_41 (NUM 41)
                    return sampleData.fTemperature42;
                case 0x212A: // FD_TEMPERATURE_VALUE_42 (NUM 42)
                    return sampleData.fTemperature43;
                case 0x212B: // FD_TEMPERATURE_VALUE_43 (NUM 43)
                    return sampleData.fTemperature44;
                case 0x212C: // FD_TEMPERATURE_VALUE_44 (NUM 44)
                    return sampleData.fTemperature45;
                case 0x212D: // FD_TEMPERATURE_VALUE_45 (NUM 45)
                    return sampleData.fTemperature46;
                case 0x212E: // FD_TEMPERATURE_VALUE_46 (NUM 46)
                    return sampleData.fTemperature47;
                case 0x212F: // FD_TEMPERATURE_VALUE_47 (NUM 47)
                    return sampleData.fTemperature48;
                case 0x2130: // FD_TEMPERATURE_VALUE_48 (NUM 48)
                    return sampleData.fTemperature49;
                case 0x2131: // FD_TEMPERATURE_VALUE_49 (NUM 49)
                    return sampleData.fTemperature50;
                case 0x2132: // FD_TEMPERATURE_VALUE_50 (NUM 50)
                    return sampleData.fTemperature51;
                case 0x2133: // FD_TEMPERATURE_VALUE_51 (NUM 51)
                    return sampleData.fTemperature52;
                case 0x2134: // FD_TEMPERATURE_VALUE_52 (NUM 52)
                    return sampleData.fTemperature53;
                case 0x2135: // FD_TEMPERATURE_VALUE_53 (NUM 53)
                    return sampleData.fTemperature54;
                case 0x2136: // FD_TEMPERATURE_VALUE_54 (NUM 54)
                    return sampleData.fTemperature55;
                case 0x2137: // FD_TEMPERATURE_VALUE_55 (NUM 55)
                    return sampleData.fTemperature56;
                case 0x2138: // FD_TEMPERATURE_VALUE_56 (NUM 56)
                    return sampleData.fTemperature57;
                case 0x2139: // FD_TEMPERATURE_VALUE_57 (NUM 57)
                    return sampleData.fTemperature58;
                case 0x213A: // FD_TEMPERATURE_VALUE_58 (NUM 58)
                    return sampleData.fTemperature59;
                case 0x213B: // FD_TEMPERATURE_VALUE_59 (NUM 59)
                    return sampleData.fTemperature60;
                case 0x213C: // FD_TEMPERATURE_VALUE_60 (NUM 60)
                    return sampleData.fTemperature61;
                case 0x213D: // FD_TEMPERATURE_VALUE_61 (NUM 61)
                    return sampleData.fTemperature62;
                case 0x213E: // FD_TEMPERATURE_VALUE_62 (NUM 62)
                    return sampleData.fTemperature63;
                case 0x213F: // FD_TEMPERATURE_VALUE_63 (NUM 63)
                    return sampleData.fTemperature64;
                case 0x2140: // FD_TEMPERATURE_VALUE_64 (NUM 64)
                    return sampleData.fTemperature65;
                case 0x2141: // FD_TEMPERATURE_VALUE_65 (NUM 65)
                    return sampleData.fTemperature66;
                case 0x2142: // FD_TEMPERATURE_VALUE_66 (NUM 66)
                    return sampleData.fTemperature67;
                case 0x2143: // FD_TEMPERATURE_VALUE_67 (NUM 67)
                    return sampleData.fTemperature68;
                case 0x2144: // FD_TEMPERATURE_VALUE_68 (NUM 68)
                    return sampleData.fTemperature69;
                case 0x2145: // FD_TEMPERATURE_VALUE_69 (NUM 69)
                    return sampleData.fTemperature70;
                case 0x2146: // FD_TEMPERATURE_VALUE_70 (NUM 70)
                    return sampleData.fTemperature71;
                case 0x2147: // FD_TEMPERATURE_VALUE_71 (NUM 71)
                    return sampleData.fTemperature72;
                case 0x2148: // FD_TEMPERATURE_VALUE_72 (NUM 72)
                    return sampleData.fTemperature73;
                case 0x2149: // FD_TEMPERATURE_VALUE_73 (NUM 73)
                    return sampleData.fTemperature74;
                case 0x214A: // FD_TEMPERATURE_VALUE_74 (NUM 74)
                    return sampleData.fTemperature75;
                case 0x214B: // FD_TEMPERATURE_VALUE_75 (NUM 75)
                    return sampleData.fTemperature76;
                case 0x214C: // FD_TEMPERATURE_VALUE_76 (NUM 76)
                    return sampleData.fTemperature77;
                case 0x214D: // FD_TEMPERATURE_VALUE_77 (NUM 77)
                    return sampleData.fTemperature78;
                case 0x214E: // FD_TEMPERATURE_VALUE_78 (NUM 78)
                    return sampleData.fTemperature79;
                case 0x214F: // FD_TEMPERATURE_VALUE_79 (NUM 79)
                    return sampleData.fTemperature80;
                // 微应变通道
                case 0x2000: // FD_MICROSTRAIN_VALUE_0 (NUM 0)
                    // Microstrain ids 0x2000 to 0x200F map in order to fMicroValue1 to
                    // fMicroValue16.
                    return sampleData.fMicroValue1;
                case 0x2001: // FD_MICROSTRAIN_VALUE_1 (NUM 1)
                    return sampleData.fMicroValue2;
                case 0x2002: // FD_MICROSTRAIN_VALUE_2 (NUM 2)
                    return sampleData.fMicroValue3;
                case 0x2003: // FD_MICROSTRAIN_VALUE_3 (NUM 3)
                    return sampleData.fMicroValue4;
                case 0x2004: // FD_MICROSTRAIN_VALUE_4 (NUM 4)
                    return sampleData.fMicroValue5;
                case 0x2005: // FD_MICROSTRAIN_VALUE_5 (NUM 5)
                    return sampleData.fMicroValue6;
                case 0x2006: // FD_MICROSTRAIN_VALUE_6 (NUM 6)
                    return sampleData.fMicroValue7;
                case 0x2007: // FD_MICROSTRAIN_VALUE_7 (NUM 7)
                    return sampleData.fMicroValue8;
                case 0x2008: // FD_MICROSTRAIN_VALUE_8 (NUM 8)
                    return sampleData.fMicroValue9;
                case 0x2009: // FD_MICROSTRAIN_VALUE_9 (NUM 9)
                    return sampleData.fMicroValue10;
                case 0x200A: // FD_MICROSTRAIN_VALUE_10 (NUM 10)
                    return sampleData.fMicroValue11;
                case 0x200B: // FD_MICROSTRAIN_VALUE_11 (NUM 11)
                    return sampleData.fMicroValue12;
                case 0x200C: // FD_MICROSTRAIN_VALUE_12 (NUM 12)
                    return sampleData.fMicroValue13;
                case 0x200D: // FD_MICROSTRAIN_VALUE_13 (NUM 13)
                    return sampleData.fMicroValue14;
                case 0x200E: // FD_MICROSTRAIN_VALUE_14 (NUM 14)
                    return sampleData.fMicroValue15;
                case 0x200F: // FD_MICROSTRAIN_VALUE_15 (NUM 15)
                    return sampleData.fMicroValue16;
                case 0x2810: // FD_VIDEO_HOR_EXT (10256)
                    // 0x2810 returns the same field as 0x1026, and 0x2800 the same field as
                    // 0x1027.
                    return sampleData.fVideoExtensometer;
                case 0x2818: // FD_VIDEO_HOR_EXT (10264)
                    return sampleData.fVideoExtensometerH;
                case 0x2800: // FD_AUTO_EXT (10240)
                    return sampleData.fAutoExtensometer;
                // 应变片通道 (FD_EXT0_SRC_EX 到 FD_EXT14_SRC)
                case 0x4000: // FD_EXT0_SRC
                    // Gauge ids 0x4000 to 0x4010 map in order to fGaugeStrain1 to fGaugeStrain17.
                    return sampleData.fGaugeStrain1;
                case 0x4001: // FD_EXT1_SRC
                    return sampleData.fGaugeStrain2;
                case 0x4002: // FD_EXT0_SRC_EX
                    return sampleData.fGaugeStrain3;
                case 0x4003: // FD_EXT1_SRC_EX
                    return sampleData.fGaugeStrain4;
                case 0x4004: // FD_EXT2_SRC
                    return sampleData.fGaugeStrain5;
                case 0x4005: // FD_EXT3_SRC
                    return sampleData.fGaugeStrain6;
                case 0x4006: // FD_EXT4_SRC
                    return sampleData.fGaugeStrain7;
                case 0x4007: // FD_EXT5_SRC
                    return sampleData.fGaugeStrain8;
                case 0x4008: // FD_EXT6_SRC
                    return sampleData.fGaugeStrain9;
                case 0x4009: // FD_EXT7_SRC
                    return sampleData.fGaugeStrain10;
                case 0x400A: // FD_EXT8_SRC
                    return sampleData.fGaugeStrain11;
                case 0x400B: // FD_EXT9_SRC
                    return sampleData.fGaugeStrain12;
                case 0x400C: // FD_EXT10_SRC
                    return sampleData.fGaugeStrain13;
                case 0x400D: // FD_EXT11_SRC
                    return sampleData.fGaugeStrain14;
                case 0x400E: // FD_EXT12_SRC
                    return sampleData.fGaugeStrain15;
                case 0x400F: // FD_EXT13_SRC
                    return sampleData.fGaugeStrain16;
                case 0x4010: // FD_EXT14_SRC
                    return sampleData.fGaugeStrain17;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// A key present in paramValues wins even if its value is 0. Otherwise the parameter is
        /// evaluated from its channel formula in the machine file, and 0 means neither source
        /// supplied it.
        /// </summary>
        private static float GetParamValueFromDictionary(IReadOnlyDictionary<int, float> paramValues, uint paramId)
        {
            // 从预加载的字典中获取参数值
            float value;
            if (paramValues != null && paramValues.TryGetValue((int)paramId, out value))
            {
                return value;
            }

            // 如果字典中没有，尝试递归查找
            float fallbackValue = CalculateParameterRecursively(paramId, null);
            if (fallbackValue != 0)
            {
                return fallbackValue;
            }

            return 0;
        }

        private static float GetParamValueFromDatabase(uint paramId)
        {
            // 第一优先：CalParam（计算参数）
            if (Support.ModuleDeclare.SearchDataInfo.CalParam != null)
            {
                foreach (var param in Support.ModuleDeclare.SearchDataInfo.CalParam)
                {
                    if (param.ParamID == (int)paramId)
                    {
                        return (float)SafeParseDouble(param.ParamValue);
                    }
                }
            }

            // 第二优先：ResultParm（结果参数）
            if (Support.ModuleDeclare.SearchDataInfo.ResultParm != null)
            {
                foreach (var param in Support.ModuleDeclare.SearchDataInfo.ResultParm)
                {
                    if (param.ParamID == (int)paramId)
                    {
                        return (float)SafeParseDouble(param.ParamValue);
                    }
                }
            }

            // 第三优先：UserParm（用户参数）
            if (Support.ModuleDeclare.SearchDataInfo.UserParm != null)
            {
                foreach (var param in Support.ModuleDeclare.SearchDataInfo.UserParm)
                {
                    if (param.ParamID == (int)paramId)
                    {
                        return (float)SafeParseDouble(param.ParamValue);
                    }
                }
            }

            // 回退策略：如果在缓存中找不到，直接查询数据库
            float dbValue = QueryParamValueFromDatabase(paramId);
            if (dbValue != 0)
            {
                return dbValue;
            }

            return 0;
        }

        /// <summary>
        /// Evaluates a parameter defined by a channel formula in the machine file at
        /// SansMachineFilePath. It finds the channel linked to the parameter, reads that channel's
        /// formula on axis 1 and applies it. visitedParams holds the chain of parameters being
        /// evaluated; a parameter that reappears in its own chain yields 0 instead of recursing,
        /// whereas channel cycles throw. The id is removed in finally, so sibling cells may share
        /// it.
        /// </summary>
        private static float CalculateParameterRecursively(uint paramId, HashSet<uint> visitedParams = null)
        {
            // 递归计算参数值：
            // 如果参数是通过公式复合计算出来的，
            // 则使用相关通道的值分别递归计算，在此过程中进行复合运算

            if (visitedParams == null)
            {
                visitedParams = new HashSet<uint>();
            }

            if (visitedParams.Contains(paramId))
            {
                return 0;
            }

            visitedParams.Add(paramId);
            try
            {
                int targetChannel = FindChannelForParameter(paramId);
                if (targetChannel == 0)
                {
                    return 0;
                }

                string dbPath = Support.ModuleDeclare.SansMachineFilePath;
                int functionId;
                List<ChannelCell> channelCells;
                // Formulas read here share ChannelCache with sample files, keyed by the machine
                // file's path.
                if (!ReadChannelListWithCache(dbPath, targetChannel, 1, out functionId, out channelCells))
                {
                    return 0;
                }

                // 递归计算复合通道的值
                return CalculateChannelFormula(dbPath, targetChannel, functionId, channelCells, visitedParams);
            }
            finally
            {
                visitedParams.Remove(paramId);
            }
        }

        /// <summary>
        /// Looks up the channel linked to paramId in the machine file, trying CalParam first and
        /// then ResultParam and taking the first row of each. A missing row or a non-integer
        /// Channel falls through to the next table. 0 means no link, no path or a failed open.
        /// </summary>
        private static int FindChannelForParameter(uint paramId)
        {
            string dbPath = Support.ModuleDeclare.SansMachineFilePath;
            if (string.IsNullOrEmpty(dbPath))
            {
                return 0;
            }

            long dbHandle = 0;
            IntPtr dbPathPtr = IntPtr.Zero;

            try
            {
                dbPathPtr = CreateUtf8Pointer(dbPath);
                if (SqliteDbHelper.sdb_open_db(dbPathPtr, out dbHandle) != SqliteDbHelper.SDB_OK)
                {
                    return 0;
                }

                string sql = $"SELECT Channel FROM CalParam WHERE ParamId = {paramId} LIMIT 1";
                // queryHandle is reused for the second query; each query is closed in its own
                // finally before the next one opens.
                long queryHandle = 0;
                if (SqliteDbHelper.sdb_open_query(dbHandle, sql, out queryHandle) == SqliteDbHelper.SDB_OK)
                {
                    try
                    {
                        if (SqliteDbHelper.sdb_move_next(queryHandle) == SqliteDbHelper.SDB_ROW)
                        {
                            // Channel is read as text and parsed with current-culture integer
                            // rules, and a non-numeric value counts as no match.
                            string valueStr = Marshal.PtrToStringUni(SqliteDbHelper.sdb_column_text16(queryHandle, 0));
                            int channel;
                            if (int.TryParse(valueStr, out channel))
                            {
                                return channel;
                            }
                        }
                    }
                    finally
                    {
                        SqliteDbHelper.sdb_close_query(queryHandle);
                    }
                }

                sql = $"SELECT Channel FROM ResultParam WHERE ParamId = {paramId} LIMIT 1";
                if (SqliteDbHelper.sdb_open_query(dbHandle, sql, out queryHandle) == SqliteDbHelper.SDB_OK)
                {
                    try
                    {
                        if (SqliteDbHelper.sdb_move_next(queryHandle) == SqliteDbHelper.SDB_ROW)
                        {
                            string valueStr = Marshal.PtrToStringUni(SqliteDbHelper.sdb_column_text16(queryHandle, 0));
                            int rslt;
                            if (int.TryParse(valueStr, out rslt))
                            {
                                return rslt;
                            }
                        }
                    }
                    finally
                    {
                        SqliteDbHelper.sdb_close_query(queryHandle);
                    }
                }
            }
            finally
            {
                // The database and the path buffer are released on every return, including the
                // early ones from inside the query blocks.
                if (dbHandle != 0)
                {
                    SqliteDbHelper.sdb_close_db(dbHandle);
                }
                if (dbPathPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(dbPathPtr);
                }
            }

            return 0;
        }

        /// <summary>
        /// Evaluates a formula without any sample. Constants give their integer Value, and
        /// calculation parameters recurse through CalculateParameterRecursively. Max, Min, Sum, Avg
        /// and Multiple are applied over all values; any other function id returns the first value.
        /// Example: constant cells 2 and 3 give 6 for Multiple, 5 for Sum and 2 for Substract.
        /// </summary>
        private static float CalculateChannelFormula(string fileName, int channelId, int functionId, List<ChannelCell> channelCells, HashSet<uint> visitedParams)
        {
            // 简化的复合通道计算实现

            List<double> paramValues = new List<double>();

            foreach (var cell in channelCells)
            {
                double value = 0;
                switch (cell.ParamId)
                {
                    case 10: // CONSTANT
                        value = cell.Value;
                        break;
                    case 20: // DATACHANNEL
                        value = 0; // 简化处理
                        break;
                    case 30: // USERPARAM
                        value = 0; // 简化处理
                        break;
                    case 40: // CALPARAM
                             // 处理计算参数 - 递归计算
                        value = CalculateParameterRecursively((uint)cell.Value, visitedParams);
                        break;
                }
                paramValues.Add(value);
            }

            // 简化的计算实现
            double result = 0;
            switch (functionId)
            {
                case ChannelFuncMaxInner:
                case ChannelFuncMax:
                    // An empty list gives 0 for Max, Min and Avg because the LINQ methods throw on
                    // an empty sequence. Multiple starts from 1, so an empty list gives 1.
                    result = paramValues.Count > 0 ? paramValues.Max() : 0;
                    break;
                case ChannelFuncMinInner:
                case ChannelFuncMin:
                    result = paramValues.Count > 0 ? paramValues.Min() : 0;
                    break;
                case ChannelFuncSum:
                    result = paramValues.Sum();
                    break;
                case ChannelFuncAvg:
                    result = paramValues.Count > 0 ? paramValues.Average() : 0;
                    break;
                case ChannelFuncMultiple:
                    result = 1;
                    foreach (var val in paramValues)
                    {
                        result *= val;
                    }
                    break;
                default:
                    result = paramValues.Count > 0 ? paramValues[0] : 0;
                    break;
            }

            return (float)result;
        }

        /// <summary>
        /// Reads the first ParamValue row for paramId from the machine file's ParamValue table and
        /// parses it. No path, a failed open, no row or unparseable text all give 0.
        /// </summary>
        private static float QueryParamValueFromDatabase(uint paramId)
        {
            // 从标定文件数据库直接查询参数值
            string dbPath = Support.ModuleDeclare.SansMachineFilePath;
            if (string.IsNullOrEmpty(dbPath))
            {
                return 0;
            }

            long dbHandle = 0;
            IntPtr dbPathPtr = IntPtr.Zero;

            try
            {
                dbPathPtr = CreateUtf8Pointer(dbPath);
                if (SqliteDbHelper.sdb_open_db(dbPathPtr, out dbHandle) != SqliteDbHelper.SDB_OK)
                {
                    return 0;
                }

                string sql = $"SELECT ParamValue FROM ParamValue WHERE ParamId = {paramId} LIMIT 1";
                long queryHandle = 0;
                if (SqliteDbHelper.sdb_open_query(dbHandle, sql, out queryHandle) == SqliteDbHelper.SDB_OK)
                {
                    try
                    {
                        if (SqliteDbHelper.sdb_move_next(queryHandle) == SqliteDbHelper.SDB_ROW)
                        {
                            return (float)SafeParseDouble(Marshal.PtrToStringUni(SqliteDbHelper.sdb_column_text16(queryHandle, 0)));
                        }
                    }
                    finally
                    {
                        SqliteDbHelper.sdb_close_query(queryHandle);
                    }
                }
            }
            finally
            {
                if (dbHandle != 0)
                {
                    SqliteDbHelper.sdb_close_db(dbHandle);
                }
                if (dbPathPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(dbPathPtr);
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns unmanaged memory holding the text as NUL-terminated UTF-8. The caller owns it
        /// and must release it with Marshal.FreeHGlobal, as the database helpers here do in their
        /// finally blocks. Null is treated as empty, which gives a single zero byte.
        /// </summary>
        private static IntPtr CreateUtf8Pointer(string text)
        {
            byte[] utf8 = Encoding.UTF8.GetBytes(text ?? string.Empty);
            byte[] terminated = new byte[utf8.Length + 1];
            Array.Copy(utf8, terminated, utf8.Length);

            IntPtr ptr = Marshal.AllocHGlobal(terminated.Length);
            Marshal.Copy(terminated, 0, ptr, terminated.Length);
            return ptr;
        }

        /// <summary>
        /// Returns the raw text of a parameter from the in-memory SearchDataInfo lists, searching
        /// CalParam, then ResultParm, then UserParm. Entries with empty text are skipped, so an
        /// empty CalParam entry lets a ResultParm entry with the same id supply the text. An id
        /// found nowhere gives an empty string.
        /// </summary>
        private static string GetParamValueTextFromDatabase(uint paramId)
        {
            // 从参数表中获取参数的文本值
            // 第一优先：CalParam（计算参数）
            if (Support.ModuleDeclare.SearchDataInfo.CalParam != null)
            {
                foreach (var param in Support.ModuleDeclare.SearchDataInfo.CalParam)
                {
                    if (param.ParamID == (int)paramId && !string.IsNullOrEmpty(param.ParamValue))
                    {
                        return param.ParamValue;
                    }
                }
            }

            // 第二优先：ResultParm（结果参数）
            if (Support.ModuleDeclare.SearchDataInfo.ResultParm != null)
            {
                foreach (var param in Support.ModuleDeclare.SearchDataInfo.ResultParm)
                {
                    if (param.ParamID == (int)paramId && !string.IsNullOrEmpty(param.ParamValue))
                    {
                        return param.ParamValue;
                    }
                }
            }

            // 第三优先：UserParm（用户参数）
            if (Support.ModuleDeclare.SearchDataInfo.UserParm != null)
            {
                foreach (var param in Support.ModuleDeclare.SearchDataInfo.UserParm)
                {
                    if (param.ParamID == (int)paramId && !string.IsNullOrEmpty(param.ParamValue))
                    {
                        return param.ParamValue;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Drops every cached formula and the switch state, and empties the active per-axis lists
        /// in place. The cache holds its own copies, so clearing those lists cannot change a cached
        /// entry. Cached formulas are otherwise kept until this is called.
        /// </summary>
        public static void ClearChannelCache()
        {
            ResetSwitchState();
            ChannelCache.Clear();
            ChannelCellListParamX?.Clear();
            ChannelCellListParamY?.Clear();
        }

        private static ChannelCell? ParseChannelRecord(string record)
        {
            if (string.IsNullOrWhiteSpace(record))
            {
                return null;
            }

            // Fields are split on commas only. Integer parsing allows surrounding spaces and a
            // sign, so " 20, -5" gives ParamId 20 and Value -5. A record with a single field, such
            // as "20", is rejected.
            string[] items = record.Split(',');
            if (items.Length < 2)
            {
                return null;
            }

            var cell = new ChannelCell
            {
                ParamId = ParseInt(items[0]),
                Value = ParseInt(items[1])
            };

            // With four or more fields, a constant's second field is also kept as a double, so a
            // fractional constant survives. "10,2.5,0,0" gives Value 0 (it does not parse as int)
            // but jisuanValue 2.5, and jisuanValue is what gets used. Other records have no
            // jisuanValue and are resolved by ParamId; a third field on its own is ignored.
            if (items.Length >= 4)
            {
                if (cell.ParamId == 10)
                {
                    cell.jisuanValue = SafeParseDouble(items[1]);
                }
                cell.UnitClass = ParseInt(items[2]);
                cell.UnitIndex = ParseInt(items[3]);
            }

            return cell;
        }

        private static int ParseInt(string value)
        {
            // Blank or non-integer text gives 0, so "2.5" and "abc" both become 0. Parsing uses
            // the invariant culture.
            if (string.IsNullOrWhiteSpace(value))
            {
                return 0;
            }

            int parsed;
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
            {
                return 0;
            }

            return parsed;
        }

        private static double SafeParseDouble(object value)
        {
            // Boxed doubles and floats are returned directly. Anything else is formatted with the
            // invariant culture and parsed with NumberStyles.Any, which accepts thousands
            // separators and exponents, so "1,234.5" gives 1234.5 and "1e3" gives 1000. Null or
            // unparseable input gives 0.
            if (value == null)
            {
                return 0;
            }

            if (value is double)
            {
                return (double)value;
            }

            if (value is float)
            {
                return (float)value;
            }

            double parsedDouble;
            if (double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out parsedDouble))
            {
                return parsedDouble;
            }

            return 0;
        }

        // 特殊应变通道65536的物理通道映射函数
        public static int Get65536PhysicalChannel(string fileName)
        {
            // Returns the Value of the first data-channel cell in CD_DEFORM's axis-0 formula, or 0
            // when there is no formula or no data-channel cell. Because the read is cached, the
            // mapping stays fixed until ClearChannelCache.
            int functionId;
            List<ChannelCell> channelCells;
            if (!ReadChannelListWithCache(fileName, Support.ModuleDeclare.CD_DEFORM, 0, out functionId, out channelCells))
            {
                return 0;
            }

            if (channelCells == null || channelCells.Count == 0)
            {
                return 0;
            }

            foreach (var cell in channelCells)
            {
                if (cell.ParamId == 20)
                {
                    return cell.Value;
                }
            }

            return 0;
        }

        private static bool IsPhysicalChannel(int channelId)
        {
            // Physical ids are read straight from sample fields, without a formula lookup. The
            // ranges include ids that have no field in GetDataChannelValue, which read as 0. They
            // exclude 0x2818, which that map does have.
            if (channelId >= 0x1000 && channelId <= 0x10CA)
            {
                return true;
            }

            if (channelId >= 0x2000 && channelId <= 0x200F)
            {
                return true;
            }

            if (channelId >= 0x2100 && channelId <= 0x214F)
            {
                return true;
            }

            if (channelId == 0x2800)
            {
                return true;
            }

            if (channelId == 0x2810)
            {
                return true;
            }

            if (channelId >= 0x4000 && channelId <= 0x4010)
            {
                return true;
            }

            return false;
        }
    }
}
