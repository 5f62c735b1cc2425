/*
 * Builds the source-selection screen as an Android RelativeLayout. It holds a popup with a list of
 * sources, FM and DAB band buttons, an ABC input-status button and a large set of image buttons
 * that send remote commands through net_api. UpdateActiveSource rebuilds the list: it clears
 * linSources on the UI thread, copies net_api.Sources on a thread-pool thread, then posts one
 * ucSourceListItem per accepted source back to the UI thread. The UpdateActive flag stops a second
 * rebuild while one is running. The popup counts as open when canRenderer is visible, and
 * linSources is always shown or hidden with it. InitThis must be called after construction to wire
 * the command buttons.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Threading;
using Linn;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using TELLAVEL;
using static TELLAVEL.TA_Net_API;
#endregion

namespace GarneTia
{
    /// <summary>
    /// Hosts the inflated activity_ucscl layout as its only child; every view field below is looked
    /// up inside that child tree by resource id.
    /// </summary>
    public class ucSCL : RelativeLayout
    {
        #region Members
        /// <summary>
        /// AddHeader fills this container with MainEngine's shared header view, and only while it
        /// has no children.
        /// </summary>
        public LinearLayout linHeader;
        public ImageView btnSCL;
        public ImageView btnRadio;
        public ImageView btnCD;
        public ImageView btnSources;
        public ImageView btnfm;
        public ImageView btndab;
        public ImageView btnABCButton;
        /// <summary>
        /// Holds the ucSourceListItem rows rebuilt by UpdateActiveSource; each popup method shows
        /// and hides it together with canRenderer.
        /// </summary>
        public LinearLayout linSources;
        /// <summary>
        /// TogglePopUp, ClosePopup and OpenPopup read this view's visibility to decide whether the
        /// popup is open.
        /// </summary>
        public RelativeLayout canRenderer;
        public ImageView btnClosePopup;
        public ImageView btnShowSources;
        /// <summary>
        /// Set by InitTabs after the first list build, so later InitTabs calls do nothing.
        /// </summary>
        public bool TabsAreInit;

        public TextView SelectSourceLabel;

        private bool reqPopupVisible;
        /// <summary>
        /// Guards against overlapping rebuilds. UpdateActiveSource sets it when it starts, and the
        /// worker clears it when its loop ends or throws; while it is true, further calls return at
        /// once.
        /// </summary>
        private bool UpdateActive = false;
        /// <summary>
        /// Snapshot of net_api.Sources taken under that collection's lock on the worker thread; the
        /// rebuild loop walks this copy.
        /// </summary>
        private SortedList<string, ta_source> TempSources;
   
        #endregion

        #region construction
        /// <summary>
        /// Inflates the layout through MainEngine's context, looks up the views and attaches click
        /// handlers. The sources button starts Gone and the close button Visible. The command
        /// buttons are wired later, in InitThis.
        /// </summary>
        public ucSCL(Context context) : base(context)
        {
			WriteInLogFile("ucSCL :\t\t\t", "ucSCL");

            LayoutInflater inflater = (LayoutInflater)MainEngine.Instance.context.GetSystemService(Context.LayoutInflaterService);
            // Inflate with a null root returns the inflated root view; adding it as this layout's
            // child lets the FindViewById calls below search inside it.
            this.AddView(inflater.Inflate(Resource.Layout.activity_ucscl, null));

            this.linHeader = this.FindViewById<LinearLayout>(Resource.Id.linHeader);

            this.btnShowSources = this.FindViewById<ImageView>(Resource.Id.btnSources);
            btnShowSources.Click += ButtonSourcesClicked;
            this.btnShowSources.Visibility = ViewStates.Gone;

            this.btnClosePopup = this.FindViewById<ImageView>(Resource.Id.btnClosePopup);
            btnClosePopup.Click += ButtonClosePopupClicked;
            this.btnClosePopup.Visibility = ViewStates.Visible;

            this.linSources = this.FindViewById<LinearLayout>(Resource.Id.linSources);
            this.canRenderer = this.FindViewById<RelativeLayout>(Resource.Id.ren);

            this.btnfm = this.FindViewById<ImageView>(Resource.Id.btnfm);
            btnfm.Click += ButtonFMClicked;

            this.btndab = this.FindViewById<ImageView>(Resource.Id.btndab);
            btndab.Click += ButtonDABClicked;

            this.btnABCButton = this.FindViewById<ImageView>(Resource.Id.btnABCButton);
            btndab.Click += ButtonABCClicked;

            this.SelectSourceLabel = this.FindViewById<TextView>(Resource.Id.lbSourceSelect);
        }
        #endregion

        #region UserActions


        public void MediaStatusChanged()
        {
          
        }

        /// <summary>
        /// Posts the label change to the UI thread. With show true and non-empty text, a leading
        /// dot is removed before display, and the label is written and logged only when its text
        /// differs, so repeated calls with the same text do nothing. With show false the label gets
        /// a single space and goes Invisible, so it keeps its layout space.
        /// </summary>
        public void SyncSelectedSourceLabel(bool show, string text)
        {
           MainEngine me = MainEngine.Instance;
           // If the layout has no label view, both branches are skipped.
           if (SelectSourceLabel != null)
            {
              if (show)
                {
                   me.activity.RunOnUiThread(() =>
                    {
                       // Empty text leaves the label exactly as it was, including its visibility.
                       if (text != "")
                        {
                            string aux = text;
                            // Example: ".Tuner" is compared with, and shown as, "Tuner", while
                            // "Tuner" without a dot takes the else branch and is shown unchanged.
                            if (aux.Substring(0, 1) == ".")
                            {
                                if (SelectSourceLabel.Text != aux.Substring(1))
                                {
                                    this.WriteInLogFile("ucSCL :\t\t\t", "SyncSelectedSourceLable : " + show.ToString() + "  /  " + text);
                                    SelectSourceLabel.Text = aux.Substring(1);
                                    SelectSourceLabel.Visibility = ViewStates.Visible;
                                }
                            }
                            else
                            {
                                if (SelectSourceLabel.Text != text)
                                {
                                    this.WriteInLogFile("ucSCL :\t\t\t", "SyncSelectedSourceLable : " + show.ToString() + "  /  " + text);
                                    SelectSourceLabel.Text = text;
                                    SelectSourceLabel.Visibility = ViewStates.Visible;
                                }
                            }
                        }
                    });
                }
              else
                {
                   me.activity.RunOnUiThread(() =>
                    {
                        SelectSourceLabel.Text = " ";
                        SelectSourceLabel.Visibility = ViewStates.Invisible;
                    });
                }
            }
         }

        /// <summary>
        /// Decides by canRenderer alone: when it is Invisible the popup opens, and in any other
        /// state, Visible or Gone, it closes. Both branches post their change to the UI thread.
        /// </summary>
        public void TogglePopUp()
        {
            this.WriteInLogFile("ucSCL :\t\t\t", "TogglePopUp");
            
            if (canRenderer.Visibility == ViewStates.Invisible)
            {
                this.OpenPopUp();
            }
            else
            {
                this.ClosePopUp();
            }
        }

        /// <summary>
        /// Unlike ClosePopUp, this changes the views directly on the calling thread and reports
        /// whether anything changed. It returns false if canRenderer was already Invisible, and
        /// true after hiding the list and canRenderer. KeyDown passes this value back for the Back
        /// key.
        /// </summary>
        public bool ClosePopup()
        {
             this.WriteInLogFile("ucSCL :\t\t\t", "ClosePopup");

            if (this.canRenderer.Visibility == ViewStates.Invisible)
            {
                return false;
            }
            else
            {
                this.reqPopupVisible = true;

                this.linSources.Visibility = ViewStates.Invisible;
                this.canRenderer.Visibility = ViewStates.Invisible;

                return true;
            }
        }

        /// <summary>
        /// Posts the hiding of both views to the UI thread whatever their state and returns no
        /// result, so callers cannot tell whether the popup was open.
        /// </summary>
        public void ClosePopUp()
        {
            this.WriteInLogFile("ucSCL :\t\t\t", "ClosePopUp_");

            MainEngine me = MainEngine.Instance;
          
                me.activity.RunOnUiThread(() =>
                {
                    linSources.Visibility = ViewStates.Invisible;
                    canRenderer.Visibility = ViewStates.Invisible;
                });

        }

        /// <summary>
        /// Posted counterpart of ClosePopUp; it shows both views whatever their current state.
        /// </summary>
        public void OpenPopUp()
        {
            this.WriteInLogFile("ucSCL :\t\t\t", "OpenPopUp_");

             MainEngine me = MainEngine.Instance;

            me.activity.RunOnUiThread(() =>
            {
                linSources.Visibility = ViewStates.Visible;
                canRenderer.Visibility = ViewStates.Visible;
            });
        }

        /// <summary>
        /// Direct-on-caller-thread counterpart of ClosePopup: returns false when canRenderer is
        /// already Visible; otherwise it shows both views and returns true.
        /// </summary>
        public bool OpenPopup()
        {
            this.WriteInLogFile("ucSCL :\t\t\t", "OpenPopup");

            if (this.canRenderer.Visibility == ViewStates.Visible)
            {
                return false;
            }
            else
            {
                this.reqPopupVisible = false;

                this.linSources.Visibility = ViewStates.Visible;
                this.canRenderer.Visibility = ViewStates.Visible;

                return true;
            }
        }
        #endregion

        #region UserActions

        /// <summary>
        /// Click events arrive on the UI thread, so the direct ClosePopup variant can touch the
        /// views here; its result is ignored.
        /// </summary>
        void ButtonClosePopupClicked(System.Object sender, EventArgs e)
        {
            this.WriteInLogFile("ucSCL :\t\t\t", "ButtonClosePopupClicked");

             this.ClosePopup();
        }

        /// <summary>
        /// Sends three SelectSource calls in this order: "Tuner", "Radio", "FM Radio". It then
        /// records FM in the shared static flag before refreshing, because the refresh reads only
        /// that flag.
        /// </summary>
        void ButtonFMClicked(System.Object sender, EventArgs e)
        {
            net_api.SelectSource("Tuner");
            net_api.SelectSource("Radio");
            net_api.SelectSource("FM Radio");
            TA_Net_API.dab_is_selected = false;
            CheckFmDabButtonAndLogoState();
        }

        /// <summary>
        /// Sets dab_is_selected to true after selecting "DAB Radio", so the refresh below marks DAB
        /// active.
        /// </summary>
        void ButtonDABClicked(System.Object sender, EventArgs e)
        {
            net_api.SelectSource("DAB Radio");
            TA_Net_API.dab_is_selected = true;
            CheckFmDabButtonAndLogoState();
        }

        void ButtonABCClicked(System.Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Swaps the active and inactive images of the FM and DAB buttons according to
        /// TA_Net_API.dab_is_selected, and sets the sidebar player's default cover art to the
        /// matching small logo. All of it runs in one UI-thread post, so the flag is read when the
        /// post runs, not when this method is called.
        /// </summary>
        void CheckFmDabButtonAndLogoState()
        {
            MainEngine me = MainEngine.Instance;
           

            me.activity.RunOnUiThread(() =>
            {
                if (TA_Net_API.dab_is_selected)
                {
                    this.btndab.SetImageResource(Resource.Drawable.dab_active);
                    this.btnfm.SetImageResource(Resource.Drawable.fm);
                }
                else
                {
                    this.btndab.SetImageResource(Resource.Drawable.dab);
                    this.btnfm.SetImageResource(Resource.Drawable.fm_active);
                }
            
                // When the sidebar player does not exist, only the two button images change.
                if (me != null && me.ucSidebarPlayer != null)
                {
                    if (TA_Net_API.dab_is_selected)
                    {
                        me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.DAB_klein );
                    }
                    else
                    {
                        me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.FM_klein);
                    }
                }
            });
        }

        /// <summary>
        /// Maps the selected source's InputStatus to the ABC button. "ABC" shows the grey abc
        /// image, "abc" the gold one and "123" the grey 123 image. Any other value resets the
        /// button to grey abc and hides it with Invisible. The comparison is case-sensitive, so
        /// "ABC" and "abc" pick different images. With no selected source, or no button, nothing
        /// changes.
        /// </summary>
        public void UpdateABCButton()
        {
             MainEngine me = MainEngine.Instance;

            if (this.btnABCButton != null)
            {
                if (me != null)
                {
                    if (me.selectedSource != null)
                    {
                        if (me.selectedSource.InputStatus == "ABC")
                        {
                            me.activity.RunOnUiThread(() =>
                            {
                                this.btnABCButton.SetImageResource(Resource.Drawable.button_abc_grau);
                                this.btnABCButton.Visibility = ViewStates.Visible;
                            });
                        }
                        else if (me.selectedSource.InputStatus == "abc")
                        {
                            me.activity.RunOnUiThread(() =>
                            {
                                this.btnABCButton.SetImageResource(Resource.Drawable.button_abc_gold);
                                this.btnABCButton.Visibility = ViewStates.Visible;
                            });
                        }
                        else if (me.selectedSource.InputStatus == "123")
                        {
                            me.activity.RunOnUiThread(() =>
                            {
                                this.btnABCButton.SetImageResource(Resource.Drawable.button_123_grau);
                                this.btnABCButton.Visibility = ViewStates.Visible;
                            });
                        }
                        else
                        {
                            me.activity.RunOnUiThread(() =>
                            {
                                this.btnABCButton.SetImageResource(Resource.Drawable.button_abc_grau);
                                this.btnABCButton.Visibility = ViewStates.Invisible;
                             });
                        }
                    }
                }
            }   
        }

        public void ButtonSourcesClicked(object sender, EventArgs e)
        {
     
        }
 
   #endregion

        #region NonUserActions

        /// <summary>
        /// Rebuilds the source list in three stages: it clears linSources, snapshots the sources,
        /// then creates rows and adds them through RunOnUiThread. A source is listed only when
        /// mainActivity.isValidSource accepts its DeviceName and isNavBarSource rejects it. The
        /// clear is issued before the worker is queued, so it reaches the UI thread ahead of the
        /// worker's adds.
        /// </summary>
        public void UpdateActiveSource()
        {
            this.WriteInLogFile("ucSCL :\t\t\t", "UpdateActiveSource");

            MainEngine me = MainEngine.Instance;

            // A call made while a rebuild runs is dropped, not queued, so changes to Sources
            // during that time show up only at the next call.
            if (UpdateActive == false)
            {
            UpdateActive = true;

            me.activity.RunOnUiThread(() =>
            {
                if (this.linSources != null)
                {
                    this.linSources.RemoveAllViews();
                }
            }
            );

            // Everything in this delegate runs on a thread-pool thread; the rows are created here
            // but attached to linSources only through UI-thread posts.
            ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(delegate
            {
            // With net_api null, TempSources keeps the snapshot of an earlier run, or stays null
            // on the first run, and then no rows are added.
            if (net_api != null)
            {
 
                    lock (net_api.Sources)
                    {
                        // A copy, so the loop below does not enumerate Sources while another
                        // thread changes it.
                        TempSources = new SortedList<string, ta_source>(net_api.Sources);
                    }
            }

            try
            {
                if (TempSources != null)
                {
                    if(TempSources.Values != null)
                    {
                        // SortedList returns its values in key order, so the rows appear sorted by
                        // the keys of Sources.
                        foreach (ta_source source in TempSources.Values)
                        {
                            if (source != null)
                            {
                                if(me.mainActivity.isValidSource(source.DeviceName))
                                {
                                    if (!me.mainActivity.isNavBarSource(source.DeviceName))
                                    {
                                        ucSourceListItem sli = new ucSourceListItem(me.context);

                                        // InitElement sets the row's title and looks up its
                                        // check-mark view. It must run before selectedImage is
                                        // used below.
                                        sli.InitElement(source);

                                        me.activity.RunOnUiThread(() =>
                                        {
                                            this.linSources.AddView(sli);
                                        });

                                        // The selected row is matched by DeviceIndex, not by name.
                                        // Its check mark is shown through a second post, which
                                        // runs after the row's AddView post.
                                        if (me.selectedSource != null && me.selectedSource.DeviceIndex == source.DeviceIndex)
                                        {
                                            me.activity.RunOnUiThread(() =>
                                            {
                                                sli.selectedImage.Visibility = ViewStates.Visible;
                                            });

                                        }
                                    }
                                }
                            }
                        }   
                    }
                }

                // The guard is reset only after all posts are queued, not after they run on the UI
                // thread.
                UpdateActive = false;
            }
            catch(Exception e)
            {
                // Clearing the guard here too lets a later call rebuild after an exception, which
                // is only logged. Exceptions thrown inside the posted UI actions occur later on
                // the UI thread and are not caught here.
                UpdateActive = false;
                this.WriteInLogFile("ucSCL :\t\t\t", "UpdateActiveSource\t" + e.ToString());
            }
                

            }));
            }
        }

        /// <summary>
        /// Hides every row's check mark with Gone. A row calls this just before showing its own
        /// mark, so exactly one row ends up marked. It touches views directly, so it must run on
        /// the UI thread.
        /// </summary>
        public void ClearSelection()
        {
            this.WriteInLogFile("ucSCL :\t\t\t", "ClearSelection");

            for (int i = 0; i < linSources.ChildCount; i++)
            {
                (linSources.GetChildAt(i) as ucSourceListItem).selectedImage.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// One-shot wrapper around UpdateActiveSource. The flag is set as soon as that call
        /// returns, which is before its worker finishes.
        /// </summary>
        public void InitTabs()
        {
            this.WriteInLogFile("ucSCL :\t\t\t", "InitTabs");

            if (this.TabsAreInit == false)
            {
                this.UpdateActiveSource();
                this.TabsAreInit = true;
            }
        }

        /// <summary>
        /// Hides the list and the popup when the given name is a nav-bar source; any other name
        /// changes nothing.
        /// </summary>
        public void InitExtSourceSelector(string source)
        {
             this.WriteInLogFile("ucSCL :\t\t\t", "InExtSouSel :\t\t" + source);
            MainEngine me = MainEngine.Instance;
            if(me.mainActivity.isNavBarSource(source))
            {
                me.activity.RunOnUiThread(() =>
                {
                    this.linSources.Visibility = ViewStates.Invisible;
                    this.canRenderer.Visibility = ViewStates.Invisible;
                });
            }
        }

        /// <summary>
        /// Returns true only when Back closed an open popup, so the caller can tell whether the key
        /// was handled; every other key returns false.
        /// </summary>
        public bool KeyDown(Keycode keyCode)
        {
            this.WriteInLogFile("ucSCL :\t\t\t", "KeyDown");

            if (keyCode == Keycode.Back)
            {
                return this.ClosePopup();
            }

            return false;
        }

        /// <summary>
        /// Adds the shared header view on the UI thread, and only while linHeader is empty, so
        /// repeated calls do not add it twice. Exceptions from AddView, such as a view that already
        /// has a parent elsewhere, are logged and dropped. UpdateDisplay runs on the calling thread
        /// right after the post, so it may run before the header is attached.
        /// </summary>
        public void AddHeader()
        {
            this.WriteInLogFile("ucSCL :\t\t\t", "AddHeader");

            MainEngine me = MainEngine.Instance;

            me.activity.RunOnUiThread(() =>
            {
                try
                {
                    if (me.ucHeader != null && linHeader.ChildCount == 0)
                    {
                        linHeader.AddView(me.ucHeader);
                    }
                }
                catch(Exception e)
                {
                    this.WriteInLogFile("ucSCL :\t\t\t", "AddHeader : " + e.ToString());
                }
            });

            me.UpdateDisplay();
        }

    /// <summary>
    /// Wires the layout's remote-control buttons. Each click sends one TA_CMD value through
    /// SendCmdCheckMaster to net_api.SelectedDevice, which is read at click time. Handlers are
    /// attached with +=, so calling this twice makes every click send its command twice.
    /// </summary>
    public void InitThis()
    {
            this.WriteInLogFile("ucSCL :\t\t\t", "InitTabs");

            // Every lookup here is used without a null check, so each id must exist in
            // activity_ucscl.
            this.FindViewById<ImageView>(Resource.Id.btnPlayNav).Click += delegate (object sender, EventArgs e)
            {
                net_api.SendCmdCheckMaster(TA_CMD.CMD_DOWN_PREV, net_api.SelectedDevice);
            };
            this.FindViewById<ImageView>(Resource.Id.btnPause).Click += delegate (object sender, EventArgs e)
            {
                net_api.SendCmdCheckMaster(TA_CMD.CMD_UP_NEXT, net_api.SelectedDevice);
            };

            this.FindViewById<ImageView>(Resource.Id.btnStop).Click += delegate (object sender, EventArgs e)
            {
                net_api.SendCmdCheckMaster(TA_CMD.CMD_L_TUNE_DN, net_api.SelectedDevice);
            };

            this.FindViewById<ImageView>(Resource.Id.btnMute).Click += delegate (object sender, EventArgs e)
            {
                net_api.SendCmdCheckMaster(TA_CMD.CMD_R_TUNE_UP, net_api.SelectedDevice);
            };

            this.FindViewById<ImageView>(Resource.Id.btnVolMute).Click += delegate (object sender, EventArgs e)
            {
                net_api.SendCmdCheckMaster(TA_CMD.CMD_OK, net_api.SelectedDevice);
            };

            // This view sends one command on a short click and another on a long click.
            View btnVolDwn = this.FindViewById<ImageView>(Resource.Id.btnVolDwn);
            btnVolDwn.Click += delegate (object sender, EventArgs e)
            {
                net_api.SendCmdCheckMaster(TA_CMD.CMD_STOP, net_api.SelectedDevice);
            };
            btnVolDwn.LongClick += delegate (object sender, View.LongClickEventArgs e)
            {
                net_api.SendCmdCheckMaster(TA_CMD.CMD_OPEN_TRAY, net_api.SelectedDevice);
            };

            this.FindViewById<ImageView>(Resource.Id.btnVolUp).Click += delegate (object sender, EventArgs e)
            {
                net_api.SendCmdCheckMaster(TA_CMD.CMD_REPEAT, net_api.SelectedDevice);
            };
    
            this.FindViewById<ImageView>(Resource.Id.btn3DforV2).Click += delegate (object sender, EventArgs e)
            {
                net_api.SendCmdCheckMaster(TA_CMD.CMD_F6, net_api.SelectedDevice);
            };


            this.FindViewById<ImageView>(Resource.Id.btnPlayNext).Click += delegate (object sender, EventArgs e)
            {
                net_api.SendCmdCheckMaster(TA_CMD.CMD_PLAY, net_api.SelectedDevice); 
            };

            this.FindViewById<ImageView>(Resource.Id.btnTAbalance).Click += delegate (object sender, EventArgs e)
            {
                net_api.SendCmdCheckMaster(TA_CMD.CMD_TUNE_UP, net_api.SelectedDevice);
            };

            this.FindViewById<ImageView>(Resource.Id.btnCrossfadeB).Click += delegate (object sender, EventArgs e)
            {
                net_api.SendCmdCheckMaster(TA_CMD.CMD_TUNE_DN, net_api.SelectedDevice);

            };

            // This handler sends a track from the local playlist instead of a device command, but
            // only when all of the following hold: the selected source is named "SCL",
            // isDirectPlay or isPlayLiPlay is set, and PlayMode is "UPNP". It then returns before
            // CMD_NEXT, even when no track is found. In every other case CMD_NEXT goes to the
            // device.
            this.FindViewById<ImageView>(Resource.Id.btnCrossfadeS).Click += delegate (object sender, EventArgs e)
            {
                MainEngine me = MainEngine.Instance;

                if (me.selectedSource != null && me.selectedSource.DeviceName == "SCL")
                {
                    if (me.isDirectPlay == true || me.isPlayLiPlay == true)
                    {
                        if (TA_Net_API.PlayMode == "UPNP")
                        {
                            me.playlist.IncPlayIndex();

                            // Offset 0 is read after IncPlayIndex has moved the index, so the
                            // track sent follows the index change.
                            TELLAVEL.mediaItem currentSong = me.playlist.GetNextSongs(0);
                            if (currentSong != null)
                            {

                                me.SendTrackToServer(currentSong, 0, "UPNP");
                            }

                            
                            return;
                        }
                    }
                }
               net_api.SendCmdCheckMaster(TA_CMD.CMD_NEXT, net_api.SelectedDevice);
            };

            // Mirror of the handler above: it uses DecPlayIndex on the local path and sends
            // CMD_PREV as the device fallback.
            this.FindViewById<ImageView>(Resource.Id.btnPlayPrev).Click += delegate (object sender, EventArgs e)
            {
                MainEngine me = MainEngine.Instance;

                if (me.selectedSource != null && me.selectedSource.DeviceName == "SCL")
                {
                    if (me.isDirectPlay == true || me.isPlayLiPlay == true)
                    {
                        if (TA_Net_API.PlayMode == "UPNP")
                        {
                            me.playlist.DecPlayIndex();

                            TELLAVEL.mediaItem currentSong = me.playlist.GetNextSongs(0);
                            if (currentSong != null)
                            {

                                me.SendTrackToServer(currentSong, 0, "UPNP");
                            }

                            
                            return;
                        }
                    }
                }

                net_api.SendCmdCheckMaster(TA_CMD.CMD_PREV, net_api.SelectedDevice);
                
            };

            this.FindViewById<ImageView>(Resource.Id.btnShuffle).Click += delegate (object sender, EventArgs e)
            {
                net_api.SendCmdCheckMaster(TA_CMD.CMD_DISP, net_api.SelectedDevice);
            };

            this.FindViewById<ImageView>(Resource.Id.btnRepat).Click += delegate (object sender, EventArgs e)
            {
                net_api.SendCmdCheckMaster(TA_CMD.CMD_STORE, net_api.SelectedDevice);
            };

            this.FindViewById<ImageView>(Resource.Id.btnDimmerA).Click += delegate (object sender, EventArgs e)
            {
                net_api.SendCmdCheckMaster(TA_CMD.CMD_BLUE, net_api.SelectedDevice);
            };

            this.FindViewById<ImageView>(Resource.Id.btnDimmerD).Click += delegate (object sender, EventArgs e)
            {
                net_api.SendCmdCheckMaster(TA_CMD.CMD_YELLOW, net_api.SelectedDevice);

            };

            this.FindViewById<ImageView>(Resource.Id.btnDimmerL).Click += delegate (object sender, EventArgs e)
            {
                net_api.SendCmdCheckMaster(TA_CMD.CMD_WHITE, net_api.SelectedDevice);

            };

            this.FindViewById<ImageView>(Resource.Id.btnDimmerN).Click += delegate (object sender, EventArgs e)
            {
                net_api.SendCmdCheckMaster(TA_CMD.CMD_INFO, net_api.SelectedDevice);
            };

            this.FindViewById<ImageView>(Resource.Id.btnDimmerS).Click += delegate (object sender, EventArgs e)
            {
                net_api.SendCmdCheckMaster(TA_CMD.CMD_RED, net_api.SelectedDevice);

            };

            this.FindViewById<ImageView>(Resource.Id.btnDimmerF).Click += delegate (object sender, EventArgs e)
            {
                net_api.SendCmdCheckMaster(TA_CMD.CMD_GREEN, net_api.SelectedDevice);

            };

            this.FindViewById<ImageView>(Resource.Id.btnBtnPointCont).Click += delegate (object sender, EventArgs e)
            {
                   net_api.SendCmdCheckMaster(TA_CMD.CMD_0, net_api.SelectedDevice);

            };

            this.FindViewById<ImageView>(Resource.Id.btnBtnRefreshScrren).Click += delegate (object sender, EventArgs e)
            {
                   net_api.SendCmdCheckMaster(TA_CMD.CMD_1, net_api.SelectedDevice);

            };

            this.FindViewById<ImageView>(Resource.Id.btnBtnPhone).Click += delegate (object sender, EventArgs e)
            {
                   net_api.SendCmdCheckMaster(TA_CMD.CMD_2, net_api.SelectedDevice);

            };

            this.FindViewById<ImageView>(Resource.Id.btnHome).Click += delegate (object sender, EventArgs e)
            {
                   net_api.SendCmdCheckMaster(TA_CMD.CMD_3, net_api.SelectedDevice);
            };

            this.FindViewById<ImageView>(Resource.Id.btnOka).Click += delegate (object sender, EventArgs e)
            {
                   net_api.SendCmdCheckMaster(TA_CMD.CMD_4, net_api.SelectedDevice);

            };

            this.FindViewById<ImageView>(Resource.Id.btn3DClear).Click += delegate (object sender, EventArgs e)
            {
                   net_api.SendCmdCheckMaster(TA_CMD.CMD_5, net_api.SelectedDevice);

            };

            this.FindViewById<ImageView>(Resource.Id.btnlivepath).Click += delegate (object sender, EventArgs e)
            {
                   net_api.SendCmdCheckMaster(TA_CMD.CMD_6, net_api.SelectedDevice);

            };

            this.FindViewById<ImageView>(Resource.Id.btnArcPlus).Click += delegate (object sender, EventArgs e)
            {
                   net_api.SendCmdCheckMaster(TA_CMD.CMD_7, net_api.SelectedDevice);

            };

            this.FindViewById<ImageView>(Resource.Id.BtnAudioPath).Click += delegate (object sender, EventArgs e)
            {
                   net_api.SendCmdCheckMaster(TA_CMD.CMD_8, net_api.SelectedDevice);

            };

            this.FindViewById<ImageView>(Resource.Id.btnTestSynchro).Click += delegate (object sender, EventArgs e)
            {
                   net_api.SendCmdCheckMaster(TA_CMD.CMD_9, net_api.SelectedDevice);
            };

            this.FindViewById<ImageView>(Resource.Id.btnShuffleAll).Click += delegate (object sender, EventArgs e)
            {
                net_api.SendCmdCheckMaster(TA_CMD.CMD_CURUP, net_api.SelectedDevice);	
            };

            this.FindViewById<ImageView>(Resource.Id.btnShuffleTrack).Click += delegate (object sender, EventArgs e)
            {
                net_api.SendCmdCheckMaster(TA_CMD.CMD_SYS_SETUP, net_api.SelectedDevice);	
            };

            this.FindViewById<ImageView>(Resource.Id.btnRepatTrack).Click += delegate (object sender, EventArgs e)
            {
                net_api.SendCmdCheckMaster(TA_CMD.CMD_LOUD, net_api.SelectedDevice);
            };

            this.FindViewById<ImageView>(Resource.Id.btnABCButton).Click += delegate (object sender, EventArgs e)
            {
                net_api.SendCmdCheckMaster(TA_CMD.CMD_BLUE, net_api.SelectedDevice);
            };
            #endregion

    }
    
    /// <summary>
    /// Writes routine and message joined together to UserLog, but only while
    /// MainActivity.SettingsLogFile is true. The callers still build their message strings either
    /// way.
    /// </summary>
    private void WriteInLogFile(string routine, string message)
        {
            if (MainActivity.SettingsLogFile == true)
            {
                UserLog.WriteLine(routine + message);
            }
        }
    }
}
