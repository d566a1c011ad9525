/*
 * Lets the user build or edit a database connection string in the Windows Data Link dialog, which
 * is reached through COM late binding by ProgID. With no starting string, the dialog creates a new
 * connection. Otherwise an ADODB connection is filled with the given string and opened in the
 * dialog for editing.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel;

namespace BlueCieloECM.TagLinkSynchronizer.Editors
{
    /// <summary>
    /// Zusammenfassung für ConnectionStringEditor.
    /// </summary>
    public class ConnectionStringEditor
    {
        public ConnectionStringEditor()
        { }

        /// <summary>
        /// Same as passing null, so the dialog always starts a new connection.
        /// </summary>
        public string ShowDialog()
        {
            return this.ShowDialog(null);
        }

        public string ShowDialog(string connectionString)
        {
            // Stays empty when the dialog throws, so callers get an empty string on failure.
            string result = string.Empty;
            try
            {
                Type connectionType = Type.GetTypeFromProgID("ADODB.Connection");
                Type dataLinkType = Type.GetTypeFromProgID("DataLinks");
                object connection = null;
                object dataLink = Activator.CreateInstance(dataLinkType);
                // Null and "" are treated alike: both start a brand-new connection instead of
                // editing one.
                if (connectionString == null || connectionString.Length == 0)
                {
                    connection = dataLinkType.InvokeMember("PromptNew", BindingFlags.InvokeMethod | BindingFlags.Instance, null, dataLink, null);
                    result = TypeDescriptor.GetProperties(connection)["ConnectionString"].GetValue(connection) as string;
                }
                else
                {
                    connection = Activator.CreateInstance(connectionType);
                    TypeDescriptor.GetProperties(connection)["ConnectionString"].SetValue(connection, connectionString);
                    // PromptEdit reports whether the user confirmed; on false the caller's
                    // original string is returned unchanged.
                    bool savedNewConnectionString = (bool)dataLinkType.InvokeMember("PromptEdit", BindingFlags.InvokeMethod | BindingFlags.Instance, null, dataLink, new object[] { connection });
                    if (savedNewConnectionString)
                    {
                        result = TypeDescriptor.GetProperties(connection)["ConnectionString"].GetValue(connection) as string;
                    }
                    else
                    {
                        result = connectionString;
                    }
                }
            }
            catch (System.NullReferenceException) { }
            catch (Exception x)
            {
                // The inner exception message is added because COM invocation errors often carry
                // the real cause there.
                if (x.InnerException == null) MessageBox.Show(x.Message, "Error in connection string", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else { MessageBox.Show(x.Message + Environment.NewLine + Environment.NewLine + x.InnerException.Message, "Error in connection string", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
            }

            return result;
        }
    }
}
