/*
 * A navigation bar of six image tabs (SCL, UPnP, radio, CD, internet radio and sources) that
 * switches the main activity between screens. The tabs start hidden. InitTabs or
 * InitTabsWithoutClear shows the ones that match names in TA_Net_API.net_api.Sources, and always
 * shows UPnP and internet radio. Each click first resets every icon to its blue variant through
 * DefaultButtonLayout, then asks MainEngine.Instance.mainActivity to switch screen, then sets the
 * clicked tab to its white variant. The SyncButtons methods do the same for the source the engine
 * already has selected, so they can run off the UI thread, and they post their view changes
 * through engine.activity.RunOnUiThread. State is shared through the MainEngine singleton and the
 * static TA_Net_API flags for DAB availability and selection.
 */
using System;
using System.Collections.Generic;
using Android.Util;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.OS;
using Linn;
using TELLAVEL;

namespace GarneTia
{
    public class ucNavigation : LinearLayout
    {
        /// <summary>
        /// Set from the inflated layout in the constructor; not used again in this class.
        /// </summary>
        public LinearLayout linNavigation;

        /// <summary>
        /// The six tabs are public so other code can reach them. Each is wired to its click handler
        /// once, in the constructor.
        /// </summary>
        public ImageView btnSCL;
        public ImageView btnUpnp;
        public ImageView btnRadio;
        public ImageView btnCD;
        public ImageView btnInternetRadio;
        public ImageView btnSources;

        /// <summary>
        /// Replaced with a new list copied from net_api.Sources.Values on every InitTabs or
        /// InitTabsWithoutClear call, so it holds the source snapshot taken by the most recent
        /// call.
        /// </summary>
        public List<ta_source> sourceList = new List<ta_source>();

        /// <summary>
        /// The inflater comes from MainEngine.Instance.context, not from the context passed in. The
        /// layout is inflated with a null parent and then added as a child of this LinearLayout.
        /// </summary>
        public ucNavigation(Context context) :base(context)
        {
            WriteInLogFile("ucNavi", "");
            LayoutInflater inflater = (LayoutInflater)MainEngine.Instance.context.GetSystemService(Context.LayoutInflaterService);
            this.AddView(inflater.Inflate(Resource.Layout.ucNavigation, null));

            // FindViewById searches this view's children, so these lookups only find the tabs
            // because the inflated layout was added just above. A missing id would give null and
            // fail at the next Click += line.
            linNavigation = FindViewById<LinearLayout>(Resource.Id.linNavigation);

            btnSCL = FindViewById<ImageView>(Resource.Id.btnSCL);
            btnSCL.Click += ButtonSclClicked;

            btnUpnp = FindViewById<ImageView>(Resource.Id.btnUPnP);
            btnUpnp.Click += ButtonUpnpClicked;

            btnRadio = FindViewById<ImageView>(Resource.Id.btnRadio);
            btnRadio.Click += ButtonRadioClicked;

            btnCD = FindViewById<ImageView>(Resource.Id.btnCD);
            btnCD.Click += ButtonCDClicked;

            btnInternetRadio = FindViewById<ImageView>(Resource.Id.btnInternetRadio);
            btnInternetRadio.Click += ButtonInternetRadioClicked;

            btnSources = FindViewById<ImageView>(Resource.Id.btnSources);
            btnSources.Click += ButtonSourcesClick;
            WriteInLogFile("ucNavi :\t\t\t", "ClearButtons_0");
            // Ends construction with every tab hidden; the tabs reappear only when InitTabs or
            // InitTabsWithoutClear sees matching sources.
            ClearButtons();
        }

