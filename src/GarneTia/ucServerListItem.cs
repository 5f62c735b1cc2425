/*
 * A list row for a media server browser. The constructor inflates the row layout, and InitElement
 * or ReInitElement then fill it from a dbItem and a position; the click handlers read those stored
 * values back later. Tapping a folder row opens that folder through the browser on a pool thread.
 * Tapping a track row does one of three things: appends the track to the current playlist in add
 * mode, sends it to the active renderer when one is connected, or otherwise opens the renderer
 * selector. A long click or the info icon opens a dialog to add this track or the whole folder.
 * Logging goes through WriteInLogFile and is written only when the log setting is on.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Linn;
using TELLAVEL;
using UrlImageViewHelper;
namespace GarneTia {
	public class ucServerListItem : LinearLayout {
		public ImageView imgPlay;
		public ImageView imgEdit;
		TextView lbTitle;
		TextView lbInterpret;
		ImageView imgCover;
		LinearLayout linBackground;
		public ImageView imgInfo;
		/// <summary>
		/// Stays -1 until InitElement or ReInitElement stores the row index. Outside search mode,
		/// that index is used to fetch the media item from the browser's DB and to mark the adapter
		/// selection.
		/// </summary>
		public int position = -1;
		/// <summary>
		/// Set to the folder's name when a folder row is tapped.
		/// </summary>
		public string selected_type_name = " " ;
		public dbItem mainDBItem;
		public mediaItem mainMediaItem;
		public bool isFolder;
		/// <summary>
		/// True only while HandleClick runs; it is set at the start of a tap and cleared at its
		/// end.
		/// </summary>
		public bool ItemIsClick;
		bool CancelTouch = false;
		float StartDownX;
		bool TouchDownIsActive;
		/// <summary>
		/// Built on the UI thread in HandleLongClick. Both dialog handlers dismiss it through
		/// alertdialog.
		/// </summary>
		AlertDialog.Builder ad;
		AlertDialog alertdialog;

		public ucServerListItem (Context context) : base (context){
			try{
			MainEngine MainEngine = MainEngine.Instance;
			LayoutInflater inflater = (LayoutInflater)MainEngine.context.GetSystemService (Context.LayoutInflaterService);
			this.AddView(inflater.Inflate(Resource.Layout.ucServerListItem, null));

			// The background layout's Tag holds a style string that picks the widths below. If the
			// tag is null, ToString throws and the catch block only logs, so the fields after this
			// line stay unset.
			string _style = FindViewById<LinearLayout>(Resource.Id.linBackground).Tag.ToString();

			imgCover = FindViewById<ImageView>(Resource.Id.imgCover);
			linBackground = FindViewById<LinearLayout>(Resource.Id.linBackground);
			lbTitle = FindViewById<TextView>(Resource.Id.lbTitle);
			lbInterpret = FindViewById<TextView>(Resource.Id.lbInterpret);

			// Each width is the server list view's width minus a margin, with weight 1. For a
			// width of 720: "small" gives 670 for all three views. "xlarge" gives 617 for the
			// title, 627 for the interpret label and 630 for the background. "middel" and any
			// other style give 610 for all three.
			if (_style == "small") {
				lbTitle.LayoutParameters = new LinearLayout.LayoutParams (MainEngine.ucServerList.view.Width - 50, Android.Views.ViewGroup.LayoutParams.MatchParent, 1);
				lbInterpret.LayoutParameters = new LinearLayout.LayoutParams (MainEngine.ucServerList.view.Width - 50, Android.Views.ViewGroup.LayoutParams.MatchParent, 1);
				linBackground.LayoutParameters = new LinearLayout.LayoutParams (MainEngine.ucServerList.view.Width - 50, Android.Views.ViewGroup.LayoutParams.MatchParent, 1);
			} else if (_style == "middel") {
				lbTitle.LayoutParameters = new LinearLayout.LayoutParams (MainEngine.ucServerList.view.Width - 110, Android.Views.ViewGroup.LayoutParams.MatchParent, 1);
				lbInterpret.LayoutParameters = new LinearLayout.LayoutParams (MainEngine.ucServerList.view.Width - 110, Android.Views.ViewGroup.LayoutParams.MatchParent, 1);
				linBackground.LayoutParameters = new LinearLayout.LayoutParams (MainEngine.ucServerList.view.Width - 110, Android.Views.ViewGroup.LayoutParams.MatchParent, 1);
			} else if (_style == "xlarge") {
				lbTitle.LayoutParameters = new LinearLayout.LayoutParams (MainEngine.ucServerList.view.Width - 103, Android.Views.ViewGroup.LayoutParams.MatchParent, 1);
				lbInterpret.LayoutParameters = new LinearLayout.LayoutParams (MainEngine.ucServerList.view.Width - 93, Android.Views.ViewGroup.LayoutParams.MatchParent, 1);
				linBackground.LayoutParameters = new LinearLayout.LayoutParams (MainEngine.ucServerList.view.Width - 90, Android.Views.ViewGroup.LayoutParams.MatchParent, 1);
			} else {
				lbTitle.LayoutParameters = new LinearLayout.LayoutParams (MainEngine.ucServerList.view.Width - 110, Android.Views.ViewGroup.LayoutParams.MatchParent, 1);
				lbInterpret.LayoutParameters = new LinearLayout.LayoutParams (MainEngine.ucServerList.view.Width - 110, Android.Views.ViewGroup.LayoutParams.MatchParent, 1);
				linBackground.LayoutParameters = new LinearLayout.LayoutParams (MainEngine.ucServerList.view.Width - 110, Android.Views.ViewGroup.LayoutParams.MatchParent, 1);
			}

			imgEdit = FindViewById<ImageView>(Resource.Id.imgEdit);
			// The edit icon is removed from layout and the play icon is hidden but keeps its
			// space, until binding decides what to show.
			imgEdit.Visibility = ViewStates.Gone;
			imgPlay = FindViewById<ImageView>(Resource.Id.imgPlay);
			imgPlay.Visibility = ViewStates.Invisible;
			imgInfo = FindViewById<ImageView>(Resource.Id.imgInfo);

			// The info icon and a long click lead to the same parameterless HandleLongClick
			// dialog.
			imgInfo.Click += HandleIClick;
			LongClick += new EventHandler<View.LongClickEventArgs>(HandleLongClick);
			Click += new EventHandler (HandleClick);
		} catch (Exception e) {
				WriteInLogFile ("ucSCLIt :\t\t\t", "ucServerListItem");
				WriteInLogFile ("ucSCLIt :\t\t\t", "ucSerLiIt :\t\t" + e.ToString ());
			}

		}
		public void HandleClick (object sender, EventArgs e) { 
			MainEngine MainEngine = MainEngine.Instance;
			// Resets the high-water mark that ListCounter compares positions against.
			MainActivity.ServerListCount = 0;
			// Both labels are deselected and then selected again, so the selected state is set
			// afresh even if it was already on.
			if (lbTitle.Selected || lbInterpret.Selected) {
					lbTitle.Selected = false;
					lbInterpret.Selected = false;
				}
				lbTitle.Selected = true;
				lbInterpret.Selected = true;

				WriteInLogFile ("ucSCLIt :\t\t", "OnTouchEvent :\t\t" + mainDBItem.positionItem + " / " + mainDBItem.Name);

				ItemIsClick = true;

					// Folder tap: the header shows the folder's title before browsing starts.
					if (mainDBItem.folder) {
							MainEngine.ucServerList.lbTitle.Text = lbTitle.Text;
						selected_type_name = mainDBItem.Name;
							try {
								if (ucServerList.isSearch) {
									MainEngine.ucServerList.DisableSearch ();
								}
								// The folder is opened by name on a pool thread, so the list is
								// emptied and the progress bar shown first. The folder is pushed
								// onto the browse history, and ScrollToPosition(0) runs at once
								// without waiting for the browse.
								MainEngine.ucServerList.adapter.Clear ();
								MainEngine.BrowserHistory.Add (mainDBItem);
								MainEngine.ucServerList.pbMain.Visibility = ViewStates.Visible;
								System.Threading.ThreadPool.QueueUserWorkItem (o => {
									MainEngine.upnpBrowser.SelectFolder (mainDBItem.Name);
								});
								MainEngine.ucServerList.ScrollToPosition (0);
							} catch (Exception ex) {
								WriteInLogFile ("ucSCLIt :\t\t", "OnTouchEvent_ : " + ex.ToString ());
							}

					} else {
						if (TA_Net_API.net_api != null && TA_Net_API.net_api.TrackIsSelected) {
                        WriteInLogFile ("ucSCLIt :\t\t", "OnTouchEvent_ts : " + TA_Net_API.net_api.TrackIsSelected.ToString ());
						}
						ItemIsClick = true;
						// Looked up by row position here. The search branches below look the item
						// up again by name.
						mainMediaItem = MainEngine.upnpBrowser.GetDB ().GetMediaItem (position);
						// Add mode appends the track to the current playlist instead of playing
						// it.
						if (MainEngine.ucServerList.AddMode) {
							try {
								if (ucServerList.isSearch) {
									MainEngine.ucServerList.DisableSearch ();
									mainMediaItem = MainEngine.upnpBrowser.GetDB ().GetMediaItem (mainDBItem.Name);

									xmlPlaylistElement newEle = new xmlPlaylistElement ();
									newEle.mediaItem = mainMediaItem;
									if (MainEngine.playlist.playlist == null) {
										MainEngine.playlist.playlist = new xmlPlaylist ();
									}
									MainEngine.playlist.playlist.mediaList.Add (mainMediaItem);
									MainEngine.ucPlaylist.adapter.Add (mainMediaItem);
									MainEngine.ucPlaylist.MediaSourceChanged ();
									MainEngine.ucServerList.adapter.NotifyDataSetChanged();
									// Saving depends on the playlists: with none saved,
									// SavePlaylist(true) runs. Otherwise SavePlaylist(false) runs
									// only when the current playlist carries the default name, and
									// any other playlist is not saved here.
									if (MainEngine.playlists.Count == 0) {
										MainEngine.SavePlaylist (true);
									} else if (MainEngine.playlist.playlist != null && MainEngine.playlist.playlist.name == MainEngine.mainActivity.PlNameDefault ()) {
										MainEngine.SavePlaylist (false);
									}

									// Calls the playlist's edit-button handler, with null sender
									// and args, when its edit state is "Delete".
									if (MainEngine.ucPlaylist.editStat == "Delete") {
										MainEngine.ucPlaylist.ButtonEditPlaylistClicked (null, null);
									}

								} else {
									xmlPlaylistElement newEle = new xmlPlaylistElement ();
									newEle.mediaItem = mainMediaItem;

									// The first add creates the playlist.
									if (MainEngine.playlist.playlist == null) {
										MainEngine.playlist.playlist = new xmlPlaylist ();
									}

									MainEngine.playlist.playlist.mediaList.Add (mainMediaItem);
									MainEngine.ucPlaylist.adapter.Add (mainMediaItem);
									MainEngine.ucPlaylist.MediaSourceChanged ();
									MainEngine.ucServerList.adapter.NotifyDataSetChanged();
									if (MainEngine.playlists.Count == 0) {
										MainEngine.SavePlaylist (true);
									} else if (MainEngine.playlist.playlist != null && MainEngine.playlist.playlist.name == MainEngine.mainActivity.PlNameDefault ()) {
										MainEngine.SavePlaylist (false);
									}
								}

							} catch (Exception ex) {
								WriteInLogFile ("ucSCLIt :\t\t", "OnTouchEvent__ : " + ex.ToString ());
							}

						} else if ((MainEngine.activeRenderer != null) && MainEngine.isConnected) {

							try {
								if (ucServerList.isSearch) {
									MainEngine.ucServerList.DisableSearch ();

									mainMediaItem = MainEngine.upnpBrowser.GetDB ().GetMediaItem (mainDBItem.Name);

									// The adapter selection moves to wherever this dbItem sits in
									// the adapter's Items. IndexOf gives -1 if it is not there.
									MainEngine.ucServerList.adapter.setDeselectedItem ();
									int itemPosition = MainEngine.ucServerList.adapter.Items.IndexOf(mainDBItem);
									MainEngine.ucServerList.adapter.setSelectedItem (itemPosition);
	
									// Sending the track to the renderer runs on a pool thread. The
									// engine flags and display are updated right away, without
									// waiting for the send.
									System.Threading.ThreadPool.QueueUserWorkItem (o => {
										MainEngine.SendTrackToServer (mainMediaItem, "UPNP");
									});
									// The flags mark direct playing from the server list, as
									// opposed to playlist play, so the row icons show Play.
									MainEngine.isDirectPlay = true;
									MainEngine.isPlayLiPlay = false;
									MainEngine.isPause = false;
									MainEngine.isPlay = true;
									// FOCUS_SL marks that playback comes from the server list;
									// ReInitElement and InitElement show the play icon only for
									// this value.
									MainEngine.currentFocus = MainEngine.FOCUS_SL;
									MainEngine.playlist.playingItem = mainMediaItem;
									MainEngine.RefreshPlayDisplay ();

									// The queue of playing URLs is rebuilt only when this track is
									// not already in it. For example, with rows [folder, track1,
									// track2], tapping track2 gives index 1 below.
									if (!MainEngine.ucServerList.adapter.PlayingURLList.Contains (mainMediaItem.ContentURI)) {
										MainEngine.ucServerList.adapter.ClearPlayingItems ();
										MainEngine.ucServerList.adapter.InitPlayingItems ();
									}
									// The play index is the track's place in the queue, which
									// holds no folders.
									MainEngine.playlist.currentIndex = MainEngine.ucServerList.adapter.PlayingURLList.IndexOf (mainMediaItem.ContentURI);
								// In search mode the queue reorder runs on a pool thread. In the
								// branch below it runs on the calling thread, followed by a list
								// refresh posted to the UI thread.
								System.Threading.ThreadPool.QueueUserWorkItem(o =>{
									if (MainEngine.playlist.isShuffle) {
										MainEngine.ucServerList.adapter.Shuffle(MainEngine.playlist.currentIndex, true);
									} else {
										MainEngine.ucServerList.adapter.Shuffle(MainEngine.playlist.currentIndex, false);
									}
								});

									MainEngine.coverUrl = mainMediaItem.AlbumArtURL;
									MainEngine.UpdateCoverInformation (mainMediaItem);
									
								} else {
									System.Threading.ThreadPool.QueueUserWorkItem (o => {
										MainEngine.SendTrackToServer (mainMediaItem, "UPNP");
									});

								// Here the selection is moved on a pool thread, using the stored
								// row position rather than an adapter lookup.
								System.Threading.ThreadPool.QueueUserWorkItem(o =>{
									MainEngine.ucServerList.adapter.setDeselectedItem();
									MainEngine.ucServerList.adapter.setSelectedItem(position);
								});

									MainEngine.coverUrl = mainMediaItem.AlbumArtURL;
									MainEngine.isDirectPlay = true;
									MainEngine.isPlayLiPlay = false;
									MainEngine.isPause = false;
									MainEngine.isPlay = true;
									MainEngine.currentFocus = MainEngine.FOCUS_SL;
									MainEngine.playlist.playingItem = mainMediaItem;
									MainEngine.RefreshPlayDisplay ();

									if (!MainEngine.ucServerList.adapter.PlayingURLList.Contains (mainMediaItem.ContentURI)) {
										MainEngine.ucServerList.adapter.ClearPlayingItems ();
										MainEngine.ucServerList.adapter.InitPlayingItems ();
									}
									MainEngine.playlist.currentIndex = MainEngine.ucServerList.adapter.PlayingURLList.IndexOf (mainMediaItem.ContentURI);
							// Shuffle takes the current index and whether shuffle is on, so one
							// call covers both modes.
							if (MainEngine.playlist.isShuffle) {
								MainEngine.ucServerList.adapter.Shuffle(MainEngine.playlist.currentIndex, true);
							} else {
								MainEngine.ucServerList.adapter.Shuffle(MainEngine.playlist.currentIndex, false);
							}
							MainEngine.activity.RunOnUiThread(()=>{
								MainEngine.ucServerList.adapter.NotifyDataSetChanged();
							});

									MainEngine.UpdateCoverInformation (mainMediaItem);

								}
							} catch (Exception ex) {
								WriteInLogFile ("ucSCLIt :\t\t", "OnTouchEvent___ : " + ex.ToString ());
							}
							
						} else {
							try {
								MainEngine.mainActivity.ShowRenderSelector ();
							} catch (Exception ex) {
								WriteInLogFile ("ucSCLIt :\t\t", "OnTouchEvent____ : " + ex.ToString ());
							}
						}
					}
				// Cleared on every path once the tap has been handled, including after a logged
				// exception.
				ItemIsClick = false;
		}

		public void HandleIClick (object sender, EventArgs e) {
			HandleLongClick ();
		}

		/// <summary>
		/// Adapts the LongClick event signature to the shared dialog routine.
		/// </summary>
		void HandleLongClick (object sender, EventArgs e) {
			HandleLongClick ();
		}

		/// <summary>
		/// Resets only the icons and the folder flag; labels and cover keep their previous content.
		/// </summary>
		public void SetupRecoveredElement () {
			imgEdit.Visibility = ViewStates.Gone;
			imgPlay.Visibility = ViewStates.Invisible;
			isFolder = false;
		}

		/// <summary>
		/// Accepts a position only if it is at most count and at least the stored high-water mark,
		/// then raises the mark to that position. With the mark at 3 and count 10, position 5
		/// returns true and sets the mark to 5; position 4 afterwards returns false, and so does
		/// 11. HandleClick resets the mark to 0.
		/// </summary>
		public bool ListCounter (int count, int position) {
			WriteInLogFile ("ucSCLIt :\t\t\t", "ListCounter :\t\t" + count);
			WriteInLogFile ("ucSCLIt :\t\t\t", "ListCounter :\t\t" + position);
			if (position <= count && MainActivity.ServerListCount <= position) {
				MainActivity.ServerListCount = position;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Lighter rebinding than InitElement. It leaves the edit icon's mode unchanged, and for
		/// folder rows it sets only the flag, the info icon and the title, not the cover, interpret
		/// label or header text.
		/// </summary>
		public void ReInitElement (dbItem dbi, int _position) {
			MainEngine MainEngine = MainEngine.Instance;
			position = _position;
			mainDBItem = dbi;

			try {
				if (dbi.folder == false) {
					isFolder = false;					
						imgInfo.Visibility = ViewStates.Visible;

					imgEdit.Visibility = ViewStates.Gone;

					lbTitle.Text = dbi.Name;					
					lbTitle.Selected = false;

					// Joins three fields with spaced slashes; for example "X", "audio/mpeg" and
					// "3:10" give "X  /  audio/mpeg  /  3:10".
					lbInterpret.Text = dbi.Interpret + "  /  " + dbi.Mime + "  /  " + dbi.Duration;
					lbInterpret.Visibility = ViewStates.Visible;
					lbInterpret.Selected = false;

					// The default cover is set first. It is replaced by the URL image, loaded on
					// the UI thread, only when cover art is enabled and the URL is non-empty.
					imgCover.SetImageResource(Resource.Drawable.music_rot);

					if(MainActivity.SettingsCoverArt == true && dbi != null){
						if(dbi.AlbumArtURL != null && dbi.AlbumArtURL != "")
						MainEngine.activity.RunOnUiThread (() => {
							imgCover.SetUrlDrawableSmall(dbi.AlbumArtURL);
						});

						else imgCover.SetImageResource(Resource.Drawable.music_rot);
					}


					// The play icon appears only on the playing item and only while focus is on
					// the server list. The first true flag, in the order play, pause, fast
					// forward, rewind, stop, picks the image, and shuffle swaps the image used
					// while playing. If no flag is true, the icon is shown with whatever image it
					// last had.
					if (dbi.IsPlaying && MainEngine.currentFocus == MainEngine.FOCUS_SL) {
						imgPlay.Visibility = ViewStates.Visible;
						if (MainEngine.isPlay) {
							if (MainEngine.playlist.isShuffle == true) {
								imgPlay.SetImageResource (Resource.Drawable.Zufall);
							} else {
								imgPlay.SetImageResource (Resource.Drawable.Play);
							}
						} else if (MainEngine.isPause) {
							imgPlay.SetImageResource (Resource.Drawable.Pause);
						} else if (MainEngine.isFF) {
							imgPlay.SetImageResource (Resource.Drawable.Next);
						} else if (MainEngine.isFR) {
							imgPlay.SetImageResource (Resource.Drawable.Previous);
						} else if (MainEngine.isStop) {
							imgPlay.SetImageResource (Resource.Drawable.Stopp);
						}
					} else {
						imgPlay.Visibility = ViewStates.Gone;
					}
				} else {
					isFolder = true;
						imgInfo.Visibility = ViewStates.Gone;
					lbTitle.Text = dbi.Name;
				lbTitle.Selected = false;
				}
			} catch (Exception e) {
				WriteInLogFile ("ucSCLIt :\t\t\t", "ReInitElement :\t\t" + e.ToString ());
				WriteInLogFile ("ucSCLIt :\t\t\t", "ReInitElement :\t\t" + dbi.Name);
				WriteInLogFile ("ucSCLIt :\t\t\t", "ReInitElement :\t\t" + _position);
			}
		}

		/// <summary>
		/// The status argument drives the edit icon: "Add", "Delete" or "None". Any other value
		/// leaves it Gone as set earlier for track rows.
		/// </summary>
		public void InitElement (dbItem dbi, int _position, string status) {
			MainEngine MainEngine = MainEngine.Instance;
			position = _position;
			mainDBItem = dbi;

			try {
				if (dbi.folder == false) {
						imgInfo.Visibility = ViewStates.Visible;
					isFolder = false;

					imgEdit.Visibility = ViewStates.Gone;

					lbTitle.Text = dbi.Name;
					
					lbTitle.Selected = false;

					lbInterpret.Text = dbi.Interpret + "  /  " + dbi.Mime + "  /  " + dbi.Duration;
					lbInterpret.Visibility = ViewStates.Visible;
					lbInterpret.Selected = false;

					imgCover.SetImageResource(Resource.Drawable.music_rot);

					if (MainActivity.SettingsCoverArt == true && dbi != null) {
						if(dbi.AlbumArtURL != null && dbi.AlbumArtURL != "") {
						MainEngine.activity.RunOnUiThread (() => {
							imgCover.SetUrlDrawableSmall(dbi.AlbumArtURL);
						});
						}
						else imgCover.SetImageResource(Resource.Drawable.music_rot);
					}



					if (dbi.IsPlaying && MainEngine.currentFocus == MainEngine.FOCUS_SL) {
						imgPlay.Visibility = ViewStates.Visible;
						if (MainEngine.isPlay) {
							if (MainEngine.playlist.isShuffle == true) {
								imgPlay.SetImageResource (Resource.Drawable.Zufall);
							} else {
								imgPlay.SetImageResource (Resource.Drawable.Play);
							}
						} else if (MainEngine.isPause) {
							imgPlay.SetImageResource (Resource.Drawable.Pause);
						} else if (MainEngine.isFF) {
							imgPlay.SetImageResource (Resource.Drawable.Next);
						} else if (MainEngine.isFR) {
							imgPlay.SetImageResource (Resource.Drawable.Previous);
						} else if (MainEngine.isStop) {
							imgPlay.SetImageResource (Resource.Drawable.Stopp);
						}
					} else {
						imgPlay.Visibility = ViewStates.Gone;
					}

					if (status == "Add") {
						imgEdit.Visibility = ViewStates.Visible;
						// Red plus marks a track whose ContentURI is already in the current
						// playlist.
						if (IsMemberOfPlaylist ()) {
							imgEdit.SetImageResource (Resource.Drawable.plus_circle_red);
						} else {
							imgEdit.SetImageResource (Resource.Drawable.plus_circle);
						}
					}
					if (status == "Delete") {
						imgEdit.Visibility = ViewStates.Visible;
						imgEdit.SetImageResource (Resource.Drawable.minus_circle);
					}
					if (status == "None") {
						imgEdit.Visibility = ViewStates.Gone;
					}
				} else {
					// Folder rows hide the interpret label but keep its space, show the folder
					// cover unless cover art supplies one, and never show the edit icon.
					isFolder = true;
						imgInfo.Visibility = ViewStates.Gone;
					imgPlay.Visibility = ViewStates.Invisible;
					lbTitle.Text = dbi.Name;
					lbInterpret.Visibility = ViewStates.Invisible;
					imgCover.SetImageResource(Resource.Drawable.folder);

					if (MainActivity.SettingsCoverArt == true && dbi != null) {
						if(dbi.AlbumArtURL != null && dbi.AlbumArtURL != "") {
						MainEngine.activity.RunOnUiThread (() => {
							imgCover.SetUrlDrawableSmall(dbi.AlbumArtURL);
						});

						}else imgCover.SetImageResource(Resource.Drawable.folder);
					}

					imgEdit.Visibility = ViewStates.Gone;
				}
				// Every row bound while browsing the root resets the header to "Server".
				if (MainEngine.upnpBrowser.BrowseRoot) {
					MainEngine.ucServerList.lbTitle.Text = "Server";
				}
			} catch (Exception e) {
				WriteInLogFile ("ucSCLIt :\t\t\t", "InitElement :\t\t" + e.ToString ());
				WriteInLogFile ("ucSCLIt :\t\t\t", "InitElement :\t\t" + dbi.Name);
				WriteInLogFile ("ucSCLIt :\t\t\t", "InitElement :\t\t" + _position);
			}
		}

		void HandleLongClick () {
			// Folder rows get no action dialog.
			if (mainDBItem.folder) return;

			MainEngine MainEngine = MainEngine.Instance;
			LayoutInflater inflater = (LayoutInflater)MainEngine.context.GetSystemService (Context.LayoutInflaterService);
			// A new dialog view is inflated and wired up on every call. The dialog itself is
			// created and shown on the UI thread and kept in alertdialog so the handlers below can
			// dismiss it.
			View view = inflater.Inflate(Resource.Layout.dialogd, null);

			view.FindViewById<TextView> (Resource.Id.txtAktionsString).Text = MainActivity.AktionsString;
			view.FindViewById<TextView> (Resource.Id.txtSelectTrackToPlaylist).Text = MainActivity.AddOneTrackString;
			view.FindViewById<TextView> (Resource.Id.txtSelectAllTrackToPlaylist).Text = MainActivity.AddAllTrackString;

			RelativeLayout add_rel = view.FindViewById<RelativeLayout>(Resource.Id.add_rel);
			RelativeLayout add_all_rel = view.FindViewById<RelativeLayout>(Resource.Id.add_all_rel);

			add_rel.Click += HandleAddTrackClick;
			add_all_rel.Click += HandleAddAllTracksClick;

			view.SetBackgroundColor(Color.Rgb(1,1,1));
			MainEngine.activity.RunOnUiThread (()=> {
				ad = new AlertDialog.Builder(MainEngine.activity);
				alertdialog = ad.Create();
				alertdialog.SetView(view);
				alertdialog.Show();
			});
		}

		/// <summary>
		/// Dismissing is posted to the UI thread. The add itself runs right away on the calling
		/// thread, and the same save rules apply as in the add-mode tap.
		/// </summary>
		void HandleAddTrackClick(object sender, EventArgs e) {
			MainEngine MainEngine = MainEngine.Instance;

			MainEngine.activity.RunOnUiThread (()=> {
				alertdialog.Dismiss ();
			});
			
			try {
				if (ucServerList.isSearch) {
					MainEngine.ucServerList.DisableSearch ();

					mainMediaItem = MainEngine.upnpBrowser.GetDB().GetMediaItem(mainDBItem.Name);

					xmlPlaylistElement newEle = new xmlPlaylistElement();
					newEle.mediaItem = mainMediaItem;
					if (MainEngine.playlist.playlist == null) {
						MainEngine.playlist.playlist = new xmlPlaylist ();
					}
					MainEngine.playlist.playlist.mediaList.Add(mainMediaItem);
					MainEngine.ucPlaylist.adapter.Add(mainMediaItem);
					MainEngine.ucPlaylist.MediaSourceChanged ();
					MainEngine.ucServerList.adapter.NotifyDataSetChanged();
				if (MainEngine.playlists.Count == 0) {
					MainEngine.SavePlaylist (true);
				} else if (MainEngine.playlist.playlist != null && MainEngine.playlist.playlist.name == MainEngine.mainActivity.PlNameDefault ()) {
					MainEngine.SavePlaylist (false);
				}

				if (MainEngine.ucPlaylist.editStat == "Delete") {
					MainEngine.ucPlaylist.ButtonEditPlaylistClicked (null, null);
				}

			} else {
				// Outside search, the track comes from the DB by stored row position.
				mainMediaItem = MainEngine.upnpBrowser.GetDB().GetMediaItem(position);
				xmlPlaylistElement newEle = new xmlPlaylistElement();
				newEle.mediaItem = mainMediaItem;

				if (MainEngine.playlist.playlist == null) {
					MainEngine.playlist.playlist = new xmlPlaylist ();
				}

				MainEngine.playlist.playlist.mediaList.Add(mainMediaItem);
				MainEngine.ucPlaylist.adapter.Add(mainMediaItem);
				MainEngine.ucPlaylist.MediaSourceChanged ();
				MainEngine.ucServerList.adapter.NotifyDataSetChanged();
				if (MainEngine.playlists.Count == 0) {
					MainEngine.SavePlaylist(true);
				} else if (MainEngine.playlist.playlist != null && MainEngine.playlist.playlist.name == MainEngine.mainActivity.PlNameDefault()) {
					MainEngine.SavePlaylist (false);
				}

				if (MainEngine.ucPlaylist.editStat == "Delete") {
					MainEngine.ucPlaylist.ButtonEditPlaylistClicked (null, null);
				}
			}
			} catch (Exception ex) {
				WriteInLogFile ("ucSCLIt :\t\t", "OnTouchEvent__ : " + ex.ToString ());
			}
		}

		/// <summary>
		/// Both the dismiss and the folder add are posted to the UI thread, in that order.
		/// </summary>
		void HandleAddAllTracksClick(object sender, EventArgs e) {
			MainEngine MainEngine = MainEngine.Instance;
				MainEngine.activity.RunOnUiThread (()=> {
			alertdialog.Dismiss ();});

				MainEngine.activity.RunOnUiThread (() => {
					MainEngine.ucServerList.AddFolder();
				});
		}

		/// <summary>
		/// Fetches this row's media item by position and scans the current playlist for an entry
		/// with the same ContentURI, using string equality. It returns false when any piece is
		/// missing or a lookup throws; exceptions are logged and not rethrown.
		/// </summary>
		public bool IsMemberOfPlaylist () {
			MainEngine MainEngine = MainEngine.Instance;
			bool _itemExists = false;
			mediaItem _newMediaItem = new mediaItem ();
			try {
				if (MainEngine != null && MainEngine.upnpBrowser != null) {
					_newMediaItem = MainEngine.upnpBrowser.GetDB ().GetMediaItem (position);
				}
			}catch (Exception e) {
				WriteInLogFile ("ucSCLIt :\t\t\t", "IsMemberOfPlaylist :\t\t" + e.ToString ());
			}
			try {
				if (_newMediaItem != null && _newMediaItem.ContentURI != null && MainEngine.playlist != null && MainEngine.playlist.playlist != null && MainEngine.playlist.playlist.mediaList != null) {
					foreach (mediaItem _mItem in MainEngine.playlist.playlist.mediaList) {
						if (_mItem != null && _mItem.ContentURI != null && _mItem.ContentURI == _newMediaItem.ContentURI) {
							_itemExists = true;
							break;
						}
					}
				}
			}catch (Exception e) {
				WriteInLogFile ("ucSCLIt :\t\t\t", "IsMemberOfPlaylist_ :\t\t" + e.ToString ());
			}
			return _itemExists;
		}

		/// <summary>
		/// Case-insensitive substring match on title or interpret text. A row that does not match
		/// becomes Invisible, not Gone, so it keeps its space; an empty search string matches every
		/// row.
		/// </summary>
		public void Search (string str) {
			WriteInLogFile ("ucSCLIt :\t\t\t", "Search :\t\t" + str);
			if (lbTitle.Text.ToLower().Contains(str.ToLower()) || lbInterpret.Text.ToLower().Contains(str.ToLower())) {
				this.Visibility = ViewStates.Visible;
			}
			else {
				this.Visibility = ViewStates.Invisible;
			}
		}

		public void UpdateInformations () {
		}

		/// <summary>
		/// Applies the same edit-icon rules as InitElement's status block. It acts only on track
		/// rows, using the isFolder flag set during binding.
		/// </summary>
		public void SwitchEditStat (string status) {
			try {
				if (isFolder == false) {
					if (status == "Add") {
						imgEdit.Visibility = ViewStates.Visible;
						if (IsMemberOfPlaylist ()) {
							imgEdit.SetImageResource (Resource.Drawable.plus_circle_red);
						} else {
							imgEdit.SetImageResource (Resource.Drawable.plus_circle);
						}
					}
					if (status == "Delete") {
						imgEdit.Visibility = ViewStates.Visible;
						imgEdit.SetImageResource (Resource.Drawable.minus_circle);
					}
					if (status == "None") {
						imgEdit.Visibility = ViewStates.Gone;
					}
				}
			} catch (Exception e) {
				WriteInLogFile ("ucSCLIt :\t\t\t", "SwitchEditStat :\t\t" + e.ToString ());
				WriteInLogFile ("ucSCLIt :\t\t\t", "SwitchEditStat :\t\t" + status);
			}
		}
		/// <summary>
		/// Writes routine and message joined with no separator, and only when the log-file setting
		/// is on.
		/// </summary>
		void WriteInLogFile(string routine, string message){
			if(MainActivity.SettingsLogFile){
				UserLog.WriteLine(routine + message);
			}
		}
	}
}
