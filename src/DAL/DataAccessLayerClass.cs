/*
 * Stores scan results in a SQLite file in the current working directory and reads them back as
 * DataSets. These results are partitions, files, folders and the data runs of files. One shared
 * instance holds the connection and at most one pending transaction. A CreateDataBase overload has
 * to run before anything else, because every command uses the connection it opens. Insert picks a
 * type-specific builder that binds parameters and returns the SQL; inserting a SysFile also writes
 * that file's data runs under a fresh key. Insert(instance, transaction) and InsertIntoFolderItem
 * share one lazily begun transaction, which stays open until commitTransaction or the -100 marker
 * commits it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Data.SQLite;
using System.Data;
using CDT.FileSystemItems;
using CDT.FileSystemReader;
using System.Data.Common;

namespace PrinoVex.VHDXStorage.DAL
{
    /// <summary>
    /// All callers reach the same object through Instance(), so switching to another scan's
    /// database replaces the connection for every user of this class.
    /// </summary>
    public class DataAccessLayerClass
    {
        #region Class Members
        /// <summary>
        /// Base name only; CreateDataBase(scanType, readerId) prefixes it with the reader id and
        /// the scan type's name, separated by underscores.
        /// </summary>
        public const string DatabaseFileName = "SysData.sqlite";
        /// <summary>
        /// Shared instance, created on first use by Instance().
        /// </summary>
        private static DataAccessLayerClass DALInstance = null;
        /// <summary>
        /// Null until a CreateDataBase overload runs; it is closed and replaced each time the scan
        /// database is switched.
        /// </summary>
        private SQLiteConnection _sqliteConnectionInstance = null;
        /// <summary>
        /// Null means no batch is pending; it is begun lazily by the write methods and set back to
        /// null by commitTransaction after a commit.
        /// </summary>
        private SQLiteTransaction _sqliteTransactionInstance = null;
        /// <summary>
        /// Relative name, resolved against Directory.GetCurrentDirectory() on every use, so the
        /// working directory at call time decides which file is opened.
        /// </summary>
        private string _databaseFileName = DatabaseFileName;
        /// <summary>
        /// True when the database of the current scan existed before it was opened.
        /// </summary>
        public bool m_isDataBaseExists = false;
        #endregion Class Members

        #region Constructor/Destructor
        /// <summary>
        /// Private so that Instance() is the only way to obtain an object.
        /// </summary>
        private DataAccessLayerClass()
        {
            _sqliteConnectionInstance = null;
            DALInstance = null;
            _sqliteConnectionInstance = null;
        }
        /// <summary>
        /// Closes the connection if one was created; nothing in the class calls this, so it only
        /// runs when the object is finalized.
        /// </summary>
        ~DataAccessLayerClass()
        {
            if (_sqliteConnectionInstance != null)
                _sqliteConnectionInstance.Close();
        }
        #endregion Constructor/Destructor

        #region Instance
        /// <summary>
        /// Creates the instance on the first call and returns the same one afterwards.
        /// </summary>
        public static DataAccessLayerClass Instance()
        {
            if (DALInstance == null)
                DALInstance = new DataAccessLayerClass();
            return DALInstance;
        }
        #endregion Instance

        #region SQLite Methods
        /// <summary>
        /// Returns true only when the file did not exist and was created with its schema; an
        /// existing file is opened as is, with no schema check.
        /// </summary>
        public bool CreateDataBase()
        {
            bool bReturnValue = false;
            string DatabaseFile = GetDataBaseFileName();
            // Checked before any connection is opened, so the result reflects whether the file
            // existed before this call.
            bool bIsDataBaseExist = File.Exists(DatabaseFile);
            _sqliteConnectionInstance = new SQLiteConnection(GetDatabaseConnectionString());
            if (!bIsDataBaseExist)
            {
                // The empty file is created first, and CreateDatabaseSchema then opens the
                // connection itself and adds the four tables.
                SQLiteConnection.CreateFile(DatabaseFile);
                CreateDatabaseSchema();
                bReturnValue = true;
            }
            // A new database is already open from CreateDatabaseSchema, and calling Open again on
            // an open connection would throw, hence the state check; an existing file reaches here
            // still closed.
            if (_sqliteConnectionInstance.State != ConnectionState.Open)
                _sqliteConnectionInstance.Open();
            return bReturnValue;
        }

        /// <summary>
        /// Function that opens the database of a reader's scan, creating it when it does not exist.
        /// </summary>
        /// <param name="scanType">Scan type.</param>
        /// <param name="readerId">Id of the storage reader.</param>
        /// <returns>Returns true if the database was created.</returns>
        public bool CreateDataBase(ScanType scanType, string readerId)
        {
            // The pending batch is committed before the old connection is closed, so rows inserted
            // for the previous scan are kept and not rolled back by the close.
            commitTransaction();
            if (_sqliteConnectionInstance != null)
                _sqliteConnectionInstance.Close();
            // For example, reader id "R1" with a scan type whose enum name is Full gives
            // "R1_Full_SysData.sqlite", so each reader and scan type gets its own file.
            _databaseFileName = readerId + "_" + scanType + "_" + DatabaseFileName;
            // The overload reports "created", so the flag is its inverse: true when an earlier run
            // had already left this file on disk.
            m_isDataBaseExists = !CreateDataBase();
            return !m_isDataBaseExists;
        }

        /// <summary>
        /// A null instance returns false before any transaction is begun. Only a null transaction
        /// argument leads to beginning the shared batch; the argument itself is never attached to
        /// the command. The batch stays open until commitTransaction.
        /// </summary>
        public bool Insert(object instance, SQLiteTransaction transaction)
        {
            if (instance == null)
                return false;
            if (transaction == null && _sqliteTransactionInstance == null)
                _sqliteTransactionInstance = _sqliteConnectionInstance.BeginTransaction();
            return Insert(instance);
        }

        /// <summary>
        /// Returns false when nothing is pending. Clearing the field afterwards makes the next
        /// write begin a new transaction.
        /// </summary>
        public bool commitTransaction()
        {
            bool bReturnValue = false;
            if (_sqliteTransactionInstance != null)
            {
                _sqliteTransactionInstance.Commit();
                _sqliteTransactionInstance = null;
                bReturnValue = true;
            }
            return bReturnValue;
        }

        /// <summary>
        /// Removes every row matching node number, parent node number and reader id, so duplicates
        /// are deleted together. The transaction argument is not used. Returns true when at least
        /// one row was removed.
        /// </summary>
        public bool Delete(SysFile file, SQLiteTransaction transaction)
        {
            SQLiteCommand SQLiteCommandInstance = new SQLiteCommand("DELETE FROM SysFile WHERE FileNodeNumber = @FileNodeNumber AND ParentFolderNodeNumber = @ParentFolderNodeNumber AND ReaderID = @ReaderID", _sqliteConnectionInstance);
            SQLiteCommandInstance.Parameters.AddWithValue("@FileNodeNumber", file.FileID.FileNodeNumber);
            SQLiteCommandInstance.Parameters.AddWithValue("@ParentFolderNodeNumber", file.FileID.ParentFolderID.FolderNodeNumber);
            SQLiteCommandInstance.Parameters.AddWithValue("@ReaderID", file.FileID.ParentFolderID.PartitionID.ReaderId);
            return SQLiteCommandInstance.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// Function that marks a folder as holding items; -100 ends the list.
        /// </summary>
        /// <param name="folderNodeNumber">Node number of the folder.</param>
        public void InsertIntoFolderItem(long folderNodeNumber)
        {
            // -100 is the end-of-list marker: it commits the batch of updates and writes nothing.
            if (folderNodeNumber == -100)
            {
                commitTransaction();
                return;
            }
            // Updates are grouped in one transaction that stays open across calls, so a long run
            // of folders is committed once at the end.
            if (_sqliteTransactionInstance == null)
                _sqliteTransactionInstance = _sqliteConnectionInstance.BeginTransaction();
            // Matches on folder node number alone, so rows with that number are flagged whatever
            // their partition or reader.
            SQLiteCommand SQLiteCommandInstance = new SQLiteCommand("UPDATE SysFolder SET ContainItems = 1 WHERE FolderNodeNumber = @FolderNodeNumber", _sqliteConnectionInstance);
            SQLiteCommandInstance.Parameters.AddWithValue("@FolderNodeNumber", folderNodeNumber);
            SQLiteCommandInstance.ExecuteNonQuery();
        }

        public DataSet getFileFromDataBase(FileID fileID)
        {
            // The columns come back in the order of SelectSysFileQuery, with null text columns
            // replaced by empty strings.
            return GetDataSet(SelectSysFileQuery + " WHERE FileNodeNumber = @FileNodeNumber AND ParentFolderNodeNumber = @ParentFolderNodeNumber AND ReaderID = @ReaderID",
                "@FileNodeNumber", fileID.FileNodeNumber, "@ParentFolderNodeNumber", fileID.ParentFolderID.FolderNodeNumber, "@ReaderID", fileID.ParentFolderID.PartitionID.ReaderId);
        }

        /// <summary>
        /// This overload keys on partition offset and folder path instead of reader id;
        /// partitionOffset must be a decimal integer or long.Parse throws.
        /// </summary>
        public DataSet getFileFromDataBase(FileID fileID, string folderPath, string partitionOffset)
        {
            return GetDataSet(SelectSysFileQuery + " WHERE FileNodeNumber = @FileNodeNumber AND ParentFolderNodeNumber = @ParentFolderNodeNumber AND FolderPath = @FolderPath AND PartitionID = @PartitionID",
                "@FileNodeNumber", fileID.FileNodeNumber, "@ParentFolderNodeNumber", fileID.ParentFolderID.FolderNodeNumber, "@FolderPath", folderPath, "@PartitionID", long.Parse(partitionOffset));
        }

        public DataSet getFolderFilesFromDataBase(FolderID folderID, string folderPath, string partitionOffset)
        {
            // The substr test keeps rows whose path starts with folderPath plus a backslash. For
            // example, "\Docs" has length 5, so substr(FolderPath,1,6) must equal "\Docs\": it
            // matches "\Docs\a" but neither "\Docs2" nor "\Docs" itself.
            return GetDataSet(SelectSysFileQuery + " WHERE ParentFolderNodeNumber = @ParentFolderNodeNumber AND substr(FolderPath, 1, length(@FolderPath) + 1) = @FolderPath || '\\' AND PartitionID = @PartitionID",
                "@ParentFolderNodeNumber", folderID.FolderNodeNumber, "@FolderPath", folderPath, "@PartitionID", long.Parse(partitionOffset));
        }

        public DataSet getDataRunAttributesFromDataBase(string dataRunKey)
        {
            // Ordering by rowid returns the runs in the order GetQueryForInsertSysFileTable
            // inserted them, which is the order of the file's list.
            return GetDataSet("SELECT StartIndex,LogicalVCNOffsetInCluster,VCNOffset,LogicalClusterLength,ClusterLength,PreviousIndex,NextIndex,OffsetRealtiveToPreviousOperation FROM DataRunAttribute WHERE DataRunKey = @DataRunKey ORDER BY rowid",
                "@DataRunKey", dataRunKey);
        }

        public DataSet getAllFoldersFromDatabase()
        {
            // Every folder of the open database, in insertion order. IFNULL keeps path, name and
            // short name from coming back as DBNull.
            return GetDataSet("SELECT Attributes,Created,IsDeleted,FolderNodeNumber,ParentFolderNodeNumber,PartitionID,ReaderID,IFNULL(FolderPath,''),LastAccess,Modified,IFNULL(Name,''),IFNULL(ShortName,''),ContainItems FROM SysFolder ORDER BY rowid");
        }

        public bool Insert(object instance)
        {
            // Dispatches on the runtime type. Any type other than the four handled leaves the
            // command null, so ExecuteNonQuery throws NullReferenceException.
            bool bReturnValue = false;
            string SQLiteQuery = null;
            SQLiteCommand SQLiteCommandInstance = null;
            if (instance is PartitionInfo)
            {
                SQLiteCommandInstance = new SQLiteCommand(_sqliteConnectionInstance);
                // Each builder adds its parameters to the command it is given and returns the
                // matching INSERT text.
                SQLiteQuery = GetQueryForInsertPartitionInfoTable(instance as PartitionInfo, SQLiteCommandInstance);
                SQLiteCommandInstance.CommandText = SQLiteQuery;
            }
            else if (instance is SysFile)
            {
                SQLiteCommandInstance = new SQLiteCommand(_sqliteConnectionInstance);
                // A SysFile with data runs also inserts those rows here, before its own row is
                // executed below.
                SQLiteQuery = GetQueryForInsertSysFileTable(instance as SysFile, SQLiteCommandInstance);
                SQLiteCommandInstance.CommandText = SQLiteQuery;
            }
            else if (instance is SysFolder)
            {
                SQLiteCommandInstance = new SQLiteCommand(_sqliteConnectionInstance);
                SQLiteQuery = GetQueryForInsertSysFolderTable(instance as SysFolder, SQLiteCommandInstance);
                SQLiteCommandInstance.CommandText = SQLiteQuery;
            }
            else if (instance is DataRunAttribute)
            {
                SQLiteCommandInstance = new SQLiteCommand(_sqliteConnectionInstance);
                // A run inserted on its own gets a null DataRunKey, so the key lookup in
                // getDataRunAttributesFromDataBase never returns it.
                SQLiteQuery = GetQueryForInsertDataRunAttributeTable(instance as DataRunAttribute, SQLiteCommandInstance, null);
                SQLiteCommandInstance.CommandText = SQLiteQuery;
            }
            // True when a row was inserted.
            bReturnValue = SQLiteCommandInstance.ExecuteNonQuery() > 0;
            return bReturnValue;
        }
        #endregion SQLite Methods
        #region Class Private Methods
        private string GetDataBaseFileName()
        {
            return Path.Combine(Directory.GetCurrentDirectory(), _databaseFileName);
        }
        private string GetDatabaseConnectionString()
        {
            // Version=3 selects the SQLite 3 file format.
            return (@"Data Source="+ GetDataBaseFileName()+ ";Version=3;");
        }
        /// <summary>
        /// Shared by the SysFile lookups so that every result has the same column order; IFNULL
        /// turns null text into empty strings.
        /// </summary>
        private const string SelectSysFileQuery = "SELECT ActualSize,Attributes,Created,IsDeleted,FileNodeNumber,ParentFolderNodeNumber,PartitionID,ReaderID,IFNULL(FolderPath,'')," +
                                                  "IsDataResident,LastAccess,Modified,IFNULL(Name,''),DataRunAttributeStartIndex,IFNULL(ShortName,''),SizeOnDisk,ReaderStream,IFNULL(DataRunKey,'') FROM SysFile";
        /// <summary>
        /// Parameters arrive as name/value pairs. For example, six items bind three parameters; an
        /// odd trailing item is ignored because the loop needs index + 1 in range.
        /// </summary>
        private DataSet GetDataSet(string SQLiteQuery, params object[] parameters)
        {
            DataSet resOutput = new DataSet();
            SQLiteCommand SQLiteCommandInstance = new SQLiteCommand(SQLiteQuery, _sqliteConnectionInstance);
            for (int index = 0; index + 1 < parameters.Length; index += 2)
                SQLiteCommandInstance.Parameters.AddWithValue((string)parameters[index], parameters[index + 1]);
            // The adapter fills the rows into a single table of the new DataSet, which is empty
            // when nothing matches.
            new SQLiteDataAdapter(SQLiteCommandInstance).Fill(resOutput);
            return resOutput;
        }
        /// <summary>
        /// Runs only for a newly created file. It opens the connection itself, so it expects the
        /// connection to be closed when it is called.
        /// </summary>
        private bool CreateDatabaseSchema()
        {
            bool bReturnValue = false;
            string SQLiteQuery = null;

            SQLiteQuery = GetQueryForCreatePartitionInfoTable();
            string CreateSysFileTable = GetQueryForCreateSysFileTable();
            string CreateSysFolderTable = GetQueryForCreateSysFolderTable();
            string CreateDataRunAttributeTable = GetQueryForCreateDataRunAttributeTable();
            // Without a connection no table is created, and later commands on this file would
            // fail.
            if (_sqliteConnectionInstance != null)
            {
                _sqliteConnectionInstance.Open();
                SQLiteCommand SQLiteCommandInstance = new SQLiteCommand(SQLiteQuery, _sqliteConnectionInstance);
                SQLiteCommandInstance.ExecuteNonQuery();
                SQLiteCommandInstance = new SQLiteCommand(CreateSysFileTable, _sqliteConnectionInstance);
                SQLiteCommandInstance.ExecuteNonQuery();
                SQLiteCommandInstance = new SQLiteCommand(CreateSysFolderTable, _sqliteConnectionInstance);
                SQLiteCommandInstance.ExecuteNonQuery();
                SQLiteCommandInstance = new SQLiteCommand(CreateDataRunAttributeTable, _sqliteConnectionInstance);
                SQLiteCommandInstance.ExecuteNonQuery();
            }
            return bReturnValue;
        }
        private string GetQueryForCreatePartitionInfoTable()
        {
            // The BootSector column is never bound by the insert below, so it stays NULL.
            string SQLiteQuery = @"CREATE TABLE PartitionInfo" +
                                 @"(BootSector BLOB,BytesPerCluster BIGINT,BytesPerSectors BIGINT," +
                                 "DeviceID TEXT,DeviceMediaType TEXT,DeviceModel TEXT," +
                                 "DeviceSize BIGINT,FileSystemType INT,FreeSpace BIGINT," +
                                 "Offset BIGINT,OffsetInSectors BIGINT,PartitionID BIGINT,ReaderId TEXT," +
                                 "PartitionLabel TEXT,PartitionLabelWMI TEXT,PartitionLetter TEXT,SectorsPerCluster BIGINT," +
                                 "TotalSpace BIGINT" + @")";
            return SQLiteQuery;
        }
        private string GetQueryForInsertPartitionInfoTable(PartitionInfo partitionInfo, SQLiteCommand command)
        {
            // The names of the bound parameters follow the column names one-to-one.
            string SQLiteQuery = @"INSERT INTO PartitionInfo" +
                                 @"(BytesPerCluster,BytesPerSectors," +
                                 "DeviceID,DeviceMediaType,DeviceModel," +
                                 "DeviceSize,FileSystemType,FreeSpace," +
                                 "Offset,OffsetInSectors,PartitionID,ReaderId," +
                                 "PartitionLabel,PartitionLabelWMI,PartitionLetter,SectorsPerCluster," +
                                 "TotalSpace" + @")" +
                                 @"VALUES(" +
                                 "@BytesPerCluster,@BytesPerSectors," +
                                 "@DeviceID,@DeviceMediaType,@DeviceModel," +
                                 "@DeviceSize,@FileSystemType,@FreeSpace," +
                                 "@Offset,@OffsetInSectors,@PartitionID,@ReaderId," +
                                 "@PartitionLabel,@PartitionLabelWMI,@PartitionLetter,@SectorsPerCluster," +
                                 "@TotalSpace" + @")";
            command.Parameters.AddWithValue("@BytesPerCluster", partitionInfo.BytesPerCluster); //--BytesPerCluster
            command.Parameters.AddWithValue("@BytesPerSectors", partitionInfo.BytesPerSectors); //--BytesPerSectors
            command.Parameters.AddWithValue("@DeviceID", partitionInfo.DeviceID); //--DeviceID
            command.Parameters.AddWithValue("@DeviceMediaType", partitionInfo.DeviceMediaType); //--DeviceMediaType
            command.Parameters.AddWithValue("@DeviceModel", partitionInfo.DeviceModel); //--DeviceModel
            command.Parameters.AddWithValue("@DeviceSize", partitionInfo.DeviceSize); //--DeviceSize
            // The enum is stored as its integer value.
            command.Parameters.AddWithValue("@FileSystemType", (int)partitionInfo.FileSystemType); //--FileSystemType
            command.Parameters.AddWithValue("@FreeSpace", partitionInfo.FreeSpace); //--FreeSpace
            command.Parameters.AddWithValue("@Offset", partitionInfo.Offset); //--Offset
            command.Parameters.AddWithValue("@OffsetInSectors", partitionInfo.OffsetInSectors); //--OffsetInSectors
            // The partition's id-or-offset is what the file lookups later compare with the
            // PartitionID column.
            command.Parameters.AddWithValue("@PartitionID", partitionInfo.PartitionID.PartitionIdOrOffset); //--PartitionID
            command.Parameters.AddWithValue("@ReaderId", partitionInfo.PartitionID.ReaderId); //--ReaderId
            command.Parameters.AddWithValue("@PartitionLabel", partitionInfo.PartitionLabel); //--PartitionLabel
            command.Parameters.AddWithValue("@PartitionLabelWMI", partitionInfo.PartitionLabelWMI); //--PartitionLabelWMI
            command.Parameters.AddWithValue("@PartitionLetter", partitionInfo.PartitionLetter); //--PartitionLetter
            command.Parameters.AddWithValue("@SectorsPerCluster", partitionInfo.SectorsPerCluster); //--SectorsPerCluster
            command.Parameters.AddWithValue("@TotalSpace", partitionInfo.TotalSpace); // --TotalSpace
            return SQLiteQuery;
        }
        private string GetQueryForCreateSysFileTable()
        {
            string SQLiteQuery = @"CREATE TABLE SysFile" +
                                 "(ActualSize BIGINT,Attributes INT,Created DATETIME," +
                                 "IsDeleted BOOLEAN,FileNodeNumber BIGINT,ParentFolderNodeNumber " +
                                 "BIGINT,PartitionID BIGINT,ReaderID TEXT,FolderPath TEXT," +
                                 "IsDataResident BOOLEAN,LastAccess DATETIME,Modified DATETIME," +
                                 "Name TEXT,DataRunAttributeStartIndex BIGINT,ShortName TEXT,SizeOnDisk" +
                                 " BIGINT,ReaderStream BIGINT,DataRunKey TEXT" + @")";
            return SQLiteQuery;
        }
        private string GetQueryForInsertSysFileTable(SysFile currentFile, SQLiteCommand command)
        {
            // Any other type or null in VMReaderStream makes this null and skips the data run
            // rows.
            List<DataRunAttribute> dataRunAttributeInstances = currentFile.VMReaderStream as List<DataRunAttribute>;
            string dataRunKey = null;
            if (dataRunAttributeInstances != null && dataRunAttributeInstances.Count > 0)
            {
                // A new GUID for each file links its run rows to its SysFile row through
                // DataRunKey.
                dataRunKey = Guid.NewGuid().ToString();
                // Each run is chained to its neighbours by Index. For example, indexes 10, 20 and
                // 30 give (prev -1, next 20), (10, 30) and (20, -1). The caller's objects are
                // changed in place.
                long previousIndex = -1, nextIndex = -1;
                int dataRunAttributeInstancesCount = dataRunAttributeInstances.Count;
                for (int listItem = 0; listItem < dataRunAttributeInstancesCount; listItem++)
                {
                    if ((listItem - 1) >= 0)
                        previousIndex = dataRunAttributeInstances[listItem - 1].Index;
                    else
                        previousIndex = -1;
                    if ((listItem + 1) < dataRunAttributeInstancesCount)
                        nextIndex = dataRunAttributeInstances[listItem + 1].Index;
                    else
                        nextIndex = -1;
                    dataRunAttributeInstances[listItem].PreviousIndex = previousIndex;
                    dataRunAttributeInstances[listItem].NextIndex = nextIndex;
                    SQLiteCommand dataRunCommand = new SQLiteCommand(_sqliteConnectionInstance);
                    dataRunCommand.CommandText = GetQueryForInsertDataRunAttributeTable(dataRunAttributeInstances[listItem], dataRunCommand, dataRunKey);
                    // Each run is executed immediately, ahead of the file row, so these rows exist
                    // even if the later SysFile insert throws.
                    dataRunCommand.ExecuteNonQuery();
                }
            }
            {
                // DataRunAttributeStartIndex takes the first run's Index when there are runs, null
                // for an empty list, and otherwise the non-list value of VMReaderStream.
                string SQLiteQuery = @"INSERT INTO SysFile" +
                                     "(ActualSize,Attributes,Created," +
                                     "IsDeleted,FileNodeNumber,ParentFolderNodeNumber," +
                                     "PartitionID,ReaderID,FolderPath," +
                                     "IsDataResident,LastAccess,Modified," +
                                     "Name,DataRunAttributeStartIndex,ShortName,SizeOnDisk,ReaderStream,DataRunKey" +
                                     @")" +
                                     @"VALUES(" +
                                     "@ActualSize,@Attributes,@Created," +
                                     "@IsDeleted,@FileNodeNumber,@ParentFolderNodeNumber," +
                                     "@PartitionID,@ReaderID,@FolderPath," +
                                     "@IsDataResident,@LastAccess,@Modified," +
                                     "@Name,@DataRunAttributeStartIndex,@ShortName,@SizeOnDisk,@ReaderStream,@DataRunKey" +
                                     @")";
                command.Parameters.AddWithValue("@ActualSize", currentFile.ActualSize); //--ActualSize
                command.Parameters.AddWithValue("@Attributes", currentFile.Attributes); //--Attributes
                command.Parameters.AddWithValue("@Created", currentFile.Created); //--Created
                // Booleans are stored as 1 or 0.
                command.Parameters.AddWithValue("@IsDeleted", (currentFile.Deleted == true ? 1 : 0)); //--Deleted
                command.Parameters.AddWithValue("@FileNodeNumber", currentFile.FileID.FileNodeNumber); //--FileNodeNumber
                command.Parameters.AddWithValue("@ParentFolderNodeNumber", currentFile.FileID.ParentFolderID.FolderNodeNumber); //--FolderNodeNumber
                command.Parameters.AddWithValue("@PartitionID", currentFile.FileID.ParentFolderID.PartitionID.PartitionIdOrOffset); //--PartitionIdOrOffset
                command.Parameters.AddWithValue("@ReaderID", currentFile.FileID.ParentFolderID.PartitionID.ReaderId); //--ReaderId
                command.Parameters.AddWithValue("@FolderPath", currentFile.FolderPath); //--FolderPath
                command.Parameters.AddWithValue("@IsDataResident", (currentFile.IsDataResident == true ? 1 : 0)); //--IsDataResident
                command.Parameters.AddWithValue("@LastAccess", currentFile.LastAccess); //--LastAccess
                command.Parameters.AddWithValue("@Modified", currentFile.Modified); //--Modified
                command.Parameters.AddWithValue("@Name", currentFile.Name); //--Name
                // Without data runs it holds the offset of resident data, if any
                command.Parameters.AddWithValue("@DataRunAttributeStartIndex", dataRunKey != null ? dataRunAttributeInstances[0].Index : (dataRunAttributeInstances != null ? null : currentFile.VMReaderStream)); //--DataRunAttributeStartIndex
                command.Parameters.AddWithValue("@ShortName", currentFile.ShortName); //--ShortName
                command.Parameters.AddWithValue("@SizeOnDisk", currentFile.SizeOnDisk); //--SizeOnDisk
                command.Parameters.AddWithValue("@ReaderStream", currentFile.ReaderStream); //--ReaderStream
                command.Parameters.AddWithValue("@DataRunKey", dataRunKey); //--DataRunKey
                return SQLiteQuery;
            }
        }
        private string GetQueryForCreateSysFolderTable()
        {
            string SQLiteQuery = @"CREATE TABLE SysFolder" +
                                 @"(Attributes INT,Created DATETIME,IsDeleted BOOLEAN,FolderNodeNumber " +
                                 "BIGINT,ParentFolderNodeNumber BIGINT,PartitionID BIGINT,ReaderID TEXT," +
                                 "FolderPath TEXT,LastAccess DATETIME,Modified DATETIME,Name TEXT," +
                                 "ShortName TEXT,ContainItems BOOLEAN DEFAULT 0" + @")";
            return SQLiteQuery;
        }
        private string GetQueryForInsertSysFolderTable(SysFolder currentFolder, SQLiteCommand command)
        {
            // ContainItems is not inserted, so it takes its default of 0 until
            // InsertIntoFolderItem flags the folder.
            string SQLiteQuery = @"INSERT INTO SysFolder" +
                                 @"(Attributes,Created,IsDeleted,FolderNodeNumber,ParentFolderNodeNumber,PartitionID," +
                                 "ReaderID,FolderPath,LastAccess,Modified,Name,ShortName" + @")" +
                                 @"VALUES(" +
                                 "@Attributes,@Created,@IsDeleted,@FolderNodeNumber,@ParentFolderNodeNumber,@PartitionID," +
                                 "@ReaderID,@FolderPath,@LastAccess,@Modified,@Name,@ShortName" +
                                 @")";
            command.Parameters.AddWithValue("@Attributes", currentFolder.Attributes); //--Attributes
            command.Parameters.AddWithValue("@Created", currentFolder.Created); //--Created
            command.Parameters.AddWithValue("@IsDeleted", (currentFolder.Deleted == true ? 1 : 0)); //--Deleted
            command.Parameters.AddWithValue("@FolderNodeNumber", currentFolder.FolderID.FolderNodeNumber); //--FolderNodeNumber
            // The parent id is bound as its string form, so the stored value is whatever
            // ParentFolderID's ToString produces.
            command.Parameters.AddWithValue("@ParentFolderNodeNumber", Convert.ToString(currentFolder.ParentFolderID)); //--ParentFolderNodeNumber
            command.Parameters.AddWithValue("@PartitionID", currentFolder.FolderID.PartitionID.PartitionIdOrOffset); //--PartitionIdOrOffset
            command.Parameters.AddWithValue("@ReaderID", currentFolder.FolderID.PartitionID.ReaderId); //--ReaderId
            command.Parameters.AddWithValue("@FolderPath", currentFolder.FolderPath); //--FolderPath
            command.Parameters.AddWithValue("@LastAccess", currentFolder.LastAccess); //--LastAccess
            command.Parameters.AddWithValue("@Modified", currentFolder.Modified); //--Modified
            command.Parameters.AddWithValue("@Name", currentFolder.Name); //--Name
            command.Parameters.AddWithValue("@ShortName", currentFolder.ShortName); //--ShortName
            return SQLiteQuery;
        }
        private string GetQueryForCreateDataRunAttributeTable()
        {
            // DataRunKey is the GUID text shared with the owning SysFile row; PreviousIndex and
            // NextIndex hold neighbouring Index values, or -1 at either end.
            string SQLiteQuery = @"CREATE TABLE DataRunAttribute" +
                                 @"(StartIndex BIGINT,LogicalVCNOffsetInCluster BIGINT,VCNOffset " +
                                 "BIGINT,LogicalClusterLength BIGINT,ClusterLength BIGINT,PreviousIndex " +
                                 "BIGINT,NextIndex BIGINT,OffsetRealtiveToPreviousOperation INT,DataRunKey TEXT" + @")";
            return SQLiteQuery;
        }
        private string GetQueryForInsertDataRunAttributeTable(DataRunAttribute dataRunAttribute, SQLiteCommand command, string dataRunKey)
        {
            string SQLiteQuery = @"INSERT INTO DataRunAttribute" +
                                 @"(StartIndex,LogicalVCNOffsetInCluster,VCNOffset,LogicalClusterLength," +
                                 "ClusterLength,PreviousIndex,NextIndex,OffsetRealtiveToPreviousOperation,DataRunKey" + @")" +
                                 @"VALUES(" +
                                 "@StartIndex,@LogicalVCNOffsetInCluster,@VCNOffset,@LogicalClusterLength," +
                                 "@ClusterLength,@PreviousIndex,@NextIndex,@OffsetRealtiveToPreviousOperation,@DataRunKey" +
                                 @")";
            // The run's Index goes into StartIndex; it is the value chained through PreviousIndex
            // and NextIndex.
            command.Parameters.AddWithValue("@StartIndex", dataRunAttribute.Index); //--StartIndex
            command.Parameters.AddWithValue("@LogicalVCNOffsetInCluster", dataRunAttribute.LogicalVCNOffsetInCluster); //--LogicalVCNOffsetInCluster
            command.Parameters.AddWithValue("@VCNOffset", dataRunAttribute.VCNOffset); //--VCNOffset
            command.Parameters.AddWithValue("@LogicalClusterLength", dataRunAttribute.LogicalClusterLength); //--LogicalClusterLength
            command.Parameters.AddWithValue("@ClusterLength", dataRunAttribute.ClusterLength); //--ClusterLength
            command.Parameters.AddWithValue("@PreviousIndex", dataRunAttribute.PreviousIndex); //--PreviousIndex
            command.Parameters.AddWithValue("@NextIndex", dataRunAttribute.NextIndex); //--NextIndex
            // The enum is stored as its integer value.
            command.Parameters.AddWithValue("@OffsetRealtiveToPreviousOperation", (int)dataRunAttribute.OffsetRealtiveToPreviousOperation); //--OffsetRealtiveToPreviousOperation
            // Null when the run is inserted on its own through Insert(object).
            command.Parameters.AddWithValue("@DataRunKey", dataRunKey); //--DataRunKey
            return SQLiteQuery;
        }
        #endregion Class Private Methods
    }
}