        /// <summary>
        /// Resets all six icons to their blue, unselected state and hides ucSCL's show-sources
        /// button. Every click handler and Sync method calls this before highlighting one tab in
        /// white.
        /// </summary>
        public void DefaultButtonLayout()
        {
            WriteInLogFile("ucNavi :\t\t\t", "DefaultButtonLayout");
            MainEngine engine = MainEngine.Instance;

            // Read on the calling thread before anything is posted. SwitchToPlayScreen receives
            // this method's name as its argument.
            if (MainActivity.isPlayScreenMode)
            {
                engine.mainActivity.SwitchToPlayScreen("DefaultButtonLayout");
            }
            
            // On the UI thread RunOnUiThread runs the action at once, so a click handler that sets
            // a white icon right after this call is not overwritten. Off the UI thread the action
            // is queued, and a white icon posted afterwards still runs after it.
            engine.activity.RunOnUiThread(() =>
            {
                btnUpnp.SetImageResource(Resource.Drawable.blue_stream);
                btnRadio.SetImageResource(Resource.Drawable.blue_radio);
                btnCD.SetImageResource(Resource.Drawable.blue_disc);

                // Renderers whose Model is exactly "BRATAZA Streaming Board" use the "2" icon
                // variants for the SCL and internet radio tabs. Every other renderer, and the case
                // where no renderer is active, uses the plain icons. The same check appears
                // wherever these two icons are set, and all copies must agree.
                if (engine.activeRenderer != null && engine.activeRenderer.Model == "BRATAZA Streaming Board")
                {
                    btnSCL.SetImageResource(Resource.Drawable.blue_nsdp2);
                    btnInternetRadio.SetImageResource(Resource.Drawable.blue_ir2);
                }
                else
                {
                    btnSCL.SetImageResource(Resource.Drawable.blue_nsdp);
                    btnInternetRadio.SetImageResource(Resource.Drawable.blue_ir);
                }
                
                btnSources.SetImageResource(Resource.Drawable.blue_inputs);

                // Hides the 'Sources' button
                if (engine.ucSCL != null)
                {
                    // Invisible keeps the button's space in its layout. The check allows this to
                    // run before the engine has an ucSCL.
                    engine.ucSCL.btnShowSources.Visibility = ViewStates.Invisible;
                } 
            });
        }

        /// <summary>
        /// Click events arrive on the UI thread, so the white icon below is set directly and lands
        /// after the blue reset that DefaultButtonLayout just ran.
        /// </summary>
        private void ButtonInternetRadioClicked(object sender, EventArgs e)
        {
            WriteInLogFile("ucNavi :\t\t\t", "ButtonInternetRadioClicked");
            DefaultButtonLayout();
            MainEngine engine = MainEngine.Instance;

            engine.mainActivity.SwitchToInternetRadio();

            if (engine.activeRenderer != null && engine.activeRenderer.Model == "BRATAZA Streaming Board")
            {
                btnInternetRadio.SetImageResource(Resource.Drawable.white_ir2);
            }
            else
            {
                btnInternetRadio.SetImageResource(Resource.Drawable.white_ir);
            }
        }

        /// <summary>
        /// Same pattern as the other handlers: reset icons, switch the screen to CD, then highlight
        /// this tab.
        /// </summary>
        private void ButtonCDClicked(object sender, EventArgs e)
        {
            WriteInLogFile("ucNavi :\t\t\t", "ButtonCDClicked");
            DefaultButtonLayout();
            MainEngine.Instance.mainActivity.SwitchToCD();
            btnCD.SetImageResource(Resource.Drawable.white_disc);
        }

        /// <summary>
        /// Switches to the tuner screen without touching TA_Net_API.dab_is_selected; only
        /// SyncButtons sets that flag.
        /// </summary>
        private void ButtonRadioClicked(object sender, EventArgs e)
        {
            WriteInLogFile("ucNavi :\t\t\t", "ButtonRadioClicked");
            DefaultButtonLayout();
            MainEngine.Instance.mainActivity.SwitchToTuner();
            btnRadio.SetImageResource(Resource.Drawable.white_radio);
        }

        /// <summary>
        /// Public, and it ignores its sender and event arguments, so other code can call it
        /// directly as well as through Click.
        /// </summary>
        public void ButtonUpnpClicked(object sender, EventArgs e)
        {
            WriteInLogFile("ucNavi :\t\t\t", "ButtonUpnpClicked");
            DefaultButtonLayout();
            MainEngine.Instance.mainActivity.SwitchToUpnp();
            btnUpnp.SetImageResource(Resource.Drawable.white_stream);
        }

