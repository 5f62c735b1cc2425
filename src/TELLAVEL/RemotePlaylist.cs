/*
 * Keeps one shared play queue and the current position in it, either in memory (Items) or, when
 * Local is false, as rows of a SQLite table in the app's personal folder. SetServerContent fills
 * that table by copying the music entries of one folder from another SQL_db table, numbering them
 * 0 to ServerIndex-1. GetItem, GetIndex, IncPlayIndex and DecPlayIndex then read and move
 * PlayIndex, going through shufflelist when shuffle is on and wrapping when repeat is on.
 * InitShuffle and InitShuffle2 build shufflelist from the queue size at the time they run, so it
 * only covers items present then. Database access is serialized on mutex and reuses the one
 * connection and command opened by MakeTable.
 */
using System;
using System.Collections.Generic;
using Android.Net;
using Linn.ControlPoint;
using System.IO;
using Android.Content;
using Android.OS;
using Java.Util.Zip;
using EventArgs = System.EventArgs;
using System.Collections.ObjectModel;
using Mono.Data.Sqlite;
using GarneTia;

namespace TELLAVEL
{
	public sealed class RemotePlaylist
	{
		/// <summary>
		/// Read and written under syncRoot in RPlaylist; volatile so the unlocked first check there
		/// reads the latest value.
		/// </summary>
		private static volatile RemotePlaylist instance;
		private static object syncRoot = new System.Object();
		/// <summary>
		/// Guards cmd and the playlist table; every database method here takes it, and InsertItem
		/// re-enters it while SetServerContent holds it, which Monitor locks allow on the same
		/// thread.
		/// </summary>
		public object mutex = new object();
		/// <summary>
		/// Used as the SQLite table name and concatenated straight into every statement.
		/// </summary>
		private string name = "Playlist";
		public bool repeat;
		public bool shuffle;
		Random random;
		/// <summary>
		/// In table mode, the number of rows stored and the row number the next InsertItem gets.
		/// </summary>
		public int ServerIndex;
		/// <summary>
		/// Current position: an index into the queue, or with shuffle on, an index into shufflelist
		/// whose value is the queue index.
		/// </summary>
		public int PlayIndex;
		public bool play;
		/// <summary>
		/// Random order of queue indices, each once.
		/// </summary>
		List<int>  shufflelist;
		/// <summary>
		/// True while SetServerContent or GetMediaItem runs.
		/// </summary>
		public volatile bool busy;
		/// <summary>
		/// ParentID of the folder whose music is loaded in the table; empty until SetServerContent
		/// first loads one.
		/// </summary>
		public string ID="";
		/// <summary>
		/// True: the queue is Items in memory. False: the queue is the SQLite table, sized by
		/// ServerIndex.
		/// </summary>
		public bool Local=true;

		public ObservableCollection<mediaItem> Items { get; set; }

		public event IndexChanged IndexChanged;
		public event Completed Completed;

