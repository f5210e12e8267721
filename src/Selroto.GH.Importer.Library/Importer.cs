/*
 * Runs jobs against a GH database over one GhsqlConnection: copying tables and sequence values
 * from an Oracle schema, resetting the GH schema, finding and repairing dangling id references,
 * and deleting old elements or changelog rows. Init or UpdateSettings must succeed first. They
 * connect, check for other running jobs, check the server and source versions, and count rows to
 * size the progress total. Each job inserts a row into sys_Import_History keyed by a new GUID kept
 * in _importId, later writes its final status into that row, and clears _importId and isCanceled
 * when it ends. Cancel sets flags that the running job polls between steps, and a failed or
 * cancelled copy goes through StartRollback. CheckPilotDataIntegrity leaves its findings in static
 * fields that StartIntegrityCleanup then consumes.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Oracle.ManagedDataAccess.Client;
using Selroto.Data.Management;
using Selroto.GH.Connection;
using Selroto.GH.SQL;

namespace Selroto.GH.Importer.Library
{
    /// <summary>
    /// Holds one GH connection, the current settings and the per-job flags as instance fields. Only
    /// Log takes a lock (LogMutex). The flags isCanceled, atRollback and _importId are plain fields
    /// that Cancel writes while a job method reads them between its steps.
    /// </summary>
    public class Importer
    {
        /// <summary>
        /// TestImporter compares the version reported by the GH server against this value and
        /// refuses anything lower with WrongGraphicHubVersion. For example, 3.1.9 fails and 3.2.0
        /// or 4.0 pass.
        /// </summary>
        private static Version CompatibleServerVersion = new Version(3, 2, 0);
        /// <summary>
        /// The numeric values are what gets stored in the Status column of sys_Import_History,
        /// through ToString("D"). SetImporterStatus is called with the literals 1, 2 and 3, which
        /// line up with Done, Canceled and Error. CheckIfImporterIsAlreadyRunning writes Overruled
        /// (4) into stale Running rows.
        /// </summary>
        public enum ImporterState
        {
            Running = 0,
            Done = 1,
            Canceled = 2,
            Error = 3,
            Overruled = 4
        }

        /// <summary>
        /// The base Log writes every level to the file the same way and does not branch on the
        /// level. PopUpWarning is passed for messages that are also written at Warning level with
        /// more detail, so an override of the virtual Log can tell them apart.
        /// </summary>
        public enum LogLevel
        {
            Debug,
            Info,
            Warning,
            Error,
            PopUpWarning
        }
        /// <summary>
        /// NoError is the only positive value and every failure is negative. Because of that,
        /// TestImporter can treat any result below NoError as a failure with a single comparison.
        /// </summary>
        public enum EImportTestError
        {
            NoError = 1,
            Unknown = -99,
            NoSourceConnection = -1,
            WrongSourceEncoding = -2,
            WrongGraphicHubVersion = -3,
            WrongSourceSchema = -4,
            CanBeOverruled = -5,
            ImportIsRunning = -6,
            TablesAreLocked = -7,
            NoGrapicHubConnection = -8,
            NoImporterSettings = -9
        }
        /// <summary>
        /// RunImport's catch blocks fill this with the failure reason. StartRollback logs it when
        /// called with isError, and again as the inner error if the rollback itself fails.
        /// </summary>
        private string _errorString = "";
        /// <summary>
        /// Folder that InitLogger creates when the settings give no LogPath. The default _logFile
        /// below points into the same folder.
        /// </summary>
        private readonly string _defaultLogPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\selroto\Viz GH Pilot\";
        /// <summary>
        /// InitLogger replaces this path when settings.LogPath is set. Otherwise it keeps whatever
        /// value it last had.
        /// </summary>
        private string _logFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\selroto\Viz GH Pilot\PilotLib.log";
        /// <summary>
        /// Row ids of referencing rows found dangling by CheckPilotDataIntegrity.
        /// StartIntegrityCleanup copies and clears the list. Because the field is static, every
        /// Importer instance in the process shares it.
        /// </summary>
        private static List<Guid> integrityCleanupList = new List<Guid>();
        /// <summary>
        /// Maps a dangling row id to a changelog INSERT statement. StartIntegrityCleanup sends that
        /// statement in the same HQL_BULK call as the row's delete. The field is static and shared
        /// like integrityCleanupList.
        /// </summary>
        private static Dictionary<Guid, string> integrityCleanupChangelogItemQueries = new Dictionary<Guid, string>();
        //Global Executiontime meassure!
        private TimeSpan ghSpent;
        /// <summary>
        /// Set in CopyData as the time from initStarted until sequence sync has finished. RunImport
        /// subtracts it from the copy time, so the "Copying data total" log line covers only the
        /// table copy.
        /// </summary>
        private TimeSpan initSpent;
        /// <summary>
        /// Set when a CopyTables run starts, before the GH tables are cleaned.
        /// </summary>
        private DateTime initStarted;
        /// <summary>
        /// oraSpent and ghSpent add up time spent on the source and on the target, across sequence
        /// sync and DataMigration's reader and writer totals. Nothing in this class resets them, so
        /// they grow over repeated runs on one instance.
        /// </summary>
        private TimeSpan oraSpent;

        private ImporterSettings settings;

        //Version strings
        private Version _sourceVersion = new Version(0, 0);
        /// <summary>
        /// _targetVersion is read from the GH server in TestImporter. _sourceVersion is read from
        /// the Oracle vcp_parameters table. Both are written as text into each new history row, and
        /// 0.0 means "not read".
        /// </summary>
        private Version _targetVersion = new Version(0, 0);

        /// <summary>
        /// Table name to row count. Source keys are lowercased Oracle table names, and target keys
        /// are the TableUuiDictionary keys. GetTotalStepCount sums both dictionaries to size the
        /// progress total.
        /// </summary>
        private Dictionary<string, long> sourceTableInfo = new Dictionary<string, long>();
        private Dictionary<string, long> targetTableInfo = new Dictionary<string, long>();

        //Member Variables
        private GhsqlConnection mGhsqlConn;
        /// <summary>
        /// Helper that receives this instance, used for table cleaning, sequence reset and error
        /// dumps.
        /// </summary>
        private GhSqlWrapper wrapper;
        private ProgressDumper progressDumper;
        private GraphicHubQuirks quirks;
        /// <summary>
        /// Braced, uppercase GUID string of the job's history row, for example "{1A2B...}". It is
        /// null when no job is running, which Cancel uses to refuse. SetImporterStatus and
        /// UpdateImporterExecutionsTable address the row through it.
        /// </summary>
        private string _importId;
        /// <summary>
        /// Set by Cancel and polled by the running job between steps. Every job method clears it
        /// again in its finally block or on its cancel path, so a cancel applies only to the job
        /// that was running.
        /// </summary>
        internal bool isCanceled;
        /// <summary>
        /// Running progress total passed to SetTotalStepCount subscribers. UpdateTotalCount only
        /// ever lowers it after the first send.
        /// </summary>
        private long maxCount;
        private bool isInitialized;
        /// <summary>
        /// Set on cancel or on a failed run. While it is set, GetTotalStepCount leaves out the
        /// source row counts. Only InitInternal and Clear reset it.
        /// </summary>
        internal bool atRollback;
        /// <summary>
        /// Turned on by CopyData once the Oracle connection is open, just before the sequence sync
        /// starts. StartRollback cleans tables and resets sequences only while it is on, and turns
        /// it off first, so a rollback runs at most once per import.
        /// </summary>
        private bool doRollbackIfCanceled;
        /// <summary>
        /// True only after both the notification stop and the lock commands succeeded. It stays
        /// true if the unlock commands fail, so DisconnectFromGh(true) tries the unlock again.
        /// </summary>
        private bool _bLocked;
        /// <summary>
        /// Lets Cancel accept a cancel during CheckPilotDataIntegrity, which runs without an
        /// _importId.
        /// </summary>
        private bool _integrityCheckRunning;
        /// <summary>
        /// Table name to (column, value) pairs reported through SetInvalidUTF8Char. RunImport logs
        /// them after a successful import. Nothing in this class clears the dictionary.
        /// </summary>
        private Dictionary<string, List<Tuple<string, string>>> invalidUtf8CharList = new Dictionary<string, List<Tuple<string, string>>>();
        /// <summary>
        /// Cache used by GetIdList: table, then column, then a list of (id value, row id) pairs.
        /// AlreadyFetched rebuilds per-row id arrays from it. The integrity jobs clear it at their
        /// start or end so stale ids are not reused.
        /// </summary>
        private Dictionary<string, Dictionary<string, List<Tuple<long, Guid>>>> _fetchedIds = new Dictionary<string, Dictionary<string, List<Tuple<long, Guid>>>>();
        #region public function
        /// <summary>
        /// The helpers get this instance so they can log, read flags and report back. LogMutex must
        /// exist before the first Log call.
        /// </summary>
        public Importer()
        {
            wrapper = new GhSqlWrapper(this);
            quirks = new GraphicHubQuirks(this);
            LogMutex = new Mutex();
        }
        #region Destructor
        /// <summary>
        /// Only drops references. Closing the GH connection and unlocking are done through Clear or
        /// DisconnectFromGh.
        /// </summary>
        ~Importer()
        {
            _importId = null;
            wrapper = null;
            progressDumper = null;
            quirks = null;
            LogMutex = null;
        }
        #endregion
        /// <summary>
        /// Created on first read. InitInternal also creates it, so the same instance is kept across
        /// re-initialisation.
        /// </summary>
        public ProgressDumper ProgressDumper {
            get
            {
                if (progressDumper == null)
                {
                    progressDumper = new ProgressDumper(this);
                }
                return progressDumper;
            }
        }
        internal Dictionary<string, long> TargetInfos
        {
            get { return targetTableInfo;}
        }

        public ImporterSettings ImportSettings
        {
            get { return settings; }
        } 
        /// <summary>
        /// Inits the Importer wit the given settings
        /// </summary>
        /// <param name="args">ImportSettings with the connection information to the GH and the Source DB</param>
        /// <param name="doOverrule"></param>
        /// <returns>True if initialization was successful</returns>
        public EImportTestError Init(ImporterSettings args, bool doOverrule)
        {
            try
            {
                // A second Init on an initialized instance changes nothing and still reports
                // NoError. New settings have to go through UpdateSettings, or through Clear
                // followed by Init.
                if (!isInitialized)
                {
                   return InitInternal(args, doOverrule, true);
                    
                }
                Log("Already Initialized call UpdateSettings to change Settings", LogLevel.Warning);
                return EImportTestError.NoError;
            }
            catch (Exception e)
            {
                // Anything thrown from InitInternal, for example a logger path that cannot be
                // created, is reported as Unknown.
                Log("Error during Initialization of Connection:" + e.Message, LogLevel.Error);
                return EImportTestError.Unknown;
            }
        }

        /// <summary>
        /// Resets all job flags and isInitialized before it validates anything, so a failed
        /// re-initialisation leaves the instance uninitialized. With connectToGh false the existing
        /// GH connection is kept and only the tests run again, which is how UpdateSettings works
        /// when the connection string is unchanged.
        /// </summary>
        private EImportTestError InitInternal(ImporterSettings args, bool doOverrule, bool connectToGh)
        {
            
            isInitialized = false;
            isCanceled = false;
            atRollback = false;
            doRollbackIfCanceled = false;
            if (args == null)
            {
                return EImportTestError.NoImporterSettings;
            }
            if (progressDumper == null)
            {
                progressDumper = new ProgressDumper(this);
            }
            maxCount = 0;
            settings = args;
            // Quirks is created in the constructor but takes the library-only filter from each new
            // settings object.
            quirks.OnlyLibraryElements = settings.OnlyLibraryElements;
            // Runs after settings is assigned, so a LogPath in the new settings takes effect
            // before the first log line of the connection attempt.
            InitLogger();
            if (connectToGh)
            {
                var tempResult = ConnectToGh(settings.GhsqlConnection, settings.SessionName);
                if (tempResult != EImportTestError.NoError)
                {
                    // NoGrapicHubConnection means ConnectToGh has already closed the connection,
                    // or never opened it. The other failure, TablesAreLocked, leaves an open
                    // connection, which is closed here without unlocking because this instance
                    // does not hold the lock.
                    if (tempResult != EImportTestError.NoGrapicHubConnection)
                    {
                        DisconnectFromGh();
                    }
                    return tempResult;       
                }
            }
            var result = TestImporter(doOverrule);
            if (result != EImportTestError.NoError)
            {
                // Passes unlock true, but the unlock commands only run when _bLocked says this
                // instance locked the tables.
                DisconnectFromGh(true);
                return result;
            }
            isInitialized = true;
            return result;
        }

        private void InitLogger()
        {
            if (settings == null || string.IsNullOrEmpty(settings.LogPath))
            {
                // Without a LogPath only the default folder is made sure to exist. _logFile is
                // left as it is.
                var logdir = new DirectoryInfo(_defaultLogPath);
                if (!logdir.Exists)
                {
                    logdir.Create();
                }
            }
            else
            {
                // A LogPath that does not exist yet, or an existing directory, is used as a
                // folder; an existing file is used as the file path itself.
                var attr = File.Exists(settings.LogPath) ? File.GetAttributes(settings.LogPath) : FileAttributes.Directory;
                // Example: "C:\logs" and "C:\logs\" both become "C:\logs\PilotLib.log", and a
                // missing folder is created. An existing file such as "C:\logs\run.txt" is
                // appended to directly.
                if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    var logdir = new DirectoryInfo(settings.LogPath);
                    if (!logdir.Exists)
                    {
                        logdir.Create();
                    }
                    if (settings.LogPath.EndsWith(@"\") || settings.LogPath.EndsWith("/"))
                    {
                        _logFile = settings.LogPath + "PilotLib.log";
                    }
                    else
                    {
                        _logFile = settings.LogPath + @"\PilotLib.log";
                    }
                }
                else
                {
                    _logFile = settings.LogPath;
                }
            }
        }


        /// <summary>
        /// Sends the two commands in order on the GH connection: stop this session's notifications,
        /// then lock the PLT database. Any exception is only logged, so _bLocked stays false and
        /// the caller goes on with the import anyway.
        /// </summary>
        private void StopNotificationAndLockPltDatabase()
        {
            try
            {
                Log("Stopping all notifications.", LogLevel.Info);
                // stop all notifications
                var cmd = mGhsqlConn.CreateCommand();
                cmd.CommandText = @"HQL STOP ALL MY NOTIFICATIONS;";
                cmd.ExecuteNonQuery();
                Log("Locking pilot tables.", LogLevel.Info);
                // lock database
                cmd = mGhsqlConn.CreateCommand();
                cmd.CommandText = @"LOCK PLT DATABASE;";
                cmd.ExecuteNonQuery();
                _bLocked = true;
            }
            catch (Exception e)
            {
                Log(e.Message, LogLevel.Error);
            }
            
        }

        /// <summary>
        /// Counterpart of StopNotificationAndLockPltDatabase, in the same order. _bLocked is
        /// cleared only if both commands succeed, and errors are only logged, so the method does
        /// not throw on command failures.
        /// </summary>
        private void RunNotificationAndUnlockPltDatabase()
        {
            try
            {
                Log("Running all notifications.", LogLevel.Info);
                //rerun all notifications
                var cmd = mGhsqlConn.CreateCommand();
                cmd.CommandText = @"HQL RUN ALL MY NOTIFICATIONS;";
                cmd.ExecuteNonQuery();
                Log("Unlocking pilot tables.", LogLevel.Info);
                //unlock database
                cmd = mGhsqlConn.CreateCommand();
                cmd.CommandText = @"UNLOCK PLT DATABASE;";
                cmd.ExecuteNonQuery();
                _bLocked = false;
            }
            catch (Exception e)
            {
                Log(e.Message, LogLevel.Error);
            }
        }
        /// <summary>
        /// Replaces any existing connection first, unlocking it if this instance had locked it. It
        /// then opens a new connection and asks whether the PLT tables are locked. A locked result
        /// returns TablesAreLocked and leaves the connection open for the caller to close.
        /// </summary>
        private EImportTestError ConnectToGh(string ghsqlConnectString, string sessionName)
        {
            var ghConnected = false;
            try
            {
                if (mGhsqlConn != null)
                {
                    DisconnectFromGh(true);
                }
                // connect to GH database
                Log("Creating connection to GraphicHub", LogLevel.Info);
                mGhsqlConn = new GhsqlConnection(ghsqlConnectString, sessionName);
                mGhsqlConn.Open();
                ghConnected = true;
                if (ArePilotTablesLocked())
                {
                    return EImportTestError.TablesAreLocked;
                }

                return EImportTestError.NoError;
            }
            catch (Exception e)
            {
                // ghConnected tells an open failure, which logs the connect string with the
                // password masked plus guidance, apart from a failure of the lock query after the
                // connection was opened, which closes the connection here. Both cases return
                // NoGrapicHubConnection.
                if (!ghConnected)
                {
                    Log("", LogLevel.Error);
                    Log("Connecting to Viz Graphic Hub failed.", LogLevel.Error);
                    Log(e.Message, LogLevel.Error);
                    Log("Connect string was:", LogLevel.Error);
                    Log("  " + HidePassword(ghsqlConnectString), LogLevel.Error);
                    Log("", LogLevel.Error);
                    Log("To specify a different connect string do one of the following:", LogLevel.Error);
                    Log(" * Specify connect string as command line argument.", LogLevel.Error);
                    Log(" * Modify the App.config settings.", LogLevel.Error);
                    Log("", LogLevel.Error);
                    Log("The connect string should match the GhSqlConnection key in the [DATABASE]", LogLevel.Error);
                    Log("section of the ContentPilot.ini file.", LogLevel.Error);
                }
                else
                {
                    Log("Error during rerun of all notifications and unlocking pilot tables!", LogLevel.Error);
                    Log("Reason: " + e.Message, LogLevel.Error);
                    Log("Closing Graphic Hub connection", LogLevel.Info);
                    mGhsqlConn.Close();
                    mGhsqlConn = null;
                }
            }
            return EImportTestError.NoGrapicHubConnection;
        }

        /// <summary>
        /// Masks the value of every Password or Pwd key, in any case. Example: "Host=h;pwd =
        /// secret;Db=d" becomes "Host=h;pwd=*****;Db=d", because the key keeps the case it had in
        /// the input. Null or empty input is returned unchanged.
        /// </summary>
        private static string HidePassword(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return connectionString;
            }
            return Regex.Replace(connectionString, @"(Password|Pwd)\s*=\s*[^;]*", "$1=*****", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// mGhsqlConn is set to null even when the connection was already closed, so a later
        /// ConnectToGh always builds a fresh one. The unlock step runs only when both unlock and
        /// _bLocked are true.
        /// </summary>
        private void DisconnectFromGh(bool unlock = false)
        {
            if (mGhsqlConn != null && mGhsqlConn.State != System.Data.ConnectionState.Closed)
            {
                try
                {
                    if (unlock && _bLocked)
                    {
                        RunNotificationAndUnlockPltDatabase();
                    }
                }
                catch (Exception e)
                {
                    OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.Error));
                    Log("Error during rerun of all notifications and unlocking pilot tables!", LogLevel.Error);
                    Log("Reason: " + e.Message, LogLevel.Error);
                }
                Log("Closing Graphic Hub connection", LogLevel.Info);
                mGhsqlConn.Close();
            }
            mGhsqlConn = null;
        }

        /// <summary>
        /// Checks in a fixed order: other running jobs, GH server version, the Oracle source (only
        /// for CopyTables and SyncSequences), then target row counts. It finishes by computing
        /// maxCount and sending it to SetTotalStepCount subscribers. The first failing check
        /// decides the result.
        /// </summary>
        private EImportTestError TestImporter(bool doOverrule)
        {
            if (settings != null)
            {
                try
                {
                    var ret = CheckIfImporterIsAlreadyRunning(doOverrule);
                    // A return of -1 (a running entry with a timestamp that was not overruled)
                    // maps to CanBeOverruled. A return of -2 (running entries without a readable
                    // timestamp, no overrule) maps to ImportIsRunning. A return of 0 continues
                    // with the checks.
                    switch (ret)
                    {
                        case -1:
                            {
                                return EImportTestError.CanBeOverruled;
                            }
                        case -2:
                            {
                                return EImportTestError.ImportIsRunning;
                            }
                    }
                    _targetVersion = mGhsqlConn.GetServerVersion();
                    if (_targetVersion < CompatibleServerVersion)
                    {
                        return EImportTestError.WrongGraphicHubVersion;
                    }
                    // currently only needed by copy tables and sync sequences
                    if (settings.Mode == ImporterSettings.ImportMode.CopyTables ||
                        settings.Mode == ImporterSettings.ImportMode.SyncSequences)
                    {
                        var result = TestOracleConnection();
                        // Because every failure value is negative and NoError is 1, this one
                        // comparison catches all Oracle test failures.
                        if (result < EImportTestError.NoError)
                        {
                            return result;
                        }
                    }
                    // Refreshes the target counts before GetTotalStepCount sums them.
                    // sourceTableInfo was filled by TestOracleConnection a moment earlier.
                    targetTableInfo = GetTargetInfos();
                    maxCount = GetTotalStepCount();
                    SendTotalCount(maxCount);
                }
                catch (Exception e)
                {
                    OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.Error));
                    Log("TestImporter ERROR:" + e.Message, LogLevel.Error);
                    return EImportTestError.Unknown;
                }
                return EImportTestError.NoError;
            }
            Log("No Settings (are null)", LogLevel.Error);
            OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.Error));
            return EImportTestError.NoImporterSettings;
        }

        /// <summary>
        /// The lock state is read from how GET PLT DATABASE LOCK behaves: it succeeds when the
        /// tables are not locked. An error containing ",30106]" or "locked" means locked. One
        /// containing ",30100]" or "running" means not locked. The locked test comes first, so a
        /// message with both words counts as locked. Any other error is rethrown to ConnectToGh.
        /// </summary>
        private bool ArePilotTablesLocked()
        {
            try
            {
                var cmd = mGhsqlConn.CreateCommand();
                cmd.CommandText = @"GET PLT DATABASE LOCK;";
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                if (e.Message.Contains(",30106]") || e.Message.ToLowerInvariant().Contains("locked"))
                {
                    return true;
                }
                if (e.Message.Contains(",30100]") || e.Message.ToLowerInvariant().Contains("running"))
                {
                    return false;
                }
                throw;
            }
            return false;
        }

        /// <summary>
        /// Opens its own Oracle connection, then syncs sequence values and copies all tables. Each
        /// step runs only if no cancel has come in. Open and close failures are logged and rethrown
        /// as plain exceptions, which RunImport turns into a failed run with rollback.
        /// </summary>
        private void CopyData()
        {
            using (var oraConn = new OracleConnection(settings.OracleConnection))
            {
                try
                {
                    oraConn.Open();
                }
                catch (Exception e)
                {
                    Log("Cannot open connection to Oracle:     " + e.Message, LogLevel.Error);
                    throw new Exception("CopyData():Cannot open connection to Oracle:     " + e.Message);
                }
                if (!isCanceled)
                {
                    // From here on a cancel or error leads StartRollback to clean the GH tables
                    // and reset sequences again.
                    doRollbackIfCanceled = true;
                    OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.SynchronizingSequences));
                    SynchronizeSequenceValues(oraConn);
                    if (!isCanceled)
                    {
                        OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.SequencesSynched));
                    }
                }
                // Measured whether or not the sync ran, so the initialisation time is logged even
                // for a cancelled run.
                initSpent = (DateTime.Now - initStarted);
                Log("Initializing total: " + initSpent.ToString("c"), LogLevel.Debug);
                if (!isCanceled)
                {
                    Log("Copying data from Oracle to Viz Graphic Hub...", LogLevel.Info);
                    OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.CopyingTables));
                    CopyTables(ImporterDataDefinitions.Tables.Values, oraConn);
                    if (!isCanceled)
                    {
                        OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.TablesCopied));
                    }
                }
                try
                {
                    oraConn.Close();
                }
                catch (Exception e)
                {
                    Log("Cannot close connection to Oracle:     " + e.Message, LogLevel.Error);
                    throw new Exception("CopyData():Cannot open connection to Oracle:     " + e.Message);
                }
            }
        }

        /// <summary>
        /// Reads every listed Oracle table through the source where-clause map, which depends on
        /// FromImportTool and OnlyLibraryElements, and writes into the GH connection. DataMigration
        /// skips tables missing from OnlyIncludeTable when that list is set. A failure while
        /// closing the writer is rethrown with its message prefixed.
        /// </summary>
        private void CopyTables(IEnumerable<string> tableNames, OracleConnection oraConn)
        {
            var source = new OracleReader(oraConn, tableNames.ToArray(), DatabaseQuirks.GetOracleQuirks(ImporterDataDefinitions.SourceWhereClauseMap(settings.FromImportTool,settings.OnlyLibraryElements)),this);
            var target = TabularDataWriter.CreateDatabaseWriter(quirks, mGhsqlConn);
            DataMigration.CopyAllDataTables(source, target, progressDumper, quirks, settings.OnlyIncludeTable);
            try
            {
                target.Close();
            }
            catch (Exception e)
            {
                throw new Exception("Error while closing tables writer: " + e.Message);
            }
        }

        private void CleanTables()
        {
            OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.CleaningTables));
            // Cleans every table in TableUuiDictionary, limited by OnlyIncludeTable. StartRollback
            // calls this too, with isCanceled cleared beforehand so the cleaning is not cut short.
            wrapper.CleanTablesInVizGH(ImporterDataDefinitions.TableUuiDictionary, mGhsqlConn, progressDumper, quirks, settings.OnlyIncludeTable);
            OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.TablesCleaned));
        }

        private void ResetSequences()
        {
            // Skipped when a cancel is pending. StartRollback clears isCanceled before calling
            // this so the reset still happens during a rollback.
            if (!isCanceled)
            {
                OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.ResettingSequences));
                wrapper.ResetSequences(mGhsqlConn, progressDumper);
                OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.SequencesReset));
            }
        }

        private void SynchSequences()
        {
            if (!isCanceled)
            {
                // The connection is closed in finally, but an exception from opening it or from
                // the sync still reaches RunImport, which marks the run as failed.
                using (var oraConn = new OracleConnection(settings.OracleConnection))
                {
                    oraConn.Open();
                    try 
                    {
                        OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.SynchronizingSequences));
                        SynchronizeSequenceValues(oraConn);
                        OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.SequencesSynched));

                    } finally {
                        oraConn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Undoes a copy only when doRollbackIfCanceled is on. The flag is cleared first, target
        /// counts and maxCount are refreshed (atRollback leaves source rows out), and isCanceled is
        /// cleared so CleanTables and ResetSequences run fully. isCanceled is set again afterwards
        /// so the caller still takes its cancel path. Errors are logged, never rethrown.
        /// </summary>
        private void StartRollback(bool isError)
        {
            try
            {
                if (doRollbackIfCanceled)
                {
                    OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.Rollback));
                    doRollbackIfCanceled = false;
                    UpdateTargetInfos();
                    maxCount = GetTotalStepCount();
                    Log("Starting rollback", LogLevel.Warning);
                    isCanceled = false;
                    CleanTables();
                    ResetSequences();
                    isCanceled = true;
                    Log("Successfully rolled back!", LogLevel.Error);
                }
                // Independent of the rollback: with isError the saved _errorString is logged and
                // an Error status event is raised even when nothing had to be undone.
                if (isError)
                {
                    Log(_errorString, LogLevel.Error);
                    OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.Error));
                }
            }
            catch (Exception e)
            {
                Log("Error occured during rollback!", LogLevel.Error);
                Log("INNER ERROR: " + _errorString, LogLevel.Error);
                Log("ROLLBACK ERROR: " + e.Message, LogLevel.Error);
                Log("TRACE: " + e.StackTrace, LogLevel.Error);
            }
        }

        /// <summary>
        /// Builds the source description for the history row. Tasks get "Other Pilot Task" and
        /// other jobs "Schema cleaned". CopyTables replaces it with user@host:port/service taken
        /// from the Oracle string. Example: "User
        /// Id=imp;...(HOST=db1)(PORT=1521)...(SERVICE_NAME=svc)" gives "imp@db1:1521/svc". A
        /// missing key leaves its part empty, such as "imp@:/svc".
        /// </summary>
        private void InsertImporterEntry(Guid importId, bool task = false)
        {
            var oraConnString = task ? "Other Pilot Task" : "Schema cleaned";
            if (settings.Mode == ImporterSettings.ImportMode.CopyTables)
            {
                var tempMatch = Regex.Match(settings.OracleConnection, "User Id=([^);]+)",
                    RegexOptions.IgnoreCase).Groups[1].Value.ToString(CultureInfo.InvariantCulture);
                oraConnString = tempMatch + "@";
                tempMatch = Regex.Match(settings.OracleConnection, "HOST=([^);]+)",
                    RegexOptions.IgnoreCase).Groups[1].Value.ToString(CultureInfo.InvariantCulture);
                oraConnString += tempMatch + ":";
                tempMatch = Regex.Match(settings.OracleConnection, "PORT=([^);]+)",
                    RegexOptions.IgnoreCase).Groups[1].Value.ToString(CultureInfo.InvariantCulture);
                oraConnString += tempMatch + "/";
                tempMatch = Regex.Match(settings.OracleConnection, "SERVICE_NAME=([^);]+)",
                    RegexOptions.IgnoreCase).Groups[1].Value.ToString(CultureInfo.InvariantCulture);
                oraConnString += tempMatch;
            }
            var cmd = mGhsqlConn.CreateCommand();
            // HQL REP creates the row under the job's GUID, so later HQL SET statements can
            // address this same row through _importId. The status starts as Running (0), and
            // Updated and Started both take the server time.
            cmd.CommandText = @"HQL REP #0#, '', " + importId.ToString("B").ToUpper() +
                              " $ ";
            cmd.CommandText += @"INSERT [Status], [DoneBy], [Updated], [Started], [SourceDbConnection], [SourceDbSchemaVersion], [CurrentVersion] INTO [sys_Import_History] VALUES ";
            cmd.CommandText += "(" + ImporterState.Running.ToString("D");
            cmd.CommandText += ", '" + Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName) + "'";
            cmd.CommandText += ", SYSDATETIME, SYSDATETIME";
            cmd.CommandText += ",'" + oraConnString + "'";
            cmd.CommandText += ", '" + _sourceVersion + "'";
            cmd.CommandText += ",'" + _targetVersion + "')";

            cmd.ExecuteNonQuery();
        }


        /// <summary>
        /// The first row is always the seven column headers. History rows follow only after Init,
        /// in whatever column order SELECT * returns, which may not match the headers.
        /// </summary>
        public List<List<string>> GetImporterHistory()
        {
            var result = new List<List<string>>();
            var firstrow = new List<string>
            {
                "Status",
                "DoneBy",
                "Updated",
                "Started",
                "Oracle database",
                "Oracle schema version",
                "GH version"
            };
            result.Add(new List<string>(firstrow));
            if (isInitialized)
            {
                var cmd = mGhsqlConn.CreateCommand();
                cmd.CommandText = @"SELECT * FROM [sys_Import_History]";
                result.AddRange(cmd.Execute());
                return result;
            }
            Log("Call Init first!", LogLevel.Error);
            return result;
        }

        /// <summary>
        /// Returns the server clock, or a fallback 1970-01-01 if the answer is not a datetime. With
        /// the fallback, the age computed in CheckIfImporterIsAlreadyRunning is negative, so the
        /// entry counts as still running.
        /// </summary>
        private DateTime GetServerTime()
        {
            var cmd = mGhsqlConn.CreateCommand();
            cmd.CommandText = "SELECT CURRENT_TIMESTAMP";
            var result = (GHSqlRow)cmd.ExecuteScalar();
            var resultField = result[0];
            if (result != null && result.Count == 1 && resultField.m_type == GHSqlFieldType.kGHSqlFieldDateTime)
            {
                return (DateTime)resultField.GetTime();
            }
            return new DateTime(1970, 1, 1);
        }

        /// <summary>
        /// Looks at every history row still marked Running and at the timestamp that
        /// UpdateImporterExecutionsTable refreshes. Example: with overrule, a row stamped 45 s ago
        /// is set to Overruled and the loop continues, while a row 10 s old returns -1 at once.
        /// Without overrule, the first row with a timestamp returns -1. 0 means nothing is running
        /// or everything was overruled.
        /// </summary>
        private int CheckIfImporterIsAlreadyRunning(bool overrule)
        {
            GhsqlCommand cmd = mGhsqlConn.CreateCommand();
            cmd.CommandText =
                $"SELECT * FROM [sys_Import_History] WHERE [sys_Import_History].[Status] = {ImporterState.Running.ToString("D")}";
            var entries = cmd.ExecuteGetRowIds();
            if (entries.Count == 0)
            {
                // no importer is running, all good
                return 0;
            }
            if (!overrule)
            {
                Log("Last known import state is running ... Checking if it can be overruled", LogLevel.Warning);
            }
            // The same command object is reused, so each assignment of CommandText replaces the
            // previous query.
            foreach (var entry in entries)
            {
                cmd.CommandText = @"HQL GET {84EEFCBC-68BE-4D90-BC453E37DF37AE71}." + entry.ToString("B").ToUpper();
                var result = (GHSqlRow) cmd.ExecuteScalar();
                var resultField = result[0];
                if (result != null && result.Count == 1 && resultField.m_type == GHSqlFieldType.kGHSqlFieldDateTime)
                {
                    var diff = GetServerTime() - (DateTime) resultField.GetTime();
                    // Thirty seconds of server time without a refreshed timestamp is the threshold
                    // for treating a Running row as abandoned.
                    if (diff > TimeSpan.FromSeconds(30) && overrule)
                    {
                        cmd.CommandText = @"HQL SET {FF1256C3-8680-4401-A6A085044B1112E2}." + entry.ToString("B").ToUpper() +
                                          " = " + ImporterState.Overruled.ToString("D");
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        Log("Import is still running on this server, no overruling possible", LogLevel.Error);
                        return -1;
                    }
                }
            }
            if (overrule)
            {
                return 0;
            }
            // Reached only without overrule, when no Running row had a readable timestamp.
            Log("No import is running on this server! Overruling is possible", LogLevel.Error);
            return -2;
        }

        /// <summary>
        /// Writes the numeric state (1 done, 2 canceled, 3 error) into the current job row. Errors
        /// are only logged, so a job's outcome does not depend on this update succeeding.
        /// </summary>
        private void SetImporterStatus(short num)
        {
            try
            {
                var cmd = mGhsqlConn.CreateCommand();
                cmd.CommandText = @"HQL SET {FF1256C3-8680-4401-A6A085044B1112E2}." + _importId + " = " + num;
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Log("Error at SetImporterStatus:" + e.Message, LogLevel.Error);
            }
        }
        /// <summary>
        /// Refreshes the timestamp field of the current job row with the server time.
        /// CheckIfImporterIsAlreadyRunning reads the same field and treats rows more than 30 s old
        /// as overrulable.
        /// </summary>
        internal void UpdateImporterExecutionsTable()
        {
            var cmd = mGhsqlConn.CreateCommand();
            cmd.CommandText = @"HQL SET {84EEFCBC-68BE-4D90-BC453E37DF37AE71}." + _importId + " = SYSDATETIME";
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// The Oracle character set must contain AL32UTF8. The schema version must be at least
        /// 6.0.0, or exactly 0.0.0. Example: "5.9.1" and "0.0" fail, while "0.0.0" and "6.1" pass.
        /// Any exception, including an unparsable version string, becomes NoSourceConnection. Row
        /// counting then runs on a connection of its own.
        /// </summary>
        private EImportTestError TestOracleConnection()
        {
            if (settings != null)
            {
                try
                {
                    var oraConn = new OracleConnection(settings.OracleConnection);
                    oraConn.Open();
                    var cmd = oraConn.CreateCommand();
                    cmd.CommandText =
                        "SELECT NLS_DATABASE_PARAMETERS.VALUE FROM NLS_DATABASE_PARAMETERS Where NLS_DATABASE_PARAMETERS.Parameter = 'NLS_CHARACTERSET'";
                    var result = (string) cmd.ExecuteScalar();
                    if (!result.Contains("AL32UTF8"))
                    {
                        Log("Wrong Oracle Encoding! Encoding: " + result, LogLevel.Error);
                        Log("Connection string:" + HidePassword(settings.OracleConnection), LogLevel.Error);
                        OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.Error));
                        return EImportTestError.WrongSourceEncoding;
                    }
                    cmd.CommandText =
                        "select vcp_parameters.value from vcp_parameters where vcp_parameters.name = 'schema_version'";
                    _sourceVersion = new Version((string) cmd.ExecuteScalar());
                    if (_sourceVersion < new Version(6, 0, 0) && _sourceVersion != new Version(0, 0, 0))
                    {
                        Log("Wrong Oracle Schema! Version:" + _sourceVersion, LogLevel.Error);
                        Log("Connection string:" + HidePassword(settings.OracleConnection), LogLevel.Error);
                        OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.Error));
                        return EImportTestError.WrongSourceSchema;
                    }
                    CheckSchemaIntegrity(oraConn);
                    oraConn.Close();
                }
                catch (Exception e)
                {
                    Log("Can not reach Oracle! ERROR:" + e.Message, LogLevel.Error);
                    Log("Connection string:" + HidePassword(settings.OracleConnection), LogLevel.Error);
                    OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.Error));
                    return EImportTestError.NoSourceConnection;
                }
                return FillSourceTablesInformation();
            }
            OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.Error));
            return EImportTestError.NoImporterSettings;
        }

        /// <summary>
        /// Each query is expected to return a count. A count above zero only logs a pop-up warning
        /// and the query text, so the import is not stopped by an inconsistent schema.
        /// </summary>
        private void CheckSchemaIntegrity(OracleConnection oraConn)
        {
            foreach (var integrityCheck in ImporterDataDefinitions.IntegrityChecks)
            {
                var cmd = oraConn.CreateCommand();
                cmd.CommandText = integrityCheck;
                var result = Convert.ToInt32(cmd.ExecuteScalar());
                if (result > 0)
                {
                    Log("Inconsistent database schema! Check log file for more information",LogLevel.PopUpWarning);
                    Log("Inconsistent database schema! Query: " + integrityCheck, LogLevel.Warning);
                }
            }
        }

        /// <summary>
        /// Both dictionaries are returned by reference, so callers see later refreshes of the
        /// target counts only if they fetch again.
        /// </summary>
        public Dictionary<string, long> TablesInformation(bool getSource)
        {
            if (isInitialized)
            {
                if (getSource)
                {
                    return sourceTableInfo;
                }
                return targetTableInfo;
            }
            Log("Call Init first!", LogLevel.Error);
            return new Dictionary<string, long>();
        }

        /// <summary>
        /// Counts rows per source table, with the same where-clause map that CopyTables uses, under
        /// lowercased names. An ORA-00942 error counts the table as 0. A cancel stops the loop and
        /// keeps the partial counts. Any other error, including two names that lowercase the same,
        /// returns Unknown and keeps the previous sourceTableInfo.
        /// </summary>
        private EImportTestError FillSourceTablesInformation()
        {
            var result = new Dictionary<string, long>();
            var oraConn = new OracleConnection(settings.OracleConnection);
            oraConn.Open();
            Log("Generating list of tables and the number of their entries in schema...", LogLevel.Info);
            try
            {
                var reader = TabularDataReader.CreateDatabaseReader(oraConn, ImporterDataDefinitions.Tables.Values, DatabaseQuirks.GetOracleQuirks(ImporterDataDefinitions.SourceWhereClauseMap(settings.FromImportTool, settings.OnlyLibraryElements)));
                while (!isCanceled)
                {
                    if (!reader.MoveToTable())
                    {
                        break;
                    }
                    try
                    {
                        result.Add(reader.TableName.ToLowerInvariant(), reader.GetRowCount());
                    }
                    catch (OracleException e)
                    {
                        if (e.Message.Contains("ORA-00942"))
                        {
                            result.Add(reader.TableName.ToLowerInvariant(), 0);
                        }
                        else
                        {
                            throw new Exception(e.Message);
                        }
                    }
                }
                reader.Close();
                oraConn.Close();
                sourceTableInfo = new Dictionary<string, long>(result);
            }
            catch (Exception e)
            {
                Log("FillTablesInformation(): Error while generating list of tables and the number of their entries in schema" + e.Message, LogLevel.Error);
                return EImportTestError.Unknown;
            }
            return EImportTestError.NoError;
        }

        /// <summary>
        /// Runs one COUNT per table UUID. A missing or non-bigint answer counts as 0 rather than
        /// failing.
        /// </summary>
        private Dictionary<string, long> GetTargetInfos()
        {
            long totalCount = 0;
            var result = new Dictionary<string, long>();
            //Tables' counts
            foreach (var tableUUID in ImporterDataDefinitions.TableUuiDictionary.Keys)
            {
                var cmd = mGhsqlConn.CreateCommand();
                long ret=0;
                cmd.CommandText = "COUNT (SELECT * FROM [" + tableUUID + "])";
                var countGhsqlField = (GHSqlRow)cmd.ExecuteScalar();
                if (countGhsqlField != null && countGhsqlField.Count == 1)
                {
                    var field = countGhsqlField[0];
                    if (field.m_type == GHSqlFieldType.kGHSqlFieldBigint)
                    {
                        ret = (long)field.GetBigint();
                    }
                }

                result.Add(tableUUID, ret);
                totalCount += ret;
            }
            return result;
        }

        /// <summary>
        /// Example with target counts 100 and 50, 12 sequences and 80 source rows: CopyTables gives
        /// 242, or 162 while atRollback is set. CleanSchema gives 162. SyncSequences gives just 12,
        /// the sequence count.
        /// </summary>
        internal long GetTotalStepCount()
        {
            if (settings.Mode == ImporterSettings.ImportMode.SyncSequences)
            {
                return ImporterDataDefinitions.SequenceDefaultValueMap.Count;
            }
            long count = 0;
            foreach (var keyValuePair in targetTableInfo)
            {
                count += keyValuePair.Value;
            }
            count += ImporterDataDefinitions.SequenceDefaultValueMap.Count;
            if (settings.Mode == ImporterSettings.ImportMode.CopyTables && !atRollback)
            {
                foreach (var sourceTableInfoKeyValuePair in sourceTableInfo)
                {
                    count += sourceTableInfoKeyValuePair.Value;
                }
            }
            return count;
        }

        /// <summary>
        /// Order: refuse if another job is Running (no overrule here), create the job GUID and its
        /// history row, lock, then RunImport. The finally block unlocks and clears isCanceled and
        /// _importId whatever the outcome, so Cancel has nothing to act on after this returns.
        /// </summary>
        public int StartImport()
        {

            if (!isInitialized)
            {
                Log("Call Init first!", LogLevel.Error);
                OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.Error));
                return -1;
            }
            var lockAttempted = false;
            try
            {
                Log("\n____________________NEW IMPORT JOB____________________", LogLevel.Info);
                doRollbackIfCanceled = false;
                var retIsAlreadyRunning = CheckIfImporterIsAlreadyRunning(false);
                if(retIsAlreadyRunning != 0)
                {
                    Log("Importer is already Running!", LogLevel.Error);
                    OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.Error));
                    return -1;
                }
                var importId = Guid.NewGuid();
                _importId = importId.ToString("B").ToUpper();
                InsertImporterEntry(importId);
                // Set before the lock call because that call logs its own errors, so the finally
                // block still attempts the unlock when locking failed part way.
                lockAttempted = true;
                StopNotificationAndLockPltDatabase();
               
                return RunImport();

            }
            catch (GhsqlException e)
            {
                OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.Error));

                // Each GhsqlError is dumped through the wrapper. Any other kind of entry rethrows
                // the caught exception from inside the catch, which skips StartRollback, while the
                // finally block still runs.
                foreach (var error in e.Errors)
                {
                    var ghsqlError = error as GhsqlError;
                    if (ghsqlError != null)
                    {
                        wrapper.DumpError(ghsqlError);
                    }
                    else
                    {
                        throw;
                    }
                }
                // Cleans up only if the copy had reached CopyData. Otherwise it just logs
                // _errorString and raises an Error status.
                StartRollback(true);
                return -1;
            }
            catch (Exception e)
            {
                OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.Error));
                StartRollback(true);
                Log(e.Message, LogLevel.Error);
                return -1;
            }
            finally
            {
                // Re-runs notifications and unlocks once locking was attempted, even when locking
                // failed or the import threw. Errors inside are only logged.
                if (lockAttempted)
                {
                    RunNotificationAndUnlockPltDatabase();
                }

                isCanceled = false;
                _importId = null;
            }
        }

        /// <summary>
        /// Runs the branch for settings.Mode. A failure inside a branch is turned into a cancel
        /// with atRollback and lastrunChanged set. All cancelled or failed runs then share one exit
        /// path: rollback, status 3 or 2, clearing the migration cancel, and returning -1. A clean
        /// run stores status 1 and returns 0.
        /// </summary>
        private int RunImport()
        {
            var startTime = DateTime.Now;
            var lastrunChanged = false;
            // The builders are only used for the two log lines below. A malformed connection
            // string throws here and ends in StartImport's catch.
            var oraConnectionString = new OracleConnectionStringBuilder(settings.OracleConnection);
            var ghConnectionString = new GhsqlConnectionStringBuilder(settings.GhsqlConnection);

            Log("Importing from: " + oraConnectionString.DataSource, LogLevel.Info);
            Log("Importing to: " + ghConnectionString.Database+"@"+ghConnectionString.Host + ":"+ghConnectionString.Port, LogLevel.Info);
            if (settings.OnlyIncludeTable != null && settings.OnlyIncludeTable.Count>0)
            {
                Log("Only syncing the following tables: ", LogLevel.Info);
                foreach (var table in settings.OnlyIncludeTable)
                {
                    Log(table, LogLevel.Info);
                }
                
            }

            if (settings.Mode == ImporterSettings.ImportMode.CleanSchema)
            {
                try
                {
                    Log("Resetting to empty schema in Viz Graphic Hub.", LogLevel.Info);
                    CleanTables();
                    if (!isCanceled)
                    {
                        ResetSequences();
                    }
                }
                catch(Exception e)
                {
                    OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.Error));
                    _errorString = "Error while resetting the database schema!" + "\n" + "Reason: " + e.Message;
                    isCanceled = true;
                    atRollback = true;
                    lastrunChanged = true;
                }
                if (!isCanceled)
                {
                    Log("Reset to empty database schema in Viz Graphic Hub.", LogLevel.Info);
                }
            }

            if (settings.Mode == ImporterSettings.ImportMode.SyncSequences)
            {
                try
                {
                    Log("Synchronizing sequences in Viz Graphic Hub.", LogLevel.Info);
                    SynchSequences();
                }
                catch (Exception e)
                {
                    OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.Error));
                    _errorString = "Error while synchronizing sequences!" + "\n" + "Reason: " + e.Message;
                    isCanceled = true;
                    atRollback = true;
                    lastrunChanged = true;
                }
                if (!isCanceled)
                {
                    Log("Sequences synchronized in Viz Graphic Hub.", LogLevel.Info);
                }

            }

            if (settings.Mode == ImporterSettings.ImportMode.CopyTables)
            {
                initStarted = DateTime.Now;
                try
                {
                    Log("Migrating tables from OracleDB to Viz Graphic Hub.", LogLevel.Info);
                    CleanTables();
                    if (!isCanceled)
                    {
                        CopyData();
                    }
                    var endTime = DateTime.Now;
                    if (!isCanceled)
                    {
                        // Example: a 10 min run with 2 min of initialisation logs 8 min of
                        // copying.
                        Log("Copying data total: " + (endTime - startTime - initSpent).ToString("c"), LogLevel.Debug);
                    }

                    var runTimeTotal = DateTime.Now - startTime;
                    
                    Log("Importer total: " + runTimeTotal.ToString("c"), LogLevel.Debug);

                    // DataMigration's reader and writer totals are added to the time spent on
                    // sequences, giving source and target totals for the run.
                    oraSpent += DataMigration.ReaderSpent;
                    ghSpent += DataMigration.WriterSpent;
                    Log("Importer used on target: " + ghSpent.ToString("c"), LogLevel.Debug);
                    Log("Importer used on source: " + oraSpent.ToString("c"), LogLevel.Debug);
                }
                catch (Exception e)
                {
                    OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.Error));
                    _errorString = "Error while copying tables!" + "\n" + "Reason: " + e.Message;
                    _errorString += Environment.NewLine+"TRACE: "+e.StackTrace;
                    isCanceled = true;
                    atRollback = true;
                    lastrunChanged = true;
                }
                if (!isCanceled)
                {
                    Log("Tables successfully migrated from OracleDB to Viz Graphic Hub.", LogLevel.Info);
                }
            }
            if (isCanceled)
            {
                OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.ImportCanceled));
                // lastrunChanged is true only when a branch threw. A plain cancel then rolls back
                // quietly, while a failure also logs _errorString.
                StartRollback(lastrunChanged);
                try
                {
                    if (lastrunChanged)
                    {
                        SetImporterStatus(3);
                    }
                    else
                    {
                        SetImporterStatus(2);
                    }
                }
                catch (Exception e)
                {
                    OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.Error));
                    Log("Updating Importer Status!", LogLevel.Error);
                    Log("Reason: " + e.Message, LogLevel.Error);
                }
                // Clears the migration's cancel flag set by Cancel, so the next copy does not stop
                // at once.
                DataMigration.CancelMigration(false);
                Log("Importer canceled!", LogLevel.Info);
                isCanceled = false;
                return -1;
            }
            OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.ImportFinished));
            SetImporterStatus(1);
            Log("Importer successfully finished!", LogLevel.Info);
            // Only reported after a successful run, first as one pop-up line per table, then as
            // one line per column and value.
            foreach (KeyValuePair<string,List<Tuple<string,string>>> keyValue in invalidUtf8CharList)
            {
                Log("Invalid UTF 8 char found in table " +keyValue.Key+"! Check log file for column information", LogLevel.PopUpWarning);
                foreach (var tuple in keyValue.Value)
                {
                    Log("Invalid UTF 8 char found in table " + keyValue.Key + " Column " + tuple.Item1 + " with value " + tuple.Item2, LogLevel.Warning);
                }
            }
            return 0;
        }

        /// <summary>
        /// For each entry of SequenceDefaultValueMap, reads nextval from the Oracle sequence (named
        /// through SequenceNameMap when mapped, else the key itself) and writes it into the [VALUE]
        /// of the GH table with the key's name. Example: an unmapped key k issues "select k.nextval
        /// from dual". Each read advances the Oracle sequence by one.
        /// </summary>
        private void SynchronizeSequenceValues(OracleConnection oraConn)
        {
            Log("Synchronizing sequences...", LogLevel.Info);
            // count[0] counts GH updates, including those that used a default value. count[1]
            // counts sequences that were missing in Oracle.
            var count = new[] { 0, 0 };
            var rowProgress = new DataMigration.TableRowProgress
            {
                CurrentRowNumber = 0,
                TableRowCount = ImporterDataDefinitions.SequenceDefaultValueMap.Count,
                TableName = ""
            };
            // Progress is measured in sequences: the total is the map size and the step counter
            // advances once per written value.
            progressDumper.Report(rowProgress);
            foreach (var key in ImporterDataDefinitions.SequenceDefaultValueMap)
            {
                if (!isCanceled)
                {
                    rowProgress.TableName = key.Key;
                    int value;
                    using (var oraCmd = oraConn.CreateCommand())
                    {
                        oraCmd.CommandText = "select " +
                                             (ImporterDataDefinitions.SequenceNameMap.ContainsKey(key.Key)
                                                 ? ImporterDataDefinitions.SequenceNameMap[key.Key]
                                                 : key.Key) +
                                             ".nextval from dual";
                        var startTime = DateTime.Now;
                        try
                        {
                            // ExecuteScalar's boxed decimal is cast and narrowed to int, so a
                            // sequence value above int.MaxValue raises OverflowException, which
                            // the OracleException handler does not catch.
                            value = Convert.ToInt32((decimal) (oraCmd.ExecuteScalar()));
                        }
                        catch (OracleException e)
                        {
                            if (e.Message.Contains("ORA-02289"))
                            {
                                //database sequence (that should be synchronized) does not exist in source schema => setting it to the default value
                                Log(
                                    "Can not synchronize value of sequence " + key.Key +
                                    "! It does not exist in source database", LogLevel.Warning);
                                value = Convert.ToInt32(key.Value);
                                count[1]++;
                            }
                            else
                            {
                                throw new Exception(e.Message);
                            }
                        }
                        oraSpent += (DateTime.Now - startTime);
                    }
                    using (var ghCmd = mGhsqlConn.CreateCommand())
                    {
                        ghCmd.CommandText = "UPDATE [" + key.Key + "] SET [VALUE] = " + Convert.ToInt32((value));
                        var startTime = DateTime.Now;
                        ghCmd.ExecuteNonQuery();
                        ghSpent += (DateTime.Now - startTime);
                        count[0]++;
                    }
                    rowProgress.CurrentRowNumber++;
                    progressDumper.Report(rowProgress);

                }
            }
            Log("Synchronized " + count[0] + " sequence values.", LogLevel.Info);
            // Pluralised only above one: 0 or 1 gives "sequence value.", 2 gives "sequence
            // values.".
            Log("Skipped the synchronization of " + count[1] + " sequence value" + (count[1] > 1 ? "s." : "."), LogLevel.Info);
        }

        /// <summary>
        /// Serializes appends to the log file between threads that share this instance. It is
        /// unnamed, so it has no effect across processes.
        /// </summary>
        private Mutex LogMutex;
        public virtual void Log(string strToPrint, LogLevel lvl)
        {
            // Before Init succeeds, the log path is recomputed on every call so it follows the
            // settings assigned so far.
            if(!isInitialized)
            {
                InitLogger();
            }
            
            LogMutex.WaitOne();
            // The file is opened in append mode and closed for every line, so each line reaches
            // the file as soon as the writer is disposed.
            using (var sw = new StreamWriter(_logFile, true))
            {
                sw.WriteLine(timestamp() + strToPrint);
            }
            LogMutex.ReleaseMutex();
        }

        internal string timestamp()
        {
            // "G" uses the current culture, so the timestamp layout changes with the machine's
            // locale.
            return "[" + DateTime.Now.ToString("G") + "] ";
        }
        
        /// <summary>
        /// Refused when neither an import-type job (_importId set) nor an integrity check is
        /// running. Otherwise it sets isCanceled, which jobs poll between steps, and atRollback,
        /// which stays set until Init or Clear. It also cancels DataMigration so a table copy in
        /// progress stops.
        /// </summary>
        public void Cancel()
        {
            if (settings != null)
            {

                // With no job id and no integrity check running there is no running task, so the
                // cancel is refused.
                if(_importId == null && !_integrityCheckRunning)
                {
                    Log("Nothing to cancel!", LogLevel.Error);
                    return;
                }
                isCanceled = true;

                DataMigration.CancelMigration(true);
                Log("Import was canceled!", LogLevel.Warning);
                atRollback = true;
                return;
            }
            Log("Settings not initialized!", LogLevel.Error);
        }

        public event StatusUpdateHandler UpdateStatusInfo;

        public event TargetInfoUpdateHandler TargetInfoUpdated;

        /// <summary>
        /// Recounts every target table, then passes the new dictionary to TargetInfoUpdated
        /// subscribers.
        /// </summary>
        private void UpdateTargetInfos()
        {
            targetTableInfo = GetTargetInfos();
            if (TargetInfoUpdated != null)
            {
                TargetInfoUpdated(this, targetTableInfo);
            }
        }
        /// <summary>
        /// Example: a step total of 1000 before the recount and 940 after, with offset 10, gives a
        /// decrement of 50, so a maxCount of 2000 becomes 1950. When target rows grow and the
        /// difference is zero or negative, maxCount is sent again unchanged.
        /// </summary>
        internal void UpdateTotalCount(long offset = 0)
        {
            var countShouldDecrementBy = GetTotalStepCount();
            UpdateTargetInfos();
            countShouldDecrementBy = countShouldDecrementBy - GetTotalStepCount();
            countShouldDecrementBy -= offset;
            if (countShouldDecrementBy > 0)
            {
                //DO NOT SET A TOTALCOUNT BUT DECREMENT IT INSTEAD! AS IT IS USED TO CALCULATE THE PROGRESS!!
                maxCount = maxCount - countShouldDecrementBy;
            }
            SendTotalCount(maxCount);
        }

        /// <summary>
        /// Events are raised on the calling thread, so handlers run inside the job method's own
        /// steps.
        /// </summary>
        private void OnStatusUpdate(ImporterEvents e)
        {
            if (UpdateStatusInfo != null)
            {
                UpdateStatusInfo(this,e);
            }
        }

        public event TotalStepCountSender SetTotalStepCount;

        private void SendTotalCount(long totalSteps)
        {
            if (SetTotalStepCount != null)
            {
                SetTotalStepCount(this, totalSteps);
            }
        }
        /// <summary>
        /// Returns a header row plus one row per distinct finding (table, name, extra info,
        /// offending ids). The dangling row ids found along the way stay in integrityCleanupList
        /// and integrityCleanupChangelogItemQueries for StartIntegrityCleanup. Cancelling returns
        /// the rows collected so far.
        /// </summary>
        public List<List<string>> CheckPilotDataIntegrity()
        {
            var returnList = new List<List<string>>
            {
                new List<string>
                {
                    "Table",
                    "Name/Description",
                    "Additional information",
                    "Caused by"
                }
            };
            if (!isInitialized)
            {
                Log("Call Init first!", LogLevel.Error);
                return returnList;
            }
            try
            {
                _integrityCheckRunning = true;
                Log("\n____________________NEW INTEGRITY CHECK____________________", LogLevel.Info);
                Log("Starting integrity check", LogLevel.Info);
                OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.IntegrityCheck));
                // Emptied so every check reads current table contents rather than ids cached by an
                // earlier job.
                _fetchedIds.Clear();
                var dumper = new DataMigration.TableRowProgress
                {
                    TableName = "Get inconsistent pilot rows",
                    TableRowCount = 0,
                    CurrentRowNumber = 0
                };
                progressDumper.Report(dumper);
                integrityCleanupList.Clear();
                var inconsistentPilotData = FetchInconsistentPilotData(ref integrityCleanupList, dumper);
                dumper.TableName = "Get additional information for inconsistent pilot rows";
                // FetchInconsistentPilotData left the total at 10 steps. Every finding adds one
                // more, so 4 findings give 14.
                dumper.TableRowCount += inconsistentPilotData.Values.Sum(info => info.Count);
                progressDumper.Report(dumper);
                var fetchedFields = new List<Tuple<Guid, Guid, long[], string>>();
                // Builds the changelog statements from the ids just fetched into _fetchedIds,
                // before the finally block clears that cache.
                FillChangelogItemMapFromFetchedIds(integrityCleanupList);
                foreach (var inconsistentPilotDataKeyValue in inconsistentPilotData)
                {
                    var idsAlreadyDumped = new Dictionary<string, List<long[]>>();
                    foreach (var itemToCheck in inconsistentPilotDataKeyValue.Value)
                    {
                        if (isCanceled)
                        {
                            OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.IntegrityCheckCanceled));
                            Log("Integrity check canceled",LogLevel.Warning);
                            return returnList;
                        }
                        // Within one constraint group, a (table, ids) pair is described only once.
                        // Repeats only advance the progress count.
                        if (idsAlreadyDumped.ContainsKey(itemToCheck.Item1) &&
                            Array.Exists(idsAlreadyDumped[itemToCheck.Item1].ToArray(),
                                q => ContainsIds(q, itemToCheck.Item2)))
                        {
                            dumper.CurrentRowNumber++;
                            progressDumper.Report(dumper);
                        }
                        else
                        {
                            var pilotInfos = GetInconsistentNameAndInfos(itemToCheck.Item1,
                                inconsistentPilotDataKeyValue.Key.Item2, itemToCheck.Item2, ref fetchedFields);
                            var idsAsString = string.Empty;
                            // Example: key ("template_concepts", [template_id, concept_id]) with
                            // ids [5, 7] gives "template_concepts/template_id: 5
                            // template_concepts/concept_id: 7" after the leading space is trimmed.
                            for (int i = 0; i < inconsistentPilotDataKeyValue.Key.Item2.Length && i < itemToCheck.Item2.Length; i++)
                            {
                                idsAsString += " " + inconsistentPilotDataKeyValue.Key.Item1 + "/" +
                                               inconsistentPilotDataKeyValue.Key.Item2[i] + ": " + itemToCheck.Item2[i];
                            }
                            // When GetInconsistentNameAndInfos finds every field already reported,
                            // no row is added, but the ids are still recorded as dumped.
                            foreach (var tuple in pilotInfos)
                            {
                                returnList.Add(new List<string>
                                {
                                    itemToCheck.Item1,
                                    tuple.Item1,
                                    tuple.Item2,
                                    idsAsString.TrimStart(' ')
                                });
                            }

                            if (idsAlreadyDumped.ContainsKey(itemToCheck.Item1))
                            {
                                idsAlreadyDumped[itemToCheck.Item1].Add(itemToCheck.Item2);
                            }
                            else
                            {
                                idsAlreadyDumped.Add(itemToCheck.Item1, new List<long[]>
                                {
                                    itemToCheck.Item2
                                });
                            }
                            dumper.CurrentRowNumber++;
                            progressDumper.Report(dumper);
                        }
                    }
                }
                if (isCanceled)
                {
                    OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.IntegrityCheckCanceled));
                    Log("Integrity check canceled", LogLevel.Warning);
                    return returnList;
                }
                OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.IntegrityCheckFinished));
                Log("Integrity check successfully finished", LogLevel.Info);
            }
            catch (Exception e)
            {
                OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.Error));
                Log("Error during integrity check: " + e.Message, LogLevel.Error);
            }
            finally
            {
                _integrityCheckRunning = false;
                // A Cancel during the check also cancels the migration; cleared so the next
                // copy is not cancelled at once.
                DataMigration.CancelMigration(false);
                _importId = null;
                isCanceled = false;
                // Clearing the id cache here means a following StartIntegrityCleanup that reuses
                // this check's list does not also reuse cached ids.
                _fetchedIds.Clear();
            }
            return returnList;
        }

        /// <summary>
        /// For each cached pair, of the form variants/external_id, templates/template_id,
        /// control_scenes/control_scene_id or elements/element_id, whose row id is in the list and
        /// whose id is above zero, stores a changelog delete statement with type x, t, s or e. The
        /// first match per row id wins. An empty list returns early and keeps the previous
        /// statements.
        /// </summary>
        private void FillChangelogItemMapFromFetchedIds(IEnumerable<Guid> rowIdList)
        {
            if(!rowIdList.Any())
            {
                return;
            }
            integrityCleanupChangelogItemQueries.Clear();
            if (_fetchedIds.ContainsKey("variants") && _fetchedIds["variants"].ContainsKey("external_id"))
            {
                foreach (var item in _fetchedIds["variants"]["external_id"])
                {
                    if (rowIdList.Contains(item.Item2) &&
                        !integrityCleanupChangelogItemQueries.ContainsKey(item.Item2) && item.Item1 > 0)
                    {
                        integrityCleanupChangelogItemQueries.Add(item.Item2, GetChangelogInsertStatement(new ChangelogItem(item.Item1, "x", "d")));
                    }
                }
            }
            if (_fetchedIds.ContainsKey("templates") && _fetchedIds["templates"].ContainsKey("template_id"))
            {
                foreach (var item in _fetchedIds["templates"]["template_id"])
                {
                    if (rowIdList.Contains(item.Item2) &&
                        !integrityCleanupChangelogItemQueries.ContainsKey(item.Item2) && item.Item1 > 0)
                    {
                        integrityCleanupChangelogItemQueries.Add(item.Item2, GetChangelogInsertStatement(new ChangelogItem(item.Item1, "t", "d")));
                    }
                }
            }
            if (_fetchedIds.ContainsKey("control_scenes") && _fetchedIds["control_scenes"].ContainsKey("control_scene_id"))
            {
                foreach (var item in _fetchedIds["control_scenes"]["control_scene_id"])
                {
                    if (rowIdList.Contains(item.Item2) &&
                        !integrityCleanupChangelogItemQueries.ContainsKey(item.Item2) && item.Item1 > 0)
                    {
                        integrityCleanupChangelogItemQueries.Add(item.Item2, GetChangelogInsertStatement(new ChangelogItem(item.Item1, "s", "d")));
                    }
                }
            }
            if (_fetchedIds.ContainsKey("elements") && _fetchedIds["elements"].ContainsKey("element_id"))
            {
                foreach (var item in _fetchedIds["elements"]["element_id"])
                {
                    if (rowIdList.Contains(item.Item2) &&
                        !integrityCleanupChangelogItemQueries.ContainsKey(item.Item2) && item.Item1 > 0)
                    {
                        integrityCleanupChangelogItemQueries.Add(item.Item2, GetChangelogInsertStatement(new ChangelogItem(item.Item1, "e", "d")));
                    }
                }
            }
        }

        private List<Tuple<string, string>> GetInconsistentNameAndInfos(string table, string[] columns, long[] ids, ref List<Tuple<Guid, Guid, long[], string>> fetchedFields)
        {
            var returnList = new List<Tuple<string, string>>();
            if (ImporterDataDefinitions.IntegrityQueries.ContainsKey(table) && columns.Length == ids.Length)
            {
                var cmd = mGhsqlConn.CreateCommand();
                var whereStatement = string.Empty;
                for (int i = 0; i < columns.Length && i < ids.Length; i++)
                {
                    whereStatement += "[" + table + "]." + "[" + columns[i] + "]" + " = " +
                                      ids[i];
                    if (i + 1 < columns.Length && i + 1 < ids.Length)
                    {
                        whereStatement += " AND ";
                    }
                }
                cmd.CommandText = ImporterDataDefinitions.IntegrityQueries[table].Item1.Replace("@WHERE", whereStatement);
                var fetchRows =  cmd.ExecuteWithRowId();
                foreach (var row in fetchRows)
                {
                    var concatString = ImporterDataDefinitions.IntegrityQueries[table].Item2;
                    var rowCounter = 0;
                    var fetchedNewField = false;
                    foreach (var rowIdAndField in row)
                    {
                        rowCounter++;
                        concatString = concatString.Replace("@" + rowCounter, rowIdAndField.Value);
                        var fetchItem =
                            new Tuple<Guid, Guid, long[], string>(rowIdAndField.Key.Item1,rowIdAndField.Key.Item2, ids, table);
                        // A row adds a result only when at least one of its fields has not been
                        // seen before for the same table and ids. This stops the same record being
                        // listed under several findings.
                        if (!IsInIds(fetchedFields.ToArray(), fetchItem))
                        {
                            fetchedFields.Add(fetchItem);
                            fetchedNewField = true;
                        }
                    }
                    if (fetchedNewField)
                    {
                        var returnInfos = concatString.Split(';');
                        if (returnInfos.Length == 1)
                        {
                            returnList.Add(new Tuple<string, string>(returnInfos[0], "-"));
                        }
                        else if (returnInfos.Length == 2)
                        {
                            returnList.Add(new Tuple<string, string>(returnInfos[0], returnInfos[1]));
                        }
                        else
                        {
                            returnList.Add(new Tuple<string, string>("-","-"));
                        }
                    }
                }
            }
            else
            {
                // Tables without an integrity query, or a mismatch between column and id counts,
                // give a single placeholder entry so the finding is still listed.
                returnList.Add(new Tuple<string, string>("-", "No Additional Information to Fetch"));
            }
            return returnList;
        }

        /// <summary>
        /// Two entries match when row id, field id and table are equal and every id of the stored
        /// entry is also in the new one, in any order. Example: a stored [5, 7] matches a new [7,
        /// 5, 9], and a stored empty array matches any ids.
        /// </summary>
        private bool IsInIds(Tuple<Guid, Guid, long[], string>[] fetchedFields, Tuple<Guid, Guid, long[], string> field)
        {
            if(fetchedFields.Length == 0)
            {
                return false;
            }
            return Array.Exists(fetchedFields, q =>
            {
                if (q.Item1 != field.Item1)
                {
                    return false;
                }
                if(q.Item2 != field.Item2)
                {
                    return false;
                }
                if (q.Item4 != field.Item4)
                {
                    return false;
                }
                foreach (var i in q.Item3)
                {
                    if (!field.Item3.Contains(i))
                    {
                        return false;
                    }
                }
                return true;
            });
        }

        /// <summary>
        /// Ten steps, each moving the progress counter by one. Four GetIdList calls fill the cache
        /// for tables that JobList checks later. Six JobList calls then collect dangling references
        /// into result, keyed by (main table, id columns), and append their row ids to ids. A
        /// cancel between steps returns what has been found so far.
        /// </summary>
        Dictionary<Tuple<string, string[]>, List<Tuple<string, long[]>>> FetchInconsistentPilotData(ref List<Guid> ids,
            DataMigration.TableRowProgress dumper)
        {
            var result = new Dictionary<Tuple<string,string[]>, List<Tuple<string, long[]>>>();
            dumper.TableRowCount = 10;
            dumper.TableName = "variant_control_scenes";
            dumper.CurrentRowNumber ++;
            progressDumper.Report(dumper);
            // The return value is discarded. The call only fills _fetchedIds so that the JobList
            // lookups on these tables and columns read the cache.
            GetIdList(new [] { "control_scene_id", "template_id", "concept_id", "variant_id" }, "variant_control_scenes",
                mGhsqlConn);
            if (isCanceled)
            {
                return result;
            }
            dumper.TableName = "elements";
            dumper.CurrentRowNumber++;
            progressDumper.Report(dumper);
            GetIdList(new [] { "element_id", "template_id", "concept_id", "variant_id" }, "elements",
                mGhsqlConn);
            if (isCanceled)
            {
                return result;
            }
            dumper.TableName = "element_thumbnails";
            dumper.CurrentRowNumber++;
            progressDumper.Report(dumper);
            GetIdList(new[] { "element_id", "template_id", "concept_id", "variant_id" }, "element_thumbnails",
                mGhsqlConn);
            if (isCanceled)
            {
                return result;
            }
            dumper.TableName = "variants";
            dumper.CurrentRowNumber++;
            progressDumper.Report(dumper);
            GetIdList(new[] { "template_id", "concept_id", "variant_id","external_id" }, "variants",
                mGhsqlConn);
            if (isCanceled)
            {
                return result;
            }
            Log("Fetching templates constraint informations",LogLevel.Info);
            dumper.TableName = "Fetching templates constraint informations";
            dumper.CurrentRowNumber++;
            progressDumper.Report(dumper);
            // Tables from TemplateIdCleanupList whose template_id matches no row of templates are
            // reported. Their row ids are added to ids through the ref parameter.
            var newPair = JobList(ref ids, new[] { "template_id" }, "templates",
                ImporterDataDefinitions.TemplateIdCleanupList);
            var key = new Tuple<string, string[]>("templates", newPair.Key);
            if (!result.ContainsKey(key))
            {
                result.Add(key, new List<Tuple<string, long[]>>(newPair.Value));
            }
            else
            {
                foreach (var t in newPair.Value)
                {
                    if (!result[key].Contains(t))
                    {
                        result[key].Add(t);
                    }
                }
            }
            if (isCanceled)
            {
                return result;
            }
            Log("Fetching concepts constraint informations", LogLevel.Info);
            dumper.TableName = "Fetching concepts constraint informations";
            dumper.CurrentRowNumber++;
            progressDumper.Report(dumper);
            newPair = JobList(ref ids, new[] { "concept_id" }, "concepts",
                ImporterDataDefinitions.ConceptIdCleanupList);
            key = new Tuple<string, string[]>("concepts", newPair.Key);
            if (!result.ContainsKey(key))
            {
                result.Add(key, new List<Tuple<string, long[]>>(newPair.Value));
            }
            else
            {
                foreach (var t in newPair.Value)
                {
                    if (!result[key].Contains(t))
                    {
                        result[key].Add(t);
                    }
                }
            }
            if (isCanceled)
            {
                return result;
            }
            Log("Fetching template_concepts constraint informations", LogLevel.Info);
            dumper.TableName = "Fetching template_concepts constraint informations";
            dumper.CurrentRowNumber++;
            progressDumper.Report(dumper);
            // Caches template_concepts under both columns before JobList uses the table as its
            // main table.
            GetIdList(new[] { "template_id", "concept_id" }, "template_concepts",
                mGhsqlConn);
            newPair = JobList(ref ids, new[] { "template_id", "concept_id" }, "template_concepts",
                ImporterDataDefinitions.TemplateConceptsCleanupList);
            key = new Tuple<string, string[]>("template_concepts", newPair.Key);
            if (!result.ContainsKey(key))
            {
                result.Add(key, new List<Tuple<string, long[]>>(newPair.Value));
            }
            else
            {
                foreach (var t in newPair.Value)
                {
                    if (!result[key].Contains(t))
                    {
                        result[key].Add(t);
                    }
                }
            }
            if (isCanceled)
            {
                return result;
            }
            Log("Fetching variants constraint informations", LogLevel.Info);
            dumper.TableName = "Fetching variants constraint informations";
            dumper.CurrentRowNumber++;
            progressDumper.Report(dumper);
            // Three-column match: a referencing row counts as dangling unless some variants row
            // has the same template, concept and variant ids in that order.
            newPair = JobList(ref ids, new[] { "template_id", "concept_id", "variant_id" }, "variants",
                ImporterDataDefinitions.VariantsCleanupList);
            key = new Tuple<string, string[]>("variants", newPair.Key);
            if (!result.ContainsKey(key))
            {
                result.Add(key, new List<Tuple<string, long[]>>(newPair.Value));
            }
            else
            {
                foreach (var t in newPair.Value)
                {
                    if (!result[key].Contains(t))
                    {
                        result[key].Add(t);
                    }
                }
            }

            if (isCanceled)
            {
                return result;
            }
            Log("Fetching control_scenes constraint informations", LogLevel.Info);
            dumper.TableName = "Fetching control_scenes constraint informations";
            dumper.CurrentRowNumber++;
            progressDumper.Report(dumper);
            newPair = JobList(ref ids, new[] { "control_scene_id" }, "control_scenes",
                ImporterDataDefinitions.ControlSceneIdCleanupList);
            key = new Tuple<string, string[]>("control_scenes", newPair.Key);
            if (!result.ContainsKey(key))
            {
                result.Add(key, new List<Tuple<string, long[]>>(newPair.Value));
            }
            else
            {
                foreach (var t in newPair.Value)
                {
                    if (!result[key].Contains(t))
                    {
                        result[key].Add(t);
                    }
                }
            }
            if (isCanceled)
            {
                return result;
            }
            Log("Fetching elements constraint informations", LogLevel.Info);
            dumper.TableName = "Fetching elements constraint informations";
            dumper.CurrentRowNumber++;
            progressDumper.Report(dumper);
            newPair = JobList(ref ids, new[] { "element_id" }, "elements",
                ImporterDataDefinitions.ElementIdCleanupList);
            key = new Tuple<string, string[]>("elements", newPair.Key);
            if (!result.ContainsKey(key))
            {
                result.Add(key, new List<Tuple<string, long[]>>(newPair.Value));
            }
            else
            {
                foreach (var t in newPair.Value)
                {
                    if (!result[key].Contains(t))
                    {
                        result[key].Add(t);
                    }
                }
            }
            return result;
        }

        
        /// <summary>
        /// Works on the list left by the last CheckPilotDataIntegrity, or recomputes it when that
        /// list is empty. Each dangling row is deleted, together with its changelog insert when one
        /// was prepared. Category and output-channel references are then cleaned. The progress
        /// total is the row count plus 2 for those last two steps. The outcome is written as status
        /// 1, 2 or 3.
        /// </summary>
        public int StartIntegrityCleanup()
        {
            if (!isInitialized)
            {
                Log("Call Init first!", LogLevel.Error);
                return -1;
            }
            try
            {
                Log("\n____________________NEW INTEGRITY CLEANUP JOB____________________", LogLevel.Info);
                
                var importId = Guid.NewGuid();
                _importId = importId.ToString("B").ToUpper();
                InsertImporterEntry(importId,true);
                Log("Starting integrity cleanup", LogLevel.Info);
                
                // Copied and cleared at once, so a second cleanup does not reuse the first one's
                // findings and recomputes instead.
                var rowIdList = integrityCleanupList.Count > 0
                    ? new List<Guid>(integrityCleanupList)
                    : new List<Guid>();
                integrityCleanupList.Clear();
                OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.IntegrityCleanup));
                var rowProgress = new DataMigration.TableRowProgress
                {
                    TableName = "Integrity Cleanup",
                    TableRowCount = 0,
                    CurrentRowNumber = 0
                };
                progressDumper.Report(rowProgress);
                if (rowIdList.Count == 0)
                {
                    // The recomputed findings are only used for their row ids. The changelog
                    // statements come from the ids this fetch just cached.
                    FetchInconsistentPilotData(ref rowIdList, rowProgress);
                    FillChangelogItemMapFromFetchedIds(rowIdList);
                }
                var changelogItemQueries = integrityCleanupChangelogItemQueries.Count > 0
                    ? new Dictionary<Guid, string>(integrityCleanupChangelogItemQueries)
                    : new Dictionary<Guid, string>();
                integrityCleanupChangelogItemQueries.Clear();
                rowProgress.TableRowCount = rowIdList.Count + 2;
                rowProgress.TableName = "Cleaning bad references";

                if (!isCanceled)
                {
                    foreach (var rowId in rowIdList)
                    {
                        rowProgress.CurrentRowNumber ++;
                        progressDumper.Report(rowProgress);
                        if (isCanceled)
                        {
                            break;
                        }
                        var cmd = mGhsqlConn.CreateCommand();
                        
                        if (changelogItemQueries.ContainsKey(rowId))
                        {
                            var deleteConstraintStatement = @"HQL DEL " + rowId.ToString("B").ToUpper();
                            var changelogStatement = changelogItemQueries[rowId];
                            // HQL_BULK sends the delete and the changelog insert in one command,
                            // joined by HQL_BULK_NEXT.
                            cmd.CommandText = @"HQL_BULK " + deleteConstraintStatement + " HQL_BULK_NEXT " +
                                                     changelogStatement;
                        }
                        else
                        {
                            cmd.CommandText = @"HQL DEL " + rowId.ToString("B").ToUpper();
                        }
                        cmd.ExecuteNonQuery();
                    }
                }
                if (!isCanceled)
                {
                    rowProgress.CurrentRowNumber++;
                    rowProgress.TableName = "Verify/restore categories constraints";
                    progressDumper.Report(rowProgress);
                    CleanupCategories();
                }
                if (!isCanceled)
                {
                    rowProgress.CurrentRowNumber++;
                    rowProgress.TableName = "Verify/restore output_channels constraints";
                    progressDumper.Report(rowProgress);
                    CleanupOutputChannels();
                }
                if (isCanceled)
                {
                    OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.IntegrityCleanupCanceled));
                    Log("Integrity cleanup canceled", LogLevel.Warning);
                    SetImporterStatus(2);
                    return -1;
                }
                OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.IntegrityCleanupFinished));
                SetImporterStatus(1);
                Log("Integrity cleanup successfully finished", LogLevel.Info);
            }
            catch (Exception e)
            {
                OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.Error));
                Log("Error during integrity cleanup: " + e.Message, LogLevel.Error);
                SetImporterStatus(3);
                return -1;
            }
            finally
            {
                _fetchedIds.Clear();
                isCanceled = false;
                _importId = null;
            }
            return 0;
        }

        /// <summary>
        /// Returns row id to id array, in the order of the requested columns, reading the cache
        /// when every column is already there. Example: ["template_id", "concept_id"] on t issues
        /// "SELECT [t].[template_id], [t].[concept_id] FROM [t];". Integer, smallint and bigint
        /// values are widened to long. Null values and columns whose result name differs become -1,
        /// and other types keep 0. The cache ignores bDistinct.
        /// </summary>
        private Dictionary<Guid, long[]> GetIdList(string[] columns, string table, GhsqlConnection conn, bool bDistinct = false)
        {
            Dictionary<Guid, long[]> result;
            if (AlreadyFetched(table, columns, out result))
            {
                return result;
            }
            result = new Dictionary<Guid, long[]>();
            var cmd = conn.CreateCommand();
            var statement = "SELECT ";
            if (bDistinct)
            {
                statement += "DISTINCT ";
            }
            var columnNames = string.Empty;
            for (int i = 0; i < columns.Length; i++)
            {
                columnNames += "[" + table + "].[" + columns[i] + "]";
                if (i + 1 < columns.Length)
                {
                    columnNames += ", ";
                }
            }
            cmd.CommandText = statement + columnNames + " FROM [" + table + "];";
            
            var resultRows = cmd.ExecuteGetResult();
            var resultInfos = resultRows.GetInfo();
            foreach (GHSqlRow resultRow in resultRows)
            {
                var counter = 0;
                foreach (var resultRowField in resultRow)
                {
                    // All fields of one row carry the same row id, so they fill one shared array,
                    // indexed by field position.
                    var guid = new Guid(resultRowField.GetRowID().ToString());
                    if (!result.ContainsKey(guid))
                    {
                        var id = new long[columns.Length];
                        result.Add(guid, id);
                    }
                    if (resultRowField.m_type == GHSqlFieldType.kGHSqlFieldInteger)
                    {
                        // Relies on the result columns arriving in the requested order. A name
                        // mismatch at a position stores -1 instead of the value.
                        result[guid][counter] = columns[counter] == resultInfos[counter].m_name ? Convert.ToInt64(resultRowField.GetLong()) : -1;
                    }
                    else if (resultRowField.m_type == GHSqlFieldType.kGHSqlFieldSmallint)
                    {
                        result[guid][counter] = columns[counter] == resultInfos[counter].m_name ? Convert.ToInt64(resultRowField.GetShort()) : -1;
                    }
                    else if (resultRowField.m_type == GHSqlFieldType.kGHSqlFieldBigint)
                    {
                        result[guid][counter] = columns[counter] == resultInfos[counter].m_name ? Convert.ToInt64(resultRowField.GetBigint()) : -1;
                    }
                    else if (resultRowField.IsNull())
                    {
                        result[guid][counter] = -1;
                    }
                    counter++;
                }
            }
            // A new dictionary is stored, but the long arrays inside it are the same objects as in
            // the returned result.
            AddToFetched(table, columns, new Dictionary<Guid, long[]>(result));
            return result;
        }

        /// <summary>
        /// Stores, per column, the list of (value, row id) pairs. For a column already cached, a
        /// pair is added only if it is not already present (tuple equality compares values). A new
        /// column gets every pair of the dictionary.
        /// </summary>
        private void AddToFetched(string table, string[] columns, Dictionary<Guid, long[]> dictionary)
        {
            if (_fetchedIds.ContainsKey(table))
            {
                for (int i = 0; i < columns.Length; i++)
                {
                    if (_fetchedIds[table].ContainsKey(columns[i]))
                    {
                        foreach (var pair in dictionary)
                        {
                            var newPair = new Tuple<long, Guid>(pair.Value[i], pair.Key);
                            if (!_fetchedIds[table][columns[i]].Contains(newPair))
                            {
                                _fetchedIds[table][columns[i]].Add(newPair);
                            }
                        }
                    }
                    else
                    {
                        _fetchedIds[table].Add(columns[i],new List<Tuple<long, Guid>>());
                        foreach (var pair in dictionary)
                        {
                            _fetchedIds[table][columns[i]].Add(new Tuple<long, Guid>(pair.Value[i], pair.Key));
                        }
                    }
                }
            }
            else
            {
                _fetchedIds.Add(table, new Dictionary<string, List<Tuple<long, Guid>>>());
                for (int i = 0; i < columns.Length; i++)
                {
                    _fetchedIds[table].Add(columns[i],new List<Tuple<long, Guid>>());
                    foreach (var pair in dictionary)
                    {
                        _fetchedIds[table][columns[i]].Add(new Tuple<long, Guid>(pair.Value[i], pair.Key));
                    }
                }
            }
        }

        /// <summary>
        /// True only if the table is cached for every requested column. The per-row arrays are then
        /// rebuilt from the column lists. Example: with only templates/template_id cached, a
        /// request for [template_id, concept_id] returns false and an empty result. A row missing
        /// from one column's list keeps 0 at that position.
        /// </summary>
        private bool AlreadyFetched(string table, string[] columns, out Dictionary<Guid, long[]> result)
        {
            result = new Dictionary<Guid, long[]>();
            foreach (var fetch in _fetchedIds)
            {
                if (fetch.Key == table)
                {
                    var infos = fetch.Value;
                    for (int i = 0; i < columns.Length; i++)
                    {
                        if (!infos.ContainsKey(columns[i]))
                        {
                            result.Clear();
                            return false;
                        }
                        foreach (var info in infos[columns[i]])
                        {
                            if (!result.ContainsKey(info.Item2))
                            {
                                var counters = new long[columns.Length];
                                result.Add(info.Item2, counters);
                            }
                            result[info.Item2][i] = info.Item1;
                        }
                    }
                    return true;
                }
            }
            result.Clear();
            return false;
        }

        /// <summary>
        /// Reads idsToFetch from each referencing table and from the main table. Any referencing
        /// row whose id tuple equals no main-table tuple is dangling: its row id goes into refList
        /// once and (table, ids) into the result once. A null reference, stored as -1, is dangling
        /// unless the main table also yields -1.
        /// </summary>
        private KeyValuePair<string[], List<Tuple<string, long[]>>> JobList(
            ref List<Guid> refList, string[] idsToFetch, string mainTableToCheck, IEnumerable<string> otherTablesToCheck)
        {
            var pair = new KeyValuePair<string[], List<Tuple<string, long[]>>>(idsToFetch, new List<Tuple<string, long[]>>());
            var tablesToCheck = new Dictionary<string, Dictionary<Guid, long[]>>();
            foreach (var table in otherTablesToCheck)
            {
                if (isCanceled)
                {
                    return pair;
                }
                var newResult = GetIdList(idsToFetch, table, mGhsqlConn);
                tablesToCheck.Add(table, newResult);
            }
            if (isCanceled)
            {
                return pair;
            }
            var mainTableResultWithLeftIds =
            GetIdList(idsToFetch, mainTableToCheck, mGhsqlConn).Select(q=>q.Value).ToArray();
            foreach (var item in tablesToCheck)
            {
                foreach (var tid in item.Value)
                {
                    if (!Array.Exists(mainTableResultWithLeftIds, q => ContainsIds(q, tid.Value)))
                    {
                        if (!refList.Contains(tid.Key))
                        {
                            refList.Add(tid.Key);
                        }
                        var newInfo = new Tuple<string, long[]>(item.Key, tid.Value);
                        if (!pair.Value.Contains(newInfo))
                        {
                            pair.Value.Add(newInfo);
                        }
                    }
                }
            }
            return pair;
        }

        /// <summary>
        /// Exact positional match: [1, 2] matches [1, 2] but not [2, 1], and arrays of different
        /// length never match.
        /// </summary>
        private bool ContainsIds(long[] ids, long[] value)
        {
            if(ids.Length != value.Length)
            {
                return false;
            }
            for (int i = 0; i < ids.Length && i < value.Length; i++)
            {
                if (ids[i] != value[i])
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// For each table in ChannelIdCleanupList, rows whose channel_id matches no row in
        /// output_channels get every field listed for that table in ChannelIdColumnSetNullGuids set
        /// to NULL through HQL SET on the row. Rows whose channel_id is already null (-1) are set
        /// to NULL again.
        /// </summary>
        private void CleanupOutputChannels()
        {
            var tableGuids = new Dictionary<string,Dictionary<Guid, long[]>>();
            foreach (var table in ImporterDataDefinitions.ChannelIdCleanupList)
            {
                if (isCanceled)
                {
                    return;
                }
                var result = GetIdList(new[] { "channel_id" }, table,
                    mGhsqlConn);
                tableGuids.Add(table, result);
            }
            var fetchType = GetIdList(new[] { "channel_id" }, "output_channels", mGhsqlConn);
            foreach (var pair in tableGuids)
            {
                foreach (var tid in pair.Value)
                {
                    if (!Array.Exists(fetchType.Select(q=>q.Value).ToArray(), r => ContainsIds(r, tid.Value)))
                    {
                        foreach (var tableField in
                            ImporterDataDefinitions.ChannelIdColumnSetNullGuids.Where(q => q.Key == pair.Key))
                        {
                            if (isCanceled)
                            {
                                return;
                            }
                            var cmd = mGhsqlConn.CreateCommand();
                            cmd.CommandText = @"HQL SET " + tableField.Value.ToString("B").ToUpper() + "." +
                                              tid.Key.ToString("B").ToUpper() + " = NULL";
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same procedure as CleanupOutputChannels, for category_id against the categories table,
        /// using CategoryIdCleanupList and CategoryIdColumnSetNullGuids.
        /// </summary>
        private void CleanupCategories()
        {
            var tableGuids = new Dictionary<string,Dictionary<Guid, long[]>>();
            foreach (var table in ImporterDataDefinitions.CategoryIdCleanupList)
            {
                if (isCanceled)
                {
                    return;
                }
                var result = GetIdList(new[] { "category_id" }, table, mGhsqlConn);
                tableGuids.Add(table, result);
            }
            var fetchType = GetIdList(new[] { "category_id" }, "categories", mGhsqlConn);
            foreach (var pair in tableGuids)
            {
                foreach (var tid in pair.Value)
                {
                   if (!Array.Exists(fetchType.Select(q => q.Value).ToArray(), r => ContainsIds(r, tid.Value)))
                    {
                        foreach (var tableField in
                            ImporterDataDefinitions.CategoryIdColumnSetNullGuids.Where(q => q.Key == pair.Key))
                        {
                            if (isCanceled)
                            {
                                return;
                            }
                            var cmd = mGhsqlConn.CreateCommand();
                            cmd.CommandText = @"HQL SET " + tableField.Value.ToString("B").ToUpper() + "." +
                                              tid.Key.ToString("B").ToUpper() + " = NULL";
                            cmd.ExecuteNonQuery();
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Takes the template ids from the template, concept, variant and control scene join. Only
        /// for templates that already appear in variant_control_scenes does it insert the missing
        /// combinations.
        /// </summary>
        private void ValidateVariantControlScenes()
        {
            List<VariantControlScenesIds> fetchedList;
            var templatesWithProblems = FillVariantControlScenesIdsAndGetTemplateList(out fetchedList);
            var checkResult = GetIdList(new[] {"template_id"}, "variant_control_scenes", mGhsqlConn, true);
            foreach (var problemTemplateArray in templatesWithProblems)
            {
                if (Array.Exists(checkResult.Select(q => q.Value).ToArray(), q => ContainsIds(q, problemTemplateArray)))
                {
                    foreach (var id in problemTemplateArray)
                    {
                        InsertVariantControlScenes(id, fetchedList.Where(q => q.TemplateId == id));
                    }
                   
                }
            }
        }

        /// <summary>
        /// Inserts each combination that is not yet stored for the template, in the column order
        /// template, concept, variant, control scene. Except depends on how VariantControlScenesIds
        /// compares for equality.
        /// </summary>
        private void InsertVariantControlScenes(long templateId,IEnumerable<VariantControlScenesIds> ids)
        {
            if (ids == null)
            {
                return;
            }
            var search = "SELECT * FROM [variant_control_scenes] WHERE [variant_control_scenes].[template_id] = "
                              + templateId;
            var alreadyExisting = GetVariantControlScenesIdsList(search);
            var idsToInsert = ids.Except(alreadyExisting);
            foreach (var idToInsert in idsToInsert)
            {
                var cmd = mGhsqlConn.CreateCommand();
                cmd.CommandText = "INSERT INTO [variant_control_scenes] VALUES (" +
                                  idToInsert.TemplateId + "," +
                                  idToInsert.ConceptId + "," +
                                  idToInsert.VariantId + "," +
                                  idToInsert.ControlSceneId + ")";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The join yields every (template, concept, variant, control scene) combination where the
        /// variant belongs to the template and concept and the scene belongs to the template. The
        /// returned list holds each template id once, as a one-element array.
        /// </summary>
        private List<long[]> FillVariantControlScenesIdsAndGetTemplateList(out List<VariantControlScenesIds> vcsList)
        {
            var result = new List<long[]>();
            var statement = "SELECT" +
                            " [template_concepts].[template_id]" +
                            " ,[template_concepts].[concept_id]" +
                            " ,[variants].[variant_id]" +
                            " ,[template_control_scenes].[control_scene_id]" +
                            " FROM" +
                            " [template_concepts]," +
                            " [variants]," +
                            " [template_control_scenes]" +
                            " WHERE" +
                            " [template_concepts].[concept_id] = [variants].[concept_id]" +
                            " AND [template_concepts].[template_id] = [variants].[template_id]" +
                            " AND [template_concepts].[template_id] = [template_control_scenes].[template_id]" +
                            " ORDER BY [template_concepts].[template_id];";
            vcsList = GetVariantControlScenesIdsList(statement);
            foreach (var i in vcsList)
            {
                var id = new long[] {i.TemplateId};
                if (!Array.Exists(result.ToArray(), q => ContainsIds(q, id)))
                {
                    result.Add(id);
                }
            }
            return result;
        }

        /// <summary>
        /// Maps fields by result column name. Only bigint fields are stored, so other types or
        /// unknown columns leave that property at its default.
        /// </summary>
        private List<VariantControlScenesIds> GetVariantControlScenesIdsList(string statement)
        {
            var result = new List<VariantControlScenesIds>();
            var cmd = mGhsqlConn.CreateCommand();
            cmd.CommandText = statement;
            var cmdResult = cmd.ExecuteGetResult();
            foreach (var resultRow in cmdResult)
            {
                var counter = 0;
                var idsToAdd = new VariantControlScenesIds();
                foreach (var resultField in resultRow)
                {
                    if (cmdResult.GetInfo()[counter].m_name == "template_id" &&
                        resultField.m_type == GHSqlFieldType.kGHSqlFieldBigint)
                    {
                        idsToAdd.TemplateId = (long) resultField.GetBigint();
                    }
                    if (cmdResult.GetInfo()[counter].m_name == "concept_id" &&
                        resultField.m_type == GHSqlFieldType.kGHSqlFieldBigint)
                    {
                        idsToAdd.ConceptId = (long) resultField.GetBigint();
                    }
                    if (cmdResult.GetInfo()[counter].m_name == "variant_id" &&
                        resultField.m_type == GHSqlFieldType.kGHSqlFieldBigint)
                    {
                        idsToAdd.VariantId = (long)resultField.GetBigint();
                    }
                    if (cmdResult.GetInfo()[counter].m_name == "control_scene_id" &&
                        resultField.m_type == GHSqlFieldType.kGHSqlFieldBigint)
                    {
                        idsToAdd.ControlSceneId = (long)resultField.GetBigint();
                    }
                    counter++;
                }
                result.Add(idsToAdd);
            }
            return result;
        }
        /// <summary>
        /// Works only after a successful Init. It reconnects only when the GH connection string
        /// changed; otherwise it keeps the connection and reruns the tests with the new settings. A
        /// failure leaves the instance uninitialized, because InitInternal clears isInitialized
        /// first.
        /// </summary>
        public bool UpdateSettings(ImporterSettings set, bool doOverrule)
        {
            if (!isInitialized)
            {
                return false;
            }
            try
            {
                Log("Settings Updated!",LogLevel.Debug);
                return InitInternal(set, doOverrule, settings.GhsqlConnection != set.GhsqlConnection) == EImportTestError.NoError;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Clear()
        {
            // Unlocks only when the instance was initialized and had locked the tables. Settings
            // are kept, so Init can run again.
            DisconnectFromGh(isInitialized);
            isInitialized = false;
            isCanceled = false;
            maxCount = 0;
            atRollback = false;
            doRollbackIfCanceled = false;
        }

        /// <summary>
        /// Counts elements modified at or before time, which is written as #yyyyMMddHHmmss#. With
        /// onlyLibrary only rows with lib_template = 1 are counted. Returns -1 when not initialized
        /// or on error, and 0 when the server answer is not a bigint.
        /// </summary>
        public long GetDataElementCountBeforeTime(DateTime time, bool onlyLibrary)
        {
            if (!isInitialized)
            {
                Log("Call Init first!", LogLevel.Error);
                OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.Error));
                return -1;
            }
            try
            {
                var cmd = mGhsqlConn.CreateCommand();
                if (onlyLibrary)
                {
                    cmd.CommandText = "COUNT (SELECT [elements].[element_id], [elements].[modified] FROM [elements] WHERE [elements].[lib_template] = 1 AND [elements].[modified] <= #" + time.ToString("yyyyMMddHHmmss") + "#); ";
                }
                else
                {
                    cmd.CommandText = "COUNT (SELECT [elements].[element_id], [elements].[modified] FROM [elements] WHERE [elements].[modified] <= #" + time.ToString("yyyyMMddHHmmss") + "#); ";
                }
                var countGhsqlField = (GHSqlRow)cmd.ExecuteScalar();
                if (countGhsqlField != null && countGhsqlField.Count == 1)
                {
                    var field = countGhsqlField[0];
                    if (field.m_type == GHSqlFieldType.kGHSqlFieldBigint)
                    {
                        return Convert.ToInt64(field.GetBigint());
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                Log("Error during the execution of getting the number of data elements before "+time+": " + e.Message, LogLevel.Error);
                OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.Error));
            }
            return -1;
        }
        /// <summary>
        /// Records a task row, builds the delete statements first (see DeleteDataElementQueries),
        /// then sends them one by one with progress. noneLibrary limits the deletion to
        /// lib_template = 0 rows. A cancel stops between statements and stores status 2. An error
        /// stores status 3 and returns false.
        /// </summary>
        public bool DeleteDataElementsBeforeTime(DateTime time, bool noneLibrary)
        {
            if (!isInitialized)
            {
                Log("Call Init first!", LogLevel.Error);
                OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.Error));
                return false;
            }
            try
            {
                Log("\n____________________NEW data element CLEANUP JOB____________________", LogLevel.Info);
                Log("Processing data element cleanup", LogLevel.Info);
                OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.DeleteTask));
                var importId = Guid.NewGuid();
                _importId = importId.ToString("B").ToUpper();
                InsertImporterEntry(importId, true);
                var rowProgress = new DataMigration.TableRowProgress
                {
                    TableName = "Data element cleanup task!",
                    TableRowCount = 0,
                    CurrentRowNumber = 0
                };
                
                var queries = DeleteDataElementQueries(time, noneLibrary);
                progressDumper.Report(rowProgress);
                rowProgress.TableRowCount = queries.Count;
                foreach (var query in queries)
                {
                    rowProgress.CurrentRowNumber ++;
                    progressDumper.Report(rowProgress);
                    if(isCanceled)
                    {
                        break;
                    }
                    var cmd = mGhsqlConn.CreateCommand();
                    cmd.CommandText = query;
                    cmd.ExecuteNonQuery();
                }
                if (isCanceled)
                {
                    SetImporterStatus(2);
                    OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.DeleteTaskCanceled));
                    Log("Data element cleanup canceled!", LogLevel.Warning);
                    return false;
                }
                Log("Data element cleanup successfully finished!", LogLevel.Info);
                OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.DeleteTaskFinished));
                SetImporterStatus(1);
                return true;
            }
            catch (Exception e)
            {
                SetImporterStatus(3);
                Log("Error during the execution of data element cleanup:" + e.Message, LogLevel.Error);
                OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.Error));
            }
            finally
            {
                
                isCanceled = false;
                _importId = null;
            }
            return false;
        }

        /// <summary>
        /// Deletes, by row id, every changelog row changed at or before time, one command per row.
        /// Rows deleted before a cancel or an error stay deleted. The outcome is stored as status
        /// 1, 2 or 3.
        /// </summary>
        public bool DeleteChangelog(DateTime time)
        {
            if (!isInitialized)
            {
                Log("Call Init first!", LogLevel.Error);
                OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.Error));
                return false;
            }
            try
            {
                Log("\n____________________NEW CHANGELOG CLEANUP JOB____________________", LogLevel.Info);
                OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.DeleteTask));
                Log("Processing changelog cleanup", LogLevel.Info);
                var importId = Guid.NewGuid();
                _importId = importId.ToString("B").ToUpper();
                InsertImporterEntry(importId, true);
                var cmd = mGhsqlConn.CreateCommand();
                cmd.CommandText = "SELECT [changelog].[changelog_id] " +
                                  " FROM [changelog]" +
                                  " WHERE [changelog].[changed] " +
                                  " <= #" + time.ToString("yyyyMMddHHmmss") +"#; ";
                var rowList = cmd.ExecuteGetRowIds();
                var rowProgress = new DataMigration.TableRowProgress
                {
                    TableName = "Changelog cleanup task!",
                    TableRowCount = 0,
                    CurrentRowNumber = 0
                };
                progressDumper.Report(rowProgress);
                rowProgress.TableRowCount = rowList.Count;
                foreach (var row in rowList)
                {
                    rowProgress.CurrentRowNumber++;
                    progressDumper.Report(rowProgress);
                    if (isCanceled)
                    {
                        break;
                    }
                    // The row value is placed between braces in the statement.
                    cmd.CommandText = "HQL DEL {" + row + "}";
                    cmd.ExecuteNonQuery();
                }
                if (isCanceled)
                {
                    SetImporterStatus(2);
                    OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.DeleteTaskCanceled));
                    Log("Changelog cleanup canceled!", LogLevel.Warning);
                    return false;
                }
                OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.DeleteTaskFinished));
                Log("Changelog cleanup successfully finished!", LogLevel.Info);
                SetImporterStatus(1);
                return true;
            }
            catch (Exception e)
            {
                SetImporterStatus(3);
                Log("Error during the execution of changelog cleanup:" + e.Message, LogLevel.Error);
                OnStatusUpdate(new ImporterEvents(ImporterEvents.StatusEvent.Error));
            }
            finally
            {
                isCanceled = false;
                _importId = null;
            }
            return false;
        }

        /// <summary>
        /// Each selected element yields one bulk statement that deletes its row and logs an "e"/"d"
        /// changelog entry. Deletes for the thumbnails of those elements come first in the returned
        /// list, so thumbnails go before their elements. Thumbnails are matched through a
        /// single-column element_id lookup.
        /// </summary>
        private List<string> DeleteDataElementQueries(DateTime time, bool noneLibrary)
        {
            var returnList = new List<string>();
            var cmd = mGhsqlConn.CreateCommand();
            if (noneLibrary)
            {
                cmd.CommandText = "SELECT [elements].[element_id]" +
                                  " FROM [elements]" +
                                  " WHERE [elements].[lib_template] = 0" +
                                  " AND [elements].[modified] <= #" + time.ToString("yyyyMMddHHmmss") + "#; ";
            }
            else
            {
                cmd.CommandText = "SELECT [elements].[element_id]" +
                                  " FROM [elements]" +
                                  " WHERE" +
                                  " [elements].[modified] <= #" + time.ToString("yyyyMMddHHmmss") + "#; ";
            }
            var fetchRowResult = cmd.ExecuteGetResult();
            var fetchThumbnails = GetIdList(new[] { "element_id" }, "element_thumbnails",
                    mGhsqlConn);
            var changelogElements = new List<long>();
            var changelogItemBulkQueries = new List<string>();
            foreach (var rowResult in fetchRowResult)
            {
                foreach (var rowResultField in rowResult)
                {
                    if (rowResultField.m_type == GHSqlFieldType.kGHSqlFieldBigint)
                    {
                        var resultId = (long) rowResultField.GetBigint();
                        changelogElements.Add(resultId);
                        var deleteElementStatement = @"HQL DEL {" +
                                                     new Guid(rowResultField.GetRowID().ToString()) + "}";
                        var changelogStatement = GetChangelogInsertStatement(new ChangelogItem(resultId, "e", "d"));
                        var bulkQuery = @"HQL_BULK " + deleteElementStatement + " HQL_BULK_NEXT " + changelogStatement;
                        changelogItemBulkQueries.Add(bulkQuery);
                    }
                }
               
            }
            foreach (var thumbnail in fetchThumbnails)
            {
                if (thumbnail.Value.Length == 1 && changelogElements.Contains(thumbnail.Value[0]))
                {
                    returnList.Add("HQL DEL {" + thumbnail.Key + "}");
                }
            }
            returnList.AddRange(changelogItemBulkQueries);
            return returnList;
        }

        /// <summary>
        /// Adds one (column, value) pair under the table name, creating the table's list on its
        /// first use.
        /// </summary>
        internal void SetInvalidUTF8Char(string tableName, Tuple<string,string> colInfo)
        {
            if (invalidUtf8CharList.ContainsKey(tableName))
            {
                invalidUtf8CharList[tableName].Add(colInfo);
            }
            else
            {
               var _tempList = new List<Tuple<string, string>>{colInfo};
                invalidUtf8CharList.Add(tableName,_tempList);
            }
        }

        /// <summary>
        /// Fills the template by text replacement. Example: an item with id 42, type "e" and change
        /// "d", with the GH user name "pilot", gives "INSERT INTO [changelog] VALUES (
        /// [seq_changelog_id].NEXTVAL, 42, 'e', 'd', SYSDATETIME, 'pilot')". The new id comes from
        /// seq_changelog_id on the server.
        /// </summary>
        internal string GetChangelogInsertStatement(ChangelogItem item)
        {
            var ghConnectionString = new GhsqlConnectionStringBuilder(settings.GhsqlConnection);
            return   "INSERT INTO [changelog] VALUES ( [seq_changelog_id].NEXTVAL, @resourceId, '@resourceType', '@changeType', SYSDATETIME, '@changed_by')"
                   .Replace("@resourceId", item.ResourceId.ToString("D"))
                   .Replace("@resourceType", item.ResourceType)
                   .Replace("@changeType", item.ChangeType)
                   .Replace("@changed_by", ghConnectionString.UserName);
        }
        #endregion
    }
}