        private void ButtonSclClicked(object sender, EventArgs e)
        {
            WriteInLogFile("ucNavi :\t\t\t", "ButtonSclClicked");
            DefaultButtonLayout();
            MainEngine engine = MainEngine.Instance;
            engine.mainActivity.SwitchToSCL();

            if (engine.activeRenderer != null && engine.activeRenderer.Model == "BRATAZA Streaming Board")
            {
                btnSCL.SetImageResource(Resource.Drawable.white_nsdp2);
            }
            else
            {
                btnSCL.SetImageResource(Resource.Drawable.white_nsdp);
            }
        }

        /// <summary>
        /// After the switch, the sources popup on ucSCL is toggled only when the static
        /// MainActivity.ShowSourceList flag is set and an ucSCL exists.
        /// </summary>
        public void ButtonSourcesClick(object sender, EventArgs e)
        {
            WriteInLogFile("ucNavi :\t\t\t", "ButtonSourcesClick");
            DefaultButtonLayout();
            MainEngine engine = MainEngine.Instance;
            engine.mainActivity.SwitchToSources();
            btnSources.SetImageResource(Resource.Drawable.white_inputs);

            if (MainActivity.ShowSourceList && engine.ucSCL != null)
            {
                engine.ucSCL.TogglePopUp();
            }
        }

        /// <summary>
        /// Runs the same steps as ButtonUpnpClicked under a different log tag. The image is set
        /// without posting, so callers need to be on the UI thread.
        /// </summary>
        public void setUPnP()
        {
            WriteInLogFile("ucNavi :\t\t\t", "BackToUpnpClicked");
            DefaultButtonLayout();
            MainEngine.Instance.mainActivity.SwitchToUpnp();
            btnUpnp.SetImageResource(Resource.Drawable.white_stream);
        }

        /// <summary>
        /// Posts a single action that hides each tab that is currently Visible. A tab already
        /// Invisible or Gone is left as it is, so a Gone tab stays Gone.
        /// </summary>
        public void ClearButtons()
        {
            WriteInLogFile("ucNavi :\t\t\t", "ClearButtons_1");
            MainEngine engine = MainEngine.Instance;
            engine.activity.RunOnUiThread(() =>
            {
                if (btnUpnp != null)
                {
                    if (btnUpnp.Visibility == ViewStates.Visible)
                    {
                        btnUpnp.Visibility = ViewStates.Invisible;
                    }
                }
                if (btnInternetRadio != null)
                {
                    if (btnInternetRadio.Visibility == ViewStates.Visible)
                    {
                        btnInternetRadio.Visibility = ViewStates.Invisible;
                    }
                }
                if (btnSCL != null)
                {
                    if (btnSCL.Visibility == ViewStates.Visible)
                    {
                        btnSCL.Visibility = ViewStates.Invisible;
                    }
                }
                if (btnRadio != null)
                {
                    if (btnRadio.Visibility == ViewStates.Visible)
                    {
                        btnRadio.Visibility = ViewStates.Invisible;
                    }
                }
                if (btnCD != null)
                {
                    if (btnCD.Visibility == ViewStates.Visible)
                    {
                        btnCD.Visibility = ViewStates.Invisible;
                    }
                }
                if (btnSources != null)
                {
                    if (btnSources.Visibility == ViewStates.Visible)
                    {
                        btnSources.Visibility = ViewStates.Invisible;
                    }
                }
            });
        }

        /// <summary>
        /// Resets the icons, then treats internet radio as the current screen. The white icon is
        /// posted only for the model singled out by the icon check; the other branch prepares the
        /// SCL remote-control view instead.
        /// </summary>
        public void SyncButtonsIR()
        {
            WriteInLogFile("ucNavi :\t\t\t", "SyncButtonsIR");
            MainEngine engine = MainEngine.Instance;
            DefaultButtonLayout();
            if (engine.activeRenderer != null && engine.activeRenderer.Model == "BRATAZA Streaming Board")
            {
                engine.activity.RunOnUiThread(() =>
                {
                    btnInternetRadio.SetImageResource(Resource.Drawable.white_ir2);
                });
            }
            else
            {
                // For renderers other than the BRATAZA board, the SCL remote-control view is set up
                // before switching to internet radio, and the internet radio icon is not set to
                // white here.
                engine.mainActivity.InitRCView("SCL");

            }
            // Runs in both branches after the icon work has been posted. Because the icon change
            // is posted, this method can be called from a background thread.
            engine.mainActivity.SwitchToInternetRadio();
        }

