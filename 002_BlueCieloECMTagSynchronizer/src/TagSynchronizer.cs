/*
 * Reads tag rows from a configured source database and turns each one into a document in a vault
 * repository. Each row's action column decides whether the document is created, updated or
 * retired, and a per-row result is written back along with the run date. StartProcessing is the
 * entry point: it checks the configuration, sends Trace output to a run log and an error log, and
 * hands off to ImportCloud or ImportOnPremise. The on-premise path runs an optional export stored
 * procedure, reads rows changed since LastImportDate, opens the vault through GetVaultData and
 * passes each row to ImportOneRecord. CurrentConfig, the running totals and the cancel flag are
 * shared by these steps. GetVaultData must run before ImportOneRecord because it fills the
 * field-path cache that the record code indexes.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows.Forms;
using System.Net.Mail;
using BlueCieloECM.InnoCielo.Meridian.Server;
using BlueCieloECM.InnoCielo.Meridian;
using BlueCieloECM.InnoCielo.Meridian.Client;
using System.Data.SqlTypes;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using BlueCieloECM.TagLinkSynchronizer;
using BlueCieloECM.TagLinkSynchronizer.Logging;
using BlueCieloECM.TagSynchronizer.Properties;

namespace  BlueCieloECM.TagSynchronizer
{
    /// <summary>
    /// Holds one synchronization session: the loaded configuration, running totals and a cancel
    /// flag. Callers set CurrentConfigFile, then call StartProcessing, and may call
    /// CancelProcessing while it runs.
    /// </summary>
    public class TagSynchronizer
    {
        /// <summary>
        /// Raised once per processed source row with the running count and the total row count, so
        /// a caller can show progress.
        /// </summary>
        public event StatusEventHandler StatusChanged;

        protected void OnStatusChanged(StatusEventArgs e)
        {
            //Invokes the delegates. 
            if (StatusChanged != null)
            {
                StatusChanged(this, e);
            }
        }


        /// <summary>
        /// Puts the current config file first, then the saved recent files, skipping empty entries
        /// and any already listed, so the current file never appears twice.
        /// </summary>
        public List<string> RecentConfigFiles{

            get{

                List<string> recentFiles=new List<string>();

                if(CurrentConfigFile != null)

                    recentFiles.Add(CurrentConfigFile);

                if(Properties.Settings.Default.MRUConfigFiles != null)

                {

                    foreach(string item in Properties.Settings.Default.MRUConfigFiles)

                    {

                        if(!String.IsNullOrEmpty(item))

                            if(!recentFiles.Contains(item))

                                recentFiles.Add(item);

                    }

                }

                return recentFiles;

            }

        }

        /// <summary>
        /// Setting this loads the file into CurrentConfig and moves it to the front of the saved
        /// recent-files list. Example: with [A,B,C], setting C removes it (index 2) and inserts it
        /// at 0, giving [C,A,B], and the settings are saved. Setting A, already at index 0, leaves
        /// the list unchanged and saves nothing.
        /// </summary>
        public string CurrentConfigFile{

            get{

                return CurrentConfig.FileName;

            }

            set

            {

                CurrentConfig.FileName=value;

                CurrentConfig.Load();

                // DatabaseFilePathOverride is copied into the config only here, so it must be
                // assigned before CurrentConfigFile for it to take effect.
                CurrentConfig.DatabaseFilePathOverride=DatabaseFilePathOverride;

                // On first use the collection is created here, because this settings value can
                // start out null.
                if(Properties.Settings.Default.MRUConfigFiles==null)

                    Properties.Settings.Default.MRUConfigFiles=new StringCollection();

                // To move a file to the front of the list if it already exists in 

                // the list

                if(Properties.Settings.Default.MRUConfigFiles.Contains(value))

                {

                    if(Properties.Settings.Default.MRUConfigFiles.IndexOf(value)!=0)

                    {

                        Properties.Settings.Default.MRUConfigFiles.Remove(value);

                    }

                }

                if(!Properties.Settings.Default.MRUConfigFiles.Contains(value))

                {

                    Properties.Settings.Default.MRUConfigFiles.Insert(0,value);

                    Properties.Settings.Default.Save();

                }

            }

        }

        private Settings _currentConfig=new Settings();

        public Settings CurrentConfig
        {

            get
            {
                return _currentConfig;
            }
            set
            {
                _currentConfig = value;
            }
        }

        /// <summary>
        /// Persists the time of the last completed import in "lastimport-&lt;config file
        /// name&gt;.log" beside the executable. The file is keyed by file name only, without its
        /// folder.
        /// </summary>
        public string LastImportDate
        {

            get
            {

                // With no file yet, the text of SqlDateTime.MinValue is returned, so
                // DateTime.Parse in the import methods still gets a valid date on a first run.
                string s=System.Data.SqlTypes.SqlDateTime.MinValue.ToString();
                string sFile = System.IO.Path.GetDirectoryName(Application.ExecutablePath) + "\\lastimport-" + System.IO.Path.GetFileName(CurrentConfigFile) + ".log";
                
                if (File.Exists(sFile))
                {
                    StreamReader sr = new StreamReader(sFile);
                    // Only the first line is read; the setter writes only the one line,
                    // overwriting earlier content.
                    s = sr.ReadLine();
                    sr.Close();

                }

                return s;

            }
            set
            {

                string sFile = System.IO.Path.GetDirectoryName(Application.ExecutablePath) + "\\lastimport-" + System.IO.Path.GetFileName(CurrentConfigFile) + ".log";

                StreamWriter sw = new StreamWriter(sFile, false); // overwrite

                sw.WriteLine(value);

                sw.Close();

            }


        }


        /// <summary>
        /// Opens the vault named in CurrentConfig, checks the configuration against it, and returns
        /// the repository, tag document type and root folder together. It also rebuilds
        /// Vault.AllProperties and the field-path cache, so it must run before ImportOneRecord;
        /// ImportOnPremise calls it again after each batch commit. Any failure is rethrown with an
        /// "Error getting Vault Data:" prefix carrying only the original message.
        /// </summary>
        public VaultData GetVaultData() {
            VaultData vaultData = new VaultData();
            BCVaultLink oVaultLink = new BCVaultLink();

            try
            {

                //
                // Get vault connection
                //
                if(CurrentConfig.Vault!=null)
                {
                    // Without a Vault section, the link keeps whatever connection values it has by
                    // default.
                    oVaultLink.MachineName=CurrentConfig.Vault.MachineName;
                    oVaultLink.VaultName=CurrentConfig.Vault.VaultName;
                    oVaultLink.DataStoreName=CurrentConfig.Vault.DatastoreName;
                }

                // Each call opens a new vault connection; after a batch commit, ImportOnPremise
                // replaces its VaultData with the one from the next call.
                vaultData.dr = oVaultLink.CreateVault() ;

                //
                // set the doc type
                //
                vaultData.dt = vaultData.dr.Environment.DocumentTypes[CurrentConfig.TagDoctype];
                //
                // get root folder
                //
                vaultData.rootfolder = CreatePath(vaultData.dr, CurrentConfig.Rootfolder);

                // validate the tag ID property mapping... we only want to do this once
                if (CurrentConfig.TagIDProperty.Length > 0)
                {
                    BCPropertySet oPropertySet = null;
                    // TagIDProperty has the form "Set.Property"; the set and property are looked
                    // up and then discarded. A value with no period fails at the [1] index, and
                    // the wrapped error stops the run before any row is touched.
                    oPropertySet = vaultData.dr.Environment.PropertySets[CurrentConfig.TagIDProperty.Split(new char[] { '.' })[0]];

                    BCPropertyDef oProperty = null;

                    oProperty = oPropertySet.GetPropertyDefWithName(CurrentConfig.TagIDProperty.Split(new char[] { '.' })[1]);
                    oProperty = null;
                    oPropertySet = null;
  
                }


                // load all the property names from the database... makes life more efficient
                CurrentConfig.Vault.AllProperties.Clear();
                // The full names gathered here are what each mapping destination is checked
                // against in the loop below.
                foreach (BCPropertyDef oProp in vaultData.dr.Environment.AllDocumentProperties)
                {
                    CurrentConfig.Vault.AllProperties.Add(oProp.FullName);
                }
                // create a cache of fieldpath properties
                int i = 0;

                int n = CurrentConfig.PropertyMappings.Count;
                // One flag per mapping, in PropertyMappings order. ImportOneRecord reads it by its
                // own loop index over MappedProperties, so the two orders must line up.
                _IsFieldPathPropertyCache = new bool[n];


                foreach (MappedProperty oMapping in CurrentConfig.PropertyMappings)
                {
                    // A destination missing from the vault aborts the whole run, not just the rows
                    // that use it.
                    if (!CurrentConfig.Vault.AllProperties.Contains(oMapping.Destination))
                    {
                        throw new Exception("Error in property mapping: " + oMapping.Destination + " not found");
                    }

                    // load propertyset
                    BCPropertySet oPropertySet = null;
                    oPropertySet = vaultData.dr.Environment.PropertySets[oMapping.Destination.Split(new char[] { '.' })[0]];


                    BCPropertyDef oProperty = null;

                    oProperty = oPropertySet.GetPropertyDefWithName(oMapping.Destination.Split(new char[] { '.' })[1]);
                    // A property with a field-path definition gets true. ImportOneRecord then
                    // passes its values through GetSafeFileName and warns when they are empty.
                    if (vaultData.dr.Environment.GetFieldPathDefinition(oProperty) != null)
                    {
                        _IsFieldPathPropertyCache[i++] = true;
                    }
                    else
                    {
                        _IsFieldPathPropertyCache[i++] = false;
                    }

                    oProperty = null;
                    oPropertySet = null;
                }

                if (!String.IsNullOrEmpty(CurrentConfig.TagDocExt))
                {
                    // The extension is appended directly to display names, e.g. ".tag" gives
                    // "P-101.tag", so it must carry its own dot.
                    if (!CurrentConfig.TagDocExt.StartsWith("."))
                    {
                        throw new Exception("Configuration Error: TagDocExt setting must start with a period");
                    }
                }

                return vaultData;
            }
            catch (Exception ex) {
                throw new Exception("Error getting Vault Data: " + ex.Message);
            }
        
        
        }

        /// <summary>
        /// Totals for the current run; StartProcessing resets them, and the import methods write
        /// them to the trace log at the end.
        /// </summary>
        long _totalCreated = 0;
        private long _totalUpdated = 0;
        private long _totalRetired = 0;
        private long _totalErrors = 0;
        /// <summary>
        /// Rows handled since the last batch commit in ImportOnPremise.
        /// </summary>
        private long _batchCount = 0;
        /// <summary>
        /// Checked before each row. Once set, the remaining rows are skipped, and neither the final
        /// commit nor the LastImportDate update happens.
        /// </summary>
        private Boolean _cancelled = false;
      
        /// <summary>
        /// Only sets the flag: the row in progress finishes, and batches ImportOnPremise has
        /// already committed stay in the vault.
        /// </summary>
        public void CancelProcessing()
        {
            _cancelled = true;
        }


        /// <summary>
        /// Runs one full import and rethrows any failure to the caller after logging it and mailing
        /// it.
        /// </summary>
        public void StartProcessing()
        {
            
            _totalErrors = _totalRetired = _totalUpdated = _totalCreated = 0;

            _cancelled=false;
            


            // These checks run before the Trace listeners are replaced, so a missing value throws
            // without touching logging and sends no mail.
            if (String.IsNullOrEmpty(CurrentConfigFile)) throw new ApplicationException("CurrentConfigFile not set");
            if (String.IsNullOrEmpty(CurrentConfig.LogDirectory)) throw new ApplicationException("Log file folder not set");
            if (String.IsNullOrEmpty(CurrentConfig.LogErrorDirectory)) throw new ApplicationException("Error log file folder not set");
          

            if (String.IsNullOrEmpty(CurrentConfig.ImportDBNameField)) throw new ApplicationException("ImportDBNameField not set");
            if (String.IsNullOrEmpty(CurrentConfig.ImportDBConnectionString)) throw new ApplicationException("ImportDBConnectionString not set");
            if (String.IsNullOrEmpty(CurrentConfig.ImportDBSelectionCommand)) throw new ApplicationException("ImportDBSelectionCommand not set");




            //
            // Create trace listener
            //
            Trace.Listeners.Clear();

            // All process-wide Trace listeners have just been cleared, so during the run, output
            // goes only to this run log and the error log added next.
            LogFileTraceListener logListner = new LogFileTraceListener(System.IO.Path.Combine(CurrentConfig.LogDirectory, "TagSyncLog.log"),true);
            logListner.TraceLevelExclusive = true;
            Trace.Listeners.Add(logListner);

            
            // Second listener, for the error log file, built with TraceLevel.Error.
            LogFileTraceListener errListner = new LogFileTraceListener(System.IO.Path.Combine(CurrentConfig.LogErrorDirectory, "TagSyncError.log"), true,TraceLevel.Error);
            errListner.TraceLevelExclusive = true;
            Trace.Listeners.Add(errListner);

            Trace.WriteLine("Import Task Started");


            try
            {

                //
                // load data
                //
                if (CurrentConfig.IsCloudImport)
                {
                    ImportCloud();

                }
                else
                {
                    ImportOnPremise();
                }
                    
            }
            catch (Exception ex)
            {
                // The error is logged and mailed to LogErrorEmail before being rethrown.
                // SendMailFile swallows its own failures, so a mail problem cannot replace this
                // exception.
                Trace.TraceError(ex.Message);

                SendMailFile(_currentConfig.LogErrorEmail, "Error reported by Tag Synchronizer",
                            ex.Message,
                            "",
                            _currentConfig.SMTPServerAddress);

                throw ex;
            }
            finally
            {
                // Runs on success, failure and cancellation alike, so the end marker is always
                // written and both listeners are closed and detached.
                Trace.WriteLine("Import Task Ended");
                Trace.Close();
                Trace.Listeners.Remove(logListner);
                Trace.Listeners.Remove(errListner);
            }

        }

        /// <summary>
        /// Cloud variant: reads rows changed since LastImportDate and passes each, with the shared
        /// column layout, to the cloud synchronizer, whose message decides the counters. It opens
        /// no vault connection and makes no batch commits.
        /// </summary>
        private void ImportCloud()
        {
            // Set on the shared config before SourceData is built from it.
            CurrentConfig.SkipModifiedArgument = true;

            long count = 0;

            // Parsing and reformatting gives GetData a value in the "yyyy/MM/dd HH:mm:ss" shape,
            // whatever text the log file held.
            DateTime dtInput = DateTime.Parse(LastImportDate);
            String strDate = dtInput.ToString("yyyy/MM/dd HH:mm:ss");

            //
            // load data
            //
            SourceData sourcedata = new SourceData(CurrentConfig);

            sourcedata.GetData(strDate);



            // Column layout comes from the first row. An empty result set has no records to run.
            MeridianCloudFields meridianCloudFields = sourcedata.Rows.Count > 0 ? new MeridianCloudFields(sourcedata.Rows[0].Table.Columns, CurrentConfig) : null;

            foreach (DataRow oRs in sourcedata.Rows)
            {
                if (!_cancelled)
                {
                    string strMessage = _meridianCloudTagSynchonizer.Import(oRs, CurrentConfig, meridianCloudFields);
                    count++;


                    Trace.WriteLine(strMessage);

                    // Only a message containing "Imported tag" counts as created; every other
                    // message counts as an error.
                    if (strMessage.IndexOf("Imported tag") >= 0)
                    {
                        _totalCreated++;
                    }
                    else
                    {
                        _totalErrors++;
                    }

                    OnStatusChanged(new StatusEventArgs("", count, sourcedata.Rows.Count));

                }
            }


            if (!_cancelled)
            {
                Trace.WriteLine("    Tags imported: " + _totalCreated.ToString());
                Trace.WriteLine("    Tags errored: " + _totalErrors.ToString());
                Trace.WriteLine("    Total Tags: " + (_totalCreated + _totalErrors).ToString());
                Trace.WriteLine("");
                //
                // save result to DB
                //
                if (CurrentConfig.ResultField.Length > 0)
                {
                    // Result values set on the rows during the loop are written back here, once,
                    // and only when ResultField is set.
                    sourcedata.Commit();
                }

                // Unlike ImportOnPremise, the saved time is taken after every row has run.
                LastImportDate = GetNowDate();

            }
            else
            {
                Trace.WriteLine("Operation cancelled by user");
            }

            
        }

        /// <summary>
        /// On-premise variant: runs the export procedure, reads rows changed since LastImportDate,
        /// and imports each row through ImportOneRecord. The vault and the source results are
        /// committed every batch.
        /// </summary>
        private void ImportOnPremise()
        {

            ExecuteExportDBStoredProcedure();
                 
            // A LastImportDate that DateTime.Parse cannot read throws FormatException here, which
            // StartProcessing logs and mails.
            DateTime dtInput = DateTime.Parse(LastImportDate);
            String strDate = dtInput.ToString("yyyy/MM/dd HH:mm:ss");

            //
            // load data
            //
            SourceData sourcedata = new SourceData(CurrentConfig);

            // The next run starts from the time the rows were read, so rows changed during this
            // run are read again.
            String strReadDate = GetNowDate();
            sourcedata.GetData(strDate);


            //
            // get Vault Data
            VaultData vaultData = GetVaultData();

            long count = 0;

            foreach (DataRow oRs in sourcedata.Rows)
            {
                if (!_cancelled)
                {
                    string strMessage = string.Empty;



                    // _batchCount reaches 51 after the 51st row, so before the 52nd row the vault
                    // and the source results are committed and a fresh vault connection is opened.
                    // The counter is then reset to 0 and incremented to 1 for that row.
                    if (_batchCount > 50)
                    {
                        vaultData.dr.Commit();

                        // The reopened connection rebuilds AllProperties and the field-path cache
                        // before the next row uses them.
                        vaultData = GetVaultData();

                        if (CurrentConfig.ResultField.Length > 0)
                        {
                            sourcedata.Commit();
                        }
                        _batchCount = 0;
                    }


                    _batchCount++;
                    // message stays empty when the row has no tag name, and an empty message falls
                    // through to the error count below.
                    ImportOneRecord(oRs, ref vaultData, ref strMessage);
                    count++;


                    Trace.WriteLine(strMessage);

                    // The counters depend on the exact message texts ImportOneRecord writes.
                    // Skipped, inaccessible and unknown-action rows all land in _totalErrors.
                    if (strMessage.IndexOf("Updated tag:") >= 0)
                    {
                        _totalUpdated++;
                    }
                    else if (strMessage.IndexOf("Created tag:") >= 0)
                    {
                        _totalCreated++;
                    }
                    else if (strMessage.IndexOf("Retired tag:") >= 0 || strMessage.IndexOf("Tag already retired: ") >= 0)
                    {
                        _totalRetired++;
                    }
                    else
                    {
                        _totalErrors++;
                    }

                    OnStatusChanged(new StatusEventArgs("", count, sourcedata.Rows.Count));

                }
            }


            if (!_cancelled)
            {
                // The last partial batch is committed only when the run was not cancelled.
                vaultData.dr.Commit();
                Trace.WriteLine("    Tags created: " + _totalCreated.ToString());
                Trace.WriteLine("    Tags updated: " + _totalUpdated.ToString());
                Trace.WriteLine("    Tags retired: " + _totalRetired.ToString());
                Trace.WriteLine("    Tags errored: " + _totalErrors.ToString());
                Trace.WriteLine("    Total Tags: " + (_totalCreated + _totalUpdated+_totalRetired + _totalErrors).ToString());
                Trace.WriteLine("");
                //
                // save result to DB
                //
                if (CurrentConfig.ResultField.Length > 0)
                {
                    sourcedata.Commit();
                }

                LastImportDate = strReadDate;

            }
            else
            {
                Trace.WriteLine("Operation cancelled by user");
            }
        }

        /// <summary>
        /// Get the folder for the document
        /// </summary>
        /// <param name="tagDataRow">The data row from the source table</param>
        /// <param name="vaultData">The vault</param>
        /// <returns>BCFolder object</returns>
        private BCFolder GetFolder(DataRow tagDataRow, VaultData vaultData)
        {
            // Example: root "\Tags" and field "\Area1\P-101" give "\Tags\Area1\P-101". When the
            // field is not a parent, the last segment is cut, leaving "\Tags\Area1". With a
            // trailing backslash, as in "\Area1\P-101\", the backslash is removed first and then
            // the last segment is cut, so the result is the same.
            if (tagDataRow == null) throw new ArgumentNullException("tagDataRow");

            if (vaultData == null) throw new ArgumentNullException("vaultData");

            // is there is no subfolder field then supply the root
            if (String.IsNullOrEmpty(CurrentConfig.SubFolderField)) return vaultData.rootfolder;

            // append the supplied path to the root
            string sNewPath = vaultData.rootfolder.Path + tagDataRow[CurrentConfig.SubFolderField].ToString();
            // remove double backslash (usually caused by erroneous double backslash at start of supplied path)
            sNewPath = sNewPath.Replace(@"\\", @"\");

            // if parent is not specified then behave as if the subfolder field is a value
            if (!CurrentConfig.SubFolderFieldIsParent)
            {
                if (sNewPath.Substring(sNewPath.Length - 1) == @"\")
                {
                    sNewPath = sNewPath.Substring(0, sNewPath.Length - 1);
                    sNewPath = sNewPath.Substring(0, sNewPath.LastIndexOf(@"\"));
                }
                else
                {
                    sNewPath = sNewPath.Substring(0, sNewPath.LastIndexOf(@"\"));
                }
            }

            // Missing folders along the path are created with safe names by CreatePath.
            return CreatePath(vaultData.dr, sNewPath);

        }

        /// <summary>
        /// Returns the source column whose mapping targets TagIDProperty (compared
        /// case-insensitively), or null when no mapping targets it.
        /// </summary>
        private string GetTagIDField()
        {
            if (CurrentConfig.TagIDProperty != null)
            {
                foreach (MappedProperty oMP in CurrentConfig.PropertyMappings)
                {
                    if (String.Compare(oMP.Destination, CurrentConfig.TagIDProperty, true) == 0)
                    {
                        return oMP.Source;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Applies one source row to the vault and reports the outcome through message, catching
        /// every exception so one bad row never stops the loop. Rows that reach the action switch
        /// or throw get a result through SetResult. The early returns for an empty name, skipped
        /// tags or an inaccessible document leave the row's result untouched.
        /// </summary>
        private void ImportOneRecord(DataRow rs, ref VaultData vaultData, ref string message)
        {
            string sTagName = string.Empty;

            try
            {
                sTagName = rs[CurrentConfig.ImportDBNameField].ToString().Trim();

                // An empty name returns with message still empty, which ImportOnPremise counts as
                // an error.
                if (string.IsNullOrEmpty(sTagName)) return;

                // The name gets a safe form plus TagDocExt, e.g. "P-101/A" with ".tag" becomes
                // "P-101_A.tag". This is both the display name and, without TagIDProperty, the
                // lookup key.
                string sName = GetSafeFileName(sTagName);
                if (!String.IsNullOrEmpty(CurrentConfig.TagDocExt)) sName += CurrentConfig.TagDocExt;

                BCDocument oDoc;

                string sKeypropName;
                string sKeyValue;
                // With no TagIDProperty, documents are matched on display name. Otherwise they are
                // matched on TagIDProperty, valued from its mapped source column, or from the raw
                // tag name when no column maps to it.
                if (String.IsNullOrEmpty(CurrentConfig.TagIDProperty))               
                {
                    sKeypropName = "CommonPropertySet._DISPLAYNAME";
                    sKeyValue = sName;
                }
                else
                {
                    String oPropFieldName = GetTagIDField();

                    sKeypropName = CurrentConfig.TagIDProperty;

                    if (String.IsNullOrEmpty(oPropFieldName))
                        sKeyValue = sTagName;
                    else
                        sKeyValue = rs[oPropFieldName].ToString();
                }

                // A non-unique value means a document with this key already exists, so the row
                // becomes an update or retire; a unique value means none exists yet.
                if (!vaultData.dr.IsUniqueValue(sKeypropName, sKeyValue))
                {
                    if (CurrentConfig.SkipExisting)
                    {
                        message = String.Format("Skipping existing tag: {0}", sTagName );
                        return;
                    }
                    else
                    {
                        oDoc = FindDoc(vaultData.dr, sKeyValue, sKeypropName, CurrentConfig.TagDoctype);

                        if (oDoc == null)
                        {
                            message = String.Format("Tag document ({0}) is not accessible.", sTagName);
                            return;
                        }
                    }
                }
                else
                {
                    oDoc = null;
                }

                // determine required action
                Action oAction;

                // Without ActionField, every row is an add. Otherwise the column value is matched
                // exactly against ActionAdd, then ActionRetire, and anything else is NotDefined.
                // An add becomes Update when the key lookup found a document.
                if (String.IsNullOrEmpty(CurrentConfig.ActionField)
                    || Array.IndexOf(CurrentConfig.ActionAdd, rs[CurrentConfig.ActionField].ToString()) >=0)
                {
                    if (oDoc == null)
                        oAction = Action.CreateNew;
                    else
                        oAction = Action.Update;
                }
                else if (Array.IndexOf(CurrentConfig.ActionRetire, rs[CurrentConfig.ActionField].ToString()) >=0)
                {
                    oAction = Action.Retire;
                }
                else
                {
                    oAction = Action.NotDefined;
                }

                switch (oAction)
                {
                    case Action.Update:

                        //
                        // load the unmapped static properties
                        //
                        object[] oVal = null ;
                        
                        if (CurrentConfig.PropertyMappings.MappedProperties.Count > 0)
                        {

                            // Loading the current values yields an array aligned with
                            // MappedProperties; each slot is then replaced in the loop below.
                            oVal = vaultData.dr.LoadPropertyValues(oDoc,
                                                                   CurrentConfig.PropertyMappings.MappedProperties,
                                                                   PropertyDefFlags.Editable);
                        }
                        //
                        // get mapped properties
                        //
                        for (int i = 0; i < CurrentConfig.PropertyMappings.MappedProperties.Count; i++)
                        {

                            if (CurrentConfig.PropertyMappings.MappedFields[i].StartsWith("//"))
                            {// hard coded constant available in destination table
                                oVal[i] =
                                    CurrentConfig.PropertyMappings.MappedFields[i].Substring(2);
                            }
                            else
                            { 
                                // test for substring
                                int startpos=CurrentConfig.PropertyMappings.MappedFields[i].IndexOf(",");
                                // "FIELD,N" takes the first N characters of FIELD, or all of a
                                // shorter value, and an unparsable N gives 0, which yields an
                                // empty string.
                                if(startpos>=0)
                                {
                                    string field = CurrentConfig.PropertyMappings.MappedFields[i].Substring(0,startpos);
                                    int length = 0;
                                    int.TryParse(CurrentConfig.PropertyMappings.MappedFields[i].Substring(startpos+1),out length);

                                    // Example: "Desc,10" with "Centrifugal pump" in Desc stores
                                    // "Centrifuga"; the Math.Min keeps Substring in range for
                                    // shorter values.
                                    oVal[i] = rs[field].ToString().Substring(0, Math.Min(length, rs[field].ToString().Length));
                                }
                                else

                                    oVal[i] = rs[CurrentConfig.PropertyMappings.MappedFields[i]];
                            }

                            // Only string values are trimmed, and only at the end; other column
                            // types keep their own type.
                            if (oVal[i] is string)
                            {
                                oVal[i] = oVal[i].ToString().TrimEnd();
                            }


                            // The text "NULL", in any letter case, clears the property to an empty
                            // string.
                            if(oVal[i].ToString().ToUpper()== "NULL") // set to empty
                                oVal[i] = String.Empty;
                        

                        // validate field paths are not empty since we can't create them
                        if (_IsFieldPathPropertyCache[i])
                        {
                            // An empty value is still saved, with only a warning. A non-empty one
                            // has invalid file-name characters replaced by '_', so "A/B" is stored
                            // as "A_B".
                            string sFieldPath= oVal[i].ToString();
                            if (String.IsNullOrEmpty(sFieldPath))
                                Trace.WriteLine(String.Format("WARNING: Field-Path property {0} has no value", CurrentConfig.PropertyMappings.MappedProperties[i].ToString()));
                            else
                                oVal[i] = TagSynchronizer.GetSafeFileName(sFieldPath);



                        }
                        }
                        //
                        // save property values
                        //
                        if(CurrentConfig.PropertyMappings.MappedProperties.Count>0)
                            vaultData.dr.SavePropertyValues(oDoc, CurrentConfig.PropertyMappings.MappedProperties, oVal);
                        //
                        // set displayname
                        //
                        oDoc.DisplayName = sName;
                        //
                        // version
                        //
                        if (!String.IsNullOrEmpty(CurrentConfig.VersionField))
                            if (!String.IsNullOrEmpty(rs[CurrentConfig.VersionField].ToString()))
                                oDoc.Versionable.VersionNr = rs[CurrentConfig.VersionField].ToString();
                        //
                        // load file
                        //
                        if (!String.IsNullOrEmpty(CurrentConfig.ImportPathField))
                            if (!String.IsNullOrEmpty(rs[CurrentConfig.ImportPathField].ToString()))
                                LoadDocument(oDoc, rs[CurrentConfig.ImportPathField].ToString());
                        //
                        // auto-check-in
                        //
                        if (oDoc.Versionable.IsUnderRevisionByAnyone)
                            SubmitWorkingCopy(0, oDoc, "Auto release by AMMTAGSynch");
                        //
                        // notification
                        //
                        message = "Updated tag: " + sTagName;

                        // This only records the outcome in the row; nothing reaches the source
                        // database until SourceData.Commit runs.
                        SetResult(rs, true);
                        break;

                    case Action.CreateNew:
                        // With SkipNonExisting, new tags are left out entirely and the row gets no
                        // result.
                        if (CurrentConfig.SkipNonExisting)
                        {
                            message = String.Format("Skipping non-exisiting tag: {0}", sTagName);
                            return;
                        }

                        // Resolving the folder may create folders before the document itself
                        // exists.
                        BCFolder oFolder = GetFolder(rs, vaultData);

                        //
                        // create new document
                        //
                        oDoc = vaultData.dr.NewDocument(oFolder, vaultData.dt);
                        //
                        // load the unmapped static properties
                        //
                        object[] oaryVal = null;

                        // This array is filled by the same mapping rules as the Update branch.
                        if (CurrentConfig.PropertyMappings.MappedProperties.Count > 0)

                            oaryVal = vaultData.dr.LoadPropertyValues(oDoc, CurrentConfig.PropertyMappings.MappedProperties, PropertyDefFlags.Editable);
                        //
                        // get mapped properties
                        //
                        for (int i = 0; i < CurrentConfig.PropertyMappings.MappedProperties.Count; i++)
                        {

                            if (CurrentConfig.PropertyMappings.MappedFields[i].StartsWith("//"))
                            {// hard coded constant available in destination table
                                oaryVal[i] =
                                    CurrentConfig.PropertyMappings.MappedFields[i].Substring(2);
                            }
                            else{// test for substring
                                int startpos=CurrentConfig.PropertyMappings.MappedFields[i].IndexOf(",");
                                if(startpos>=0)
                                {
                                    string field = CurrentConfig.PropertyMappings.MappedFields[i].Substring(0,startpos);
                                    int length = 0;
                                    int.TryParse(CurrentConfig.PropertyMappings.MappedFields[i].Substring(startpos+1),out length);

                                    oaryVal[i] = rs[field].ToString().Substring(0, Math.Min(length, rs[field].ToString().Length));
                                }
                                else

                                oaryVal[i] =
                                    rs[CurrentConfig.PropertyMappings.MappedFields[i]];
                            }

                            if (oaryVal[i] is string)
                            {
                                oaryVal[i] = oaryVal[i].ToString().TrimEnd();
                            }


                            if (oaryVal[i].ToString().ToUpper() == "NULL") // set to empty
                                oaryVal[i] = String.Empty;

                            // validate field paths are not empty since we can't create them
                            if (_IsFieldPathPropertyCache[i])
                            {
                                string sFieldPath= oaryVal[i].ToString();
                                if (String.IsNullOrEmpty(sFieldPath))
                                    Trace.WriteLine(String.Format("WARNING: Field-Path property {0} has no value", CurrentConfig.PropertyMappings.MappedProperties[i].ToString()));
                                else
                                    oaryVal[i] = TagSynchronizer.GetSafeFileName(sFieldPath);
                            }

                        }
                        //
                        // save property values
                        //
                        if (CurrentConfig.PropertyMappings.MappedProperties.Count > 0)
                            vaultData.dr.SavePropertyValues(oDoc, CurrentConfig.PropertyMappings.MappedProperties, oaryVal);
                        //
                        // set displayname
                        //
                        oDoc.DisplayName = sName;
                        //
                        // version
                        //
                        if (!String.IsNullOrEmpty(CurrentConfig.VersionField) && !String.IsNullOrEmpty(rs[CurrentConfig.VersionField].ToString()))
                            oDoc.Versionable.VersionNr = rs[CurrentConfig.VersionField].ToString();
                        //
                        // load file
                        //
                        if (!String.IsNullOrEmpty(CurrentConfig.ImportPathField) && !String.IsNullOrEmpty(rs[CurrentConfig.ImportPathField].ToString()))
                            LoadDocument(oDoc, rs[CurrentConfig.ImportPathField].ToString());

                        // A document left under revision is released the same way as an update;
                        // the return value is not checked, so a failed release does not stop the
                        // row.
                        if (oDoc.Versionable.IsUnderRevisionByAnyone)
                            SubmitWorkingCopy(0, oDoc,"Auto release by AMMTAGSynch");
                        //
                        // notification
                        //
                        message = "Created tag: " + sTagName;

                        SetResult(rs, true);
                        break;

                    case Action.Retire:
                        // Retire looks up the same key value as create and update.
                        if (!vaultData.dr.IsUniqueValue(sKeypropName, sKeyValue ?? ""))
                        {
                            oDoc = FindDoc(vaultData.dr, sKeyValue ?? "", sKeypropName, CurrentConfig.TagDoctype);

                            // if document is under change, submit
                            if (oDoc.Versionable.IsUnderRevisionByAnyone)
                            {
                                // A document under revision is released before its possible next
                                // states are read.
                                SubmitWorkingCopy(0, oDoc,"Auto release by AMMTAGSync");
                            }

                            // try to change state
                            if ((oDoc.Workflow.PossibleNextStates & DocumentWorkflowFlags.RetireDocument) == DocumentWorkflowFlags.RetireDocument)
                            {
                                oDoc.Workflow.ChangeState(DocumentWorkflowFlags.RetireDocument, "Auto retire by AMMTAGSync",
                                    "");

                                message = "Retired tag: " + sTagName;

                                SetResult(rs, true);
                            }
                            else if (oDoc.Workflow.Status == DocumentWorkflowStatus.Retired)
                            {
                                // An already retired document counts as success, and
                                // ImportOnPremise adds it to the retired total.
                                message = "Tag already retired: " + sTagName;

                                SetResult(rs, true);
                            }
                            else
                            {
                                message = "Unable to retire tag: " + sTagName;
                                SetResult(rs, false);
                            }
                        }
                        else
                        {
                            // Reached when no document with this key exists at all.
                            message = "Failed to locate tag for retire: " + sTagName;
                            SetResult(rs, false);
                        }
                        break;

                    default:
                        message = "Unknown action for tag: " + sTagName;
                        SetResult(rs, false);
                        break;
                }
            }
            catch (Exception ex)
            {
                // The stack trace is appended to the message that goes to the trace log, and the
                // row is marked failed.
                message = "Error importing record: " + sTagName + " - " + ex.Message +ex.StackTrace;
                SetResult(rs, false);
            }

        }

        /// <summary>
        /// Writes ResultOk or ResultFail into the row's ResultField. An empty ResultField turns
        /// this off, and a failed write, such as a missing column, is ignored.
        /// </summary>
        private void SetResult(DataRow oRs, bool ResultOk)
        {
            if (CurrentConfig.ResultField.Length > 0)
            {
                try
                {
                    oRs[CurrentConfig.ResultField] = ResultOk ? CurrentConfig.ResultOk : CurrentConfig.ResultFail;
                }
                catch (Exception)
                {
                }
            }
        }


        /// <summary>
        /// Local time as text. '/' in a custom format string is the current culture's date
        /// separator, so this text and DateTime.Parse in the import methods rely on the same
        /// culture.
        /// </summary>
        private string GetNowDate()
        {
            return DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");

        }

        ///For the imported object type
        private BCDocument FindDoc(BCRepository dr, string name, string KeyField, string sDocType)
        {
            // Returns the first document of type sDocType whose KeyField property ("Set.Property")
            // equals name, or null when the query finds none.
            BCDocument oDoc = null;
            //
            // create and process the search
            //
            BCSearchQuery q = dr.NewSearchQuery();

            //
            // set condition
            //
            BCPropertySet pS = dr.Environment.PropertySets[KeyField.Split(new char[] { '.' })[0]];

            BCPropertyDef pD = pS.PropertyDefs[KeyField.Split(new char[] { '.' })[1]];


            BCPropertyFilter f = q.NewPropertyFilter();
            f.Operator = OperatorKind.EqualTo;
            f.Property = pD;
            f.Value = name;

            //
            // use specified document type
            //
            BCDocumentType oDt = dr.Environment.DocumentTypes[sDocType];
            q.DocumentTypeFilters.Add(oDt);

            // execute query
            BCReadOnlyCollection<BCDocument> docs = dr.ExecuteQuery(q);

            if (docs.Count > 0)
            {
                oDoc = docs[0];
            }

            return oDoc;
        }

        /// <summary>
        /// Releases a document that is under revision. In work-isolation mode, the draft version is
        /// ended; otherwise the workflow steps through reject, include, approve and end approval,
        /// each only when currently offered. Any exception returns false instead of propagating.
        /// </summary>
        private bool SubmitWorkingCopy(int hwnd, BCDocument doc, string comment)
        {
            BCRepository dr = null ;
            dr = doc.Repository;

            try
            {

                if (dr.WorkIsolationMode)
                {
                    // commit working copy to server
                    doc.Versionable.EndDraftVersion(EndDraftVersionFlags.None, comment);
                }
                else
                {
                    // route document into next state (only if possible)
                    if ((doc.Workflow.PossibleNextStates & DocumentWorkflowFlags.RejectForRework) == DocumentWorkflowFlags.RejectForRework)
                    {
                        // PossibleNextStates is read again before each step, so one change can
                        // make the following step available within the same call.
                        doc.Workflow.ChangeState(DocumentWorkflowFlags.RejectForRework, comment, "");
                    }
                    if ((doc.Workflow.PossibleNextStates & DocumentWorkflowFlags.IncludeForApproval) == DocumentWorkflowFlags.IncludeForApproval)
                    {
                        doc.Workflow.ChangeState(DocumentWorkflowFlags.IncludeForApproval, comment, "");
                    }
                    if ((doc.Workflow.PossibleNextStates & DocumentWorkflowFlags.Approve1) == DocumentWorkflowFlags.Approve1)
                    {
                        doc.Workflow.ChangeState(DocumentWorkflowFlags.Approve1, comment, "");
                    }
                    if ((doc.Workflow.PossibleNextStates & DocumentWorkflowFlags.EndApproval) == DocumentWorkflowFlags.EndApproval)
                    {
                        doc.Workflow.ChangeState(DocumentWorkflowFlags.EndApproval, comment, "");
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool SubmitWorkingCopy(int hwnd, BCDocument doc)
        {
            return SubmitWorkingCopy(hwnd, doc, "");
        }


        /// <summary>
        /// NotDefined is what ImportOneRecord reports as an unknown action, marking the row failed.
        /// </summary>
        private enum Action
        {
            NotDefined,
            CreateNew,
            Update,
            Retire
        };


        /// <summary>
        ///     Returns string that contains only valid file name characters from the specified file name
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetSafeFileName(string fileName)
        {
            // Null or empty input becomes "", so callers always get a string back.
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = string.Empty;
            }

            // removes invalid file name charaters
            foreach (char invalidFileNameChar in Path.GetInvalidFileNameChars())
            {
                // Each invalid character becomes one '_', so the length is kept; e.g. "P-101/A"
                // becomes "P-101_A".
                fileName = fileName.Replace(invalidFileNameChar, '_');
            }

            return fileName;
        }

        /// <summary>
        /// Sends an HTML mail to sto, which is also used as the sender address, through the SMTP
        /// host ssmtpaddress, attaching sfile when it is non-empty. Every failure, including a null
        /// recipient, is swallowed, so mailing never interrupts error handling.
        /// </summary>
        private void SendMailFile(string sto
                                , string ssubject
                                , string sbody
                                , string sfile
                                , string ssmtpaddress)
        {
            try
            {

                
                if (sto.Length == 0)
                {
                    return;
                }
                MailMessage mailMsg = null;
                mailMsg = new MailMessage();
                mailMsg.Subject = ssubject;
                mailMsg.From = new MailAddress(sto, sto + " (TagSynchronizer - Do not reply)");
                mailMsg.To.Add(sto);
                mailMsg.IsBodyHtml = true;
                mailMsg.Body = sbody;
                if (sfile.Length != 0)
                {
                    mailMsg.Attachments.Add(new System.Net.Mail.Attachment(sfile));
                }

                SmtpClient client = new SmtpClient(ssmtpaddress);
                client.Send(mailMsg);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Handles each row in ImportCloud and returns the message that decides the cloud counters.
        /// </summary>
        public MeridianCloudTagSynchonizer _meridianCloudTagSynchonizer = new MeridianCloudTagSynchonizer();


        /// <summary>
        /// Copied into the config each time CurrentConfigFile is set, so it has to be assigned
        /// first.
        /// </summary>
        public string DatabaseFilePathOverride = null;
        /// <summary>
        /// Filled by GetVaultData with one flag per property mapping; null until that has run.
        /// </summary>
        private bool[] _IsFieldPathPropertyCache;

        /// <summary>
        /// Create a meridian path from a path given in the table
        /// </summary>
        /// <param name="dr">The Meridian Repository</param>
        /// <param name="path">The path to create</param>
        /// <returns>The final folder object</returns>
        public BCFolder CreatePath(BCRepository dr, String path)
        {
            // Walks path from the repository root one backslash-separated segment at a time,
            // reusing a child folder whose name matches the segment's safe form and creating it
            // otherwise. The first character is dropped as a separator, so path must start with
            // "\". Example: "\Tags\Area1" becomes "Tags\Area1\", yielding Tags then Area1. Empty
            // segments from "\\" are skipped, and an empty path returns the root.
            int i = 0;

            BCFolder oNewFolder = null;
            BCFolder oFolder = null;
            BCFSObject oFsObject = null;

            String strFolderName = String.Empty;


            try
            {

                oFolder = dr.Root;

                //Add an ending last split character
                if (!path.EndsWith("\\"))
                {
                    path = path + "\\";
                }
                //Because the first character is a split character. I remove the starting of the 
                //string before the indexof method
                path = path.Substring(1);

                i = path.IndexOf("\\");

                while (i >= 0)
                {

                    strFolderName = path.Substring(0, i);

                    if (strFolderName.Length > 0)
                    {

                        oNewFolder = null;

                        // Folders are looked up by the same safe name that new ones are given.
                        if (!oFolder.Elements(FSObjectKind.Folder).TryGetValue(TagSynchronizer.GetSafeFileName(strFolderName), out oFsObject))
                        {

                            // The new folder becomes the parent for the next segment, so deeper
                            // levels are created beneath it in the same pass.
                            oNewFolder = oFolder.NewFolder();

                            oNewFolder.DisplayName = TagSynchronizer.GetSafeFileName(strFolderName);

                            oFolder = oNewFolder;

                        }
                        else
                        {

                            oFolder = (BCFolder)oFsObject;

                        }

                    }
                    //Shift the path given to the next split character
                    path = path.Substring(i + 1);
                    //Move to the next split substring. The folder name in the path of folders
                    i = path.IndexOf("\\");
                }
                return oFolder;

            }
            catch (Exception ex)
            {

               // Any error is rethrown with a "CreatePath:" prefix carrying only the message.
               throw new Exception("CreatePath: " + ex.Message);

            }
        }

        /// <summary>
        /// Load a file as a document... NOT in the straight to file way that the SDK
        /// offers. This means the workflow actions should proceed normally.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="file"></param>
        public void LoadDocument(BCDocument doc, string file)
        {
            // The UI wrapper is disposed on both paths. A load failure is written to the trace log
            // and rethrown with a "LoadDocument:" prefix, which ImportOneRecord turns into a
            // failed row.
            BCDocumentUI oDocUI = new BCDocumentUI(doc);
           
            try
            {
                oDocUI.LoadFromFile(file);
                oDocUI.Dispose();

            }
            catch (Exception ex)
            {
                oDocUI.Dispose();
                Trace.WriteLine("LoadDocument: " + ex.Message);
                throw new Exception("LoadDocument: " + ex.Message);
            }
        }

        



        /// <summary>
        /// Runs ExportDBCommand as a stored procedure over OLE DB before ImportOnPremise reads
        /// source rows; an empty ExportDBConnectionString skips it. An error closes the connection
        /// if it is open and is rethrown with a prefix, stopping the import before any row is read.
        /// </summary>
        private void ExecuteExportDBStoredProcedure()
        {
            // doesn't really belong here but it's best to keep all DBs together in one object
            // called by ImportOnPremise

            OleDbConnection oConnDestination = new OleDbConnection();
            OleDbCommand oCmdDestination = null;


            if (string.IsNullOrEmpty(CurrentConfig.ExportDBConnectionString))
            {
                return;
            }

            try
            {
                oConnDestination.ConnectionString = CurrentConfig.ExportDBConnectionString;
                oConnDestination.Open();


                oCmdDestination = new OleDbCommand();
                oCmdDestination.Connection = oConnDestination;
                oCmdDestination.CommandType = CommandType.StoredProcedure;
                oCmdDestination.CommandText = CurrentConfig.ExportDBCommand;

                oCmdDestination.ExecuteNonQuery();



                oConnDestination.Close();



            }
            catch (Exception ex)
            {
                if (oConnDestination.State == ConnectionState.Open)
                {
                    oConnDestination.Close();
                }
                throw new Exception("Executing stored procedure: " + ex.Message);

            }
        }

    }

        
    
}