		public static RemotePlaylist RPlaylist
		{
			get 
			{
				// Double-checked locking: the outer test skips the lock once the instance exists,
				// the inner one stops two threads that both saw null from each building one.
				if (instance == null)
				{
					lock (syncRoot)
					{
						if (instance == null) 
							instance = new RemotePlaylist();
					}
				}

				return instance;
			}
		}
		public RemotePlaylist()
		{
			WriteInLogFile ("RePl :\t\t\t", "");
			name="Playlist";
			GetDBPath ();
			shufflelist = new List<int> ();
			// Seeded with the millisecond part of the clock, so the seed is between 0 and 999.
			DateTime time = System.DateTime.Now;
			random = new Random (time.Millisecond);
			// Recreates the table empty, so rows from an earlier run are discarded.
			MakeTable();
			Items =new ObservableCollection<mediaItem>();
		}
		/// <summary>
		/// Closes the connection opened by MakeTable when the instance is collected.
		/// </summary>
		~RemotePlaylist()
		{
			if (connection != null)
				connection.Close ();
			cmd = null;
			connection =null;
		}
		private string GetDBPath()
		{
			WriteInLogFile ("RePl :\t\t\t", "GetDBpath");
			string documentsPath = System.Environment.GetFolderPath (System.Environment.SpecialFolder.Personal);
			return Path.Combine (documentsPath, "Playlist.sqlite");
		}
		/// <summary>
		/// Starts the order with row, then draws random indices below the queue size, skipping ones
		/// already present, until the list is as long as the queue. Example with 4 items and row 2:
		/// draws 0,2,3,1 give [2,0,3,1]. With shuffle on, PlayIndex is reset to 0 so the current
		/// position points at row.
		/// </summary>
		public void InitShuffle(int row)
		{
			WriteInLogFile ("RePl :\t\t\t", "InitShuffle :\t\t" + row);
			if (Local) {
				shufflelist.Clear ();
				shufflelist.Add (row);
				while (shufflelist.Count < Items.Count) {
					int index = random.Next (Items.Count);
					if (!shufflelist.Contains (index))
						shufflelist.Add (index);
				}
			} else {
				shufflelist.Clear ();
				shufflelist.Add (row);
				while (shufflelist.Count < ServerIndex) {
					int index = random.Next (ServerIndex);
					if (!shufflelist.Contains (index))
						shufflelist.Add (index);
				}
			}
			if(shuffle)
				PlayIndex = 0;
		}
		/// <summary>
		/// Keeps the already played part of shufflelist (positions below PlayIndex), appends row if
		/// it is not there and moves PlayIndex one past it, then refills the rest randomly.
		/// Example: [3,1,0,2], PlayIndex 2, row 0 gives prefix [3,1,0] and PlayIndex 3, then 2 is
		/// drawn to complete it. If row is already in the prefix, PlayIndex is unchanged. PlayIndex
		/// must not exceed shufflelist.Count, or the copy loop throws.
		/// </summary>
		public void InitShuffle2(int row)
		{
			WriteInLogFile ("RePl :\t\t\t", "InitShuffle2 :\t\t" + row);
			List<int> part = new List<int> ();

			for(int n=0; n<PlayIndex; n++) {
				part.Add (shufflelist[n]);
			}
			if(!part.Contains(row))
			{
				part.Add(row);
				PlayIndex++;
			}
			shufflelist.Clear ();
			for(int n=0; n< part.Count; n++) {
				shufflelist.Add (part[n]);
			}

			if (Local) 
			{
				while (shufflelist.Count < Items.Count) 
				{
					int index = random.Next (Items.Count);
					if (!shufflelist.Contains (index))
						shufflelist.Add (index);
				}
			} 
			else 
			{
				while (shufflelist.Count < ServerIndex) 
				{
					int index = random.Next (ServerIndex);
					if (!shufflelist.Contains (index))
						shufflelist.Add (index);
				}
			}
		}

