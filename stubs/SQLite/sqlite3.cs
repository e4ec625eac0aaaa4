// Stand-in for SQLite.NET's low-level binding class SQLite.sqlite3: the C calls, handed on to SQLitePCLRaw (e_sqlite3).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using SQLitePCL;

namespace SQLite
{
	public static partial class sqlite3
	{
		public enum Result
		{
			OK = 0,
			Row = 100,
		}

		// The library's connection and statement objects, by the native handle given to the caller.
		static Dictionary<IntPtr, object> handles = new Dictionary<IntPtr, object>();

		static sqlite3()
		{
			Batteries_V2.Init();
		}

		static IntPtr keep(SafeHandle h)
		{
			var p = h == null ? IntPtr.Zero : h.DangerousGetHandle();
			if (p != IntPtr.Zero)
				lock (handles)
					handles[p] = h;
			return p;
		}

		static T find<T>(IntPtr p) where T : class
		{
			lock (handles)
				return handles.TryGetValue(p, out var h) ? h as T : null;
		}

		static void drop(IntPtr p)
		{
			lock (handles)
				handles.Remove(p);
		}

		public static Result open(string filename, out IntPtr db)
		{
			var r = raw.sqlite3_open(filename, out SQLitePCL.sqlite3 conn);
			db = keep(conn);
			return (Result)r;
		}

		public static Result close(IntPtr db)
		{
			var r = raw.sqlite3_close(find<SQLitePCL.sqlite3>(db));
			if (r == raw.SQLITE_OK)
				drop(db);
			return (Result)r;
		}

		public static Result exec(IntPtr db, string sql)
		{
			return (Result)raw.sqlite3_exec(find<SQLitePCL.sqlite3>(db), sql);
		}

		// numBytes < 0 takes the whole of sql; the tail is not reported.
		public static Result prepare_v2(IntPtr db, string sql, int numBytes, out IntPtr stmt, IntPtr pzTail)
		{
			if (numBytes >= 0)
				sql = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(sql), 0, numBytes);
			var r = raw.sqlite3_prepare_v2(find<SQLitePCL.sqlite3>(db), sql, out sqlite3_stmt s);
			stmt = keep(s);
			return (Result)r;
		}

		public static Result step(IntPtr stmt)
		{
			return (Result)raw.sqlite3_step(find<sqlite3_stmt>(stmt));
		}

		public static int column_int(IntPtr stmt, int index)
		{
			return raw.sqlite3_column_int(find<sqlite3_stmt>(stmt), index);
		}

		public static Result finalize(IntPtr stmt)
		{
			var r = raw.sqlite3_finalize(find<sqlite3_stmt>(stmt));
			drop(stmt);
			return (Result)r;
		}
	}
}
