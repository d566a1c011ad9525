/*
 * Links documents to tag objects in a Meridian vault using rows from an external source, or hands
 * grouped rows to a cloud synchronizer. StartProcessing opens trace log files, then runs
 * ImportCloud or ImportOnPremise depending on the loaded Settings; on failure it logs, mails the
 * error and rethrows. The on-premise path optionally runs an export stored procedure and reads
 * rows changed since the stored last-import date. For each row it finds documents and tag objects
 * by property and creates missing references, committing the vault every 51 records.
 * CurrentConfigFile must be set first, because setting it loads the settings every step reads.
 */
using BlueCieloECM.InnoCielo.Meridian;
using BlueCieloECM.InnoCielo.Meridian.Client;
using BlueCieloECM.InnoCielo.Meridian.Server;
using BlueCieloECM.TagLinkSynchronizer.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;

namespace BlueCieloECM.TagLinkSynchronizer
{
    public class TagLinkSynchronizer
    {
        #region events
        public event StatusEventHandler StatusChanged;
        #endregion

        #region public METHODS
        /// <summary>
        /// Raises StatusChanged with this instance as sender; with no subscribers the event is null
        /// and nothing happens. Both import loops call it once per processed record or group.
        /// </summary>
        protected void OnStatusChanged(StatusEventArgs e)
        {
            if (StatusChanged != null)
                StatusChanged(this, e);
        }
        #endregion

        #region PUBLIC PROPERTIES

        /// <summary>
        /// Gets the list of recent config files
        /// </summary>
        /// <returns>A List of file names</returns>
        public List<string> RecentConfigFiles
        {
            get
            {
                // Builds a new list on each call: the current config file first, then the saved
                // recent entries in stored order, skipping any already present, so no file appears
                // twice.
                List<string> files = new List<string>();

                // Add current file
                if (CurrentConfigFile != null) files.Add(CurrentConfigFile);

                // Add MRU if setting has them
                if (Properties.Settings.Default.MRUConfigFiles != null)
                {
                    foreach (string file in Properties.Settings.Default.MRUConfigFiles)
                    {
                        if (!files.Contains(file)) files.Add(file);
                    }
                }

                // Return all files
                return files;
            }
        }

