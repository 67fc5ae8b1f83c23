/*
 * Holds rows of strings in memory behind a forward-only cursor. The same object also serves as its
 * own metadata.
 */
using System;
using System.Collections;

namespace Evritra.TELREVEX.IA.Parser.Relative
{
	public interface IResultSet
	{
		bool Next();
		string GetString(int index);
		string GetString(string column);
		IResultSetMetaData GetMetaData();
	}

	public interface IResultSetMetaData
	{
		int GetColumnCount();
		string GetColumnName(int index);
	}

	/// <summary>
	/// Rows of strings under columns named SECTION.TABLE.ITEM.
	/// </summary>
	public class ResultSet : IResultSet, IResultSetMetaData
	{
		private string[] columns;
		private ArrayList rows = new ArrayList();
		/// <summary>
		/// The cursor starts before the first row, so the first Next moves to row 0. Calling
		/// GetString before Next, or after Next has returned false, indexes out of range.
		/// </summary>
		private int current = -1;

		public ResultSet(string[] columns)
		{
			this.columns = columns;
		}

		public void AddRow(string[] row)
		{
			rows.Add(row);
		}

		public bool Next()
		{
			// Nothing resets the cursor, so an instance's rows can be walked only once.
			return ++current < rows.Count;
		}

		public string GetString(int index)
		{
			return ((string[])rows[current])[index];
		}

		public string GetString(string column)
		{
			int index = FindColumn(this, column);
			if(index < 0)
			{
				throw new Exception("unknown column " + column);
			}
			return GetString(index);
		}

		public IResultSetMetaData GetMetaData()
		{
			return this;
		}

		public int GetColumnCount()
		{
			return columns.Length;
		}

		public string GetColumnName(int index)
		{
			return columns[index];
		}

		/* A column is named SECTION.TABLE.ITEM or by its bare ITEM. */
		public static int FindColumn(IResultSetMetaData metaData, string column)
		{
			for(int i = 0; i < metaData.GetColumnCount(); i++)
			{
				string name = metaData.GetColumnName(i);
				// A bare name such as "system_vendor" is compared with the part after the last dot
				// of each column. A dotted name is compared with the full column name, and the
				// first match wins.
				if(column.IndexOf('.') < 0) {name = name.Substring(name.LastIndexOf('.') + 1);}
				if(Engine.SameName(name, column)) {return i;}
			}
			return -1;
		}
	}
}