        /// <summary>
        /// Posting the white stream icon after DefaultButtonLayout's own post keeps blue-then-white
        /// order even when this is called off the UI thread.
        /// </summary>
        public void SyncButtonsUPnP()
        {
            WriteInLogFile("ucNavi :\t\t\t", "SyncButtonsUPnP");
            MainEngine engine = MainEngine.Instance;
            DefaultButtonLayout();
            engine.activity.RunOnUiThread(() =>
            {
                btnUpnp.SetImageResource(Resource.Drawable.white_stream);
            });
            engine.mainActivity.SwitchToUpnp();     
        }

        /// <summary>
        /// Picks the tab and remote-control view from engine.selectedSource.DeviceName,
        /// upper-cased, so case does not matter here. selectedSource and its DeviceName must be
        /// non-null; nothing in this method catches an exception. For example, "Usb Media" becomes
        /// "USB MEDIA", which goes to InitRCView("SCL") and the SCL tab. A name matching none of
        /// the branches goes to InitRCView("SRC") and the sources tab.
        /// </summary>
        public void SyncButtons()
        {
            WriteInLogFile("ucNavi :\t\t\t", "SyncButtons");
            MainEngine engine = MainEngine.Instance;
            DefaultButtonLayout();
            if (engine.selectedSource.DeviceName.ToUpper() == "SCL" || engine.selectedSource.DeviceName.ToUpper() == "USB MEDIA")
            {
                engine.mainActivity.InitRCView("SCL");
                engine.activity.RunOnUiThread(() =>
                {
                    if (engine.activeRenderer != null && engine.activeRenderer.Model == "BRATAZA Streaming Board")
                    {
                        btnSCL.SetImageResource(Resource.Drawable.white_nsdp2);
                    }
                    else
                    {
                        btnSCL.SetImageResource(Resource.Drawable.white_nsdp);
                    }
                });
            }
            else if (engine.selectedSource.DeviceName.ToUpper() == "DISC")
            {
                engine.mainActivity.InitRCView("DISC");
                engine.activity.RunOnUiThread(() =>
                {
                    btnCD.SetImageResource(Resource.Drawable.white_disc);
                });
            }
            else if (engine.selectedSource.DeviceName.ToUpper() == "FM RADIO" || engine.selectedSource.DeviceName.ToUpper() == "RADIO" || engine.selectedSource.DeviceName.ToUpper() == "TUNER")
            {
                // FM RADIO, RADIO and TUNER share the radio tab with DAB RADIO. This flag is what
                // tells the two kinds apart, and it is set before InitRCView is called.
                TA_Net_API.dab_is_selected = false;
                engine.mainActivity.InitRCView("TUNER");
                engine.activity.RunOnUiThread(() =>
                {
                    btnRadio.SetImageResource(Resource.Drawable.white_radio);
                });
            }
            else if (engine.selectedSource.DeviceName.ToUpper() == "DAB RADIO")
            {
                // DAB gets its own remote-control view name but the same radio tab icon as the FM
                // branch.
                TA_Net_API.dab_is_selected = true;
                engine.mainActivity.InitRCView("DAB RADIO");
                engine.activity.RunOnUiThread(() =>
                {
                    btnRadio.SetImageResource(Resource.Drawable.white_radio);
                });
            }
            else
            {
                engine.mainActivity.InitRCView("SRC");
                engine.activity.RunOnUiThread(() =>
                {
                    btnSources.SetImageResource(Resource.Drawable.white_inputs);                 
                });
            }
        }
        
