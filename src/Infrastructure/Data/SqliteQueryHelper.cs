/*
 * Runs a SQL statement on a connection handle and copies every result into a DataTable of string
 * columns. Column names are read as UTF-16 and cell values as null-terminated bytes. Each cell is
 * decoded as strict UTF-8, then GB2312, then the system default code page, and is then passed
 * through ModuleFunction.ResolveDisplayName. The native query handle is closed in finally.
 * TryDecodeUtf8 and Utf8DetectionFallback form a separate UTF-8 check that does not throw and
 * records whether any byte was invalid.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Text;
using AntdUI;
using CallaRio.Infrastructure.DbHelper;
using SqliteDb = CallaRio.Infrastructure.DbHelper.SqliteDbHelper;

namespace CallaRio.Infrastructure.Data
{
    internal static class SqliteQueryHelper
    {
        /// <summary>
        /// No BOM, and throwOnInvalidBytes is true, so invalid bytes raise
        /// DecoderFallbackException, which drives the GB2312 fallback.
        /// </summary>
        private static readonly UTF8Encoding Utf8Strict = new UTF8Encoding(false, true);
        private static readonly Encoding Gb2312 = Encoding.GetEncoding("GB2312");

        public static DataTable Execute(long connectionHandle, string sql)
        {
            if (sql == null)
            {
                throw new ArgumentNullException("sql");
            }

            long queryHandle;
            long result = SqliteDb.sdb_open_query(connectionHandle, sql, out queryHandle);
            if (result != SqliteDb.SDB_OK)
            {
                // The error message includes the full SQL text and the native result code.
                throw new InvalidOperationException(string.Concat("执行 SQL 失败（错误码 ", result, "）：", sql));
            }

            try
            {
                // A negative native count is clamped to 0, giving a table with no columns; rows
                // are still stepped through but hold no values.
                int columnCount = Math.Max(0, (int)SqliteDb.sdb_column_count(queryHandle));
                DataTable table = new DataTable();

                for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
                {
                    IntPtr namePtr = SqliteDb.sdb_column_name16(queryHandle, columnIndex);
                    string columnName = PtrToString(namePtr);
                    if (string.IsNullOrWhiteSpace(columnName))
                    {
                        // A blank name becomes "c" plus its index, e.g. an unnamed third column is
                        // "c2". DataTable rejects duplicate names, so two columns with the same
                        // name make Add throw.
                        columnName = string.Concat("c", columnIndex.ToString());
                    }
                    table.Columns.Add(columnName);
                }

                // Reading stops at the first code other than SDB_ROW; the end of the data and an
                // error both end the loop the same way.
                while (SqliteDb.sdb_move_next(queryHandle) == SqliteDb.SDB_ROW)
                {
                    DataRow row = table.NewRow();
                    for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
                    {
                        IntPtr valuePtr = SqliteDb.sdb_column_text(queryHandle, columnIndex);
                        // A null pointer, for example from a NULL cell, becomes an empty string
                        // before translation.
                        string cellValue = PtrToUtf8String(valuePtr);
                        cellValue = ModuleFunction.ResolveDisplayName(cellValue);///模块编号翻译
                        row[columnIndex] = cellValue;
                    }
                    table.Rows.Add(row);
                }

                return table;
            }
            finally
            {
                // Runs even if building the table throws, so the query handle is always released.
                SqliteDb.sdb_close_query(queryHandle);
            }
        }

        private static string PtrToString(IntPtr ptr)
        {
            return ptr == IntPtr.Zero ? string.Empty : Marshal.PtrToStringUni(ptr) ?? string.Empty;
        }

        private static string PtrToUtf8String(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
            {
                return string.Empty;
            }

            // Counts bytes up to the first zero; the value must be null-terminated or the scan
            // runs on.
            int length = 0;
            while (Marshal.ReadByte(ptr, length) != 0)
            {
                length++;
            }

            if (length == 0)
            {
                return string.Empty;
            }

            byte[] buffer = new byte[length];
            Marshal.Copy(ptr, buffer, 0, length);

            try
            {
                // A byte such as 0xFF is invalid UTF-8 and throws here, moving decoding to GB2312.
                return Utf8Strict.GetString(buffer);
            }
            catch (DecoderFallbackException)
            {
                try
                {
                    return Gb2312.GetString(buffer);
                }
                catch
                {
                    // Reached only if GB2312 decoding itself throws.
                    return Encoding.Default.GetString(buffer);
                }
            }
        }

        /// <summary>
        /// Returns the decoded text, with '?' for each invalid sequence, and whether the buffer was
        /// valid UTF-8. A new fallback is made on each call, so the flag covers only this buffer.
        /// </summary>
        private static ValueTuple<string, bool> TryDecodeUtf8(byte[] buffer)
        {
            Utf8DetectionFallback fallback = new Utf8DetectionFallback();
            Encoding utf8 = new UTF8Encoding(false, false) { DecoderFallback = fallback };

            string decoded = utf8.GetString(buffer);
            bool isUtf8 = !fallback.HadInvalidSequence;
            return new ValueTuple<string, bool>(decoded, isUtf8);
        }
        private sealed class Utf8DetectionFallback : DecoderFallback
        {
            public bool HadInvalidSequence { get; private set; }

            /// <summary>
            /// Each invalid sequence is replaced by at most one character.
            /// </summary>
            public override int MaxCharCount
            {
                get { return 1; }
            }

            public override DecoderFallbackBuffer CreateFallbackBuffer()
            {
                return new Buffer(this);
            }

            private sealed class Buffer : DecoderFallbackBuffer
            {
                private readonly Utf8DetectionFallback _parent;
                private bool _waiting;
                private char _replacement;

                public Buffer(Utf8DetectionFallback parent)
                {
                    _parent = parent;
                }

                /// <summary>
                /// Marks the shared fallback as having seen invalid bytes and queues one '?';
                /// returning true tells the decoder a replacement is available.
                /// </summary>
                public override bool Fallback(byte[] bytesUnknown, int index)
                {
                    _parent.HadInvalidSequence = true;
                    _replacement = '?';
                    _waiting = true;
                    return true;
                }

                /// <summary>
                /// Hands out the queued '?' once, then '\0' to signal that nothing remains.
                /// </summary>
                public override char GetNextChar()
                {
                    if (_waiting)
                    {
                        _waiting = false;
                        return _replacement;
                    }
                    return '\0';
                }

                public override bool MovePrevious()
                {
                    if (_waiting)
                    {
                        _waiting = false;
                        return true;
                    }
                    return false;
                }

                public override int Remaining
                {
                    get { return _waiting ? 1 : 0; }
                }

                public override void Reset()
                {
                    _waiting = false;
                }
            }
        }
    }
}
