// Stands in for the SQLite plug-in of the engine (SQLiteDB): a database file, handed on to the package Microsoft.Data.Sqlite.
using Microsoft.Data.Sqlite;

public class SQLiteDB
{
	private SqliteConnection m_connection;

	internal SqliteConnection Connection
	{
		get { return m_connection; }
	}

	/// <summary>Opens the database file at the path.</summary>
	public void Open(string path)
	{
		SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
		builder.DataSource = path;
		m_connection = new SqliteConnection(builder.ToString());
		m_connection.Open();
	}

	public void Close()
	{
		if (m_connection != null) {
			m_connection.Dispose();
			m_connection = null;
		}
	}
}