        /// <summary>
        /// Shows tabs for the current sources without hiding the old ones first, so a tab whose
        /// source has gone stays visible. Visibility is checked on the calling thread, and a show
        /// is posted only for a tab that is Invisible at that moment. "SCL" and "Disc" are compared
        /// with exact case here, and "USB MEDIA" is not matched. Such a source therefore counts as
        /// left over and brings up the Sources tab.
        /// </summary>
        public void InitTabsWithoutClear()
        {
            WriteInLogFile("ucNavi :\t\t\t", "InitTabs");

            MainEngine engine = MainEngine.Instance;
            
            try
            {
                // Copies the dictionary values into a list. The published sourcelistcount then
                // matches this snapshot.
                sourceList = new List<ta_source>(TA_Net_API.net_api.Sources.Values);
                TA_Net_API.net_api.sourcelistcount = sourceList.Count;
                // Reset before the loop so the flag reflects only the sources in this snapshot.
                TA_Net_API.dab_is_available = false;
                int sourcesWithTab = 0;

                foreach (ta_source source in sourceList)
                {
                    // Each name test is a separate if, not else-if, so one source adds at most 1
                    // to sourcesWithTab only because the names are distinct.
                    if (source.DeviceName == "SCL")
                    {
                        if (btnSCL.Visibility == ViewStates.Invisible)
                        {
                            engine.activity.RunOnUiThread(() =>
                            {
                                btnSCL.Visibility = ViewStates.Visible;
                            });
                        }
                        sourcesWithTab++;
                    }
                    if (source.DeviceName == "Disc")
                    {
                        if (btnCD.Visibility == ViewStates.Invisible)
                        {
                            engine.activity.RunOnUiThread(() =>
                            {
                                btnCD.Visibility = ViewStates.Visible;
                            });
                        }
                        sourcesWithTab++;
                    }
                    if (source.DeviceName.ToUpper() == "FM RADIO" || source.DeviceName.ToUpper() == "TUNER" || source.DeviceName.ToUpper() == "RADIO" || source.DeviceName.ToUpper() == "DAB RADIO")
                    {
                        // With several radio-type sources, any DAB source among them sets the
                        // flag.
                        if (source.DeviceName.ToUpper() == "DAB RADIO")
                        {
                            TA_Net_API.dab_is_available = true;
                        }

                        if (btnRadio.Visibility == ViewStates.Invisible)
                        {
                            engine.activity.RunOnUiThread(() =>
                            {
                                btnRadio.Visibility = ViewStates.Visible;
                            });
                        }
                        sourcesWithTab++;
                    }         
                }

                // sourcesWithTab counts the sources that have a dedicated tab. Any source left over gets
                // the generic Sources tab. For example, 5 sources with SCL, Disc and FM matched
                // gives 3 < 5, so Sources is shown. With 3 of 3 matched, Sources stays hidden.
                if (sourcesWithTab < TA_Net_API.net_api.Sources.Values.Count)
                {
                    if (btnSources.Visibility != ViewStates.Visible)
                    {
                        engine.activity.RunOnUiThread(() =>
                        {
                            btnSources.Visibility = ViewStates.Visible;
                        });
                    }
                }

                // UPnP and internet radio do not depend on any source and are shown on every
                // successful run.
                if (btnUpnp.Visibility != ViewStates.Visible)
                {
                    engine.activity.RunOnUiThread(() =>
                    {
                        btnUpnp.Visibility = ViewStates.Visible;
                    });
                }

                if (btnInternetRadio.Visibility != ViewStates.Visible)
                {
                    engine.activity.RunOnUiThread(() =>
                    {
                        btnInternetRadio.Visibility = ViewStates.Visible;
                    });
                }

                // After the bar is rebuilt, ucSCL's TabsAreInit flag is cleared and its InitTabs
                // is called.
                if (engine.ucSCL != null)
                {
                    engine.ucSCL.TabsAreInit = false;
                    engine.ucSCL.InitTabs();
                }
            }
            catch (Exception ex)
            {
                UserLog.WriteLine("InitTabs  : " + ex.ToString());
                return;
            }
        }

