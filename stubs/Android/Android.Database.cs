// Stand-in for Android.Database: the cursor interface and MatrixCursor, a table of rows built in memory.
using System;
using System.Collections.Generic;

namespace Android.Database
{
	public interface ICursor : Android.Runtime.IJavaObject
	{
		int Count { get; }
		int GetColumnIndex(string columnName);
		bool MoveToFirst();
		bool MoveToNext();
		string GetString(int columnIndex);
		long GetLong(int columnIndex);
		void Close();
	}

	public class MatrixCursor : Java.Lang.Object, ICursor
	{
		readonly string[] columnNames;
		readonly List<object[]> rows;
		int position = -1;

		public MatrixCursor(string[] columnNames, int initialCapacity)
		{
			this.columnNames = columnNames;
			rows = new List<object[]>(Math.Max(1, initialCapacity));
		}

		public int Count { get { return rows.Count; } }

		public RowBuilder NewRow()
		{
			var row = new object[columnNames.Length];
			rows.Add(row);
			return new RowBuilder(row);
		}

		public int GetColumnIndex(string columnName) { return Array.IndexOf(columnNames, columnName); }
		public bool MoveToFirst() { position = 0; return rows.Count > 0; }
		public bool MoveToNext() { position = Math.Min(position + 1, rows.Count); return position < rows.Count; }
		public string GetString(int columnIndex) { object value = Value(columnIndex); return value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture); }
		public long GetLong(int columnIndex) { object value = Value(columnIndex); return value == null ? 0 : Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture); }
		public void Close() { }

		object Value(int columnIndex)
		{
			if (position < 0 || position >= rows.Count)
				throw new Android.Database.CursorIndexOutOfBoundsException("Index " + position + " requested, with a size of " + rows.Count);
			// A column index outside the row gives .NET's IndexOutOfRangeException in this stub,
			// unlike Android's MatrixCursor, which throws CursorIndexOutOfBoundsException for a
			// bad column.
			return rows[position][columnIndex];
		}

		/// <summary>Fills a new row column by column, in order.</summary>
		public class RowBuilder : Java.Lang.Object
		{
			readonly object[] row;
			int index;

			internal RowBuilder(object[] row) { this.row = row; }

			public RowBuilder Add(object columnValue)
			{
				if (index == row.Length)
					throw new Android.Database.CursorIndexOutOfBoundsException("No more columns left.");
				row[index++] = columnValue;
				return this;
			}
		}
	}

	public class CursorIndexOutOfBoundsException : Java.Lang.IndexOutOfBoundsException
	{
		public CursorIndexOutOfBoundsException(string message) : base(message) { }
	}
}