		/// <summary>
		/// Maps the current position to a queue index: through shufflelist with shuffle on,
		/// otherwise PlayIndex itself.
		/// </summary>
		public int GetIndex()
		{
			WriteInLogFile ("RePl :\t\t\t", "InitShuffle");
			if (shuffle)
				return shufflelist [PlayIndex];
			else
				return PlayIndex;
		}
		/// <summary>
		/// Returns the item offset places from the current one, reading the table by row in table
		/// mode or Items in memory mode. Past the end it wraps once when repeat is on: with 5 rows,
		/// PlayIndex 4 and offset 2, position 6 is out, so row 6-5=1 is used. Positions beyond two
		/// laps, or past the end without repeat, give null.
		/// </summary>
		public mediaItem GetItem(int offset)
		{
			WriteInLogFile ("RePl :\t\t\t", "GetItem :\t\t" + offset);
			if (!Local) {
				if (!shuffle) {
					if (PlayIndex + offset < ServerIndex)
						return GetMediaItem (PlayIndex + offset);
					else if (repeat && PlayIndex + offset - ServerIndex < ServerIndex) {
						return GetMediaItem (PlayIndex + offset - ServerIndex);
					}
					return null;
				} else {
					// Shuffle: the position indexes shufflelist, whose entry is the table row to
					// read.
					if (PlayIndex + offset < shufflelist.Count)
						return GetMediaItem(shufflelist[PlayIndex + offset]);
					else if (repeat && PlayIndex + offset - shufflelist.Count < shufflelist.Count) 
					{
						return GetMediaItem(shufflelist [PlayIndex + offset - shufflelist.Count]);
					}
					return null;
				}
			} else {
				if (!shuffle) {
					if (Items != null && PlayIndex + offset < Items.Count)
						return Items [PlayIndex + offset];
					else if (repeat && PlayIndex + offset - Items.Count < Items.Count) 
					{
						return Items [PlayIndex + offset - Items.Count];
					}
					return null;
				} else {
					if (Items != null && PlayIndex + offset < shufflelist.Count)
						return Items[shufflelist[PlayIndex + offset]];
					else if (repeat && PlayIndex + offset - shufflelist.Count < shufflelist.Count) {
						return Items[shufflelist [PlayIndex + offset - shufflelist.Count]];
					}
					return null;
				}
			}
		}
		/// <summary>
		/// Moves to the next position, wrapping to 0 from the last one when repeat is on, and
		/// raises IndexChanged whenever it returns true. Returns false at the end without repeat.
		/// Example: 3 items, PlayIndex 2 and repeat on give PlayIndex 0.
		/// </summary>
		public bool IncPlayIndex()
		{
			WriteInLogFile ("RePl :\t\t\t", "IncPlayIndex");
			if (!Local) {
				if (PlayIndex < ServerIndex - 1)
				{
					PlayIndex++;
					if (IndexChanged != null)
						IndexChanged ();
					return true;
				}
				else if (repeat)
				{
					PlayIndex = 0;
					if (IndexChanged != null)
						IndexChanged ();
					return true;
				}
			} 
			else
			{
				if (PlayIndex < Items.Count - 1)
				{
					PlayIndex++;
					if (IndexChanged != null)
						IndexChanged ();
					return true;
				}
				else if (repeat)
				{
					PlayIndex = 0;
					if (IndexChanged != null)
						IndexChanged ();
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Moves back one position, wrapping from 0 to the last index when repeat is on; at 0
		/// without repeat nothing changes and no event is raised.
		/// </summary>
		public void DecPlayIndex()
		{
			WriteInLogFile ("RePl :\t\t\t", "DecPlayIndex");
			if (PlayIndex > 0)
			{
				PlayIndex--;
				if (IndexChanged != null)
					IndexChanged ();
			}
			else if (repeat)
			{
				if (Local) 
					PlayIndex = Items.Count - 1;
				else 
					PlayIndex = ServerIndex - 1;
				if (IndexChanged != null)
					IndexChanged ();
			}
		}
		SqliteConnection connection;
		SqliteCommand cmd;

		/// <summary>
		/// The returned connection is not opened here; MakeTable opens it.
		/// </summary>
		private SqliteConnection CreateConnection()
		{
			WriteInLogFile ("RePl :\t\t\t", "CreateConnection");
			string db_path=GetDBPath ();
			return new SqliteConnection("Data Source="+db_path) { DefaultTimeout = 5000 };
		}

		/// <summary>
		/// Opens the one connection and command used by all later queries, then drops and recreates
		/// the table so it starts empty. The DROP fails when the table does not exist yet, as with
		/// a new database file, and that error is only logged; an error from CREATE propagates out
		/// of the constructor.
		/// </summary>
		private void MakeTable ()
		{
			WriteInLogFile ("RePl :\t\t\t", "MakeTable");
			lock (mutex) {
				connection = CreateConnection ();
				cmd = connection.CreateCommand ();

				if (!File.Exists (GetDBPath ()))
					SqliteConnection.CreateFile	(GetDBPath ());

				connection.Open ();
				string stm = "DROP TABLE "+name;
				cmd.CommandText = stm;
				
				try
				{ 
					cmd.ExecuteNonQuery ();
				}
				catch(Exception e)
				{
					Linn.UserLog.WriteLine("Make Table :   "+e.ToString());
				}	
				stm = "CREATE TABLE " + name + "(row INTEGER , ID TEXT, ParentID TEXT, Album TEXT, AlbumArtURL TEXT, ContentURI TEXT, folder BOOL, music BOOL, " +
                      "Interpret TEXT, Name TEXT)";
				cmd.CommandText = stm;

				cmd.ExecuteNonQuery ();
			}
		}

		/// <summary>
		/// Removes every row but keeps the table.
		/// </summary>
		private void Delete()
		{
			WriteInLogFile ("RePl :\t\t\t", "Delete");
			lock (mutex) {
				string stm = "Delete From " + name;
				cmd.CommandText = stm;

				cmd.ExecuteNonQuery ();
			}
		}
		/// <summary>
		/// Makes i's folder the table queue and points PlayIndex at i. If i's ParentID equals the
		/// loaded ID, the folder is already stored, so only the row whose Name and ContentURI match
		/// i is looked up; with no match PlayIndex stays as it was, with several the last wins.
		/// </summary>
		public void SetServerContent(mediaItem i, SQL_db db)
		{
			WriteInLogFile ("RePl :\t\t\t", "SetServerContent :\t\t" + i.ContentURI);
			lock (mutex) {
				busy = true;
				if (i.ParentID == ID) 
				{
					string stm = "Select row From " + name + " Where Name=@Name AND ContentURI=@ContentURI";
					SqliteParameter funcp1 = new SqliteParameter ("@Name", i.Name);
					SqliteParameter funcp2 = new SqliteParameter ("@ContentURI", i.ContentURI);
					cmd.Parameters.Add (funcp1);
					cmd.Parameters.Add (funcp2);
					cmd.CommandText = stm;

					using (SqliteDataReader reader = cmd.ExecuteReader ()) {
						int row = reader.GetOrdinal ("row");
						while (reader.Read ()) {
							PlayIndex = (!reader.IsDBNull (row)) ? reader.GetInt32 (row) : PlayIndex;
						}
					}
					if (Completed != null)
						Completed ();
					busy = false;
					return;
				}
				// New folder: clear the rows and restart numbering at 0 before copying.
				Delete ();
				ServerIndex = 0;
				ID = i.ParentID;

				// Taken while this playlist's mutex is held, so the locks are always acquired in
				// the order this playlist, then db.
				lock (db.mutex) {
					string stm = "Select * From " + db.name + " Where ParentID=@ParentID";
					SqliteParameter funcp1 = new SqliteParameter ("@ParentID", i.ParentID);
					db.cmd.Parameters.Add (funcp1);
					db.cmd.CommandText = stm;

					using (SqliteDataReader reader = db.cmd.ExecuteReader ()) {
						int id = reader.GetOrdinal ("ID");
						int album = reader.GetOrdinal ("Album");
						int url = reader.GetOrdinal ("AlbumArtURL");
						int content = reader.GetOrdinal ("ContentURI");
						int folder = reader.GetOrdinal ("folder");
						int music = reader.GetOrdinal ("music");
						int interpret = reader.GetOrdinal ("Interpret");
						int name = reader.GetOrdinal ("Name");
						int parent = reader.GetOrdinal ("ParentID");
						while (reader.Read ()) {
							mediaItem item = new mediaItem ();
							item.ID = (!reader.IsDBNull (id)) ? reader.GetString (id) : "";
							item.Album = (!reader.IsDBNull (album)) ? reader.GetString (album) : "";
							item.AlbumArtURL = (!reader.IsDBNull (url)) ? reader.GetString (url) : "";
							item.ContentURI = (!reader.IsDBNull (content)) ? reader.GetString (content) : "";
							item.folder = (!reader.IsDBNull (folder)) ? reader.GetBoolean (folder) : false;
							item.music = (!reader.IsDBNull (music)) ? reader.GetBoolean (music) : false;
							item.Interpret = (!reader.IsDBNull (interpret)) ? reader.GetString (interpret) : "";
							item.Name = (!reader.IsDBNull (name)) ? reader.GetString (name) : "";
							item.ParentID = (!reader.IsDBNull (parent)) ? reader.GetString (parent) : "";
							// Only music entries are kept, on consecutive rows: music at reader
							// positions 0, 2 and 3 becomes rows 0, 1 and 2. The entry whose Name
							// equals i.Name sets PlayIndex to its row; with duplicate names the
							// last one wins.
							if (item.music) {
								InsertItem (item);
								if (i.Name == item.Name)
									PlayIndex = ServerIndex;
								ServerIndex++;
							}
                        }
					}
				}
				// Completed is raised on both paths while mutex is still held.
				if (Completed != null)
					Completed ();
				busy = false;
			}
		}
		/// <summary>
		/// Stores item at row ServerIndex, which the caller increments afterwards; null strings are
		/// saved as empty text.
		/// </summary>
		private void InsertItem(mediaItem item)
		{
			WriteInLogFile ("RePl :\t\t\t", "InsertItem :\t\t" + item.ContentURI);
			lock (mutex) {
				string stm = "Insert Into " + name + " (row,ID,ParentID , AlbumArtURL, ContentURI,Album,Interpret,folder,music,Name) Values (@row,@ID,@ParentID, @AlbumArtURL, @ContentURI,@Album,@Interpret,@folder,@music,@Name)";
				SqliteParameter funcp0 = new SqliteParameter ("@row", ServerIndex);
				SqliteParameter funcp1 = new SqliteParameter ("@ID", (item.ID != null) ? item.ID : "");
				SqliteParameter funcp2 = new SqliteParameter ("@ParentID", (item.ParentID != null) ? item.ParentID : "");
				SqliteParameter funcp3 = new SqliteParameter ("@AlbumArtURL", (item.AlbumArtURL != null) ? item.AlbumArtURL : "");
				SqliteParameter funcp4 = new SqliteParameter ("@ContentURI", (item.ContentURI != null) ? item.ContentURI : "");
				SqliteParameter funcp5 = new SqliteParameter ("@Album", (item.Album != null) ? item.Album : "");
				SqliteParameter funcp6 = new SqliteParameter ("@Interpret", (item.Interpret != null) ? item.Interpret : "");
				SqliteParameter funcp7 = new SqliteParameter ("@folder", item.folder);
				SqliteParameter funcp8 = new SqliteParameter ("@music", item.music);
				SqliteParameter funcp9 = new SqliteParameter ("@Name", (item.Name != null) ? item.Name : "");
				cmd.Parameters.Add (funcp0);
				cmd.Parameters.Add (funcp1);
				cmd.Parameters.Add (funcp2);
				cmd.Parameters.Add (funcp3);
				cmd.Parameters.Add (funcp4);
				cmd.Parameters.Add (funcp5);
				cmd.Parameters.Add (funcp6);
				cmd.Parameters.Add (funcp7);
				cmd.Parameters.Add (funcp8);
				cmd.Parameters.Add (funcp9);

				cmd.CommandText = stm;
				cmd.ExecuteNonQuery ();

				stm = "select last_insert_rowid()";
				cmd.CommandText = stm;

				using (SqliteDataReader reader = cmd.ExecuteReader ()) {
					reader.Read ();
                }
			}
		}
		/// <summary>
		/// Reads the row numbered row into a new mediaItem; if no row matches, that new item is
		/// returned with its fields left unset rather than null.
		/// </summary>
		private mediaItem GetMediaItem(int row)
		{
			WriteInLogFile ("RePl :\t\t\t", "GetMediaItem :\t\t" + row);
			lock (mutex) {
				busy = true;
				mediaItem item = new mediaItem ();
				string stm = "Select row,ID, ParentID, AlbumArtURL, ContentURI,Album,Interpret,folder,music,Name From " + name + " Where row=@row ";
				SqliteParameter funcp1 = new SqliteParameter ("@row", row);
				cmd.Parameters.Add (funcp1);
				cmd.CommandText = stm;
				using (SqliteDataReader reader = cmd.ExecuteReader ()) 
				{
					int id = reader.GetOrdinal ("ID");
					int album = reader.GetOrdinal ("Album");
					int url = reader.GetOrdinal ("AlbumArtURL");
					int content = reader.GetOrdinal ("ContentURI");
					int folder = reader.GetOrdinal ("folder");
					int music = reader.GetOrdinal ("music");
					int interpret = reader.GetOrdinal ("Interpret");
					int name = reader.GetOrdinal ("Name");
					int parent = reader.GetOrdinal ("ParentID");
					while (reader.Read ()) {
						item.ID = (!reader.IsDBNull (id)) ? reader.GetString (id) : "";
						item.Album = (!reader.IsDBNull (album)) ? reader.GetString (album) : "";
						item.AlbumArtURL = (!reader.IsDBNull (url)) ? reader.GetString (url) : "";
						item.ContentURI = (!reader.IsDBNull (content)) ? reader.GetString (content) : "";
						item.folder = (!reader.IsDBNull (folder)) ? reader.GetBoolean (folder) : false;
						item.music = (!reader.IsDBNull (music)) ? reader.GetBoolean (music) : false;
						item.Interpret = (!reader.IsDBNull (interpret)) ? reader.GetString (interpret) : "";
						item.Name = (!reader.IsDBNull (name)) ? reader.GetString (name) : "";
						item.ParentID = (!reader.IsDBNull (parent)) ? reader.GetString (parent) : "";
					}
				}
				busy = false;
				return item;
			}
		}
		/// <summary>
		/// Writes routine and message to the user log only when the log-file setting in
		/// MainActivity is on.
		/// </summary>
		public void WriteInLogFile(string routine, string message)
		{
			if (GarneTia.MainActivity.SettingsLogFile) {
				Linn.UserLog.WriteLine(routine + message);
			}
		}
	}
}
