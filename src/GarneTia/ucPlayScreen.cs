/*
 * Drives the now-playing panel. It inflates the playscreen layout, wires the transport buttons to
 * commands sent through TA_Net_API.net_api, and repaints the labels, progress bar, status icon,
 * repeat and shuffle icons and cover art from ta_source snapshots and the MainEngine singleton's
 * current item. View changes are posted to the UI thread through engine.activity.RunOnUiThread.
 * Fields prefixed temp_ hold the last values shown, so repeated calls with unchanged data skip the
 * UI post. Streaming-service skips are debounced by one shared timer whose Elapsed handler asks
 * tuneinBrowser for the next song.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using TELLAVEL;
using Linn;
using Android.Graphics.Drawables;
using UrlImageViewHelper;
using System.Threading;
using System.Timers;
using Java.Lang;

namespace GarneTia
{
    /// <summary>
    /// A LinearLayout that adds the inflated playscreen view as a child. The public view fields are
    /// assigned in the constructor and in InitButtons, so they are null until construction has
    /// finished.
    /// </summary>
    public class ucPlayScreen : LinearLayout
    {
        public TextView lbArtist;
        public TextView lbSong;
        public TextView lbAlbum;
        public TextView lbCurrentTime;
        public TextView lbMaxTime;
        public TextView lbBitrate;
        public TextView lbFormat;
        public ImageView imgCover;
        public ImageView imgPlay;
        public ImageView btnShuffle;
        public ImageView btnRepeat;
        public ImageView btnStop;
        public ImageView btnPlay;
        public ImageView btnSkipBack;
        public ImageView btnFastBack;
        public ImageView btnFastForw;
        public ImageView btnSkipForw;
        public LinearLayout layoutPB;
        /// <summary>
        /// The item whose cover was last loaded. UpdateInformation compares its ContentURI with the
        /// engine's current item to decide whether to fetch cover art again.
        /// </summary>
        public mediaItem CurrentmediaItem;
        /// <summary>
        /// Last title, artist and album written to the labels. UpdateInformation posts new text
        /// only when at least one of these differs from what the source reports.
        /// </summary>
        private string temp_artist = "";
        private string temp_title = "";
        private string temp_album = "";
        /// <summary>
        /// Last CurrentTrackTime rendered. It starts at 0, so a track still at time 0 does not
        /// update the time display until its time moves.
        /// </summary>
        private int temp_time;
        /// <summary>
        /// Bitmap last decoded or read from the cover view. It is used only to compare its size
        /// with the view's measured size when choosing a scale type.
        /// </summary>
        private Bitmap temp_Cover_Image;
        public ProgressBar pbProgress;
        /// <summary>
        /// Created by the first streaming-mode skip tap and then reused by both skip buttons. Its
        /// interval is whatever that first tap set: 1500 ms if it was forward, 750 ms if it was
        /// back.
        /// </summary>
        private System.Timers.Timer SkipTimer;

        public ucPlayScreen(Context context) : base(context)
        {
            WriteInLogFile("ucPlaScr :\t\t", "ucPlayScreen");
            // Inflates through the engine's stored context rather than the constructor argument.
            // The inflated tree is added to this layout so that the FindViewById calls below can
            // reach its children.
            LayoutInflater inflater = (LayoutInflater)MainEngine.Instance.context.GetSystemService(Context.LayoutInflaterService);
            this.AddView(inflater.Inflate(Resource.Layout.playscreen, null));

            lbArtist = (TextView)FindViewById(Resource.Id.Label_Playscreen_Artist);
            lbSong = (TextView)FindViewById(Resource.Id.Label_Playscreen_Song);
            lbAlbum = (TextView)FindViewById(Resource.Id.Label_Playscreen_Album);
            lbCurrentTime = (TextView)FindViewById(Resource.Id.Label_PlayScreen_Time);
            imgCover = (ImageView)FindViewById(Resource.Id.imgCover);

            pbProgress = (ProgressBar)FindViewById(Resource.Id.pBar_PlayTime);
            // The progress bar and its container stay hidden until UpdateInformation sees a track
            // with a positive total time.
            pbProgress.Visibility = ViewStates.Invisible;
            imgPlay = (ImageView)FindViewById(Resource.Id.imgPlay);
            lbMaxTime = (TextView)FindViewById(Resource.Id.Label_PlayScreen_MaxTime);
            lbBitrate = (TextView)FindViewById(Resource.Id.Label_Playscreen_Bitrate);
            lbFormat = (TextView)FindViewById(Resource.Id.Label_Playscreen_Format);
            btnShuffle = (ImageView)FindViewById(Resource.Id.btn_shuffle_button);
            btnRepeat = (ImageView)FindViewById(Resource.Id.btn_repeat_button);
            layoutPB = this.FindViewById<LinearLayout>(Resource.Id.layout_PB);
            layoutPB.Visibility = ViewStates.Invisible;

            // InitButtons looks views up with FindViewById, so it must run after the layout has
            // been added above.
            InitButtons();

            // Shuffle is wired here, while the other buttons are wired in InitButtons. btnShuffle
            // is assigned a few lines above, which this subscription needs.
            btnShuffle.Click += ButtonShuffleClicked;
        }
        /// <summary>
        /// Maps the source's media status onto the status icon and the repeat and shuffle icons. It
        /// returns without touching any view when the source or its MediaStatus is null.
        /// </summary>
        public void MediaStatusChanged(ta_source source)
        {
            MainEngine engine = MainEngine.Instance;
            if (source == null)
                return;
            if (source.MediaStatus == null)
                return;
            // Only the low four bits of status are compared; for example, a status of 0x23 is
            // treated as 3. When those bits are zero, the else branch below hides the icon.
            if ((source.MediaStatus.status & 0x0F) != 0)
            {
                // The icon is first made visible and then given its image. A nonzero value that
                // matches none of the listed cases hides it again with a second post.
                engine.activity.RunOnUiThread(() =>
                {
                    imgPlay.Visibility = ViewStates.Visible;
                });
                if ((source.MediaStatus.status & 0x0F) == ta_source.MS_PLAY) // playing
                {
                    engine.activity.RunOnUiThread(() =>
                    {
                        imgPlay.SetImageResource(Resource.Drawable.pause_normal);
                    });
                }
                else if ((source.MediaStatus.status & 0x0F) == ta_source.MS_PAUSE) // paused
                {
                    engine.activity.RunOnUiThread(() =>
                    {
                        imgPlay.SetImageResource(Resource.Drawable.play_normal);
                    });
                }
                else if ((source.MediaStatus.status & 0x0F) == 6) // buffering
                {
                    engine.activity.RunOnUiThread(() =>
                    {
                        imgPlay.SetImageResource(Resource.Drawable.status_buffering);
                    });
                }
                else if ((source.MediaStatus.status & 0x0F) == 7) // connecting
                {
                    engine.activity.RunOnUiThread(() =>
                    {
                        imgPlay.SetImageResource(Resource.Drawable.status_connect);
                    });
                }
                else
                {
                    engine.activity.RunOnUiThread(() =>
                    {
                        imgPlay.Visibility = ViewStates.Gone;
                    });
                }
            }
            else
            {
                engine.activity.RunOnUiThread(() =>
                {
                    imgPlay.Visibility = ViewStates.Gone;
                });
            }

            // Repeat carries both modes. Values 0, 1 and 2 give repeat off, all and one with
            // shuffle off; 11 gives shuffle on with repeat off, and 12 gives shuffle on with
            // repeat one. Any other value leaves both icons as they were.
            if (source.MediaStatus.Repeat == 0)
            {
                engine.activity.RunOnUiThread(() =>
                {
                    btnRepeat.SetImageResource(Resource.Drawable.btn_repeat_off);
                    btnShuffle.SetImageResource(Resource.Drawable.btn_shuffle_off);
                });
            }
            else if (source.MediaStatus.Repeat == 1)
            {
                engine.activity.RunOnUiThread(() =>
                {
                    btnRepeat.SetImageResource(Resource.Drawable.btn_repeat_all);
                    btnShuffle.SetImageResource(Resource.Drawable.btn_shuffle_off);
                });
            }
            else if (source.MediaStatus.Repeat == 2)
            {
                engine.activity.RunOnUiThread(() =>
                {
                    btnRepeat.SetImageResource(Resource.Drawable.btn_repeat_one);
                    btnShuffle.SetImageResource(Resource.Drawable.btn_shuffle_off);
                });
            }
            else if (source.MediaStatus.Repeat == 11)
            {
                engine.activity.RunOnUiThread(() =>
                {
                    btnRepeat.SetImageResource(Resource.Drawable.btn_repeat_off);
                    btnShuffle.SetImageResource(Resource.Drawable.btn_shuffle_on);
                });
            }
            else if (source.MediaStatus.Repeat == 12)
            {
                engine.activity.RunOnUiThread(() =>
                {
                    btnRepeat.SetImageResource(Resource.Drawable.btn_repeat_one);
                    btnShuffle.SetImageResource(Resource.Drawable.btn_shuffle_on);
                });
            }
        }

        /// <summary>
        /// Sends CMD_F6 to the selected device only when the network API exists. The handler does
        /// not change the shuffle icon; MediaStatusChanged sets it from the Repeat value the device
        /// reports.
        /// </summary>
        private void ButtonShuffleClicked(object sender, EventArgs e)
        {
            WriteInLogFile("ucPlaScr :\t\t", "ButtonShuffleClicked");
            if (TA_Net_API.net_api != null)
                TA_Net_API.net_api.SendCmdCheckMaster(TA_CMD.CMD_F6, TA_Net_API.net_api.SelectedDevice);
        }

        /// <summary>
        /// Sends the play command and then flips the engine's local pause flag, so one button acts
        /// as both play and pause. When isPause is true it becomes false; otherwise it becomes true
        /// only if an item is current. RefreshPlayDisplay then redraws from those flags.
        /// </summary>
        public void PlayCommand()
        {
            WriteInLogFile("ucPlaScr :\t\t", "PlayCommand");
            TA_Net_API.net_api.SendCmdCheckMaster(TA_CMD.CMD_PLAY, TA_Net_API.net_api.SelectedDevice);
            MainEngine me = MainEngine.Instance;
            if (me.isPause)
            {
                me.isPause = false;
            }
            else
            {
                if (me.currentMediaItem != null)
                    me.isPause = true;
            }
            me.RefreshPlayDisplay();
        }

        /// <summary>
        /// Looks up the transport buttons and attaches click handlers that close over the engine
        /// instance captured here. Each call adds another handler to every button.
        /// </summary>
        public void InitButtons()
        {
            WriteInLogFile("ucPlaScr :\t\t", "InitButtons");
            MainEngine me = MainEngine.Instance;
            btnStop = this.FindViewById<ImageView>(Resource.Id.btn_stop);
            // Stop sends CMD_STOP, clears the labels and progress bar on the UI thread, and resets
            // the engine's current item and play flags. This is the same reset that ClearInfo
            // performs, plus the command and the playlist index change.
            btnStop.Click += (a, b) =>
            {
                TA_Net_API.net_api.SendCmdCheckMaster(TA_CMD.CMD_STOP, TA_Net_API.net_api.SelectedDevice);
                me.playlist.currentIndex = 9999999;
                me.activity.RunOnUiThread(() =>
                {
                    this.lbAlbum.Text = "";
                    this.lbArtist.Text = "";
                    this.lbCurrentTime.Text = "";
                    this.lbSong.Text = "";
                    this.pbProgress.Visibility = ViewStates.Invisible;
                    this.layoutPB.Visibility = ViewStates.Invisible;
                    this.pbProgress.Progress = 0;
                    

                });
                // These engine fields are written at once on the calling thread, while the label
                // clearing above is only queued for the UI thread.
                me.currentMediaItem = null;
                me.isDirectPlay = false;
                me.isPlayLiPlay = false;
                me.isPlay = false;
                me.isPause = false;
                me.SetDefaultImages();
                me.RefreshPlayDisplay();
            };
            this.btnRepeat = this.FindViewById<ImageView>(Resource.Id.btn_repeat_button);
            // Repeat goes through SendCMD rather than SendCmdCheckMaster like the other buttons.
            // The repeat icon is updated later by MediaStatusChanged, not here.
            btnRepeat.Click += (a, b) =>
            {
                TA_Net_API.net_api.SendCMD(TA_CMD.CMD_REPEAT, TA_Net_API.net_api.SelectedDevice);
            };

            this.btnPlay = this.FindViewById<ImageView>(Resource.Id.btn_play);
            btnPlay.Click += (a, b) =>
            {
                this.PlayCommand();
            };
            // Fast forward and fast back send the tune-up and tune-down commands to the selected
            // device.
            btnFastForw = this.FindViewById<ImageView>(Resource.Id.btn_fast_fr);
            btnFastForw.Click += (a, b) =>
            {
                TA_Net_API.net_api.SendCmdCheckMaster(TA_CMD.CMD_TUNE_UP, TA_Net_API.net_api.SelectedDevice);
            };
            btnFastBack = this.FindViewById<ImageView>(Resource.Id.btn_fast_fb);
            btnFastBack.Click += (a, b) =>
            {
                TA_Net_API.net_api.SendCmdCheckMaster(TA_CMD.CMD_TUNE_DN, TA_Net_API.net_api.SelectedDevice);
            };
            btnSkipForw = this.FindViewById<ImageView>(Resource.Id.btn_skip_fr);
            btnSkipForw.Click += (a, b) =>
            {
                // In UPNP mode, the playlist index is advanced and the track now at offset 0 is
                // sent at once; nothing is sent if GetNextSongs returns null. Play modes other
                // than UPNP and the three streaming names do nothing.
                if (TA_Net_API.PlayMode == "UPNP")
                {
                    me.playlist.IncPlayIndex();
                    mediaItem mi = me.playlist.GetNextSongs(0);
                    if (mi != null)
                    {
                        me.SendTrackToServer(mi, 0, "UPNP");
                    }
                }
                else if (TA_Net_API.PlayMode == "DEEZER" || TA_Net_API.PlayMode == "TIDAL" || TA_Net_API.PlayMode == "QOBUZ")
                {
                    // For the streaming services the index moves right away, but the track request
                    // waits until SkipTimer fires. Each tap restarts the timer, so a burst of
                    // taps sends only one request, after the last tap.
                    me.tuneinBrowser.IncrementPlayIndex();
                    // Creation and restart of the timer run inside UI-thread posts, so two quick
                    // taps cannot both see the field as null and build two timers.
                    me.activity.RunOnUiThread(() =>
                   {
                       if (SkipTimer == null)
                       {
                           SkipTimer = new System.Timers.Timer();
                           SkipTimer.Interval = 1500;
                           SkipTimer.Elapsed += new System.Timers.ElapsedEventHandler(NextTrack);
                           SkipTimer.Start();
                       }
                       else
                       {
                           // Stop followed by Start restarts the full interval, which is what
                           // makes the debounce. For example, with a 1500 ms interval, taps at 0
                           // ms and 1000 ms fire NextTrack once, at about 2500 ms.
                           SkipTimer.Stop();
                           SkipTimer.Start();
                       }
                   });
                }
            };
            btnSkipBack = this.FindViewById<ImageView>(Resource.Id.btn_skip_to_fb);
            btnSkipBack.Click += (a, b) =>
            {
                if (TA_Net_API.PlayMode == "UPNP")
                {
                    // In UPNP mode, back moves the playlist index down and sends the track at
                    // offset 0, mirroring the forward button.
                    me.playlist.DecPlayIndex();
                    mediaItem mi = me.playlist.GetNextSongs(0);
                    if (mi != null)
                    {
                        me.SendTrackToServer(mi, 0, "UPNP");
                    }
                }
                else if (TA_Net_API.PlayMode == "DEEZER" || TA_Net_API.PlayMode == "TIDAL" || TA_Net_API.PlayMode == "QOBUZ")
                {
                    // Same debounce as the forward button; both buttons share the one SkipTimer
                    // and the same NextTrack handler.
                    me.tuneinBrowser.DecreasePlayIndex();
                    me.activity.RunOnUiThread(() =>
                    {
                        if (SkipTimer == null)
                        {
                            SkipTimer = new System.Timers.Timer();
                            // If back is the first skip tapped, the shared timer is created with
                            // 750 ms and keeps that interval for later forward taps too.
                            SkipTimer.Interval = 750;
                            SkipTimer.Elapsed += new System.Timers.ElapsedEventHandler(NextTrack);
                            SkipTimer.Start();
                        }
                        else
                        {
                            SkipTimer.Stop();
                            SkipTimer.Start();
                        }
                    });
                }
            };
        }

        /// <summary>
        /// Runs on a timer thread when SkipTimer elapses; the skip buttons have already moved the
        /// index by then. Stopping the timer first makes it fire once per burst instead of once
        /// every interval.
        /// </summary>
        protected void NextTrack(object sender, ElapsedEventArgs e)
        {
            SkipTimer.Stop();
            MainEngine engine = MainEngine.Instance;
            if (engine.tuneinBrowser != null)
            {
                // When the current item's Hash is nonzero, its Stop URL is browsed first. The 100
                // ms sleep on this timer thread then separates that request from the next-song
                // request.
                if (TA_Net_API.net_api.current_item.Hash != 0)
                {
                    engine.tuneinBrowser.BrowseEventURL(TA_Net_API.net_api.current_item.Stop, false);
                }
                System.Threading.Thread.Sleep(100);
                // Only Deezer calls SetSkip before GetNextSong(0, true); Tidal and Qobuz go
                // straight to GetNextSong.
                if (TA_Net_API.PlayMode == "DEEZER")
                    engine.tuneinBrowser.SetSkip();
                engine.tuneinBrowser.GetNextSong(0, true);
            }
        }

        /// <summary>
        /// Empties the text labels and hides the progress display on the UI thread, then resets the
        /// engine's current item and play flags and lets the engine restore default images. No
        /// command is sent to the device, and the max-time, bitrate and format labels keep their
        /// text.
        /// </summary>
        public void ClearInfo()
        {
            MainEngine me = MainEngine.Instance;
            me.activity.RunOnUiThread(() =>
            {
                this.lbAlbum.Text = "";
                this.lbArtist.Text = "";
                this.lbCurrentTime.Text = "";
                this.lbSong.Text = "";
                this.pbProgress.Visibility = ViewStates.Invisible;
                this.layoutPB.Visibility = ViewStates.Invisible;
                this.pbProgress.Progress = 0;
            });
            me.currentMediaItem = null;
            me.isDirectPlay = false;
            me.isPlayLiPlay = false;
            me.isPlay = false;
            me.isPause = false;
            me.SetDefaultImages();
            me.RefreshPlayDisplay();
        }

        /// <summary>
        /// Maps a numeric format code to a display name, with "unknown" for any code not listed.
        /// Two codes, 30 and 95, both return AIFF.
        /// </summary>
        public string ConvMimeType(int mime_code)
        {
            WriteInLogFile("ucPlaScr :\t\t", "ConvMimeType : \t\t" + mime_code);
            string itemmimetype = "unknown";
            switch (mime_code)
            {
                case 52:
                    itemmimetype = "WAV";
                    break;
                case 62:
                    itemmimetype = "WMA";
                    break;
                case 72:
                    itemmimetype = "LPCM L16";
                    break;
                case 73:
                    itemmimetype = "LPCM L8";
                    break;
                case 49:
                    itemmimetype = "MP3";
                    break;
                case 83:
                    itemmimetype = "AAC";
                    break;
                case 84:
                    itemmimetype = "MP4/M4A/AAC";
                    break;
                case 85:
                    itemmimetype = "OGG";
                    break;
                case 86:
                    itemmimetype = "FLAC";
                    break;
                case 30:
                    itemmimetype = "AIFF";
                    break;
                case 95:
                    itemmimetype = "AIFF";
                    break;
                case 96:
                    itemmimetype = "M4A/ALAC";
                    break;
                case 97:
                    itemmimetype = "LPCM L24";
                    break;
            }
            return itemmimetype;
        }

        /// <summary>
        /// Enables skip forward at full opacity only while TunInBrowser.DeezerSkips is above zero.
        /// At zero or below, the button is disabled and drawn at alpha 25 out of 255.
        /// </summary>
        public void SetSkips()
        {
            MainEngine.Instance.activity.RunOnUiThread(() =>
            {
                if (TunInBrowser.DeezerSkips > 0)
                {
                    this.btnSkipForw.Enabled = true;
                    this.btnSkipForw.ImageAlpha = 255;
                }
                else
                {
                    this.btnSkipForw.Enabled = false;
                    this.btnSkipForw.ImageAlpha = 25;
                }
            });
        }

        /// <summary>
        /// Enables or greys out the transport buttons according to the source's device name,
        /// compared in upper case. A disabled button is drawn at alpha 25 and an enabled one at
        /// 255. A name matching none of the four listed names leaves every button as it was.
        /// DeviceName must be non-null because ToUpper is called on it.
        /// </summary>
        public void SetButtons(ta_source source)
        {
            MainEngine engine = MainEngine.Instance;
            if (source.DeviceName.ToUpper() == ("SCL") || source.DeviceName.ToUpper() == ("UPNP/DLNA"))
            {
                engine.activity.RunOnUiThread(() =>
                {
                    btnShuffle.Enabled = true;
                    btnRepeat.Enabled = true;
                    btnStop.Enabled = true;
                    btnPlay.Enabled = true;
                    btnSkipBack.Enabled = true;
                    btnFastBack.Enabled = true;
                    btnFastForw.Enabled = true;
                    btnSkipForw.Enabled = true;

                    btnShuffle.ImageAlpha = 255;
                    btnRepeat.ImageAlpha = 255;
                    btnStop.ImageAlpha = 255;
                    btnPlay.ImageAlpha = 255;
                    btnSkipBack.ImageAlpha = 255;
                    btnFastBack.ImageAlpha = 255;
                    btnFastForw.ImageAlpha = 255;
                    btnSkipForw.ImageAlpha = 255;
                });
              
            }
            else if (source.DeviceName.ToUpper() == ("INTERNET RADIO") || source.DeviceName.ToUpper() == ("INTERNET"))
            {
                if (TELLAVEL.TA_Net_API.PlayMode == "TIDAL" || TELLAVEL.TA_Net_API.PlayMode == "DEEZER" || TELLAVEL.TA_Net_API.PlayMode == "QOBUZ")
                {
                    // An active Deezer flow allows only play, stop and, while skips remain, skip
                    // forward.
                    if (TELLAVEL.TA_Net_API.PlayMode == "DEEZER" && ucIntertRadioItem.DeezerFlowIsActive)
                    {
                        engine.activity.RunOnUiThread(() =>
                        {
                            btnShuffle.Enabled = false;
                            btnRepeat.Enabled = false;
                            btnStop.Enabled = true;
                            btnPlay.Enabled = true;
                            btnSkipBack.Enabled = false;
                            btnFastBack.Enabled = false;
                            btnFastForw.Enabled = false;
                            if (TunInBrowser.DeezerSkips > 0)
                            {
                                this.btnSkipForw.Enabled = true;
                                this.btnSkipForw.ImageAlpha = 255;
                            }
                            else
                            {
                                this.btnSkipForw.Enabled = false;
                                this.btnSkipForw.ImageAlpha = 25;
                            }
                            btnShuffle.ImageAlpha = 25;
                            btnRepeat.ImageAlpha = 25;
                            btnStop.ImageAlpha = 255;
                            btnPlay.ImageAlpha = 255;
                            btnSkipBack.ImageAlpha = 25;
                            btnFastBack.ImageAlpha = 25;
                            btnFastForw.ImageAlpha = 25;
                        });
                    }
                    else
                    {
                        engine.activity.RunOnUiThread(() =>
                        {
                            btnShuffle.Enabled = true;
                            btnRepeat.Enabled = true;
                            btnStop.Enabled = true;
                            btnPlay.Enabled = true;
                            btnSkipBack.Enabled = true;
                            btnFastBack.Enabled = true;
                            btnFastForw.Enabled = true;
                            // Here skip forward stays enabled at zero skips because the test is >=
                            // 0, whereas the flow branch above needs at least one skip.
                            if (TunInBrowser.DeezerSkips >= 0)
                            {
                                this.btnSkipForw.Enabled = true;
                                this.btnSkipForw.ImageAlpha = 255;
                            }
                            else
                            {
                                this.btnSkipForw.Enabled = false;
                                this.btnSkipForw.ImageAlpha = 25;
                            }
                            btnShuffle.ImageAlpha = 255;
                            btnRepeat.ImageAlpha = 255;
                            btnStop.ImageAlpha = 255;
                            btnPlay.ImageAlpha = 255;
                            btnSkipBack.ImageAlpha = 255;
                            btnFastBack.ImageAlpha = 255;
                            btnFastForw.ImageAlpha = 255;
                        });
                    }
                }
                else
                {
                    // Other internet play modes leave only stop usable; play and every skip and
                    // seek button are greyed out.
                    engine.activity.RunOnUiThread(() =>
                    {
                        btnShuffle.Enabled = false;
                        btnRepeat.Enabled = false;
                        btnStop.Enabled = true;
                        btnPlay.Enabled = false;
                        btnSkipBack.Enabled = false;
                        btnFastBack.Enabled = false;
                        btnFastForw.Enabled = false;
                        btnSkipForw.Enabled = false;

                        btnShuffle.ImageAlpha = 25;
                        btnRepeat.ImageAlpha = 25;
                        btnStop.ImageAlpha = 255;
                        btnPlay.ImageAlpha = 25;
                        btnSkipBack.ImageAlpha = 25;
                        btnFastBack.ImageAlpha = 25;
                        btnFastForw.ImageAlpha = 25;
                        btnSkipForw.ImageAlpha = 25;
                    });
                }
            }
        }

        /// <summary>
        /// Refreshes the cover, labels and time display from the engine's current item and the
        /// given source, posting only what changed. Exceptions are caught and logged together with
        /// the device name, so a failure part way through keeps whatever updates were already
        /// posted.
        /// </summary>
        public void UpdateInformation(ta_source source)
        {
            MainEngine engine = MainEngine.Instance;
                try
                {
                    if (engine != null)
                    {
                        if (engine.currentMediaItem != null)
                        {
                            if (CurrentmediaItem != null)
                            {
                                if (CurrentmediaItem.ContentURI != engine.currentMediaItem.ContentURI) // to be able to check whether the url has changed though the cover has been downloaded
                                {
                                    // The big art URL is preferred over the normal one.
                                    // CurrentmediaItem is updated only when a cover URL is used,
                                    // so after a fall back to the default cover the next call
                                    // tries again. A null AlbumArtURL skips the cover step
                                    // entirely, even when a big URL exists.
                                    if (engine.currentMediaItem.AlbumArtURL != null)
                                    {
                                        if (engine.currentMediaItem.AlbumBigArtURL != null && engine.currentMediaItem.AlbumBigArtURL != "")
                                        {
                                            UpdateCoverArt(engine.currentMediaItem.AlbumBigArtURL);
                                            CurrentmediaItem = engine.currentMediaItem;
                                        }
                                        else if (engine.currentMediaItem.AlbumArtURL != "")
                                        {
                                            UpdateCoverArt(engine.currentMediaItem.AlbumArtURL);
                                            CurrentmediaItem = engine.currentMediaItem;
                                        }
                                        else
                                            DefaultCoverArt();
                                    }
                                }
                            }
                            else
                            {
                                CurrentmediaItem = new mediaItem(); // added to activate the coverart loading which follows next
                            }
                        }
                        // song title
                        if (temp_title != source.GetTrackName() ||
                                temp_artist != source.GetTrackArtist() ||
                                temp_album != source.GetAlbumName())
                        {
                            // The cache fields are assigned before the post, and the lambda reads
                            // those fields when it runs on the UI thread.
                            temp_title = source.GetTrackName();
                            temp_artist = source.GetTrackArtist();
                            temp_album = source.GetAlbumName();

                            engine.activity.RunOnUiThread(() =>
                            {
                                lbSong.Text = temp_title;
                                lbArtist.Text = temp_artist;
                                lbAlbum.Text = temp_album;
                            });
                        }
                        if (source.TotalTrackTime > 0) // a playscreen is only playing something when total time is greater than 0!
                        {
                            //track playtime
                            if (temp_time != source.CurrentTrackTime)
                            {
                                // Example: a TotalTrackTime of 125 gives Floor(125/60.0) = 2
                                // minutes and 125 - 120 = 5 seconds, padded to "05", so lbMaxTime
                                // shows 2:05; a total of 600 shows 10:00. The block reruns only
                                // when CurrentTrackTime changes.
                                temp_time = source.CurrentTrackTime;
                                double seconds_ = System.Math.Floor(source.TotalTrackTime - (System.Math.Floor(source.TotalTrackTime / 60.0) * 60.0)); // math.floor is for rounding to the lower value
                                string seconds = "";
                                if (seconds_ < 10)
                                    seconds = "0" + seconds_;
                                else
                                    seconds = seconds_.ToString();
                                engine.activity.RunOnUiThread(() =>
                                {
                                    lbCurrentTime.Text = source.GetTrackTime();
                                    pbProgress.Visibility = ViewStates.Visible;
                                    layoutPB.Visibility = ViewStates.Visible;
                                    // Max is set to the total and Progress to the current time in
                                    // the same units, so the bar fills in proportion to the time
                                    // played.
                                    pbProgress.Max = source.TotalTrackTime;
                                    lbMaxTime.Text = System.Math.Floor(source.TotalTrackTime / 60.0) + ":" + seconds;
                                    pbProgress.Progress = source.CurrentTrackTime;
                                });
                            }
                        }
                        else
                        {
                            // A total of zero or less hides the bar and its container, but the
                            // labels keep their text.
                            engine.activity.RunOnUiThread(() =>
                            {
                                pbProgress.Visibility = ViewStates.Invisible;
                                layoutPB.Visibility = ViewStates.Invisible;
                            });
                        }
                    }
                }
                catch (System.Exception e)
                {
                    WriteInLogFile("ucPlaScr :\t\t", "UpdateInformation_ : \t\t" + e.ToString());
                    WriteInLogFile("ucPlaScr :\t\t", "UpdateInformation_ : \t\t" + source.DeviceName);
                }
        }

        /// <summary>
        /// Sets the three labels directly, bypassing the temp_ cache, so a later UpdateInformation
        /// overwrites them whenever the source's values differ from that cache. Null arguments
        /// become empty text.
        /// </summary>
        public void UpdateTextInformation(string song, string artist, string album)
        {
            WriteInLogFile("ucPlaScr :\t\t", "UpdateInformation_text " + song + "  /  " + artist + "  /  " + album);
            MainEngine engine = MainEngine.Instance;
            engine.activity.RunOnUiThread(() =>
            {
                if (lbSong != null)
                {
                    lbSong.Text = song != null ? song : "";
                }
                if (lbArtist != null)
                {
                    lbArtist.Text = artist != null ? artist : "";
                }
                if (lbAlbum != null)
                {
                    lbAlbum.Text = album != null ? album : "";
                }
            });
        }

        /// <summary>
        /// Loads the item's normal album art URL through UpdateCoverArt. mi must be non-null
        /// because its ContentURI is read for the log line.
        /// </summary>
        public void UpdateCover(mediaItem mi)
        {
            WriteInLogFile("ucPlaScr :\t\t", "SetCoverImageViewSize :" + mi.ContentURI);
            UpdateCoverArt(mi.AlbumArtURL);
        }

        /// <summary>
        /// Starts an asynchronous load of url into the cover view. Then, on a thread-pool thread,
        /// it waits one second and picks a scale type from the size of the loaded bitmap.
        /// </summary>
        public void SetCoverImageViewSize (string url)
        {
            WriteInLogFile("ucPlaScr :\t\t", "SetCoImViSi :\t\t" + url);
            MainEngine me = MainEngine.Instance;
            me.activity.RunOnUiThread(() =>
            {
               imgCover.SetUrlDrawable(url);
            });

            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    // The one-second sleep gives SetUrlDrawable time to place a drawable. If the
                    // drawable is still null, nothing changes; a drawable that is not a
                    // BitmapDrawable makes the cast throw, which is caught and logged below.
                    System.Threading.Thread.Sleep(1000);
                    BitmapDrawable bitmapdrawable = (BitmapDrawable)imgCover.Drawable;
                    if (bitmapdrawable != null)
                    {
                        temp_Cover_Image = bitmapdrawable.Bitmap;
                        // A bitmap larger than the view in either dimension gets CenterInside,
                        // which shrinks it to fit; one that fits in both dimensions gets
                        // FitCenter, which scales it to fill the view. Example: a 600x600 cover in
                        // a 400x400 view uses CenterInside.
                        if (temp_Cover_Image.Height > imgCover.MeasuredHeight ||
                            temp_Cover_Image.Width > imgCover.MeasuredWidth)
                        {
                            me.activity.RunOnUiThread(() =>
                            {
                                imgCover.SetScaleType(ImageView.ScaleType.CenterInside);
                            });

                        }
                        else
                        {
                            me.activity.RunOnUiThread(() =>
                            {
                                imgCover.SetScaleType(ImageView.ScaleType.FitCenter);
                            });
                        }
                    }
                }
                catch (System.Exception e)
                {
                    Linn.UserLog.WriteLine("SetCoImViSi " + e.ToString());
                }
            });
        }

        /// <summary>
        /// Decides between loading url and showing the default cover, based on the engine's focus.
        /// The url argument is never tested itself; instead an empty-string check runs on the
        /// current item's AlbumArtURL for streaming modes and FOCUS_SL, on the radio logo for other
        /// FOCUS_IR modes, and on the playlist item's AlbumArtURL for FOCUS_PL. A null item, an
        /// empty field or any other focus leads to DefaultCoverArt.
        /// </summary>
        public void UpdateCoverArt(string url)
        {
            WriteInLogFile("ucPlaScr :\t\t", "UpdCoverArt :\t\t" + url);
            MainEngine me = MainEngine.Instance;
            if (me.currentFocus == MainEngine.FOCUS_IR) // tunein
            {
                if (TA_Net_API.PlayMode == "TIDAL" || TA_Net_API.PlayMode == "DEEZER" || TA_Net_API.PlayMode == "QOBUZ")
                {
                    if (me.currentMediaItem != null)
                    {

                        if (me.currentMediaItem.AlbumArtURL != "")
                        {
                            SetCoverImageViewSize(url);
                        }
                        else
                            DefaultCoverArt();
                    }
                    else DefaultCoverArt();
                }
                else
                {
                    if (me.currentRadioItem != null)
                    {
                        if (me.currentRadioItem.vti.Logo != "")
                        {
                            SetCoverImageViewSize(url);
                        }
                        else
                            DefaultCoverArt();
                    }
                    else DefaultCoverArt();
                }
            }
            else if (me.currentFocus == MainEngine.FOCUS_PL) // playlist
            {
                if (me.playlist.currentMediaItem != null)
                {
                    if (me.playlist.currentMediaItem.AlbumArtURL != "")
                    {
                        SetCoverImageViewSize(url);
                    }
                    else
                        DefaultCoverArt();
                }
                else DefaultCoverArt();
            }
            else if (me.currentFocus == MainEngine.FOCUS_SL) // space
            {
                if (me.currentMediaItem != null)
                {
                    if (me.currentMediaItem.AlbumArtURL != "")
                    {
                        SetCoverImageViewSize(url);
                    }
                    else
                        DefaultCoverArt();
                }
                else DefaultCoverArt();
            }
            else
            {
                DefaultCoverArt();
            }
        }

        /// <summary>
        /// Shows the drawable300x300 resource, decoding it only to compare its size with the view.
        /// Larger in either dimension gives CenterInside; otherwise it gets Center, which shows it
        /// unscaled. Before the view has been measured its measured size is 0, so CenterInside is
        /// chosen. Exceptions are caught and logged.
        /// </summary>
        public void DefaultCoverArt()
        {
            WriteInLogFile("ucPlaScr :\t\t", "DefaultCoverArt");
            MainEngine me = MainEngine.Instance;
            try
            {
                temp_Cover_Image = BitmapFactory.DecodeResource(me.context.Resources, Resource.Drawable.drawable300x300);
                if (temp_Cover_Image.Height > imgCover.MeasuredHeight ||
                    temp_Cover_Image.Width > imgCover.MeasuredWidth)
                {
                    me.activity.RunOnUiThread(() =>
                    {
                        imgCover.SetScaleType(ImageView.ScaleType.CenterInside);
                    });

                }
                else
                {
                    me.activity.RunOnUiThread(() =>
                    {
                        imgCover.SetScaleType(ImageView.ScaleType.Center);
                    });
                }
                me.activity.RunOnUiThread(() =>
                {
                    imgCover.SetImageResource(Resource.Drawable.drawable300x300);
                });
            }
            catch (System.Exception e)
            {
                Linn.UserLog.WriteLine("DefaultCoverArt" + e.ToString());
            }
        }
        /// <summary>
        /// Works like the parameterless version for any resource id. It does nothing when the
        /// decode returns null or imgCover is null, and it catches no exceptions.
        /// </summary>
        public void DefaultCoverArt(int resid)
        {
            WriteInLogFile("ucPlaScr :\t\t", "DefaultCoverArt :\t" + resid);
            MainEngine me = MainEngine.Instance;
            temp_Cover_Image = BitmapFactory.DecodeResource(me.context.Resources, resid);
            if (temp_Cover_Image != null && imgCover != null)
            {
                if (temp_Cover_Image.Height > imgCover.MeasuredHeight ||
                     temp_Cover_Image.Width > imgCover.MeasuredWidth)
                {
                    me.activity.RunOnUiThread(() =>
                    {
                        imgCover.SetScaleType(ImageView.ScaleType.CenterInside);
                    });
                }
                else
                {
                    me.activity.RunOnUiThread(() =>
                    {
                        imgCover.SetScaleType(ImageView.ScaleType.Center);
                    });
                }
                me.activity.RunOnUiThread(() =>
                {
                    imgCover.SetImageResource(resid);
                });
            }
        }

        /// <summary>
        /// Writes to the user log only while MainActivity.SettingsLogFile is on. Callers still
        /// build their message strings either way.
        /// </summary>
        void WriteInLogFile(string routine, string message)
        {
            if (GarneTia.MainActivity.SettingsLogFile)
                Linn.UserLog.WriteLine(routine + message);
        }
    }
}
