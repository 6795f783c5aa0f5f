/*
 * Minimal result-table types. DataTable keeps an ordered column list and its rows, each DataRow
 * maps a column name to a value, and SqliteException carries a message.
 */
using System;
using System.Collections.Generic;

public class DataRow : Dictionary<string, object>
{
	public new object this[string column]
	{
		// Reading an unknown column returns null instead of throwing, and writing to a missing
		// column adds it.
		get { return ContainsKey(column) ? base[column] : null; }
		set
		{
			if (ContainsKey(column))
			{
				base[column] = value;
			}
			else
			{
				Add(column, value);
			}
		}
	}
}

public class DataTable
{
	public List<string> Columns { get; set; }
	public List<DataRow> Rows { get; set; }

	public DataTable()
	{
		Columns = new List<string>();
		Rows = new List<DataRow>();
	}

	public void AddRow(object[] values)
	{
		if (values.Length != Columns.Count)
		{
			throw new IndexOutOfRangeException("The number of values in the row must match the number of column"); 
		}
		var row = new DataRow();
		for (var index = 0; index < values.Length; index++)
		{
			// Values map to columns by position. A repeated column name keeps only its later
			// value.
			row[Columns[index]] = values[index];
		}
		Rows.Add(row);
	}

	public DataRow this[int row]
	{
		get
		{
			return Rows[row];
		}
	}
}

public class SqliteException : Exception
{
	public SqliteException(string message) : base(message)
	{
	}
}
