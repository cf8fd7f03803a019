/*
 * Stand-in for sdbapi64.dll, the Windows-only read-only SQLite cursor library that CallaRio
 * imports in src/Infrastructure/DbHelper/SqliteDbHelper.cs ([DllImport("sdbapi64.dll")]).
 * Written from the program's own calls (SqliteDbHelper, SqlDb, SqliteQueryHelper, ModuleFunction,
 * ModuleChannelCal) over Debian's libsqlite3; built as libsdbapi64.so, which Mono loads for
 * "sdbapi64.dll" when it lies beside CallaRio.exe.
 *
 * Contract as the callers use it:
 *  - Cdecl; every integer argument and result is 64-bit (C# long); handles are opaque int64,
 *    0 means none.
 *  - sdb_open_db(utf8 path, int64 *out): opens read-only; 0 on success, otherwise an SQLite
 *    error code and *out = 0. A file that is not a database fails here, not later.
 *  - sdb_open_query(conn, utf8 sql, int64 *out): prepares only (column count and names are read
 *    before the first sdb_move_next); non-zero on any error, e.g. a missing table.
 *  - sdb_move_next(rs): the sqlite3_step code (100 = SQLITE_ROW, 101 = SQLITE_DONE). Once the
 *    statement has finished or failed, further calls return that code again instead of
 *    restarting it.
 *  - sdb_column_name16 / sdb_column_text16: NUL-terminated UTF-16 in native byte order (what
 *    Marshal.PtrToStringUni reads), not wchar_t; sdb_column_text: the raw UTF-8 bytes; the text
 *    getters give a NULL pointer for SQL NULL. sdb_column_double gives 0 for NULL. The pointers
 *    stay valid until the next step/close of the same record set (SQLite's rules).
 *  - sdb_close_query(0) and sdb_close_db(0) are harmless.
 *  - Several connections may be open at once on different threads: there is no shared mutable
 *    state here, and each connection is opened with SQLITE_OPEN_FULLMUTEX.
 */

#include <sqlite3.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#if defined(_WIN32)
#define SDB_API __declspec(dllexport)
#else
#define SDB_API __attribute__((visibility("default")))
#endif

typedef struct sdb_query {
    sqlite3_stmt *stmt;
    int last_rc;   /* 0 before the first step, then the last sqlite3_step code */
} sdb_query;

static sqlite3 *as_conn(int64_t h)
{
    return (sqlite3 *)(intptr_t)h;
}

static sdb_query *as_query(int64_t h)
{
    return (sdb_query *)(intptr_t)h;
}

/* A column getter is meaningful only while a row is current and the index is in range. */
static sqlite3_stmt *row_column(int64_t rs, int64_t index)
{
    sdb_query *q = as_query(rs);
    if (q == NULL || q->last_rc != SQLITE_ROW) {
        return NULL;
    }
    if (index < 0 || index >= sqlite3_column_count(q->stmt)) {
        return NULL;
    }
    return q->stmt;
}

SDB_API int64_t sdb_initialize(void)
{
    return sqlite3_initialize();
}

SDB_API int64_t sdb_open_db(const char *utf8Path, int64_t *connectionHandle)
{
    sqlite3 *db = NULL;
    sqlite3_stmt *probe = NULL;
    int rc;

    if (connectionHandle != NULL) {
        *connectionHandle = 0;
    }
    if (utf8Path == NULL || connectionHandle == NULL) {
        return SQLITE_MISUSE;
    }
    if (utf8Path[0] == '\0') {
        /* SQLite would open a private temporary database for "": that is not a test file. */
        return SQLITE_CANTOPEN;
    }

    rc = sqlite3_open_v2(utf8Path, &db, SQLITE_OPEN_READONLY | SQLITE_OPEN_FULLMUTEX, NULL);
    if (rc != SQLITE_OK) {
        sqlite3_close(db); /* sqlite3_open_v2 may allocate a handle even on failure */
        return rc;
    }

    /* The testing software may still be writing the file: wait for its locks. */
    sqlite3_busy_timeout(db, 5000);

    /* SQLite opens lazily; read the schema now so a non-database file fails here. */
    rc = sqlite3_prepare_v2(db, "SELECT count(*) FROM sqlite_master", -1, &probe, NULL);
    if (rc == SQLITE_OK) {
        rc = sqlite3_step(probe);
        rc = (rc == SQLITE_ROW || rc == SQLITE_DONE) ? SQLITE_OK : rc;
    }
    sqlite3_finalize(probe);
    if (rc != SQLITE_OK) {
        sqlite3_close(db);
        return rc;
    }

    *connectionHandle = (int64_t)(intptr_t)db;
    return SQLITE_OK;
}

