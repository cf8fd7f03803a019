/*
 * Declares native entry points and function codes for strain, stress and combined-deformation
 * calculations in calcbase64.dll. Strings are passed as UTF-16 with the stdcall convention. From
 * the parameter notes, the value returned by a Get*ChannelParam call sets the size of each stress
 * record. The caller therefore queries that first, then allocates the unmanaged buffers given to
 * CalcLogicChannelEx as IntPtr and keeps them alive for the call. One of the FUNC_ constants is
 * passed as nFuncId. The trailing parameters default to "no parameters", so short calls pass a
 * null pointer, a count of 0 and a null string.
 */
using System;
using System.Runtime.InteropServices;

namespace CallaRio.Infrastructure.DbHelper
{
    /// <summary>
    /// C++ Helper 中的方法功能号和运算函数
    /// </summary>
    public class NativeMethods
    {
        // 应力算式计算功能号
        public const uint FUNC_STRESS = 0x004000F0;
        // 组合变形算式计算功能号
        public const uint FUNC_COMBINED_DEFORM = 0x004000DC;
        // 应变算式计算功能号
        public const uint FUNC_STRAIN = 0x004000D2;
        // 通道采样频率基数
        public const int CHANNEL_RATE_BASE = 0x00020000;

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr GetModuleHandle(string lpModuleName);
        /// <summary>
        /// 获取应力通道的计算参数
        /// </summary>
        /// <param name="strStandard">标准字符串</param>
        /// <returns>返回一个数，用来计算的时候使用</returns>
        [DllImport("calcbase64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern uint GetStressChannelParam(string strStandard);
        /// <summary>
        /// 两向应变片的计算参数
        /// </summary>
        [DllImport("calcbase64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern uint GetStrainChannelParam0(string strStandard);
        /// <summary>
        /// 三向应变计算参数
        /// </summary>
        [DllImport("calcbase64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern uint GetStrainChannelParam1(string strStandard);
        /// <summary>
        /// 该接口能够计算当前算式中使用到的所有逻辑通道，算法与CalcLogicChannel相同，
        /// 算式类型的逻辑通道实际上并未写入到逻辑通道文件中，这个算式只是以一个符号的形式给出了，
        /// 因此在计算算式类型的逻辑通道时，需要得到算式中使用到的所有逻辑通道，
        /// 首先是将使用到的算式类型的先计算出来然后才能计算出最终的算式数据；
        /// </summary>
        /// <param name="strStandard">所在的标准文件，不能为方波或者扫描坐标标准，如果为CBD_2012_MON_FILE可以只计算二向或者三向应变</param>
        /// <param name="nFuncId">不能为 0,否则出错（算式类型见 FUNC_STRESS、FUNC_COMBINED_DEFORM、FUNC_STRAIN）</param>
        /// <param name="pDestChannel">目标输出的逻辑通道 应力数据i为nPeakCount*2(峰峰两个点)+aSig[0]*2(两个开关阀),</param>
        /// <param name="pChannelId">i为nPeakCount*2(峰峰两个点)+aSig[0]*2(两个开关阀)</param>
        /// <param name="ppChannels">传入到算式中的计算点数据指针 i为nPeakCount*2(峰峰两个点)+aSig[0]*2(两个开关阀)</param>
        /// <param name="nChannelCount">所有的应力通道数量=通道总数 * 3（最大、最小、均值）</param>
        /// <param name="nChannelSize">一个应力数据i为nPeakCount*2(峰峰两个点)+aSig[0]*2(两个开关阀),</param>
        /// <param name="nSwitchSize">最大点的数量</param>
        [DllImport("calcbase64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int CalcLogicChannelEx(
           [MarshalAs(UnmanagedType.LPWStr)] string strStandard,  // 所在的标准文件，不能为方波或者扫描坐标标准，如果为CBD_2012_MON_FILE可以只计算二向或者三向应变
           uint nFuncId,   // nFuncId：算式类型，见 FUNC_STRESS、FUNC_COMBINED_DEFORM、FUNC_STRAIN
           IntPtr pDestChannel,   // 目标输出的逻辑通道
           IntPtr pChannelId,   // 目标输出的逻辑通道
           IntPtr ppChannels,   // 传入到算式中的计算点数据指针
           int nChannelCount, // 所有的应力通道数量=通道总数 * 3（最大、最小、均值）
           long nChannelSize, // 目标输出数据的大小，应力的数据为（最大+最小）个数*返回值+（最大+最小均值）*1+2（2个开关）
           long nSwitchSize,    // 一个应力数据的大小，为返回值
           IntPtr pParams = default,  // 参数指针，NULL为无参数
           int nParamCount = 0,   // 参数的个数，0为无参数
           [MarshalAs(UnmanagedType.LPWStr)] string strParam = null// 参数，如果无参数就传入NULL或省略
        );
    }
}
