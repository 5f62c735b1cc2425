/*
 * Lets a caller browse media servers through two levels: a root list of servers, then the folders
 * of one chosen server. TA_UpnpBrowser records each server passed to AddServer in a hashtable and
 * in a root SQL_db table. SelectFolder picks a server by name and subscribes to its events; after
 * that, navigation is passed to that MediaServer, and its events are raised again as dataChanged
 * and Completed. GetContent and GetDB answer from the root table while BrowseRoot is true, and
 * from the selected server's db otherwise. SQL_db keeps one table in a shared SQLite file, mirrors
 * its rows in MediaList, and holds its mutex for every statement it runs.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Linn;
using Linn.Topology;
using Mono.Data.Sqlite;

namespace TELLAVEL
{
    /// <summary>
    /// Tracks which level is being browsed and routes content requests either to the root server
    /// table or to the selected server's own database.
    /// </summary>
    public class TA_UpnpBrowser
    {
        /// <summary>
        /// Maps each server name to its MediaServer wrapper. The key is the same name that
        /// SelectFolder expects at the root level.
        /// </summary>
        private Hashtable ServerList;
        /// <summary>
        /// Root-level table with one row per discovered server. GetContent and GetDB return its
        /// MediaList while BrowseRoot is true.
        /// </summary>
        private SQL_db ServerTable;
        /// <summary>
        /// Server whose folders are browsed when BrowseRoot is false. Its DataRead,
        /// ServerLoadCompleted and log events are wired to this browser only while it is selected.
        /// </summary>
        public MediaServer SelectedServer;
        /// <summary>
        /// True while the list of servers is shown. It becomes false when a server is selected, and
        /// BrowseBack sets it from the server's reply.
        /// </summary>
        public bool BrowseRoot = true;
        /// <summary>
        /// Counts the servers added, so each new MediaServer gets a distinct "server" + index
        /// suffix, such as server0 and then server1.
        /// </summary>
        private int index;

        public event TA_UpnpBrowserDataChanged dataChanged;
        public event Completed Completed;
        public TA_UpnpBrowser()
        {
            ServerList = new Hashtable();
            ServerTable = new SQL_db("ServerList");
            // The hashtable is still empty, and a Hashtable indexer returns null for a missing
            // key, so SelectedServer starts as null.
            SelectedServer = (MediaServer)ServerList[""];
        }


        #region Callbacks
        /// <summary>
        /// Registers a newly reported server once per name. It raises both events even when the
        /// name is already known, so the UI refreshes either way. Any exception is logged rather
        /// than thrown to the caller.
        /// </summary>
        public void AddServer(ModelMediaServer server)
        {
            try
            {
                if (ServerList!=null)
                if (!ServerList.Contains(server.Name))
                {
                    // The Contains check above comes first because Hashtable.Add throws on a
                    // duplicate key. The counter advances only for servers that are actually
                    // added.
                    ServerList.Add(server.Name, new MediaServer(server, "server" + index.ToString()));
                    ServerTable.InsertItem(new mediaItem(server.Name, null, null, true, 0));
                    index++;
                }
                // A handler is invoked only when one is attached, because raising an event with no
                // subscribers would throw.
                if (dataChanged!=null)
                    dataChanged();
                if (Completed!=null)
                    Completed();
            }
            catch(Exception ex)
            {
                WriteInLogFile("UPnPBrowser", ex.ToString());
            }
        }

        /// <summary>
        /// Resets the browser to an empty root: it drops the selection, forgets all servers and
        /// re-creates the root table empty. Servers must then be reported through AddServer again
        /// before they can be selected.
        /// </summary>
        public void EnterBackground()
        {
            BrowseRoot = true;
            SelectedServer = null;
            // The hashtable and the root table are cleared together, so the names in the table
            // keep matching the keys that SelectFolder can look up.
            ServerList.Clear();
            ServerTable.DeleteTable();
            WriteInLogFile("UPnPBrowser", "EnterBackground");
        }

#endregion

        /// <summary>
        /// At the root, Key is a server name and selects that server; any unknown name is ignored.
        /// Below the root, Key is passed to the selected server to open a folder. Exceptions are
        /// logged together with the key and are not rethrown.
        /// </summary>
        public void SelectFolder(string Key)
        {
            try
            {
                if (BrowseRoot)
                {
                    WriteInLogFile("UPnPBrowser SelectFolder  ", Key);
                    if (ServerList.Contains(Key))
                    {
                        // Handlers are removed from the previous server before subscribing to the
                        // new one, so an unselected server cannot keep raising refreshes here.
                        // Removing a newly built delegate works because delegates for the same
                        // target and method compare equal.
                        if (SelectedServer != null)
                        {
                            SelectedServer.DataRead -= new MediaServerDataChanged(MediaServerHandler);
                            SelectedServer.ServerLoadCompleted -= new ServerLoadCompleted(HandleServerLoadCompleted);
                            SelectedServer.MediaServerWriteInLogFile -= new MediaServerWriteInLogFile(HandleServerWriteInLog);
                        }

                        // The cast is safe because AddServer stores only MediaServer values under
                        // each name.
                        SelectedServer = (MediaServer)ServerList[Key];
                        SelectedServer.DataRead += new MediaServerDataChanged(MediaServerHandler);
                        SelectedServer.ServerLoadCompleted += new ServerLoadCompleted(HandleServerLoadCompleted);
                        SelectedServer.MediaServerWriteInLogFile += new MediaServerWriteInLogFile(HandleServerWriteInLog);

                        // From here on, GetContent, GetDB and later SelectFolder calls all go to
                        // the selected server.
                        BrowseRoot = false;

                        if (dataChanged != null)
                            dataChanged();
                        if (Completed != null)
                            Completed();
                    }
                }
                else
                {
                    // No event is raised on this path. The refresh relies on the handlers
                    // subscribed to SelectedServer when it was chosen.
                    WriteInLogFile("UPnPBrowser SelectFolder_  ", Key);
                    SelectedServer.SelectFolder(Key);
                }
            }
            catch(Exception ex)
            {
                WriteInLogFile("UPnPBrowser SelectFolder__  ", Key + "  /  " + ex.ToString());
            }
        }

        #region Handler

        void HandleServerWriteInLog(string routine, string message)
        {
            WriteInLogFile(routine, message);
        }

        /// <summary>
        /// Passes the selected server's completion on as this browser's Completed event, so callers
        /// subscribe only here.
        /// </summary>
        void HandleServerLoadCompleted()
        {
            WriteInLogFile("UPnPBrowser SelectFolder_", "HandleServerLoadCompleted");
            if(Completed != null)
                Completed();

        }

        /// <summary>
        /// Passes a data change in the selected server on as dataChanged.
        /// </summary>
        void MediaServerHandler()
        {
            if (dataChanged != null)
                dataChanged();
        }
        #endregion

        /// <summary>
        /// Steps up one level. SelectedServer.BrowseBack reports whether the browser is now back at
        /// the server list. With no selected server, BrowseRoot keeps its current value.
        /// </summary>
        public void BrowseBack()
        {
            if (SelectedServer != null)
                BrowseRoot = SelectedServer.BrowseBack();
            // Events are raised here only on returning to the root. Below the root, the server's
            // own DataRead and ServerLoadCompleted events drive the refresh through the
            // handlers.
            if (BrowseRoot)
            {
                if (dataChanged != null)
                    dataChanged();
                if (Completed != null)
                    Completed();
            }
        }

        /// <summary>
        /// Forces a refresh by raising both events without changing any state.
        /// </summary>
        public void UpdateUpnp()
        {
            if (dataChanged != null)
                dataChanged();
            if (Completed != null)
                Completed();
        }

        /// <summary>
        /// Returns the selected server's GetID result, or an empty string while no server is
        /// selected.
        /// </summary>
        public string GetID()
        {
            if (SelectedServer != null)
                return SelectedServer.GetID();
            return "";
        }

        /// <summary>
        /// Returns the live list object, not a copy, of either the root table or the selected
        /// server's db. Inserts into that SQL_db add to the same list while holding a lock on it.
        /// </summary>
        public List<dbItem> GetContent
        {
            get
            {
                if (BrowseRoot)
                {
                    WriteInLogFile("UPnPBrowser GetContent  ", ServerTable.MediaList.Count.ToString());
                    return ServerTable.MediaList;
                }
                else
                {
                    WriteInLogFile("UPnPBrowser GetContent  ", SelectedServer.db.MediaList.Count.ToString());
                    return SelectedServer.db.MediaList;
                }
            }
        }

        /// <summary>
        /// Chooses the list exactly as GetContent does, with the same logging.
        /// </summary>
        public List<dbItem> GetSearchContent
        {
            get
            {
                if (BrowseRoot)
                {
                    WriteInLogFile("UPnPBrowser GetContent  ", ServerTable.MediaList.Count.ToString());
                    return ServerTable.MediaList;
                }
                else
                {
                    WriteInLogFile("UPnPBrowser GetContent  ", SelectedServer.db.MediaList.Count.ToString());
                    return SelectedServer.db.MediaList;
                }
            }
        }

        /// <summary>
        /// Returns the SQL_db that backs the current level, so a caller can run lookups such as
        /// GetMediaItem against it.
        /// </summary>
        public SQL_db GetDB()
        {
            if (BrowseRoot)
                return ServerTable;
            else
            {
                return SelectedServer.db;
            }
        }


        #region Log

        /// <summary>
        /// Writes to the user log only when the app's log-file setting is on. The routine tag and
        /// the message are joined with no separator.
        /// </summary>
        void WriteInLogFile(string routine, string message)
        {
            if (GarneTia.MainActivity.SettingsLogFile)
                UserLog.WriteLine(routine + message);
        }
        #endregion
    }


    /// <summary>
    /// Stores one level of browse results as rows in a named SQLite table, and keeps an in-memory
    /// MediaList whose dbItem numbers follow the row counter.
    /// </summary>
    public class SQL_db
    {
        /// <summary>
        /// Guards the one shared connection and command. Every method that runs SQL takes this lock
        /// before changing cmd.CommandText or cmd.Parameters.
        /// </summary>
        public System.Object mutex = new System.Object();
        public string name;
        /// <summary>
        /// Row number for the next insert. It is reset to 0 when the table or list is emptied.
        /// Contains and GetMediaItem(string) only consider rows below it.
        /// </summary>
        public int index;
        /// <summary>
        /// Items for the current folder in insert or read order. Inserts also lock on the list
        /// itself, so readers that lock it see whole additions.
        /// </summary>
        public List<dbItem> MediaList;
        /// <summary>
        /// ParentID of the folder last inserted into or loaded. Contains and both GetMediaItem
        /// overloads restrict their queries to this folder.
        /// </summary>
        private string SelectedParent;

        public SqliteConnection connection;
        /// <summary>
        /// A single command object is reused by every statement. Parameters are added to its
        /// collection before each statement runs.
        /// </summary>
        public SqliteCommand cmd;

        /// <summary>
        /// Building an instance drops any existing table with the same name, so each SQL_db starts
        /// with an empty table.
        /// </summary>
        public SQL_db(string tableName)
        {
            name = tableName;
            MediaList = new List<dbItem>();
            // MakeTable also opens the connection that every later method relies on.
            MakeTable();
        }

        /// <summary>
        /// Closes the connection when the object is finalized, if one was created.
        /// </summary>
        ~SQL_db()
        {
            if (connection!=null)
            connection.Close();
            cmd = null;
            connection = null;
        }

        public string GetDBPath()
        {
            // All SQL_db instances share one database file in the user's Documents folder and are
            // told apart only by table name.
            string documentsPath = Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments); // Documents folder
            return Path.Combine(documentsPath, "Media_db.sqlite");
        }

        public SqliteConnection CreateConnection()
        {
            var dbPath = GetDBPath();
            // Opens the shared file with a DefaultTimeout of 500.
            return new SqliteConnection("Data Source=" + dbPath)
            {
                DefaultTimeout = 500
            };
        }

        /// <summary>
        /// Opens a fresh connection, then drops and re-creates this instance's table. Everything
        /// runs under the mutex so that no other statement uses cmd halfway through.
        /// </summary>
        public void MakeTable()
        {
            lock (mutex)
            {
                connection = CreateConnection();
                cmd = connection.CreateCommand();
                // The file is created before Open when it is missing, so the first run has a
                // database to connect to.
                if (!File.Exists(GetDBPath()))
                    SqliteConnection.CreateFile(GetDBPath());

                connection.Open();

                // The drop fails when the table does not exist yet, for example on the first run.
                // That error is only logged, so the create below still runs.
                string stm = "DROP TABLE " + name;
                cmd.CommandText = stm;
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    UserLog.WriteLine("Make Table 1 :  " + ex);
                }

                // The columns match what the insert methods write and the readers expect. Duration
                // stays NULL for rows added by InsertItem.
                stm = "CREATE TABLE " + name + "(row INTEGER , ID TEXT, ParentID TEXT, Album TEXT, AlbumArtURL TEXT, ContentURI TEXT, folder BOOL, music BOOL, Interpret TEXT, Name TEXT, Mime BYTE, Duration TEXT)";
                cmd.CommandText = stm;

                // Unlike the drop, a failure here is not caught, so it reaches the constructor's
                // caller.
                cmd.ExecuteNonQuery();
            }
            
        }

        /// <summary>
        /// DeleteTable performs the same drop and create as MakeTable, but reuses the connection
        /// that is already open. It also empties MediaList and resets index so memory matches the
        /// empty table.
        /// </summary>
        public void DeleteTable()
        {
            lock (mutex)
            {
                string stm = "DROP TABLE " + name;
                cmd.CommandText = stm;
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    UserLog.WriteLine("Delete Table :  " + ex);
                }

                stm = "CREATE TABLE " + name + "(row INTEGER , ID TEXT, ParentID TEXT, Album TEXT, AlbumArtURL TEXT, ContentURI TEXT, folder BOOL, music BOOL, Interpret TEXT, Name TEXT, Mime BYTE, Duration TEXT)";
                cmd.CommandText = stm;

                cmd.ExecuteNonQuery();
                // Clearing the list and resetting the counter here keeps later row numbers
                // starting at 0, matching the new empty table.
                MediaList.Clear();
                index = 0;
            }
        }

        /// <summary>
        /// Removes the table rows whose ParentID equals ID, which are the cached children of that
        /// folder. MediaList and index are left unchanged here; Clear handles those.
        /// </summary>
        public void Delete(string ID)
        {
            lock (mutex)
            {
                string cmdText = "Delete From " + name + "  Where ParentID=@ParentID";
                SqliteParameter parameterParent = new SqliteParameter("@ParentID", ID);
                cmd.Parameters.Add(parameterParent);
                cmd.CommandText = cmdText;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Appends one item as row number index, stores null strings as empty strings, then adds
        /// the matching dbItem to MediaList. It does not catch exceptions, so a failed insert
        /// throws to the caller before the list or counter changes.
        /// </summary>
        public void InsertItem(mediaItem item)
        {
            lock (mutex)
            {
                string cmdText = "Insert Into " + name + " (row,ID,ParentID , AlbumArtURL, ContentURI,Album,Interpret,folder,music,Name, Mime) Values (@row,@ID,@ParentID, @AlbumArtURL, @ContentURI,@Album,@Interpret,@folder,@music,@Name, @Mime)";
                // Row numbering example: with index at 3, the row is stored with row 3, the dbItem
                // is created with 3, and index then becomes 4.
                SqliteParameter parameterIndex = new SqliteParameter("@row", index);
                SqliteParameter parameterID = new SqliteParameter("@ID", item.ID != null ? item.ID : "");
                SqliteParameter parameterParent = new SqliteParameter("@ParentID", item.ParentID != null ? item.ParentID : "");
                SqliteParameter parameterPicURL = new SqliteParameter("@AlbumArtURL", item.AlbumArtURL != null ? item.AlbumArtURL : "");
                SqliteParameter parameterContentURI = new SqliteParameter("@ContentURI", item.ContentURI != null ? item.ContentURI : "");
                SqliteParameter parameteralbum = new SqliteParameter("@Album", item.Album != null ? item.Album : "");
                SqliteParameter parameterInterpret = new SqliteParameter("@Interpret", item.Interpret != null ? item.Interpret : "");
                SqliteParameter parameterFolder = new SqliteParameter("@folder", item.folder);
                SqliteParameter parameterMusik = new SqliteParameter("@music", item.music);
                SqliteParameter parameterName = new SqliteParameter("@Name", item.Name != null ? item.Name : "");
                SqliteParameter parameterMIME = new SqliteParameter("@Mime", item.MIME);

                cmd.Parameters.Add(parameterIndex);
                cmd.Parameters.Add(parameterID);
                cmd.Parameters.Add(parameterParent);
                cmd.Parameters.Add(parameterPicURL);
                cmd.Parameters.Add(parameterContentURI);
                cmd.Parameters.Add(parameteralbum);
                cmd.Parameters.Add(parameterInterpret);
                cmd.Parameters.Add(parameterFolder);
                cmd.Parameters.Add(parameterMusik);
                cmd.Parameters.Add(parameterName);
                cmd.Parameters.Add(parameterMIME);

                cmd.CommandText = cmdText;
                cmd.ExecuteNonQuery();

                // Reuses the same command to read last_insert_rowid on this connection, while the
                // mutex is still held.
                cmdText = "select last_insert_rowid()";
                cmd.CommandText = cmdText;
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    reader.Read();
                }
                // The byte MIME value is widened to the int that dbItem takes.
                int mime = Convert.ToInt32(item.MIME);
                string test = " Test";
                lock (MediaList)
                {
                    MediaList.Add(new dbItem(index, item.Name, item.Interpret, item.AlbumArtURL, item.music, item.folder, item.Album, mime, test));
                }
                index++;
                // Records the folder just written, so that later Contains and GetMediaItem calls
                // search in it.
                SelectedParent = item.ParentID;
            }
        }

        /// <summary>
        /// Works like InsertItem but also stores Duration and passes it to the dbItem. Any
        /// exception is logged and swallowed rather than thrown.
        /// </summary>
        public void InsertAItems(mediaItem item)
        {
            try
            {
                lock (mutex)
                {
                    string cmdText = "Insert Into " + name + " (row,ID,ParentID , AlbumArtURL, ContentURI,Album,Interpret,folder,music,Name, Mime, Duration) Values (@row,@ID,@ParentID, @AlbumArtURL, @ContentURI,@Album,@Interpret,@folder,@music,@Name, @Mime, @Duration)";
                    SqliteParameter parameterIndex = new SqliteParameter("@row", index);
                    SqliteParameter parameterID = new SqliteParameter("@ID", item.ID != null ? item.ID : "");
                    SqliteParameter parameterParent = new SqliteParameter("@ParentID", item.ParentID != null ? item.ParentID : "");
                    SqliteParameter parameterPicURL = new SqliteParameter("@AlbumArtURL", item.AlbumArtURL != null ? item.AlbumArtURL : "");
                    SqliteParameter parameterContentURI = new SqliteParameter("@ContentURI", item.ContentURI != null ? item.ContentURI : "");
                    SqliteParameter parameteralbum = new SqliteParameter("@Album", item.Album != null ? item.Album : "");
                    SqliteParameter parameterInterpret = new SqliteParameter("@Interpret", item.Interpret != null ? item.Interpret : "");
                    SqliteParameter parameterFolder = new SqliteParameter("@folder", item.folder);
                    SqliteParameter parameterMusik = new SqliteParameter("@music", item.music);
                    SqliteParameter parameterName = new SqliteParameter("@Name", item.Name != null ? item.Name : "");
                    SqliteParameter parameterMIME = new SqliteParameter("@Mime", item.MIME);
                    SqliteParameter parameterDuration = new SqliteParameter("@Duration", item.Duration != null ? item.Duration : "");

                    cmd.Parameters.Add(parameterIndex);
                    cmd.Parameters.Add(parameterID);
                    cmd.Parameters.Add(parameterParent);
                    cmd.Parameters.Add(parameterPicURL);
                    cmd.Parameters.Add(parameterContentURI);
                    cmd.Parameters.Add(parameteralbum);
                    cmd.Parameters.Add(parameterInterpret);
                    cmd.Parameters.Add(parameterFolder);
                    cmd.Parameters.Add(parameterMusik);
                    cmd.Parameters.Add(parameterName);
                    cmd.Parameters.Add(parameterMIME);
                    cmd.Parameters.Add(parameterDuration);

                    cmd.CommandText = cmdText;
                    // If this insert throws, the list add and the index increment below are
                    // skipped, so MediaList and the counter stay in step with the rows that were
                    // written.
                    cmd.ExecuteNonQuery();
                    lock (MediaList)
                    {
                        int mime = Convert.ToInt32(item.MIME);
                        MediaList.Add(new dbItem(index, item.Name, item.Interpret, item.AlbumArtURL, item.music, item.folder, item.Album, mime, item.Duration));
                        SelectedParent = item.ParentID;
                    }
                    index++;
                }
            }
            catch(Exception ex)
            {
                WriteInLogFile("InsertAItems : ", ex.ToString());
            }
        }

        /// <summary>
        /// Inserts a batch while holding the mutex for the whole loop, so no other insert can take
        /// row numbers in between. For example, with index at 5, three items get rows 5, 6 and 7,
        /// and index ends at 8. An exception stops the loop and leaves the earlier items both in
        /// the table and in the list.
        /// </summary>
        public void InsertItems(List<mediaItem> Items)
        {
            lock (mutex)
            {
                foreach (mediaItem item in Items)
                {
                    string cmdText = "Insert Into " + name + " (row,ID,ParentID , AlbumArtURL, ContentURI,Album,Interpret,folder,music,Name, Mime, Duration) Values (@row,@ID,@ParentID, @AlbumArtURL, @ContentURI,@Album,@Interpret,@folder,@music,@Name, @Mime, @Duration)";
                    SqliteParameter parameterIndex = new SqliteParameter("@row", index);
                    SqliteParameter parameterID = new SqliteParameter("@ID", item.ID != null ? item.ID : "");
                    SqliteParameter parameterParent = new SqliteParameter("@ParentID", item.ParentID != null ? item.ParentID : "");
                    SqliteParameter parameterPicURL = new SqliteParameter("@AlbumArtURL", item.AlbumArtURL != null ? item.AlbumArtURL : "");
                    SqliteParameter parameterContentURI = new SqliteParameter("@ContentURI", item.ContentURI != null ? item.ContentURI : "");
                    SqliteParameter parameteralbum = new SqliteParameter("@Album", item.Album != null ? item.Album : "");
                    SqliteParameter parameterInterpret = new SqliteParameter("@Interpret", item.Interpret != null ? item.Interpret : "");
                    SqliteParameter parameterFolder = new SqliteParameter("@folder", item.folder);
                    SqliteParameter parameterMusik = new SqliteParameter("@music", item.music);
                    SqliteParameter parameterName = new SqliteParameter("@Name", item.Name != null ? item.Name : "");
                    SqliteParameter parameterMIME = new SqliteParameter("@Mime", item.MIME);
                    SqliteParameter parameterDuration = new SqliteParameter("@Duration", item.Duration != null ? item.Duration : "");

                    cmd.Parameters.Add(parameterIndex);
                    cmd.Parameters.Add(parameterID);
                    cmd.Parameters.Add(parameterParent);
                    cmd.Parameters.Add(parameterPicURL);
                    cmd.Parameters.Add(parameterContentURI);
                    cmd.Parameters.Add(parameteralbum);
                    cmd.Parameters.Add(parameterInterpret);
                    cmd.Parameters.Add(parameterFolder);
                    cmd.Parameters.Add(parameterMusik);
                    cmd.Parameters.Add(parameterName);
                    cmd.Parameters.Add(parameterMIME);
                    cmd.Parameters.Add(parameterDuration);

                    cmd.CommandText = cmdText;
                    cmd.ExecuteNonQuery();
                    lock (MediaList)
                    {
                        int mime = Convert.ToInt32(item.MIME);
                        MediaList.Add(new dbItem(index, item.Name, item.Interpret, item.AlbumArtURL, item.music, item.folder, item.Album, mime, item.Duration));
                        SelectedParent = item.ParentID;
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// Case-insensitive substring match on Name, Interpret or album; a null field is skipped.
        /// An empty str matches any item with at least one non-null field. A null str throws when
        /// it is lowercased.
        /// </summary>
        public bool Search(string str, dbItem item)
        {
            if (item.Name != null && item.Name.ToLower().Contains(str.ToLower()))
                return true;
            if (item.Interpret != null && item.Interpret.ToLower().Contains(str.ToLower()))
                return true;
            if (item.album != null && item.album.ToLower().Contains(str.ToLower()))
                return true;
            return false;
        }
        /// <summary>
        /// Empties the cache of folder ID: it deletes those rows, drops each item's Image
        /// reference, then clears the list and restarts numbering at 0.
        /// </summary>
        public void Clear(string ID)
        {
            Delete(ID);
            // Images are released before the list is cleared, while the items can still be reached
            // through it.
            foreach (dbItem item in MediaList)
                item.Image = null;


            MediaList.Clear();
            index = 0;
        }

        /// <summary>
        /// Rebuilds MediaList from the rows cached for folder ID and renumbers them from 0 in read
        /// order.
        /// </summary>
        public void GetExistsMediaList(string ID)
        {
            // Runs under the mutex, so no insert can add to the list between the clear and the
            // reload.
            lock (mutex)
            {
                MediaList.Clear();
                index = 0;

                // Only rows whose ParentID is ID are loaded. The stored row column is not read,
                // and the position in read order becomes the item's number.
                string cmdText = "Select * From " + name + " Where ParentID=@ParentID";
                SqliteParameter parameterParent = new SqliteParameter("@ParentID", ID);
                cmd.Parameters.Add(parameterParent);
                cmd.CommandText = cmdText;
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    int folderIndex = reader.GetOrdinal("folder");
                    int musicIndex = reader.GetOrdinal("music");
                    int picIndex = reader.GetOrdinal("AlbumArtURL");
                    int nameIndex = reader.GetOrdinal("Name");
                    int interpretIndex = reader.GetOrdinal("Interpret");
                    int durationIndex = reader.GetOrdinal("Duration");
                    int albumIndex = reader.GetOrdinal("Album");
                    int mimeIndex = reader.GetOrdinal("Mime");

                    while (reader.Read())
                    {
                        bool folder = reader.IsDBNull(folderIndex) ? false : reader.GetBoolean(folderIndex);
                        bool music = reader.IsDBNull(musicIndex) ? false : reader.GetBoolean(musicIndex);
                        string name = reader.IsDBNull(nameIndex) ? "" : reader.GetString(nameIndex);
                        string interpret = reader.IsDBNull(interpretIndex) ? "" : reader.GetString(interpretIndex);
                        string picURL = reader.IsDBNull(picIndex) ? "" : reader.GetString(picIndex);
                        string Duration = reader.IsDBNull(durationIndex) ? "" : reader.GetString(durationIndex);
                        string album = reader.IsDBNull(albumIndex) ? "" : reader.GetString(albumIndex);
                        // Mime is stored as a byte. A NULL becomes 0 in the same way that other
                        // NULL columns become empty strings or false.
                        int mime = reader.IsDBNull(mimeIndex) ? 0 : reader.GetByte(mimeIndex);

                        MediaList.Add(new dbItem(index, name, interpret, picURL, music, folder, album, mime, Duration));
                        index++;
                    }
                    // Setting the parent after loading scopes later lookups to this folder even
                    // when it had no rows.
                    SelectedParent = ID;
                }
            }
        }

        /// <summary>
        /// Reports whether the current folder has a row named key with a row number below index.
        /// For example, with index at 4, only rows 0 to 3 are counted. Any positive count returns
        /// true.
        /// </summary>
        public bool Contains(string key)
        {
            lock (mutex)
            {
                string cmdText = "Select COUNT (*) From " + name + " Where Name=@Name AND row<@row AND ParentID=@ParentID";
                SqliteParameter paramName = new SqliteParameter("@Name", key);
                SqliteParameter paramRow = new SqliteParameter("@row", index);
                SqliteParameter parameterParent = new SqliteParameter("@ParentID", SelectedParent);
                cmd.Parameters.Add(parameterParent);
                cmd.Parameters.Add(paramName);
                cmd.Parameters.Add(paramRow);
                cmd.CommandText = cmdText;
                if (Convert.ToInt32(cmd.ExecuteScalar()) > 0)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Loads the row named key from the current folder, with the same row-below-index filter as
        /// Contains. NULL columns become empty strings, false or 0.
        /// </summary>
        public mediaItem GetMediaItem(string key)
        {
            lock (mutex)
            {
                mediaItem item = new mediaItem();

                string cmdText = "Select row,ID, ParentID, AlbumArtURL, ContentURI,Album,Interpret, Duration, folder,music,Name,Mime From " + name + " Where row<@row AND Name=@Name AND ParentID=@ParentID";
                SqliteParameter paramRow = new SqliteParameter("@row", index);
                SqliteParameter paramName = new SqliteParameter("@Name", key);
                SqliteParameter parameterParent = new SqliteParameter("@ParentID", SelectedParent);
                cmd.Parameters.Add(parameterParent);
                cmd.Parameters.Add(paramRow);
                cmd.Parameters.Add(paramName);
                cmd.CommandText = cmdText;

                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    int idIndex = reader.GetOrdinal("ID");
                    int albumIndex = reader.GetOrdinal("Album");
                    int picIndex = reader.GetOrdinal("AlbumArtURL");
                    int contentIndex = reader.GetOrdinal("ContentURI");
                    int folderIndex = reader.GetOrdinal("folder");
                    int musicIndex = reader.GetOrdinal("music");
                    int interpretIndex = reader.GetOrdinal("Interpret");
                    int nameIndex = reader.GetOrdinal("Name");
                    int parentIndex = reader.GetOrdinal("ParentID");
                    int mimeIndex = reader.GetOrdinal("Mime");
                    int durationIndex = reader.GetOrdinal("Duration");

                    // Each matching row overwrites the same item, so the last row read wins when a
                    // name repeats. With no match, the freshly constructed mediaItem is returned
                    // unchanged.
                    while (reader.Read())
                    {
                        item.ID = reader.IsDBNull(idIndex) ? "" : reader.GetString(idIndex);
                        item.Album = reader.IsDBNull(albumIndex) ? "" : reader.GetString(albumIndex);
                        item.AlbumArtURL = reader.IsDBNull(picIndex) ? "" : reader.GetString(picIndex);
                        item.ContentURI = reader.IsDBNull(contentIndex) ? "" : reader.GetString(contentIndex);
                        item.folder = reader.IsDBNull(folderIndex) ? false : reader.GetBoolean(folderIndex);
                        item.music = reader.IsDBNull(musicIndex) ? false : reader.GetBoolean(musicIndex);
                        item.Interpret = reader.IsDBNull(interpretIndex) ? "" : reader.GetString(interpretIndex);
                        item.Name = reader.IsDBNull(nameIndex) ? "" : reader.GetString(nameIndex);
                        item.ParentID = reader.IsDBNull(parentIndex) ? "" : reader.GetString(parentIndex);
                        item.MIME = reader.IsDBNull(mimeIndex) ? (byte)0 : reader.GetByte(mimeIndex);
                        item.Duration = reader.IsDBNull(durationIndex) ? "" : reader.GetString(durationIndex);
                    }
                }
                return item;
            }
        }

        /// <summary>
        /// Loads the row with this exact row number in the current folder. Like the name overload,
        /// it returns the unchanged new mediaItem when nothing matches.
        /// </summary>
        public mediaItem GetMediaItem(int row)
        {
            lock (mutex)
            {
                mediaItem item = new mediaItem();

                string cmdText = "Select row,ID, ParentID, AlbumArtURL, ContentURI,Album,Interpret, Duration, folder,music,Name, Mime From " + name + " Where row=@row AND  ParentID=@ParentID";
                SqliteParameter paramRow = new SqliteParameter("@row", row);
                cmd.Parameters.Add(paramRow);
                SqliteParameter parameterParent = new SqliteParameter("@ParentID", SelectedParent);
                cmd.Parameters.Add(parameterParent);
                cmd.CommandText = cmdText;
                
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    int idIndex = reader.GetOrdinal("ID");
                    int albumIndex = reader.GetOrdinal("Album");
                    int picIndex = reader.GetOrdinal("AlbumArtURL");
                    int contentIndex = reader.GetOrdinal("ContentURI");
                    int folderIndex = reader.GetOrdinal("folder");
                    int musicIndex = reader.GetOrdinal("music");
                    int interpretIndex = reader.GetOrdinal("Interpret");
                    int nameIndex = reader.GetOrdinal("Name");
                    int parentIndex = reader.GetOrdinal("ParentID");
                    int mimeIndex = reader.GetOrdinal("Mime");
                    int durationIndex = reader.GetOrdinal("Duration");

                    while (reader.Read())
                    {
                        item.ID = reader.IsDBNull(idIndex) ? "" : reader.GetString(idIndex);
                        item.Album = reader.IsDBNull(albumIndex) ? "" : reader.GetString(albumIndex);
                        item.AlbumArtURL = reader.IsDBNull(picIndex) ? "" : reader.GetString(picIndex);
                        item.ContentURI = reader.IsDBNull(contentIndex) ? "" : reader.GetString(contentIndex);
                        item.folder = reader.IsDBNull(folderIndex) ? false : reader.GetBoolean(folderIndex);
                        item.music = reader.IsDBNull(musicIndex) ? false : reader.GetBoolean(musicIndex);
                        item.Interpret = reader.IsDBNull(interpretIndex) ? "" : reader.GetString(interpretIndex);
                        item.Name = reader.IsDBNull(nameIndex) ? "" : reader.GetString(nameIndex);
                        item.ParentID = reader.IsDBNull(parentIndex) ? "" : reader.GetString(parentIndex);
                        item.MIME = reader.IsDBNull(mimeIndex) ? (byte)0 : reader.GetByte(mimeIndex);
                        item.Duration = reader.IsDBNull(durationIndex) ? "" : reader.GetString(durationIndex);
                    }
                }
                return item;
            }
        }
        #region Log

        /// <summary>
        /// Gated by the same log-file setting as the browser's own logger. The routine tag and the
        /// message are joined with no separator.
        /// </summary>
        void WriteInLogFile(string routine, string message)
        {
            if (GarneTia.MainActivity.SettingsLogFile)
                UserLog.WriteLine(routine + message);
        }
        #endregion
    }
}
