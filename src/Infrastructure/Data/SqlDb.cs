/*
 * Holds a native database handle opened read-only through SqliteDbHelper. The native library is
 * initialized once per process under a lock. The path is passed as a null-terminated UTF-8 buffer
 * that is freed right after the open call. Handle is given to query code such as
 * SqliteQueryHelper.Execute, and Dispose or the finalizer closes it and resets it to 0.
 */
using System;
using System.Runtime.InteropServices;
using System.Text; 
using CallaRio.Infrastructure.DbHelper;
using SqliteDb = CallaRio.Infrastructure.DbHelper.SqliteDbHelper;

namespace CallaRio.Infrastructure.Data
{
    public sealed class SqlDb : IDisposable
    {
        private static bool _initialized;
        private static readonly object InitLock = new object();

        public long Handle { get; private set; }

        public SqlDb(string path, bool readOnly = true)
        {
            // Writable mode is rejected before any native call is made.
            if (!readOnly)
            {
                throw new NotSupportedException("当前实现仅支持只读方式打开数据库。");
            }

            EnsureInitialized();

            IntPtr pathPtr = IntPtr.Zero;
            try
            {
                pathPtr = CreateUtf8Pointer(path);
                long handle;
                // On failure this throws and Handle stays 0, so Dispose and the finalizer skip the
                // close.
                long result = SqliteDb.sdb_open_db(pathPtr, out handle);
                if (result != SqliteDb.SDB_OK)
                {
                    throw new InvalidOperationException(string.Format("打开数据库失败，错误码：{0}", result));
                }
                Handle = handle;
            }
            finally
            {
                if (pathPtr != IntPtr.Zero)
                {
                    // Freed in finally whether the open call succeeded or threw.
                    Marshal.FreeHGlobal(pathPtr);
                }
            }
        }

        public void Dispose()
        {
            if (Handle != 0L)
            {
                try
                {
                    SqliteDb.sdb_close_db(Handle);
                }
                catch
                {
                    // ignore native errors on dispose
                }
                // Zeroing makes a second Dispose, or the later finalizer run, a no-op.
                Handle = 0L;
            }
            GC.SuppressFinalize(this);
        }

        ~SqlDb()
        {
            Dispose();
        }

        private static void EnsureInitialized()
        {
            if (_initialized)
            {
                return;
            }

            // Double-checked: the inner test stops a second thread that waited on the lock from
            // initializing again.
            lock (InitLock)
            {
                if (_initialized)
                {
                    return;
                }
                SqliteDb.sdb_initialize();
                _initialized = true;
            }
        }

        private static IntPtr CreateUtf8Pointer(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            // One extra zero byte ends the string for native code; for example "a.db" gives 4
            // bytes plus the terminator, 5 in all, and null gives a lone zero byte.
            byte[] buffer = new byte[bytes.Length + 1];
            Array.Copy(bytes, buffer, bytes.Length);
            IntPtr ptr = Marshal.AllocHGlobal(buffer.Length);
            Marshal.Copy(buffer, 0, ptr, buffer.Length);
            return ptr;
        }
    }
}
