/*
 * Runs the configured OLE DB selection query and keeps the result in a DataSet that is held
 * between calls, whose first table Rows exposes. GetData must succeed before Rows is read, or
 * Tables[0] throws.
 */
using System;
using System.Data;
using System.Data.OleDb;


namespace BlueCieloECM.TagLinkSynchronizer
{
	class SourceData
	{
		Settings _config;
		OleDbConnection _connection = new OleDbConnection();
		OleDbCommand _command = null;
		DataSet _dataSet = new DataSet();

		public SourceData(Settings config)
		{
			_config = config;
		}

		public void GetData(string importDate)
		{
			try
			{
				// %1 is a placeholder: DatabasePath goes into the connection string, and
				// importDate goes into the query unless SkipModifiedArgument is set.
				_connection.ConnectionString = _config.ImportDBConnectionString.Replace("%1", _config.DatabasePath);
				_connection.Open();
				_command = new OleDbCommand();
				_command.Connection = _connection;
				_command.CommandType = CommandType.Text;
				if (_config.SkipModifiedArgument)
				{
					_command.CommandText = _config.ImportDBSelectionCommand;
				}
				else
				{
					_command.CommandText = _config.ImportDBSelectionCommand.Replace("%1", importDate);
				}
				var dataAdapter = new OleDbDataAdapter(_command);
				// Starts at zero-based record SkipHeaderRecords, and 0 means no row limit; a value
				// of 1 drops the first row.
				dataAdapter.Fill(_dataSet, _config.SkipHeaderRecords, 0, "Results");

				_connection.Close();
			}
			catch (Exception e)
			{
				if (_connection.State == ConnectionState.Open)
				{
					_connection.Close();
				}
				throw new Exception("Error loading Input Data: " + e.Message);
			}
		}

		public DataRowCollection Rows
		{
			get
			{
				return _dataSet.Tables[0].Rows;
			}
		}
	}
}
