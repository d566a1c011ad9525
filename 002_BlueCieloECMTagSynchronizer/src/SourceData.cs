/*
 * Reads the import rows over OLE DB into a DataSet table and later writes each row's result column
 * back to the same source table. GetData must run first: it fills the table and keeps the select
 * command, which Rows and Commit rely on. Commit builds an UPDATE from the table name in the
 * selection command.
 */
using System.Data;
using System.Diagnostics;
using System.Data.OleDb;
using System;

namespace BlueCieloECM.TagSynchronizer
{
	internal class SourceData
	{

		private Settings _config;
		private OleDbConnection _connection = new OleDbConnection();
		private OleDbCommand _command = null;
		private DataSet _dataSet = new DataSet();

		public SourceData(Settings config)
		{
			_config = config;
		}

		public void GetData(string importDate)
		{

			try
			{
				if (!String.IsNullOrEmpty(_config.DatabaseFilePathOverride))
				{
					// The %1 marker in the connection string takes the override path when one is
					// set, otherwise DatabasePath.
					_connection.ConnectionString = _config.ImportDBConnectionString.Replace("%1", _config.DatabaseFilePathOverride);
				}
				else
				{
					_connection.ConnectionString = _config.ImportDBConnectionString.Replace("%1", _config.DatabasePath);
				}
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

				var da = new OleDbDataAdapter(_command);
				// Filling starts at record SkipHeaderRecords, and a maximum of 0 takes all the
				// remaining rows.
				da.Fill(_dataSet, _config.SkipHeaderRecords, 0, "Results");
				_connection.Close();
			}
			catch (Exception ex)
			{
				if (_connection.State == ConnectionState.Open)
				{
					_connection.Close();
				}
				// The connection is closed first, then the error is rethrown as a plain Exception
				// that carries only the original message.
				throw new Exception("Error loading Input Data: " + ex.Message);
			}
		}

		public DataRowCollection Rows
		{
			get
			{
				// Throws if GetData has not filled a table yet.
				return _dataSet.Tables[0].Rows;
			}
		}

		public void Commit()
		{
			try
			{
				var updateCommand = _config.ImportDBSelectionCommand;
				updateCommand = updateCommand.Replace(";", "");
				// For example "SELECT * FROM Tags WHERE Mod > '%1';" becomes "Tags", giving
				// "UPDATE Tags SET Result = ? WHERE Name = ?" for those field names.
				if (updateCommand.ToUpper().IndexOf(" FROM ") > 0) updateCommand = updateCommand.Substring(updateCommand.ToUpper().IndexOf(" FROM ") + 6);
				if (updateCommand.ToUpper().IndexOf(" WHERE ") > 0) updateCommand = updateCommand.Substring(0, updateCommand.ToUpper().IndexOf(" WHERE "));
				updateCommand = string.Format("UPDATE {0} SET {1} = ? WHERE {2} = ?", updateCommand, _config.ResultField, _config.ImportDBNameField);

				var updatecmd = new OleDbCommand(updateCommand, _connection);
				updatecmd.Parameters.Add(_config.ResultField, OleDbType.VarChar, 50, _config.ResultField);
				updatecmd.Parameters.Add(_config.ImportDBNameField, OleDbType.VarChar, 50, _config.ImportDBNameField);

				var da = new OleDbDataAdapter(_command);
				da.UpdateCommand = updatecmd;
				// Only rows marked Modified are sent, with the ResultField and ImportDBNameField
				// column values bound to the two ? markers in that order; errors are traced, not
				// thrown.
				da.Update(_dataSet.Tables[0]);
			}
			catch (Exception ex)
			{
				Trace.TraceError("Error updating Source Data: " + ex.Message);
			}
		}
	}
}