        /// <summary>
        /// Hides all tabs, then shows those that match the current sources. The show checks run
        /// inside the posted actions, so they see the state left by ClearButtons' hide.
        /// </summary>
        public void InitTabs()
        {
            WriteInLogFile("ucNavi :\t\t\t", "InitTabs");

            MainEngine engine = MainEngine.Instance;

            try
            {
                
                // The hide is posted to the UI thread, so each show below is posted after it and
                // checks the visibility there.
                ClearButtons();
                sourceList = new List<ta_source>(TA_Net_API.net_api.Sources.Values);
                TA_Net_API.net_api.sourcelistcount = sourceList.Count;
                TA_Net_API.dab_is_available = false;
                int sourcesWithTab = 0;

                foreach (ta_source source in sourceList)
                {
                    // Matching is case-insensitive here, and both SCL and USB MEDIA sources map to
                    // the SCL tab. For example, sources "SCL", "USB Media" and "Aux" give
                    // sourcesWithTab 2 against a count of 3, so the Sources tab is shown as well.
                    if (source.DeviceName.ToUpper() == "SCL" || source.DeviceName.ToUpper() == "USB MEDIA")
                    {
                        engine.activity.RunOnUiThread(() =>
                        {
                            if (btnSCL.Visibility == ViewStates.Invisible)
                            {
                                btnSCL.Visibility = ViewStates.Visible;
                            }
                        });
                        sourcesWithTab++;
                    }
                    // Unlike the other tests in this loop, the Disc test compares exact case.
                    if (source.DeviceName == "Disc")
                    {
                        engine.activity.RunOnUiThread(() =>
                        {
                            if (btnCD.Visibility == ViewStates.Invisible)
                            {
                                btnCD.Visibility = ViewStates.Visible;
                            }
                        });
                        sourcesWithTab++;
                    }
                    if (source.DeviceName.ToUpper() == "FM RADIO" || source.DeviceName.ToUpper() == "TUNER" || source.DeviceName.ToUpper() == "RADIO" || source.DeviceName.ToUpper() == "DAB RADIO")
                    {
                        if (source.DeviceName.ToUpper() == "DAB RADIO")
                        {
                            TA_Net_API.dab_is_available = true;
                        }

                        engine.activity.RunOnUiThread(() =>
                        {
                            if (btnRadio.Visibility == ViewStates.Invisible)
                            {
                                btnRadio.Visibility = ViewStates.Visible;
                            }
                        });
                        sourcesWithTab++;
                    }
                }

                // Compared against the live dictionary's count. In the three-source example above,
                // 2 < 3, so the Sources tab is shown.
                if (sourcesWithTab < TA_Net_API.net_api.Sources.Values.Count)
                {
                    engine.activity.RunOnUiThread(() =>
                    {
                        if (btnSources.Visibility != ViewStates.Visible)
                        {
                            btnSources.Visibility = ViewStates.Visible;
                        }
                    });
                }
               
                // Each show is its own posted action, queued in order after the ClearButtons hide.
                engine.activity.RunOnUiThread(() =>
                {
                    if (btnUpnp.Visibility != ViewStates.Visible)
                    {
                        btnUpnp.Visibility = ViewStates.Visible;
                    }
                });
                
                engine.activity.RunOnUiThread(() =>
                {
                    if (btnInternetRadio.Visibility != ViewStates.Visible)
                    {
                        btnInternetRadio.Visibility = ViewStates.Visible;
                    }
                });
                
                if (engine.ucSCL != null)
                {
                    engine.ucSCL.TabsAreInit = false;
                    engine.ucSCL.InitTabs();
                }
            }
            catch (Exception ex)
            {
                // Same handling as in InitTabsWithoutClear: the error is logged unconditionally
                // and the remaining steps are skipped.
                UserLog.WriteLine("InitTabs  : " + ex.ToString());
                return;
            }
        }

        /// <summary>
        /// Writes routine and message joined with no separator, and only when
        /// MainActivity.SettingsLogFile is set. The callers therefore put their own tabs and colon
        /// at the end of the routine string.
        /// </summary>
        private void WriteInLogFile(string routine, string message)
        {
            if (MainActivity.SettingsLogFile)
            {
                UserLog.WriteLine(routine + message);
            }
        }
    }
}
