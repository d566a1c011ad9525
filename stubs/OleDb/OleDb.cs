// Stand-in for the Windows OLE DB providers, which Mono lacks (see README): the System.Data.OleDb
// classes that the synchronizers call, handing the SQL to MariaDB through MySqlConnector. Compiled
// into both programs only off Windows, where it takes the place of System.Data's classes.
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace System.Data.OleDb
{
	internal enum OleDbType { VarChar }

	internal class OleDbConnection
	{
		internal readonly MySqlConnection Inner = new MySqlConnection();

		/// <summary>An OLE DB connection string; the Provider part is dropped, the keywords Data Source,
		/// Initial Catalog, User ID and Password are understood as they are.</summary>
		public string ConnectionString
		{
			get { return Inner.ConnectionString; }
			set
			{
				var builder = new DbConnectionStringBuilder { ConnectionString = value };
				builder.Remove("Provider");
				Inner.ConnectionString = builder.ConnectionString;
			}
		}

		public ConnectionState State { get { return Inner.State; } }

		public void Open() { Inner.Open(); }

		public void Close() { Inner.Close(); }
	}

	internal class OleDbCommand
	{
		internal readonly MySqlCommand Inner = new MySqlCommand();
		private OleDbConnection _connection;

		public OleDbCommand() { }

		public OleDbCommand(string commandText, OleDbConnection connection)
		{
			CommandText = commandText;
			Connection = connection;
		}

		public OleDbConnection Connection
		{
			get { return _connection; }
			set { _connection = value; Inner.Connection = value.Inner; }
		}

		public CommandType CommandType { get { return Inner.CommandType; } set { Inner.CommandType = value; } }
		public string CommandText { get { return Inner.CommandText; } set { Inner.CommandText = value; } }
		public OleDbParameterCollection Parameters { get { return new OleDbParameterCollection(Inner.Parameters); } }

		public int ExecuteNonQuery() { return Inner.ExecuteNonQuery(); }
	}

	/// <summary>Parameters bind to the SQL's ? marks by position, as in OLE DB.</summary>
	internal class OleDbParameterCollection
	{
		private readonly MySqlParameterCollection _inner;

		internal OleDbParameterCollection(MySqlParameterCollection inner) { _inner = inner; }

		public void Add(string name, OleDbType type, int size, string sourceColumn)
		{
			_inner.Add(new MySqlParameter { DbType = DbType.String, Size = size, SourceColumn = sourceColumn });
		}
	}

	internal class OleDbDataAdapter
	{
		private readonly MySqlDataAdapter _inner;

		public OleDbDataAdapter(OleDbCommand selectCommand) { _inner = new MySqlDataAdapter(selectCommand.Inner); }

		public OleDbCommand UpdateCommand { set { _inner.UpdateCommand = value.Inner; } }

		public int Fill(DataSet dataSet, int startRecord, int maxRecords, string srcTable)
		{
			return _inner.Fill(dataSet, startRecord, maxRecords, srcTable);
		}

		public int Update(DataTable dataTable) { return _inner.Update(dataTable); }
	}
}
