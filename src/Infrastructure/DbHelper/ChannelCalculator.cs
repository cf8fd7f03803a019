/*
 * Hands managed channel arrays to a native logic-channel calculation and maps its integer status
 * onto CalcResult. CalculateLogicChannel pins the destination buffer, the id array, every source
 * channel array, a table of those channels' addresses and any float parameters, so the native call
 * gets stable pointers. It then calls NativeMethods.CalcLogicChannelEx and releases every pin in a
 * finally block, whether the call returns or throws. CreateChannelDataArray builds zero-filled
 * jagged arrays in the shape the calculation takes.
 */
using System;
using System.Runtime.InteropServices;

namespace CallaRio.Infrastructure.DbHelper
{
    public class ChannelCalculator
    {
        /// <summary>
        /// The native integer result is cast straight to this enum, so a code outside 0 to 4
        /// becomes an unnamed enum value rather than an error.
        /// </summary>
        public enum CalcResult
        {
            Success = 0,
            FormulaNotFound = 1,
            TemplateNotFound = 2,
            ParameterError = 3,
            CalculationError = 4,
        }

        public static unsafe CalcResult CalculateLogicChannel(
            string standard,
            uint funcId,
            float[] destChannel,
            uint[] channelIds,
            float[][] channelData,
            long channelSize,
            long switchSize,
            float[]? parameters = null,
            string? strParam = null)
        {
            // 参数检查
            if (destChannel == null)
                throw new ArgumentNullException(nameof(destChannel));
            if (channelIds == null)
                throw new ArgumentNullException(nameof(channelIds));
            if (channelData == null)
                throw new ArgumentNullException(nameof(channelData));

            // The channel count comes from channelIds alone. If channelData has fewer rows, the
            // pinning loop throws and the finally block frees whatever was already pinned.
            int channelCount = channelIds.Length;
            // A null parameter array gives a count of 0, which goes to the native call with a zero
            // pointer.
            int paramCount = parameters?.Length ?? 0;

            // 准备通道数据指针
            IntPtr[] channelPtrs = new IntPtr[channelCount];

            // 固定所有通道数据，防止GC移动
            GCHandle[] channelHandles = new GCHandle[channelCount];
            GCHandle destHandle = GCHandle.Alloc(destChannel, GCHandleType.Pinned);
            GCHandle idsHandle = GCHandle.Alloc(channelIds, GCHandleType.Pinned);
            // The pointer table is itself pinned because the native side receives the address of
            // this array, not the arrays it points to.
            GCHandle ptrsHandle = GCHandle.Alloc(channelPtrs, GCHandleType.Pinned);
            GCHandle paramHandle = default;

            try
            {
                // 固定每个通道的数据
                for (int i = 0; i < channelCount; i++)
                {
                    channelHandles[i] = GCHandle.Alloc(channelData[i], GCHandleType.Pinned);
                    // Slot i holds the address of channelData[i], so with three ids the table
                    // carries three addresses in the same order as the ids.
                    channelPtrs[i] = channelHandles[i].AddrOfPinnedObject();
                }

                // 如果有参数，也固定
                IntPtr paramsPtr = IntPtr.Zero;
                if (parameters != null)
                {
                    paramHandle = GCHandle.Alloc(parameters, GCHandleType.Pinned);
                    paramsPtr = paramHandle.AddrOfPinnedObject();
                }

                // 调用原生方法
                int result = NativeMethods.CalcLogicChannelEx(
                    standard,
                    funcId,
                    destHandle.AddrOfPinnedObject(),
                    idsHandle.AddrOfPinnedObject(),
                    ptrsHandle.AddrOfPinnedObject(),
                    channelCount,
                    channelSize,
                    switchSize,
                    paramsPtr,
                    paramCount,
                    strParam);

                return (CalcResult)result;
            }
            finally
            {
                // 清理所有固定
                if (destHandle.IsAllocated) destHandle.Free();
                // The IsAllocated checks let cleanup run after a partial failure, since unused
                // slots are default handles that report false.
                if (idsHandle.IsAllocated) idsHandle.Free();
                if (ptrsHandle.IsAllocated) ptrsHandle.Free();
                if (paramHandle.IsAllocated) paramHandle.Free();

                for (int i = 0; i < channelCount; i++)
                {
                    if (channelHandles[i].IsAllocated)
                        channelHandles[i].Free();
                }
            }
        }

        private static float GetParamValueFromDatabase(uint paramId)
        {
            return 0.0f;
        }

        // 用于测试的辅助方法
        public static float[][] CreateChannelDataArray(int channelCount, int dataSize)
        {
            // Each row has length dataSize, so (2, 4) gives two arrays of four zeros.
            float[][] result = new float[channelCount][];
            for (int i = 0; i < channelCount; i++)
            {
                result[i] = new float[dataSize];
            }
            return result;
        }
    }
}
