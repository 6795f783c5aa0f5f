// Stand-in for SQLiteUnityKit's SqliteDatabase, over Microsoft.Data.Sqlite. The database file
// is persistentDataPath/<name>; when it is missing it is built from StreamingAssets/<name>.sql,
// as the kit copies its file out of StreamingAssets. Like the kit's script, it is compiled with the
// game (src/Game.csproj), so it returns the game's own DataTable (SqliteModels.cs).
using System;
using System.IO;
using Microsoft.Data.Sqlite;
using UnityEngine;

public class SqliteDatabase
{
	private readonly string path;

	public SqliteDatabase(string dbName)
	{
		path = Path.Combine(Application.persistentDataPath, dbName);
		if (!File.Exists(path))
		{
			string script = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, dbName + ".sql"));
			string building = path + ".building";
			File.Delete(building);
			using (var connection = Open(building))
			using (var command = connection.CreateCommand())
			{
				// A half-built file is never used, so it needs no journal or syncing.
				command.CommandText = "PRAGMA journal_mode = OFF; PRAGMA synchronous = OFF;\n" + script;
				command.ExecuteNonQuery();
			}
			File.Move(building, path, true);
		}
	}

	private static SqliteConnection Open(string file)
	{
		var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString());
		connection.Open();
		return connection;
	}

	/// <summary>Returns the game's DataTable: INTEGER as int, REAL as double, TEXT as string, NULL as null.</summary>
	public DataTable ExecuteQuery(string query)
	{
		DataTable table = new DataTable();
		using (var connection = Open(path))
		using (var command = connection.CreateCommand())
		{
			command.CommandText = query;
			using (var reader = command.ExecuteReader())
			{
				for (int i = 0; i < reader.FieldCount; i++)
				{
					table.Columns.Add(reader.GetName(i));
				}
				while (reader.Read())
				{
					var values = new object[reader.FieldCount];
					for (int i = 0; i < values.Length; i++)
					{
						object v = reader.GetValue(i);
						values[i] = v is long l ? (int)l : v is DBNull ? null : v;
					}
					table.AddRow(values);
				}
			}
		}
		return table;
	}
}