SDB_API int64_t sdb_close_db(int64_t connectionHandle)
{
    /* close_v2: if a record set is still open, SQLite frees the connection when it is closed. */
    return sqlite3_close_v2(as_conn(connectionHandle));
}

SDB_API int64_t sdb_open_query(int64_t connectionHandle, const char *sql, int64_t *recordSetHandle)
{
    sqlite3 *db = as_conn(connectionHandle);
    sqlite3_stmt *stmt = NULL;
    sdb_query *q;
    int rc;

    if (recordSetHandle != NULL) {
        *recordSetHandle = 0;
    }
    if (db == NULL || sql == NULL || recordSetHandle == NULL) {
        return SQLITE_MISUSE;
    }

    rc = sqlite3_prepare_v2(db, sql, -1, &stmt, NULL);
    if (rc != SQLITE_OK) {
        sqlite3_finalize(stmt);
        return rc;
    }
    if (stmt == NULL) {
        /* Empty SQL or only a comment: nothing to run. */
        return SQLITE_MISUSE;
    }

    q = (sdb_query *)calloc(1, sizeof(*q));
    if (q == NULL) {
        sqlite3_finalize(stmt);
        return SQLITE_NOMEM;
    }
    q->stmt = stmt;
    q->last_rc = 0;
    *recordSetHandle = (int64_t)(intptr_t)q;
    return SQLITE_OK;
}

SDB_API int64_t sdb_close_query(int64_t recordSetHandle)
{
    sdb_query *q = as_query(recordSetHandle);
    if (q == NULL) {
        return SQLITE_OK;
    }
    /* finalize repeats the last step error; closing itself succeeded. */
    sqlite3_finalize(q->stmt);
    free(q);
    return SQLITE_OK;
}

SDB_API int64_t sdb_move_next(int64_t recordSetHandle)
{
    sdb_query *q = as_query(recordSetHandle);
    if (q == NULL) {
        return SQLITE_MISUSE;
    }
    if (q->last_rc != 0 && q->last_rc != SQLITE_ROW) {
        /* Finished or failed: do not let sqlite3_step restart the statement. */
        return q->last_rc;
    }
    q->last_rc = sqlite3_step(q->stmt);
    return q->last_rc;
}

SDB_API int64_t sdb_column_count(int64_t recordSetHandle)
{
    sdb_query *q = as_query(recordSetHandle);
    if (q == NULL) {
        return 0;
    }
    return sqlite3_column_count(q->stmt);
}

SDB_API const void *sdb_column_name16(int64_t recordSetHandle, int64_t index)
{
    sdb_query *q = as_query(recordSetHandle);
    if (q == NULL || index < 0 || index >= sqlite3_column_count(q->stmt)) {
        return NULL;
    }
    return sqlite3_column_name16(q->stmt, (int)index);
}

SDB_API double sdb_column_double(int64_t recordSetHandle, int64_t index)
{
    sqlite3_stmt *stmt = row_column(recordSetHandle, index);
    if (stmt == NULL || sqlite3_column_type(stmt, (int)index) == SQLITE_NULL) {
        return 0.0;
    }
    return sqlite3_column_double(stmt, (int)index);
}

SDB_API const unsigned char *sdb_column_text(int64_t recordSetHandle, int64_t index)
{
    sqlite3_stmt *stmt = row_column(recordSetHandle, index);
    if (stmt == NULL || sqlite3_column_type(stmt, (int)index) == SQLITE_NULL) {
        return NULL;
    }
    return sqlite3_column_text(stmt, (int)index);
}

SDB_API const void *sdb_column_text16(int64_t recordSetHandle, int64_t index)
{
    sqlite3_stmt *stmt = row_column(recordSetHandle, index);
    if (stmt == NULL || sqlite3_column_type(stmt, (int)index) == SQLITE_NULL) {
        return NULL;
    }
    return sqlite3_column_text16(stmt, (int)index);
}