        #region CURRENT CONFIG
        /// <summary>
        /// Gets or sets the name of the default config file
        /// </summary>
        public string CurrentConfigFile
        {
            get
            {
                return CurrentConfig.FileName;
            }
            set
            {
                // Setting the name reloads the whole Settings instance, so every config value read
                // afterwards comes from this file.
                CurrentConfig.FileName = value;
                CurrentConfig.Load();

                // Add to default config list
                if (Properties.Settings.Default.MRUConfigFiles == null) Properties.Settings.Default.MRUConfigFiles = new System.Collections.Specialized.StringCollection();
                // Move up to top of list
                if (Properties.Settings.Default.MRUConfigFiles.Contains(value))
                {
                    // Moves an existing entry to the front. For a list [a, b, c], setting b
                    // removes it here and the insert below gives [b, a, c]. When the value is
                    // already first, nothing changes and the settings are not saved again.
                    if (Properties.Settings.Default.MRUConfigFiles.IndexOf(value) != 0)
                    {
                        Properties.Settings.Default.MRUConfigFiles.Remove(value);
                    }
                }
                // Insert into list
                if (!Properties.Settings.Default.MRUConfigFiles.Contains(value))
                {
                    Properties.Settings.Default.MRUConfigFiles.Insert(0, value);
                    // Save changes
                    Properties.Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// Gets or sets the Current config instance
        /// </summary>
        public Settings CurrentConfig
        {
            get { return _currentConfig; }
            set { _currentConfig = value; }
        }
        #endregion

        #region LAST IMPORT DATE
        /// <summary>
        /// Gets or sets the date and time of the last import
        /// </summary>
        public string LastImportDate
        {
            get
            {
                string sDate;
                SqlDateTime t;

                // With no stored file, the result is SqlDateTime.MinValue as text, the earliest
                // SQL Server datetime, which ImportOnPremise then parses as its starting date.
                t = SqlDateTime.MinValue;
                sDate = t.ToString();

                string logFile;

                // The file sits beside the executable and is named after the config file without
                // its folder, e.g. lastimport-plant.xml.log for a config at C:\cfg\plant.xml. Only
                // its first line is read.
                logFile = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\lastimport-" + Path.GetFileName(CurrentConfigFile) + ".log";

                if (File.Exists(logFile))
                {
                    StreamReader sr = new StreamReader(logFile);
                    sDate = sr.ReadLine();
                    sr.Close();
                }

                return sDate;
            }
            set
            {
                string logFile = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\lastimport-" + Path.GetFileName(CurrentConfigFile) + ".log";

                // Append is false, so the file is overwritten and holds only the latest date on a
                // single line.
                StreamWriter sw = new StreamWriter(logFile, false);
                sw.WriteLine(value);
                sw.Close();
            }
        }
        #endregion

        #region PRIVATE PROPERTIES

        /// <summary>
        /// Run totals, reset at the start of each run; _batchCount is not reset.
        /// </summary>
        private long _totalRecordsProcessed = 0;
        private long _totalLinksProcessed = 0;
        private long _totalLinksCreated = 0;
        private long _totalLinksExisting = 0;
        private long _totalDocumentsMissing = 0;
        private long _totaltagObjectsMissing = 0;
        private long _totalErrors = 0;
        /// <summary>
        /// Counts records since the last vault commit in ImportOnPremise.
        /// </summary>
        private long _batchCount = 0;

        #endregion

        #region Private Variables

        /// <summary>
        /// Set by CancelProcessing and checked before each record; cleared at the start of
        /// StartProcessing.
        /// </summary>
        bool _cancelled = false;

        private Settings _currentConfig = new Settings();

        #endregion

        #endregion

        /// <summary>
        /// Used by ImportCloud to import each group of rows; it returns a message text that
        /// ImportCloud inspects for success.
        /// </summary>
        public MeridianCloudTagSynchonizer MeridianCloudTagSynchonizer = new MeridianCloudTagSynchonizer();

        public VaultData GetVaultData()
        {
            // Opens a new repository connection on every call, which is why ImportOnPremise calls
            // this again after each commit to start a new batch. When the config names a vault,
            // its machine, vault and datastore override the BCVaultLink defaults. The reference
            // type is looked up by the name in TagRefType.
            VaultData vd = new VaultData();
            BCVaultLink l_linkVault = new BCVaultLink();

            // Get config settings in case we came in to method from Settings dialog
            try
            {
                if (CurrentConfig.Vault != null)
                {
                    l_linkVault.MachineName = CurrentConfig.Vault.MachineName;
                    l_linkVault.VaultName = CurrentConfig.Vault.VaultName;
                    l_linkVault.DataStoreName = CurrentConfig.Vault.DatastoreName;
                }
                vd.dr = l_linkVault.CreateVault();
                vd.rt = vd.dr.Environment.DocRefTypes[CurrentConfig.TagRefType];

                // Make sure we can get the specified doc/tagObject property for later usage
                if (CurrentConfig.TagProperty.Length > 0)
                {
                    BCPropertySet ps;
                    // TagProperty is read as SetName.PropertyName. These lookups only check that
                    // both parts resolve, so a bad name fails here with the Error getting Vault
                    // Data prefix rather than on every record. A value without a dot throws at
                    // index 1.
                    ps = vd.dr.Environment.PropertySets[CurrentConfig.TagProperty.Split('.')[0]];
                    BCPropertyDef pd;
                    pd = ps.GetPropertyDefWithName(CurrentConfig.TagProperty.Split('.')[1]);
                    pd = null;
                    ps = null;
                }

                // Doc property
                if (CurrentConfig.DocProperty.Length > 0)
                {
                    BCPropertySet ps;
                    ps = vd.dr.Environment.PropertySets[CurrentConfig.DocProperty.Split('.')[0]];
                    BCPropertyDef pd;
                    pd = ps.GetPropertyDefWithName(CurrentConfig.DocProperty.Split('.')[1]);
                    pd = null;
                    ps = null;
                }

                return vd;
            }
            catch (Exception e)
            {
                // Only the message is kept; the inner exception's type and stack trace are not
                // carried into the new exception.
                throw new Exception("Error getting Vault Data: " + e.Message);
            }
        }

        public void CancelProcessing()
        {
            // Only sets the flag. The running loop skips every remaining record and then leaves
            // LastImportDate unchanged.
            _cancelled = true;
        }

        /// <summary>
        /// Starts import process
        /// </summary>
        public void StartProcessing()
        {
            _cancelled = false;
            _totalRecordsProcessed = _totalLinksProcessed = _totalLinksCreated = _totalLinksExisting = _totalDocumentsMissing = _totaltagObjectsMissing = _totalErrors = 0;

            // Validate properties
            if (CurrentConfigFile.Length == 0)
            {
                // CurrentConfigFile returns the Settings file name; an empty name stops the run
                // before any log file is opened.
                throw new ApplicationException("CurrentConfigFile not set");
            }

            // Set up logging
            System.Diagnostics.Trace.Listeners.Clear();
            LogFileTraceListener log;

            // Trace.Listeners.Clear above removes every listener, so during the run trace output
            // goes only to these two files. The second listener is also given TraceLevel.Error,
            // and each file sits in its own configured directory.
            log = new LogFileTraceListener(Path.Combine(CurrentConfig.LogDirectory, "TaglinkSyncLog.log"), true);
            log.TraceLevelExclusive = true;
            System.Diagnostics.Trace.Listeners.Add(log);

            LogFileTraceListener loge;
            loge = new LogFileTraceListener(Path.Combine(CurrentConfig.LogErrorDirectory, "TagLinkSyncError.log"), true, System.Diagnostics.TraceLevel.Error);
            loge.TraceLevelExclusive = true;
            System.Diagnostics.Trace.Listeners.Add(loge);


            System.Diagnostics.Trace.WriteLine("Import Task Started");

            try
            {
                // IsCloudImport chooses the path; both paths update LastImportDate only when not
                // cancelled.
                if (CurrentConfig.IsCloudImport)
                {
                    ImportCloud();
                }
                else
                {
                    ImportOnPremise();
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError(e.Message);
                // SendMailFile returns at once when LogErrorEmail is empty and swallows its own
                // failures, so a mail problem never replaces the original exception, which is
                // rethrown to Main.
                SendMailFile(_currentConfig.LogErrorEmail,
                                             "Error reported by Tag Synchronizer",
                                             e.Message,
                                             "",
                                             _currentConfig.SMTPServerAddress);
                throw e;
            }
            finally
            {
                System.Diagnostics.Trace.WriteLine("Import Task Ended");
                // Shutdown logger
                System.Diagnostics.Trace.Close();

                // The listeners are removed after Trace.Close so later Trace calls don't write to
                // closed files.
                System.Diagnostics.Trace.Listeners.Remove(log);
                System.Diagnostics.Trace.Listeners.Remove(loge);
            }
        }
        /// <summary>
        /// Executed when the updated records are Cloud Meridian
        /// </summary>

        public void ImportCloud()
        {
            SourceData sd = new SourceData(CurrentConfig);
            // The cloud path always reads from DateTime.MinValue, formatted as 0001/01/01
            // 00:00:00, and so ignores the stored last-import date.
            sd.GetData(DateTime.MinValue.ToString("yyyy/MM/dd HH:mm:ss"));

            long count = 0;

            _totalRecordsProcessed = 0;
            _totalErrors = 0;

            // The columns are taken from sd.Rows[0]; an empty result has no rows to import.
            var fieldIndexes = sd.Rows.Count > 0 ? new MeridianCloudFields(sd.Rows[0].Table.Columns, CurrentConfig) : null;

            // Rows with a blank related-asset id are dropped, and the rest are grouped by the
            // value in column 0. Each group becomes one import call and one counted link.
            // fieldIndexes is used only inside the lambda, which never runs when there are no
            // rows.
            var detailRows = sd.Rows.Cast<DataRow>()
                .Where(x => !String.IsNullOrWhiteSpace(x.ItemArray[fieldIndexes.RelatedAssetGlobalIdIndex].ToString()))
                .GroupBy(x => x.ItemArray[0].ToString());

            foreach (var rows in detailRows)
            {
                if (!_cancelled)
                {
                    var result = MeridianCloudTagSynchonizer.Import(rows.ToList(), CurrentConfig, fieldIndexes);
                    count++;
                    _totalRecordsProcessed++;
                    _totalLinksProcessed++;
                    // Success is judged only by the returned text containing Imported tag link;
                    // any other result counts as one error.
                    if (result.IndexOf("Imported tag link") >= 0)
                    {
                        _totalLinksCreated++;
                    }
                    else
                    {
                        _totalErrors++;
                    }

                    System.Diagnostics.Trace.WriteLine(result);
                    // Reports progress as groups done out of total groups.
                    OnStatusChanged(new StatusEventArgs("", count, detailRows.Count()));
                }
            }

            if (!_cancelled)
            {
                System.Diagnostics.Trace.WriteLine("    Records processed: " + _totalRecordsProcessed.ToString());
                System.Diagnostics.Trace.WriteLine("    Links processed: " + _totalLinksProcessed.ToString());
                System.Diagnostics.Trace.WriteLine("    Links errored: " + _totalErrors.ToString());
                System.Diagnostics.Trace.WriteLine("");
                // Unlike the on-premise path, the stored date here is taken after processing
                // finishes.
                LastImportDate = GetNowDate();
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Operation cancelled by user");
            }
        }

        /// <summary>
        /// Executt only when the updated records are on premisse Meridian
        /// </summary>
        public void ImportOnPremise()
        {
            //  Execute the Stored Procedure for the documents that have been exported since the last time this application picked. 
            ExecuteExportDBStoredProcedure();

            // LastImportDate holds either an earlier GetNowDate value or the SqlDateTime.MinValue
            // default. It is parsed here and reformatted as yyyy/MM/dd HH:mm:ss for the source
            // query.
            string Since = DateTime.Parse(LastImportDate).ToString("yyyy/MM/dd HH:mm:ss");
            SourceData sd = new SourceData(CurrentConfig);
            // The next run starts from the time the rows were read, so rows changed during this run
            // are read again.
            string ReadTime = GetNowDate();
            sd.GetData(Since);

            VaultData vd;
            // This is the first batch connection; later ones are opened inside the loop after each
            // commit.
            vd = GetVaultData();

            long count = 0;
            foreach (DataRow row in sd.Rows)
            {
                if (!_cancelled)
                {
                    var l_message = new StringBuilder();

                    // Commits every 51 records: _batchCount reaches 51 after record 51, so at
                    // record 52 the test is true. The batch is committed, a new connection opens
                    // and counting restarts at 1. Because _batchCount is a field, a count left
                    // from an earlier run shortens the first batch of the next run.
                    if (_batchCount > 50)
                    {
                        vd.dr.Commit();
                        vd = GetVaultData();
                        _batchCount = 0;
                    }
                    _batchCount++;

                    // ImportOneRecord catches its own exceptions and records them in the counters
                    // and message, so one bad row doesn't stop the loop.
                    ImportOneRecord(row, ref vd, ref l_message);
                    count++;
                    _totalRecordsProcessed++;

                    System.Diagnostics.Trace.WriteLine(l_message.ToString());
                    OnStatusChanged(new StatusEventArgs("", count, sd.Rows.Count));
                }
            }
            if (!_cancelled)
            {
                // Commits the final partial batch. When the run was cancelled, no commit is made
                // for that batch here, while earlier batches are already committed.
                vd.dr.Commit();
                System.Diagnostics.Trace.WriteLine("    Records processed: " + _totalRecordsProcessed.ToString());
                System.Diagnostics.Trace.WriteLine("    Links processed: " + _totalLinksProcessed.ToString());
                System.Diagnostics.Trace.WriteLine("    Links created: " + _totalLinksCreated.ToString());
                System.Diagnostics.Trace.WriteLine("    Links exisiting: " + _totalLinksExisting.ToString());
                System.Diagnostics.Trace.WriteLine("    Documents missing: " + _totalDocumentsMissing.ToString());
                System.Diagnostics.Trace.WriteLine("    tagObjects missing: " + _totaltagObjectsMissing.ToString());
                System.Diagnostics.Trace.WriteLine("    Links errored: " + _totalErrors.ToString());
                // Total Links sums created, existing and errored links. Errors also include whole
                // records that failed, so the total can differ from Links processed.
                System.Diagnostics.Trace.WriteLine("    Total Links: " + (_totalLinksCreated + _totalLinksExisting + _totalErrors).ToString());
                System.Diagnostics.Trace.WriteLine("");
                // Reached only after the final commit returns, so a throw from Commit leaves the
                // stored date unchanged.
                LastImportDate = ReadTime;
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Operation cancelled by user");
            }
        }


        /// <summary>
        /// Imports one source record as references between documents and tag objects
        /// </summary>
        /// <param name="rs">DataRow from SourceData object</param>
        /// <param name="vd">A VaultData object</param>
        /// <param name="message">A reference to the log entry message.</param>
        private void ImportOneRecord(DataRow rs, ref VaultData vd, ref StringBuilder message)
        {
            BCDocument l_tagObject = null;
            BCReadOnlyCollection<BCDocument> col;

            string DocName = String.Empty;
            string tagObjectName = String.Empty;
            string ReferenceName = String.Empty;

            try
            {
                // Field values come from the columns named in the config. RefNameField is optional
                // and, when set, becomes the display name of each created reference. A row with a
                // blank document or tag value is skipped without changing any counter.
                DocName = rs[CurrentConfig.DocField].ToString().Trim();
                tagObjectName = rs[CurrentConfig.TagField].ToString().Trim();
                if (!String.IsNullOrEmpty(CurrentConfig.RefNameField)) ReferenceName = rs[CurrentConfig.RefNameField].ToString().Trim();
                if (DocName.Length != 0 && tagObjectName.Length != 0)
                {
                    // Every document matching DocName by DocProperty is linked, not just the
                    // first. An empty result counts one missing document and ends the record.
                    col = FindDocs(vd.dr, DocName, CurrentConfig.DocProperty, CurrentConfig.TagDocType);
                    if (col.Count == 0)
                    {
                        message.AppendFormat("Cannot find document: {0}.{1}", DocName, Environment.NewLine);
                        _totalDocumentsMissing++;
                        return;
                    }
                    // The tag field may hold several names, split on any character of Separator.
                    // For example, T1;T2 with separator ; and two matching documents gives four
                    // links processed. Blank chunks are ignored.
                    string[] tagObjectNames = tagObjectName.Split(CurrentConfig.Separator.ToCharArray());
                    foreach (string tagObjectNameChunk in tagObjectNames)
                    {
                        if (tagObjectNameChunk.Trim().Length != 0)
                        {
                            // Each tag name resolves to at most one object, the first query hit. A
                            // miss counts one missing tag object, and the remaining names are
                            // still processed.
                            l_tagObject = FindDoc(vd.dr, tagObjectNameChunk.Trim(), CurrentConfig.TagProperty, CurrentConfig.TagDocType);
                            if (l_tagObject == null)
                            {
                                message.AppendFormat("Cannot find tagObject {0}.{1}", tagObjectNameChunk.Trim(), Environment.NewLine);
                                _totaltagObjectsMissing++;
                            }
                            else
                            {
                                foreach (var Doc in col)
                                {
                                    _totalLinksProcessed++;
                                    // Direction INCOMING, compared case-insensitively, means the
                                    // reference runs from the tag object to the document. Any
                                    // other value means from the document to the tag object, and
                                    // the same rule drives the message wording below.
                                    bool refExists = RefExists(Doc, l_tagObject, vd.rt, CurrentConfig.ReferenceDirection);
                                    if (!refExists)
                                    {
                                        if (CreateReference(Doc, l_tagObject, vd.rt, CurrentConfig.ReferenceDirection, ReferenceName))
                                        {
                                            if (CurrentConfig.ReferenceDirection.ToUpper().Equals("INCOMING"))
                                            {
                                                message.AppendFormat("Created reference: from {0} to {1}. {2}", l_tagObject.DisplayName, Doc.DisplayName, Environment.NewLine);
                                            }
                                            else
                                            {
                                                message.AppendFormat("Created reference: from {0} to {1}. {2}", Doc.DisplayName, l_tagObject.DisplayName, Environment.NewLine);
                                            }
                                            _totalLinksCreated++;
                                        }
                                        else
                                        {
                                            // Reached only if CreateReference returns false.
                                            _totalErrors++;
                                        }
                                    }
                                    else
                                    {
                                        if (CurrentConfig.ReferenceDirection.ToUpper().Equals("INCOMING"))
                                        {
                                            message.AppendFormat("Reference already exists: from {0} to {1}. {2}", l_tagObject.DisplayName, Doc.DisplayName, Environment.NewLine);
                                        }
                                        else
                                        {
                                            message.AppendFormat("Reference already exists: from {0} to {1}. {2}", Doc.DisplayName, l_tagObject.DisplayName, Environment.NewLine);
                                        }
                                        _totalLinksExisting++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Counts one error per record, however many links it had reached. References
                // created earlier in the record are not undone here.
                _totalErrors++;
                message.AppendFormat("Error importing record: {0} - {1} - {2} - {3}. {4}", DocName, tagObjectName, e.Message, e.StackTrace, Environment.NewLine);
            }
        }

        private string GetNowDate()
        {
            // Local time as yyyy/MM/dd HH:mm:ss, the same text format LastImportDate stores and
            // the source query receives.
            return DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
        }

        private BCDocument FindDoc(BCRepository dr, string name, string KeyField, string sDocType)
        {
            BCDocument doc = null;
            BCSearchQuery sq;
            sq = dr.NewSearchQuery();
            BCPropertySet p;
            // KeyField is split on dots: the first part names the property set and the second the
            // property, e.g. Tags.Number gives set Tags and property Number.
            p = dr.Environment.PropertySets[KeyField.Split('.')[0]];
            BCPropertyDef pd;
            pd = p.PropertyDefs[KeyField.Split('.')[1]];
            BCPropertyFilter pf;

            pf = sq.NewPropertyFilter();
            pf.Operator = OperatorKind.EqualTo;
            pf.Property = pd;
            // Matches documents whose property equals name exactly.
            pf.Value = name;

            BCReadOnlyCollection<BCDocument> col;
            // With a type name, the search is limited to that one document type; an empty name
            // searches all types.
            if (sDocType.Length > 0)
            {
                BCDocumentType t;
                t = dr.Environment.DocumentTypes[sDocType];
                sq.DocumentTypeFilters.Add(t);
            }

            col = dr.ExecuteQuery(sq);
            if (col.Count > 0)
            {
                // Only the first hit is used, and null is returned when nothing matches.
                doc = col[0];
            }
            return doc;
        }

        private BCReadOnlyCollection<BCDocument> FindDocs(BCRepository dr, string name, string KeyField, string sDocType)
        {
            BCSearchQuery sq;
            sq = dr.NewSearchQuery();
            BCPropertySet p;
            p = dr.Environment.PropertySets[KeyField.Split('.')[0]];
            BCPropertyDef pd;
            pd = p.PropertyDefs[KeyField.Split('.')[1]];
            BCPropertyFilter pf;

            pf = sq.NewPropertyFilter();
            pf.Operator = OperatorKind.EqualTo;
            pf.Property = pd;
            pf.Value = name;

            BCReadOnlyCollection<BCDocument> col;
            if (sDocType.Length > 0)
            {
                foreach (BCDocumentType t in dr.Environment.DocumentTypes)
                {
                    string l_type;
                    l_type = t.Name;
                    // Unlike FindDoc, this adds a filter for every type whose name doesn't start
                    // with an underscore, except sDocType itself. The query therefore covers those
                    // other types and leaves sDocType out.
                    if (l_type.ElementAt(0) != '_' && l_type != sDocType) sq.DocumentTypeFilters.Add(t);
                }
            }


            col = dr.ExecuteQuery(sq);
            // Returns every match, possibly none; ImportOneRecord checks Count.
            return col;
        }


        private bool RefExists(BCDocument Document, BCDocument tagObject, BCDocRefType refType, string referenceDirection)
        {
            bool ret;
            // Looks for the other document's ID among the outgoing references of the source side:
            // the tag object for INCOMING, the document otherwise. This matches the direction
            // CreateReference uses.
            if (referenceDirection.ToUpper().Equals("INCOMING"))
            {
                ret = tagObject.OutgoingDocuments(refType).Contains(Document.ID);
            }
            else
            {
                ret = Document.OutgoingDocuments(refType).Contains(tagObject.ID);
            }
            return ret;
        }

        private bool CreateReference(BCDocument Document, BCDocument tagObject, BCDocRefType refType, string referenceDirection, string referenceDisplayName = null)
        {
            bool ret = false;
            BCDocRef r = null;
            if (referenceDirection.ToUpper().Equals("INCOMING"))
            {
                // The new reference is added on the source side, pointing at the target's ID with
                // the configured reference type.
                r = tagObject.NewDocRef(Document.ID, refType);
            }
            else
            {
                r = Document.NewDocRef(tagObject.ID, refType);
            }
            if (!string.IsNullOrEmpty(referenceDisplayName))
            {
                r.DisplayName = referenceDisplayName;
            }
            // Reaching this line means NewDocRef didn't throw. A throw goes up to ImportOneRecord,
            // which counts it as a record error.
            ret = true;
            return ret;
        }

        private bool SubmitWorkingCopy(int hwnd, BCDocument doc, string comment)
        {
            BCRepository dr = null;
            dr = doc.Repository;
            try
            {
                // In work isolation mode, the draft version is ended with the comment. Otherwise
                // each check-in transition is tried in turn when its flag is in
                // PossibleNextStates. That set is read again before each test, so an earlier state
                // change can rule out or allow later ones. Any exception makes the result false.
                if (dr.WorkIsolationMode)
                {
                    doc.Versionable.EndDraftVersion(EndDraftVersionFlags.None, comment);
                }
                else
                {
                    if ((doc.Workflow.PossibleNextStates & DocumentWorkflowFlags.CheckInOverNewPart) == DocumentWorkflowFlags.CheckInOverNewPart)
                    {
                        doc.Workflow.ChangeState(DocumentWorkflowFlags.CheckInOverNewPart, comment, "");
                    }
                    if ((doc.Workflow.PossibleNextStates & DocumentWorkflowFlags.CheckInOverNewVersion) == DocumentWorkflowFlags.CheckInOverNewVersion)
                    {
                        doc.Workflow.ChangeState(DocumentWorkflowFlags.CheckInOverNewVersion, comment, "");
                    }
                    if ((doc.Workflow.PossibleNextStates & DocumentWorkflowFlags.CheckInPendingRevision) == DocumentWorkflowFlags.CheckInPendingRevision)
                    {
                        doc.Workflow.ChangeState(DocumentWorkflowFlags.CheckInPendingRevision, comment, "");
                    }
                    if ((doc.Workflow.PossibleNextStates & DocumentWorkflowFlags.CheckIn) == DocumentWorkflowFlags.CheckIn)
                    {
                        doc.Workflow.ChangeState(DocumentWorkflowFlags.CheckIn, comment, "");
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
            // Same as the three-argument form with an empty comment.
            return SubmitWorkingCopy(hwnd, doc, "");
        }

        private void ExecuteExportDBStoredProcedure()
        {
            OleDbConnection l_cn = new OleDbConnection();
            OleDbCommand l_cmd = null;

            // With no export connection string the step is skipped and the import still runs.
            if (CurrentConfig.ExportDBConnectionString == null || CurrentConfig.ExportDBConnectionString.Length == 0)
            {
                return;
            }
            try
            {
                l_cn.ConnectionString = CurrentConfig.ExportDBConnectionString;
                l_cn.Open();
                l_cmd = new OleDbCommand();
                l_cmd.Connection = l_cn;
                // ExportDBCommand is run as a stored procedure name with no parameters, and its
                // result is ignored.
                l_cmd.CommandType = CommandType.StoredProcedure;
                l_cmd.CommandText = CurrentConfig.ExportDBCommand;
                l_cmd.ExecuteNonQuery();
                l_cn.Close();
            }
            catch (Exception e)
            {
                if (l_cn.State == ConnectionState.Open) { l_cn.Close(); }
                // The connection is closed before rethrowing; StartProcessing then logs and mails
                // the wrapped message.
                throw new Exception("Executing stored procedure: " + e.Message);
            }
        }

        private string MakeValidFileName(string name)
        {

            // Null or empty input becomes an empty string, so the replacements below never receive
            // null.
            if (String.IsNullOrEmpty(name))
            {
                name = String.Empty;
            }
            // Remove bad chars
            name = name.Replace("\\", "_");
            // Each listed character becomes an underscore, e.g. A/B:C? gives A_B_C_.
            name = name.Replace("/", "_");
            name = name.Replace(":", "_");
            name = name.Replace(";", "_");
            name = name.Replace("*", "_");
            name = name.Replace("?", "_");
            name = name.Replace("%", "_");
            name = name.Replace("@", "_");
            name = name.Replace("!", "_");
            name = name.Replace("^", "_");
            name = name.Replace("\"", "_");
            name = name.Replace("'", "_");
            name = name.Replace(",", "_");
            name = name.Replace("|", "_");

            return name;
        }

        private void SendMailFile(string sto, string ssubject, string sbody, string sfile, string ssmtpaddress)
        {
            try
            {
                // An empty recipient turns mail off; a null one throws here and the catch below
                // swallows it.
                if (sto.Length == 0)
                {
                    return;
                }
                MailMessage msg = null;
                msg = new MailMessage();
                msg.Subject = ssubject;
                // The recipient also serves as the sender address, with a fixed display name.
                msg.From = new MailAddress(sto, sto + " (InnoCielo Publisher - Do not reply)");
                msg.To.Add(sto);
                msg.IsBodyHtml = true;
                msg.Body = sbody;
                // An empty path sends no attachment; StartProcessing passes an empty one.
                if (sfile.Length != 0)
                {
                    msg.Attachments.Add(new Attachment(sfile));
                }

                SmtpClient client = new SmtpClient(ssmtpaddress);
                client.Send(msg);
            }
            catch (Exception)
            {

            }


        }

        public BCFolder CreatePath(BCRepository dr, string path)
        {
            int index = 0;
            BCFolder folder = null;
            BCFolder newFolder = null;
            BCFSObject obj = null;
            string folderName = String.Empty;
            //  The first character in a path cannot be a slash or it will create a path one deeper
            //  than desired
            try
            {
                // Walks from the repository root one segment at a time, reusing an existing child
                // folder of that name or creating a new one. A trailing backslash is added so the
                // last segment is followed by a separator. Substring(1) then drops the first
                // character whatever it is, so \Plant\Area becomes Plant\Area\, giving segments
                // Plant then Area.
                folder = dr.Root;
                if (!path.EndsWith("\\"))
                {
                    path = path + "\\";
                }
                path = path.Substring(1);
                index = path.IndexOf("\\");
                while (index >= 0)
                {
                    folderName = path.Substring(0, index);
                    // Empty segments from doubled backslashes are skipped.
                    if (folderName.Length > 0)
                    {
                        newFolder = null;
                        if (!folder.Elements(FSObjectKind.Folder).TryGetValue(folderName, out obj))
                        {
                            // A new folder becomes the parent for the next segment at once, so
                            // deeper segments are created beneath it.
                            newFolder = folder.NewFolder();
                            newFolder.DisplayName = folderName;
                            folder = newFolder;
                        }
                        else
                        {
                            folder = (BCFolder)obj;
                        }
                    }
                    path = path.Substring(index + 1);
                    index = path.IndexOf("\\");
                }
                return folder;
            }
            catch (Exception e)
            {
                throw new Exception("CreatePath: " + e.Message);
            }
        }

        public void LoadDocument(BCDocument doc, string file)
        {
            BCDocumentUI doc_ui = null;
            // The UI wrapper is disposed on both success and failure; the error is rethrown with a
            // LoadDocument prefix and only its message.
            doc_ui = new BCDocumentUI(doc);
            try
            {
                doc_ui.LoadFromFile(file);
                doc_ui.Dispose();
            }
            catch (Exception e)
            {
                doc_ui.Dispose();
                throw new Exception("LoadDocument: " + e.Message);
            }
        }

    }
}
