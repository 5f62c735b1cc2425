/*
 * Parses JSON responses from a browsing service into VTunerItem objects and keeps the shared
 * MediaList, Items and paging fields in step with them. SyncStream turns a stream answer into
 * SendCurItem, hands it to SendItem and records a hashed play event. SyncAlbum sizes MediaList
 * with placeholders from collection and pagination data, then swaps in real tracks as each page
 * arrives. SyncAlbumContent replaces one placeholder with an album entry, and SyncMessage shows a
 * form's text and either follows its finish button or returns to old_item. The parsers report
 * through the tuninBrowser events and catch exceptions into the log file.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml.Serialization;
using System.Threading;
using System.Timers;
using System.IO;
using Android.App;
using System.Net.NetworkInformation;
using Android.Content;
using Android.OS;
using System.Security.Cryptography;
using Android.Content.PM;
using Newtonsoft.Json;


namespace TELLAVEL
{
	public partial class TunInBrowser
	{
		private bool DeezerGetSkipstatusRequest = false;
		AlertDialog.Builder ad;
		AlertDialog alertdialog;
		private bool ShowAirAbleItemTraffic = false;

		private string Plist_Add_String = "";
		private string Plist_Back_String = "";
		private string[] Plist_split;

		private const string AIRABLE_PASSWORD = "AIRABLE_PASSWORD: ";
		private const string AIRABLE_ROOT_URL = "AIRABLE_ROOT_URL: ";
		private const string AIRABLE_AUTH_URL = "AIRABLE_AUTH_URL: ";

		private const string tidal_known = " tidal known ";
		private const string deezer_known = " deezer known ";
		private const string qobuz_known = " qobuz known ";
		private const string tidal_unknown = " tidal unknown ";
		private const string deezer_unknown = " deezer unknown ";
		private const string qobuz_unknown = " qobuz unknown ";
		private const string service_login = "SERVICE_LOGGED_IN";

		private bool deezer_data_request = false;
		private bool tidal_data_request = false;
		private bool qobuz_data_request = false;

		private bool deezer_logout_req = false;
		private bool tidal_logout_req = false;
		private bool qobuz_logout_req = false;

		private bool LoadingInterrupt = false;

		private bool browse_url_request = false;

		private bool LoginREQ = false;
		private bool SetPagesReq = false;
		private bool SendNetTrackDirekt = false;

		private bool TidalLogInReq = false;
		private bool DeezerLogInReq = false;
		private bool QobuzLogInReq = false;

		private bool SetMoreContent = false;
		private bool BrowseEventReq = false;

		private bool IsSetLogout = false;

		private bool StreamSync = false;

		private bool exception_bool = false;
		private bool send_url_bool = false;

		private bool Password_Request_Is_Send = false;

		/// <summary>
		/// Index of the item being sent; SyncAlbum resets it to 0 before starting the first entry
		/// of a program.
		/// </summary>
		public byte SendIndex = 0;

		/// <summary>
		/// Paging state from the last SyncAlbum response: CurrentPage is the page the server
		/// reports, MaxPage the count of its page values and TotalTracks the collection size;
		/// SyncAlbum and SyncAlbumContent copy them onto the items they build.
		/// </summary>
		private int CurrentPage = 0;
		private int MaxPage = 0;
		private int TotalTracks = 0;
		private int PlayIndex = 0;
		private int Passwordrequestcounter = 0;
		private int selectedItemCount = 0;

		public bool IsLoadPage = false;

		//for Hash of event log stats time 
		private long TimeDiff = 0;

		public bool SetBacktoOldItem = false;
		public bool tunein_pagination_request = false;
		public bool tunein_search_request = false;

		public bool browseback = false;

		public event TunInItemClick tuninitemclick;
		public event TunInBrowserLoadCompleted tuninBrowserLoadCompleted;
		public event TunInBrowserDataChanged tuninBrowserDataChanged;
		public event TunInBrowserReceiveAck tuninBrowserReceiveAck;

		public event TunInSetSkips tuninBrowserSetSkips;

		private string airable_auth_url = "";
		private string airable_root_url = "";
		private string airable_password = "";
		private string airable_com_auth = "";
		private string airable_token = "";
		private string airable_time = "";

		private string tunein_client_type_id = "TACA";
		private string tunein_firmware_version = "2.5.0";

		private string tunein_tidal_password = "";
		private string tunein_tidal_username = "";
		private string tunein_tidal_logout_url = "";

		private string tunein_deezer_password = "";
		private string tunein_deezer_username = "";
		private string tunein_deezer_logout_url = "";

		private string tunein_qobuz_password = "";
		private string tunein_qobuz_username = "";
		private string tunein_qobuz_logout_url = "";

		private string tunein_search_url = "";

		private string CreatePlayListString = "";
		private string CreatePlaylistURL = "";

		/// <summary>
		/// Only overwritten when a response carries a next link, so it keeps its old value when a
		/// later response has none.
		/// </summary>
		private string NextPageUrl = "";
		private string BrowsingURL = "";
		private string CancelURL = "";
		private string ItemsID = "";

		private string SelectedPlayList = "";

		private string BrowseEventUrl = "";
		private string LoadingInterruptURL = "";

		private string StreamURL = "";
		private string ExceptionURL = "";
		private string ItemID = "";

		/// <summary>
		/// Inclusive height range for the picture used as Logo, while BigLogo takes the tallest
		/// sized image; for heights 80, 300 and 600, Logo gets the 300 image and BigLogo the 600
		/// one.
		/// </summary>
		private int ImageMin = 100;
		private int ImageMax = 350;

		public string tunein_current_search_string = "";

		private SortedList<String, VTunerItem> PlistList = new SortedList<String, VTunerItem>();
		private List<String> PagesAreLoaded = new List<String> ();

		/// <summary>
		/// Page URLs already loaded; SyncAlbum adds the first page's URL when it builds the
		/// placeholder list.
		/// </summary>
		public List<String> LoadedPages = new List<String> ();
		public List<String> LoadPages = new List<String> ();

		/// <summary>
		/// Item that SyncMessage browses back to when SetBacktoOldItem is set; it is replaced by an
		/// empty item afterwards.
		/// </summary>
		public VTunerItem old_item = new VTunerItem();

		//HttpWebRequest
		private HttpWebRequest https;

		private IP_Rasp_Tunnel Rasp_tunnel;

		//Vars for Codec Rancing
		private SortedList<int, EntriesCodec> RancingList = new SortedList<int, EntriesCodec>();
		/// <summary>
		/// Numeric ranks per codec: FLAC and WAV share the highest value, 1000, above AAC at 900
		/// and MP3 at 800.
		/// </summary>
		private int RancMP3 = 800;
		private int RancAAC = 900;
		private int RancFLAC = 1000;
		private int RancWAV = 1000;

		/// <summary>
		/// Items is the list shown to the user; MediaList holds one slot per track of the current
		/// album or program, first as placeholders and then replaced in place as pages are parsed.
		/// </summary>
		public List<VTunerItem> Items;
		public List<VTunerItem> MediaList;
		private VTunerItem CurrStreamItem;
		public VTunerItem CurItem;
		/// <summary>
		/// Item built by SyncStream and passed to SendItem.
		/// </summary>
		public VTunerItem SendCurItem;
		//Browse
		private HttpWebRequest httpsSearch;
		private HttpWebRequest httpsStream;
		private HttpWebRequest httpsBrowse;
		private HttpWebRequest httpsLogin;
		private HttpWebRequest httpsPage;
		//Hash
		private Hash hash = new Hash();
		//Browse Event
		private HttpWebRequest httpsEvent;

		//Check Timer
		private System.Timers.Timer CheckTimer;
		//Filter Deezer Song
		private List<VTunerItem> TempDeezerItems;
		private bool deezer_skip_event_req;

		/// <summary>
		/// Both lists are created here so the parsers can add to them without null checks.
		/// </summary>
		public TunInBrowser()
		{
			MediaList = new List<VTunerItem> ();
			Items = new List<VTunerItem> ();
		}

		~TunInBrowser()
		{
		}

		/// <summary>
		/// Builds SendCurItem from a stream answer: the content block gives album, artist, images
		/// and the ID array, while the outer url becomes SURL and decides the MIME type.
		/// tuninBrowserLoadCompleted fires even when the answer has no content, and CurrStreamItem
		/// is cleared afterwards.
		/// </summary>
		private void SyncStream(string json)
		{
			// This deserialize runs before the try block, so malformed json reaches the caller
			// instead of the log file.
			StationStream station_stream = JsonConvert.DeserializeObject<StationStream>(json);
			AlbumTrack stream_info = new AlbumTrack ();

			try {
				if (station_stream != null && station_stream.content != null) {
					stream_info = JsonConvert.DeserializeObject<AlbumTrack>(station_stream.content.ToString());
					SendCurItem = new VTunerItem ();
					EntriesRadioImages radio_images;
					if (stream_info.album != null) {
						AlbumArtist album_artist = JsonConvert.DeserializeObject<AlbumArtist>(stream_info.album.ToString ());
						SendCurItem.Album = album_artist.title;
					}
					if (stream_info.artist != null) {
						AlbumArtist album_artist = JsonConvert.DeserializeObject<AlbumArtist> (stream_info.artist.ToString ());
						SendCurItem.Interpret = album_artist.title;
					}

					if (stream_info.images != null) {
						string image_url = "";
						int height_user_img = 0;
						// Logo becomes the last image that is either sized with a height in
						// ImageMin..ImageMax or has no size at all; for heights 120 then 300, the
						// 300 image wins. height_user_img only records the tallest height seen.
						foreach (var item in stream_info.images) {
							radio_images = JsonConvert.DeserializeObject<EntriesRadioImages> (item.ToString ());
							if (radio_images.height != null && radio_images.width != null) {
								if (radio_images.height > height_user_img) {
									height_user_img = (int)radio_images.height;
								}
								if (radio_images.height >= ImageMin && radio_images.height <= ImageMax) {
									image_url = radio_images.url;
								}
							} else if (radio_images.url != null) {
								image_url = radio_images.url;
							}
						}
						SendCurItem.Logo = image_url;
					}

					if (stream_info.id != null) {
						// The first ID element is stored as ItemIDType, while the third one
						// becomes ItemID below.
						if (stream_info.id [0] != null) {
							SendCurItem.ItemIDType = stream_info.id [0];
						}
					}

					// A duration of 10 or less sets SendNetTrackDirekt.
					if (stream_info.duration <= 10) {
						SendNetTrackDirekt = true;
					}

					// MIME is only derived from the stream URL when it is still empty.
					if (SendCurItem.MIME == "" || SendCurItem.MIME == null) {
						SendCurItem.MIME = SendCurItem.GetMimeType (station_stream.url);
					}
					SendCurItem.BURL = stream_info.url;
					SendCurItem.ItemType = "Stream";
					SendCurItem.Name = stream_info.title;
					SendCurItem.ItemID = stream_info.id [2];
					SendCurItem.SURL = station_stream.url;

					// The item is sent before the play event is recorded, so an error while
					// reading events still leaves the item sent but skips the load-completed
					// event.
					SendItem ();

					if (station_stream.events != null) {
						Event stats_event = JsonConvert.DeserializeObject<Event> (station_stream.events.ToString ());
						EventItems event_item = new EventItems ();
						Hash hash = new Hash ();
						event_item.Start = stats_event.start;
						event_item.Stop = stats_event.stop;
						// The event is keyed by a hash of SURL with a fixed seed, so the same
						// stream URL always gives the same key.
						event_item.Hash = hash.hashlittle (SendCurItem.SURL, 1192298517);

						EventList.Add (event_item);
					}

				}
				if(tuninBrowserLoadCompleted != null)
				{
				    tuninBrowserLoadCompleted();
				}
				CurrStreamItem = null;
			}
			catch(Exception ex)
			{
				WriteInLogFile ("ucTuIn :\t\t\t", "SyncStream :\t\t" + ex.ToString ());
			}
		}
		/// <summary>
		/// Program answers share the album layout, so they go through SyncAlbum with the type
		/// "program", which also starts playback of the first entry.
		/// </summary>
		private void SyncProgram(string json)
		{
			try{
				SyncAlbum(json,"program");
			}catch(Exception ex){
				WriteInLogFile ("ucTuIn :\t\t\t", "SyncProgram :\t\t" + ex.ToString ());
			}
		}

		/// <summary>
		/// Parses an album or program answer into MediaList. On the first page MediaList is empty,
		/// so it is filled with TotalTracks placeholders, each tagged with the page URL and number
		/// that will hold it; every entry in the answer then replaces the placeholder at its
		/// position. Later page answers find MediaList already sized and only replace slots. Items
		/// receives tracks only while SetMoreContent is set. Skip data, when present, updates the
		/// DeezerSkip fields.
		/// </summary>
		private void SyncAlbum(string json, string album_type)
		{
			try{
				// LoadingInterrupt is checked here and again for each entry, so a cancelled load
				// stops mid-page, leaves later slots as placeholders and fires no events.
				if (LoadingInterrupt) {
					return;
				}

				EntriesAlbum EntriesAlbumOBJ = JsonConvert.DeserializeObject<EntriesAlbum>(json);
				EntriesRadioImages LocalImagesOBJ;
				string LocalBigIMGURL = "";
				string LocalIMGURL = "";
				int HeightUserIMG = 0;
				int limit = 0;
				int offset = 0;
				string patern = "";
				string replace = "";
				int TrackPosition = -1;

				// Album-level pictures: LocalBigIMGURL takes the tallest sized image and
				// LocalIMGURL the last one in the Logo range; tracks without their own images fall
				// back to these.
				if (EntriesAlbumOBJ.images != null) {
					foreach (Newtonsoft.Json.Linq.JToken item in EntriesAlbumOBJ.images) {
						LocalImagesOBJ = JsonConvert.DeserializeObject<EntriesRadioImages> (item.ToString ());
						if (LocalImagesOBJ.height != null && LocalImagesOBJ.width != null) {
							if (LocalImagesOBJ.height > HeightUserIMG) {
								LocalBigIMGURL = LocalImagesOBJ.url;
								HeightUserIMG = (int)LocalImagesOBJ.height;
							}
							if (LocalImagesOBJ.height >= ImageMin && LocalImagesOBJ.height <= ImageMax) {
								LocalIMGURL = LocalImagesOBJ.url;
							}
						} else if (LocalImagesOBJ.url != null) {
							LocalBigIMGURL = LocalImagesOBJ.url;
							LocalIMGURL = LocalImagesOBJ.url;
						}
					}
				}

				if (EntriesAlbumOBJ.content != null) {
					Content content = JsonConvert.DeserializeObject<Content> (EntriesAlbumOBJ.content.ToString());
					if (content != null) {
						// Without pagination, one "---" placeholder is added per entry and the
						// entries loop below replaces them from slot 0; with no entries the method
						// returns before any event fires.
						if (content.pagination == null) {
							if (content.entries == null) {
								return;
							}
							for (int i = 0; i < content.entries.Count; i++) {
								VTunerItem LocalTuInItemOBJ = new VTunerItem ();
								LocalTuInItemOBJ.Name = "---";
								LocalTuInItemOBJ.ItemType = "Placeholder";
								LocalTuInItemOBJ.ItemID = EntriesAlbumOBJ.id [2];
								MediaList.Add (LocalTuInItemOBJ);
							}
						} else {
							Collection collection = new Collection();
							Pagination pagination = new Pagination();
							PaginationPages paginationPages = new PaginationPages ();
							// The collection gives the total size, the page size (limit) and the
							// offset of this page's first entry.
							if(content.collection != null) {
								collection = JsonConvert.DeserializeObject<Collection> (content.collection.ToString());
								TotalTracks = collection.size;
								limit = collection.limit;
								offset = collection.offset;
							}
							if (content.pagination != null) {
								pagination = JsonConvert.DeserializeObject<Pagination> (content.pagination.ToString ());
								if (pagination.pages != null) {
									paginationPages = JsonConvert.DeserializeObject<PaginationPages> (pagination.pages.ToString ());
									if (pagination.next != null) {
										NextPageUrl = pagination.next;
									}
									CurrentPage = paginationPages.current;
									if (paginationPages.values != null) {
										// MaxPage is the number of page values, not a page index.
										MaxPage = paginationPages.values.Count;
									}
									if (paginationPages.url != null) {
										patern = paginationPages.url;
									}
									if (paginationPages.replace != null) {
										replace = paginationPages.replace;
									}
								}
							}
							// Placeholders are built only once per list; answers for later pages
							// skip this block.
							if (MediaList.Count == 0) {
								// With an empty replace token the pattern is used unchanged;
								// otherwise the token becomes the page number, e.g. pattern
								// "list/PAGE" with token "PAGE" and CurrentPage 2 gives "list/2".
								string URL = replace == "" ? patern : patern.Replace (replace, CurrentPage.ToString ());
								LoadedPages.Add (URL);
								// A collection size of 0 returns before any event fires.
								if (TotalTracks == 0) {
									return;
								}

								// Each placeholder gets the page that will fill it: with limit 25,
								// slots 0 to 24 get page 1 and slot 25 gets page 2, and its URL is
								// built the same way.
								for (int i = 0; i < TotalTracks; i++) {
									string url_neu = replace == "" ? patern : patern.Replace (replace, ((i / limit) + 1).ToString ());
									VTunerItem LocalTuInItemOBJ = new VTunerItem ();
									LocalTuInItemOBJ.MaxPage = MaxPage;
									LocalTuInItemOBJ.PageURL = url_neu;
									LocalTuInItemOBJ.TrackPosition = offset + i;
									LocalTuInItemOBJ.CurrentPage = (i / limit) + 1;

									LocalTuInItemOBJ.Name = "-  -  -";
									LocalTuInItemOBJ.ItemType = "Placeholder";
									LocalTuInItemOBJ.TotalTracks = TotalTracks;
									LocalTuInItemOBJ.ItemID = EntriesAlbumOBJ.id [2];
									MediaList.Add (LocalTuInItemOBJ);
									SetPagesReq = true;
								}
							}
						}
					}
					if (content.entries != null) {
						// The local slot index starts one before offset so the first increment
						// lands on offset; with offset 50, entries fill slots 50, 51 and so on.
						if (offset > 0) {
							TrackPosition = offset - 1;
						} else {
							TrackPosition = -1;
						}
						foreach (Newtonsoft.Json.Linq.JToken item in content.entries) {
							TrackPosition += 1;
							if (LoadingInterrupt) {
								return;
							}
							VTunerItem TrackItemOBJ = new VTunerItem ();
							EntriesRadioImages LocalImagesOBJ1;
							int heigth = 0;
							string image_big_url = "";
							string image_url = "";
							TrackItemOBJ.BURL = EntriesAlbumOBJ.url;
							AlbumTrack EntriesTrack = JsonConvert.DeserializeObject<AlbumTrack> (item.ToString ());
							TrackItemOBJ.Name = EntriesTrack.title;
							// Track pictures are chosen with the same rules as the album's; a
							// track without images uses the album's pictures.
							if (EntriesTrack.images != null) {
								foreach (Newtonsoft.Json.Linq.JToken item1 in EntriesTrack.images) {
									LocalImagesOBJ1 = JsonConvert.DeserializeObject<EntriesRadioImages> (item1.ToString ());
									if (LocalImagesOBJ1.height != null && LocalImagesOBJ1.width != null) {
										if (LocalImagesOBJ1.height > heigth) {
											image_big_url = LocalImagesOBJ1.url;
											heigth = (int)LocalImagesOBJ1.height;
										}
										if (LocalImagesOBJ1.height >= ImageMin && LocalImagesOBJ1.height <= ImageMax) {
											image_url = LocalImagesOBJ1.url;
										}
									} else if (LocalImagesOBJ1.url != null) {
										image_big_url = LocalImagesOBJ1.url;
										image_url = LocalImagesOBJ1.url;
									}
								}
								TrackItemOBJ.BigLogo = image_big_url;
								TrackItemOBJ.Logo = image_url;
							} else {
								TrackItemOBJ.BigLogo = LocalBigIMGURL;
								TrackItemOBJ.Logo = LocalIMGURL;
							}
							if (EntriesTrack.artist != null) {
								AlbumArtist LocalEntriesArtistOBJ = JsonConvert.DeserializeObject<AlbumArtist> (EntriesTrack.artist.ToString ());
								TrackItemOBJ.Interpret = LocalEntriesArtistOBJ.title;
								TrackItemOBJ.InterpretURL = LocalEntriesArtistOBJ.url;
							}

							if (EntriesTrack.album != null) {
								AlbumArtist LocalEntriesArtistOBJ = JsonConvert.DeserializeObject<AlbumArtist> (EntriesTrack.album.ToString ());
								TrackItemOBJ.Album = LocalEntriesArtistOBJ.title;
								TrackItemOBJ.AlbumURL = LocalEntriesArtistOBJ.url;
							}

							if (EntriesTrack.description != null) {
								TrackItemOBJ.StationDesc = EntriesTrack.description;
							}
							// The third action ID element is compared in upper case to four action
							// kinds; a later action of the same kind overwrites the earlier title
							// and URL.
							if (EntriesTrack.actions != null) {
								Actions ActionsOBJ;
								foreach (Newtonsoft.Json.Linq.JToken item1 in EntriesTrack.actions) {
									ActionsOBJ = JsonConvert.DeserializeObject<Actions> (item1.ToString ());
									if (ActionsOBJ.id [2].ToUpper () == "FAVORITE.INSERT") {
										TrackItemOBJ.ActionAddString = ActionsOBJ.title;
										TrackItemOBJ.ActionAddURL = ActionsOBJ.url;
									}
									if (ActionsOBJ.id [2].ToUpper () == "FAVORITE.REMOVE") {
										TrackItemOBJ.ActionDelString = ActionsOBJ.title;
										TrackItemOBJ.ActionDelURL = ActionsOBJ.url;
									}
									if (ActionsOBJ.id [2].ToUpper () == "PLAYLIST.INSERT") {
										TrackItemOBJ.ActionPLAddString = ActionsOBJ.title;
										TrackItemOBJ.ActionPLAddURL = ActionsOBJ.url;
									}
									if (ActionsOBJ.id [2].ToUpper () == "PLAYLIST.REMOVE") {
										TrackItemOBJ.ActionPLDelString = ActionsOBJ.title;
										TrackItemOBJ.ActionPLDelURL = ActionsOBJ.url;
									}
								}
							}

							// Duration is in seconds and is shown as a TimeSpan string, e.g. 245
							// gives "00:04:05"; 0 leaves Duration unset.
							if (EntriesTrack.duration != 0) {
								TimeSpan time = TimeSpan.FromSeconds ((double)EntriesTrack.duration);
								TrackItemOBJ.Duration = time.ToString ();
							}
							// GetStreams fills the playable data; a track without streams gets an
							// empty URL and type "NoStream", which still passes the check below
							// and replaces its placeholder.
							if (EntriesTrack.streams != null) {
								GetStreams (EntriesTrack.streams, TrackItemOBJ, album_type);
							} else {
								TrackItemOBJ.URL = "";
								TrackItemOBJ.ItemType = "NoStream";
							}

							if (TrackItemOBJ != null && TrackItemOBJ.URL != null) {
								TrackItemOBJ.NextPageUrl = NextPageUrl;
								TrackItemOBJ.TotalTracks = TotalTracks;
								TrackItemOBJ.MaxPage = MaxPage;
								// The placeholder's page URL is carried over so the real item
								// still knows which page it came from.
								if (MediaList [TrackPosition] != null && MediaList [TrackPosition].PageURL != null && MediaList [TrackPosition].PageURL != "") {
									TrackItemOBJ.PageURL = MediaList [TrackPosition].PageURL;
								}
								// The item's TrackPosition field is separate from the local slot
								// index and assumes 25 entries per page: with 100 items in
								// MediaList and CurrentPage 2 it becomes 100 + 1 + 25 = 126.
								if (CurrentPage > 0 && MaxPage > 0) {
									TrackItemOBJ.TrackPosition = MediaList.Count + 1 + (CurrentPage - 1) * 25;
								} else {
									TrackItemOBJ.TrackPosition = MediaList.Count + 1 + (CurrentPage) * 25;
								}

								TrackItemOBJ.CurrentPage = CurrentPage;
								TrackItemOBJ.ItemID = EntriesAlbumOBJ.id [2];
								TrackItemOBJ.ItemTrackID = EntriesTrack.id [2];
								// A slot is only replaced when its placeholder belongs to the same
								// album ID, so an answer for another list does not overwrite it.
								if (MediaList [TrackPosition].ItemID == TrackItemOBJ.ItemID && MediaList.Count > TrackPosition) {
									MediaList.RemoveAt (TrackPosition);
									MediaList.Insert (TrackPosition, TrackItemOBJ);
								}
								// While more content is requested for the list identified by
								// ItemsID, each new track is also appended to Items.
								if (SetMoreContent && TrackItemOBJ.ItemID == ItemsID && !Items.Contains (TrackItemOBJ)) {
									Items.Add (TrackItemOBJ);
								}
							}
						}
						// For a program loaded normally, the first entry starts playing at once
						// and the whole MediaList is copied into Items.
						if (!SetMoreContent && album_type == "program") {
							SendIndex = 0;
							StreamURL = MediaList [0].URL;
							TunInBrowseStream (MediaList [0], true);
							SetMediaListToItemList ();
						}
						// SetMoreContent covers a single answer and is cleared once it has been
						// parsed.
						if (SetMoreContent) {
							SetMoreContent = false;
						}
						if (tuninBrowserDataChanged != null) {
							tuninBrowserDataChanged ("SyncAlbum");
						}
					}
				}
				// Skip data has its own empty catch, so bad skip data does not stop the
				// load-completed event; when no skips remain, tuninBrowserSetSkips fires.
				if (EntriesAlbumOBJ.skip != null) {
					try {
						Skip local_skip = JsonConvert.DeserializeObject<Skip> (EntriesAlbumOBJ.skip.ToString ());
						if (local_skip != null) {
							DeezerSkips = local_skip.available;
							DeezerSkipURL = local_skip.url;
							DeezerSkipStatusURL = local_skip.status;
							if (DeezerSkips == 0) {
								if (tuninBrowserSetSkips != null) {
									tuninBrowserSetSkips ();
								}
							}
						}
					} catch (Exception) {
					}
				}
				if (tuninBrowserLoadCompleted != null) {
					tuninBrowserLoadCompleted ();
				}

			}catch(Exception ex){
				WriteInLogFile ("ucTuIn :\t\t\t", "SyncAlbum :\t\t" + ex.ToString ());
			}
		}

		/// <summary>
		/// Builds one Album item from a single album answer and stores it at ItemCounter in
		/// MediaList, replacing what is there and keeping its PageURL; if ItemCounter is not below
		/// MediaList.Count the item is dropped. An album without url is stored with type
		/// "NoContent".
		/// </summary>
		private void SyncAlbumContent(string json,int ItemCounter)
		{
			try{
				VTunerItem TitemItemOBJ1 = new VTunerItem ();
				EntriesAlbum EntriesAlbumOBJ = JsonConvert.DeserializeObject<EntriesAlbum>(json.ToString());
				EntriesRadioImages LocalImagesOBJ;
				int heigth = 0;
				string image_big_url = "";
				string image_url = "";
				if (EntriesAlbumOBJ.images != null) {
					foreach (Newtonsoft.Json.Linq.JToken item1 in EntriesAlbumOBJ.images) {
						LocalImagesOBJ = JsonConvert.DeserializeObject<EntriesRadioImages> (item1.ToString ());
						if (LocalImagesOBJ.height != null && LocalImagesOBJ.width != null) {
							if (LocalImagesOBJ.height > heigth) {
								image_big_url = LocalImagesOBJ.url;
								heigth = (int)LocalImagesOBJ.height;
							}
							if (LocalImagesOBJ.height >= ImageMin && LocalImagesOBJ.height <= ImageMax) {
								image_url = LocalImagesOBJ.url;
							}
						} else if (LocalImagesOBJ.url != null) {
							image_big_url = LocalImagesOBJ.url;
							image_url = LocalImagesOBJ.url;
						}
					}
					TitemItemOBJ1.BigLogo = image_big_url;
					TitemItemOBJ1.Logo = image_url;
				}
				if (EntriesAlbumOBJ.artist != null) {
					AlbumArtist LocalEntriesArtistOBJ = JsonConvert.DeserializeObject<AlbumArtist> (EntriesAlbumOBJ.artist.ToString ());
					TitemItemOBJ1.Interpret = LocalEntriesArtistOBJ.title;
					TitemItemOBJ1.InterpretURL = LocalEntriesArtistOBJ.url;
				}
				if (EntriesAlbumOBJ.actions != null) {
					Actions ActionsOBJ;
					foreach (Newtonsoft.Json.Linq.JToken item1 in EntriesAlbumOBJ.actions) {
						ActionsOBJ = JsonConvert.DeserializeObject<Actions> (item1.ToString ());
						if (ActionsOBJ.id [2].ToUpper () == "FAVORITE.INSERT") {
							TitemItemOBJ1.ActionAddString = ActionsOBJ.title;
							TitemItemOBJ1.ActionAddURL = ActionsOBJ.url;
						}
						if (ActionsOBJ.id [2].ToUpper () == "FAVORITE.REMOVE") {
							TitemItemOBJ1.ActionDelString = ActionsOBJ.title;
							TitemItemOBJ1.ActionDelURL = ActionsOBJ.url;
						}
						if (ActionsOBJ.id [2].ToUpper () == "PLAYLIST.INSERT") {
							TitemItemOBJ1.ActionPLAddString = ActionsOBJ.title;
							TitemItemOBJ1.ActionPLAddURL = ActionsOBJ.url;
						}
						if (ActionsOBJ.id [2].ToUpper () == "PLAYLIST.REMOVE") {
							TitemItemOBJ1.ActionPLDelString = ActionsOBJ.title;
							TitemItemOBJ1.ActionPLDelURL = ActionsOBJ.url;
						}
					}
				}
				// release is in seconds since the Unix epoch and values below the bound are not
				// shown; one day is added before formatting, so release 0 displays as the short
				// date of 2 January 1970.
				if (EntriesAlbumOBJ.release >= -2208988800) {
					DateTime local_release_time = FromUnixTime (EntriesAlbumOBJ.release);
					DateTime local_release_time1 = local_release_time.AddDays (1);
					TitemItemOBJ1.Released = local_release_time1.ToShortDateString ();
				}
				if (EntriesAlbumOBJ.description != null) {
					TitemItemOBJ1.StationDesc = EntriesAlbumOBJ.description;
				}

				TitemItemOBJ1.Name = EntriesAlbumOBJ.title;
				TitemItemOBJ1.ItemID = EntriesAlbumOBJ.id [2];
				TitemItemOBJ1.BURL = EntriesAlbumOBJ.url;
				// Logos are set again from the loop's locals, so an album without images ends with
				// empty Logo and BigLogo.
				TitemItemOBJ1.BigLogo = image_big_url;
				TitemItemOBJ1.Logo = image_url;
				TitemItemOBJ1.ItemType = "Album";
				if (TitemItemOBJ1 != null) {
					if (TitemItemOBJ1.BURL != null) {
						TitemItemOBJ1.NextPageUrl = NextPageUrl;
						TitemItemOBJ1.TotalTracks = TotalTracks;
						TitemItemOBJ1.MaxPage = MaxPage;
						// Same 25-per-page position formula as in SyncAlbum: 10 items in MediaList
						// on page 1 give 10 + 1 + 0 = 11.
						if (CurrentPage > 0 && MaxPage > 0) {
							TitemItemOBJ1.TrackPosition = MediaList.Count + 1 + (CurrentPage - 1) * 25;
						} else {
							TitemItemOBJ1.TrackPosition = MediaList.Count + 1 + (CurrentPage) * 25;
						}
						TitemItemOBJ1.CurrentPage = CurrentPage;
						if (MediaList.Count > ItemCounter) {
							TitemItemOBJ1.PageURL = MediaList [ItemCounter].PageURL;
							MediaList.RemoveAt (ItemCounter);
							MediaList.Insert (ItemCounter, TitemItemOBJ1);
						}
					} else {
						TitemItemOBJ1.NextPageUrl = NextPageUrl;
						TitemItemOBJ1.TotalTracks = TotalTracks;
						TitemItemOBJ1.MaxPage = MaxPage;
						TitemItemOBJ1.ItemType = "NoContent";
						if (CurrentPage > 0 && MaxPage > 0) {
							TitemItemOBJ1.TrackPosition = MediaList.Count + 1 + (CurrentPage - 1) * 25;
						} else {
							TitemItemOBJ1.TrackPosition = MediaList.Count + 1 + (CurrentPage) * 25;
						}
						TitemItemOBJ1.CurrentPage = CurrentPage;
						if (MediaList.Count > ItemCounter) {
							TitemItemOBJ1.PageURL = MediaList [ItemCounter].PageURL;
							MediaList.RemoveAt (ItemCounter);
							MediaList.Insert (ItemCounter, TitemItemOBJ1);
						}
					}
				}
			}catch(Exception ex){
				WriteInLogFile ("ucTuIn :\t\t\t", "SyncAlbumContent :\t\t" + ex.ToString ());
			}
		}

		/// <summary>
		/// Adds the seconds to the UTC epoch, e.g. 86400 gives 2 January 1970 00:00 UTC; negative
		/// values give dates before 1970.
		/// </summary>
		public DateTime FromUnixTime(long unixTime)
		{
			DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			return epoch.AddSeconds(unixTime);
		}

		/// <summary>
		/// Handles a form answer: its description is shown in an alert, then the first button whose
		/// third ID element is "finish" sets BrowsingURL, marks browse_url_request and calls
		/// GetCurrentPassword(1), ending the method. Without such a button and with
		/// SetBacktoOldItem set, browsing returns to old_item, which is then reset;
		/// SetBacktoOldItem itself stays set.
		/// </summary>
		private void SyncMessage(string json)
		{
			try{
				Form Message = JsonConvert.DeserializeObject<Form>(json);
				if (Message.description != null) {
					ShowAlert (Message.description);
				}
				if (Message.buttons != null) {
					foreach (Newtonsoft.Json.Linq.JToken item in Message.buttons) {
						ButtonContext Button = JsonConvert.DeserializeObject<ButtonContext> (item.ToString ());
						if (Button.id [2] == "finish") {
							browse_url_request = true;
							BrowsingURL = Button.url;
							GetCurrentPassword (1);
							return;
						}
					}
				}

				if (SetBacktoOldItem) {
					TunInBrowse (old_item, true,1);
					old_item = new VTunerItem ();
				}

			}catch(Exception ex){
				WriteInLogFile ("ucTuIn :\t\t\t", "SyncMessage :\t\t" + ex.ToString ());
			}
		}
	}
}
