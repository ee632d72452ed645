// Stands in for the SQLite plug-in of the engine (SQLiteQuery): one statement on an open SQLiteDB, stepped row by row,
// handed on to the package Microsoft.Data.Sqlite. The SQL text is run as given.
using Microsoft.Data.Sqlite;

public class SQLiteQuery
{
	private SqliteCommand m_command;
	private SqliteDataReader m_reader;

	public SQLiteQuery(SQLiteDB db, string sql)
	{
		m_command = db.Connection.CreateCommand();
		m_command.CommandText = sql;
	}

	/// <summary>Moves to the next row of the result; false when there is none.</summary>
	public bool Step()
	{
		if (m_reader == null) {
			m_reader = m_command.ExecuteReader();
		}
		return m_reader.Read();
	}

	/// <summary>The integer in the named column of the current row (0 for NULL, as SQLite gives it).</summary>
	public int GetInteger(string column)
	{
		int ordinal = m_reader.GetOrdinal(column);
		return m_reader.IsDBNull(ordinal) ? 0 : m_reader.GetInt32(ordinal);
	}

	/// <summary>The text in the named column of the current row (null for NULL).</summary>
	public string GetString(string column)
	{
		int ordinal = m_reader.GetOrdinal(column);
		return m_reader.IsDBNull(ordinal) ? null : m_reader.GetString(ordinal);
	}

	/// <summary>Frees the statement.</summary>
	public void Release()
	{
		if (m_reader != null) {
			m_reader.Dispose();
			m_reader = null;
		}
		if (m_command != null) {
			m_command.Dispose();
			m_command = null;
		}
	}
}
