using System;
using System.Timers;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using UrlImageViewHelper;

namespace GarneTia
{
    /// <summary>
    /// Holds the inflated sidebar view and its widgets, and the per-instance caches (track texts,
    /// shown media item, saved speaker states, last volume source) that later updates are compared
    /// against.
    /// </summary>
    public class ucSidebarPlayer
    {
        

        /// <summary>
        /// Volume dial, null until the constructor's delayed work item adds it, so callers such as
        /// HandleUpdateSpeakerInformations and UpdateVolumeInformation check it for null before
        /// use.
        /// </summary>
        private VolumeButtonView vol;

        /// <summary>
        /// Source whose volume was last reported; VolumeTextTimer_Elapsed applies it again when the
        /// label hides. It starts as a source built with -1 until the first UpdateVolumeInformation
        /// call replaces it.
        /// </summary>
        private TELLAVEL.ta_source last_master = new TELLAVEL.ta_source(-1);

        private Android.Widget.LinearLayout linPlaylist;

        /// <summary>
        /// Root of the inflated layout; every widget field below is looked up inside it.
        /// </summary>
        public Android.Widget.RelativeLayout view;
        public Android.Widget.LinearLayout mainView;
        public Android.Widget.AbsoluteLayout linVolume;
        public Android.Widget.TextView lbSong;
        public Android.Widget.TextView lbArtist;
        public Android.Widget.TextView lbAlbum;
        public Android.Widget.ImageView imgCoverArt;
        /// <summary>
        /// Last bitmap decoded from a resource or taken from the cover view; it is used only to
        /// compare its size with the view's measured size when a scale type is chosen.
        /// </summary>
        private Bitmap temp_Cover_Image;
        public Android.Widget.ImageButton SizeButton;
        
        /// <summary>
        /// Item whose cover is currently shown. Its ContentURI is compared with MainEngine's
        /// current item so the cover reloads only when the track changes; on first sight it is set
        /// to an empty mediaItem so the next update has something to compare against.
        /// </summary>
        public TELLAVEL.mediaItem CurrentmediaItem;
        public LinearLayout linDisplay;
        public ImageButton btnPlay;
        public ImageButton btnSpeaker;
        public ImageButton btnStop;
        public ImageButton btnZoneControl;
        public ImageButton btnUpperToneControl;
        public ImageButton btnLowerToneControl;
        public TextView VolumeText;
        public TextView lbCurrentTimeSBP;
        public TextView lbMaxTimeSBP;
        public ProgressBar pbMainSBP;
        public LinearLayout linProgressSBP;
        /// <summary>
        /// Last source that UpdateInformation wrote to the log; the comparison is by reference, so
        /// only a change of source object is logged.
        /// </summary>
        public TELLAVEL.ta_source LogFileSource;
        
       
        /// <summary>
        /// Speaker A and B states saved by Mute just before it mutes, so that a later Mute with
        /// both speakers off can send the command matching the saved pair.
        /// </summary>
        private bool OldSpeakerAStatus;
        private bool OldSpeakerBStatus;
        private bool OldSpeakerCommand;
        /// <summary>
        /// One-second timer, created once on the UI thread by UpdateVolumeInformation, that hides
        /// the volume label after reports stop arriving; each report restarts it.
        /// </summary>
        System.Timers.Timer volumeTextTimer;

        private string currentUrl = "";


        /// <summary>
        /// Last track texts seen by UpdateInformation; labels are rewritten only when one of them
        /// differs from the source. Resetting them to empty makes the next report that carries any
        /// text rewrite the labels.
        /// </summary>
        string temp_artist = "";
        string temp_title = "";
        string temp_album = "";

        /// <summary>
        /// Inflates the layout, registers this instance on MainEngine, binds the widget fields and
        /// wires the button handlers. Every other member assumes this has run, since they use the
        /// bound widgets without binding them again.
        /// </summary>
        public ucSidebarPlayer()
		{
            
            WriteInLogFile("ucSiBaPl :\t\t", "ucSidebarPlayer");

            MainEngine me = MainEngine.Instance;
            LayoutInflater li = (LayoutInflater)me.context.GetSystemService(Context.LayoutInflaterService);
            // Inflated without a parent, so the layout is not attached to any container here; view
            // is the detached root.
            this.view = (RelativeLayout)li.Inflate(Resource.Layout.ucSidebarPlayer, null);

            linPlaylist = this.view.FindViewById<LinearLayout>(Resource.Id.linPlaylist);

            mainView = this.view.FindViewById<LinearLayout>(Resource.Id.mainView);

            // Registered before the widgets are bound, so the engine can reach this instance from
            // this point on.
            me.ucSidebarPlayer = this;


            lbSong = this.view.FindViewById<TextView>(Resource.Id.song);
            lbArtist = this.view.FindViewById<TextView>(Resource.Id.artist);
            lbAlbum = this.view.FindViewById<TextView>(Resource.Id.album);
            linDisplay = this.view.FindViewById<LinearLayout>(Resource.Id.linDisplay);
            VolumeText = this.view.FindViewById<TextView>(Resource.Id.TextVolume);

            btnPlay = this.view.FindViewById<ImageButton>(Resource.Id.btnPlay);
            btnSpeaker = this.view.FindViewById<ImageButton>(Resource.Id.btnSpeaker);
            btnStop = this.view.FindViewById<ImageButton>(Resource.Id.btnStop);
            btnZoneControl = this.view.FindViewById<ImageButton>(Resource.Id.btnZoneControl);
            btnUpperToneControl = this.view.FindViewById<ImageButton>(Resource.Id.btnUpperToneControl);
            btnLowerToneControl = this.view.FindViewById<ImageButton>(Resource.Id.btnLowerToneControl);
            lbCurrentTimeSBP = this.view.FindViewById<TextView>(Resource.Id.lbCurrentTimeSBP);
            lbMaxTimeSBP = this.view.FindViewById<TextView>(Resource.Id.lbMaxTimeSBP);
            pbMainSBP = this.view.FindViewById<ProgressBar>(Resource.Id.pbMainSBP);
            linProgressSBP = this.view.FindViewById<LinearLayout>(Resource.Id.linProgressSBP);
            imgCoverArt = this.view.FindViewById<ImageView>(Resource.Id.imgCoverArt);
            imgCoverArt.Click += ImgCoverArt_Click;

            linVolume = this.view.FindViewById<AbsoluteLayout>(Resource.Id.linVolume);
            // The dial is built on a pool thread that waits 100 ms and then posts the creation to
            // the UI thread, so vol stays null until that post runs and code reaching vol earlier
            // must handle null.
            ThreadPool.QueueUserWorkItem(o =>
            {
                Thread.Sleep(100);
                me.activity.RunOnUiThread(() =>
                {
                    vol = new VolumeButtonView(me.activity);
                    linVolume.AddView(vol);
                });
            });
                       
            // Handlers only forward to the command methods below; looking the views up again by id
            // yields the same buttons bound above.
            this.view.FindViewById<ImageView>(Resource.Id.btnPlay).Click += (a, b) =>
            {
                    this.PlayCommand();
            };

            this.view.FindViewById<ImageView>(Resource.Id.btnSpeaker).Click += (a, b) =>
            {
                this.SpkCommand();
            };

            // Long presses on the speaker button and on the zone button both lead to
            // SpkLongCommand, which acts only when the device shows the A/B speaker pair.
            this.view.FindViewById<ImageView>(Resource.Id.btnSpeaker).LongClick += delegate(object sender, View.LongClickEventArgs e)
            {
                this.SpkLongCommand();
            };

            this.view.FindViewById<ImageView>(Resource.Id.btnStop).Click += (a, b) =>
            {
                this.StopCommand();
            }; 

            this.view.FindViewById<ImageView>(Resource.Id.btnZoneControl).Click += (a, b) =>
            {
                this.ZoneControl();
            };
            this.view.FindViewById<ImageView>(Resource.Id.btnZoneControl).LongClick += delegate(object sender, View.LongClickEventArgs e)
            {
                this.SpkLongCommand();
            };

            // Both tone buttons send the same CMD_LOUD; HandleUpdateSpeakerInformations leaves
            // only one of them visible, depending on the device mode.
            this.view.FindViewById<ImageView>(Resource.Id.btnUpperToneControl).Click += (a, b) =>
            {
                this.ToneControl();
            }; 

            this.view.FindViewById<ImageView>(Resource.Id.btnLowerToneControl).Click += (a, b) =>
            {
                this.ToneControl();
            };

        }


        /// <summary>
        /// Repaints the speaker, zone and tone buttons and the volume dial from
        /// net_api.master.DeviceStatus. Nothing happens if net_api, its master or its DeviceStatus
        /// is null. The work is posted to the UI thread, and the flags are read inside the posted
        /// action, so they reflect the values at the time the post runs rather than at the call.
        /// </summary>
        public void HandleUpdateSpeakerInformations( string coming_from)
        {
            
            MainEngine me = MainEngine.Instance;
            if(TELLAVEL.TA_Net_API.net_api != null)
            {
                if(TELLAVEL.TA_Net_API.net_api.master != null)
                {
                    if(TELLAVEL.TA_Net_API.net_api.master.DeviceStatus != null)
                    {
                        me.activity.RunOnUiThread(() =>
                        {
                            // Zone mode: the zone button and the upper tone button are shown and
                            // the lower tone button removed from layout. Each check skips an
                            // assignment that would not change the current visibility.
                            if (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.ShowZoneControl == true)
                            {
                                if (btnZoneControl.Visibility != ViewStates.Visible) { btnZoneControl.Visibility = ViewStates.Visible; }
                                if (btnLowerToneControl.Visibility != ViewStates.Gone) { btnLowerToneControl.Visibility = ViewStates.Gone; }
                                if (btnUpperToneControl.Visibility != ViewStates.Visible) { btnUpperToneControl.Visibility = ViewStates.Visible; }



                                // ACT_ZONE picks the speaker flag and level that drive the
                                // display: 1 uses SP_A and LEVEL_ZONE_1, 2 uses SP_B and
                                // LEVEL_ZONE_2, up to 4 with SP_D and LEVEL_ZONE_4. Other values
                                // leave icons and dial as they were. Example: ACT_ZONE 3 with SP_C
                                // true shows volume_onzc1 on the speaker button, function_onzc2 on
                                // the zone button, and moves the dial to LEVEL_ZONE_3.
                                switch (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.ACT_ZONE)
                                {
                                    case 1:
                                        if (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.SP_A == true) 
                                        { btnSpeaker.SetImageResource(Resource.Drawable.volume_onzc1); }
                                        else 
                                        { btnSpeaker.SetImageResource(Resource.Drawable.volume_on); }

                                        btnZoneControl.SetImageResource(Resource.Drawable.function_onzc1);
                                        // The dial receives the level in Value, angle and
                                        // lastAngle before DrawNew repaints it; vol can still be
                                        // null shortly after construction.
                                        if (vol != null)
                                        {
                                            vol.Value = (TELLAVEL.TA_Net_API.net_api.master.Volume.LEVEL_ZONE_1);
                                            vol.angle = (TELLAVEL.TA_Net_API.net_api.master.Volume.LEVEL_ZONE_1);
                                            vol.lastAngle = (TELLAVEL.TA_Net_API.net_api.master.Volume.LEVEL_ZONE_1);
                                            vol.DrawNew(1);
                                        }

                                        break;

                                    case 2:
                                        if (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.SP_B == true)
                                        { btnSpeaker.SetImageResource(Resource.Drawable.volume_onzc1); }
                                        else
                                        { btnSpeaker.SetImageResource(Resource.Drawable.volume_on); }

                                        btnZoneControl.SetImageResource(Resource.Drawable.function_onsc1);

                                        if (vol != null)
                                        {
                                            vol.Value = (TELLAVEL.TA_Net_API.net_api.master.Volume.LEVEL_ZONE_2);
                                            vol.angle = (TELLAVEL.TA_Net_API.net_api.master.Volume.LEVEL_ZONE_2);
                                            vol.lastAngle = (TELLAVEL.TA_Net_API.net_api.master.Volume.LEVEL_ZONE_2);
                                            vol.DrawNew(2);
                                        }
                                        break;

                                    case 3:
                                        if (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.SP_C == true)
                                        { btnSpeaker.SetImageResource(Resource.Drawable.volume_onzc1); }
                                        else
                                        { btnSpeaker.SetImageResource(Resource.Drawable.volume_on); }

                                        btnZoneControl.SetImageResource(Resource.Drawable.function_onzc2);

                                        if (vol != null)
                                        {
                                            vol.Value = (TELLAVEL.TA_Net_API.net_api.master.Volume.LEVEL_ZONE_3);
                                            vol.angle = (TELLAVEL.TA_Net_API.net_api.master.Volume.LEVEL_ZONE_3);
                                            vol.lastAngle = (TELLAVEL.TA_Net_API.net_api.master.Volume.LEVEL_ZONE_3);
                                            vol.DrawNew(3);
                                        }
                                        break;

                                    case 4:
                                        if (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.SP_D == true)
                                        { btnSpeaker.SetImageResource(Resource.Drawable.volume_onzc1); }
                                        else
                                        { btnSpeaker.SetImageResource(Resource.Drawable.volume_on); }

                                        btnZoneControl.SetImageResource(Resource.Drawable.function_on);

                                        if (vol != null)
                                        {
                                            vol.Value = (TELLAVEL.TA_Net_API.net_api.master.Volume.LEVEL_ZONE_4);
                                            vol.angle = (TELLAVEL.TA_Net_API.net_api.master.Volume.LEVEL_ZONE_4);
                                            vol.lastAngle = (TELLAVEL.TA_Net_API.net_api.master.Volume.LEVEL_ZONE_4);
                                            vol.DrawNew(4);
                                        }
                                        break;

                                    default:

                                        break;
                                }

                            }
                            else
                            {
                                // A/B speaker mode: the zone button reflects speaker A
                                // (function_onselectl when on, function_select when off) and the
                                // speaker button reflects speaker B (volume_onsr or volume_off).
                                // The dial shows LEVEL_ZONE_1 here.
                                if (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.SHOW_SP_A_SP_B == true)
                                {
                                    if (btnZoneControl.Visibility != ViewStates.Visible) { btnZoneControl.Visibility = ViewStates.Visible; }
                                    if (btnLowerToneControl.Visibility != ViewStates.Gone) { btnLowerToneControl.Visibility = ViewStates.Gone; }
                                    if (btnUpperToneControl.Visibility != ViewStates.Visible) { btnUpperToneControl.Visibility = ViewStates.Visible; }

                                    if (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.SP_A == true)
                                    { btnZoneControl.SetImageResource(Resource.Drawable.function_onselectl); }
                                    else
                                    { btnZoneControl.SetImageResource(Resource.Drawable.function_select); }

                                    if (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.SP_B == true)
                                    { btnSpeaker.SetImageResource(Resource.Drawable.volume_onsr); }
                                    else
                                    { btnSpeaker.SetImageResource(Resource.Drawable.volume_off); }

                                    if (vol != null)
                                    {
                                        vol.Value = (TELLAVEL.TA_Net_API.net_api.master.Volume.LEVEL_ZONE_1);
                                        vol.angle = (TELLAVEL.TA_Net_API.net_api.master.Volume.LEVEL_ZONE_1);
                                        vol.lastAngle = (TELLAVEL.TA_Net_API.net_api.master.Volume.LEVEL_ZONE_1);
                                        vol.DrawNew(5);
                                    }
                                }
                                else
                                {

                                    // Neither mode: the zone button is removed, the lower tone
                                    // button shown and the upper one set to Invisible, which hides
                                    // it but keeps its space in the layout. The speaker icon shows
                                    // as on when SP_A or SP_B is true.
                                    if (btnZoneControl.Visibility != ViewStates.Gone) { btnZoneControl.Visibility = ViewStates.Gone; }
                                    if (btnLowerToneControl.Visibility != ViewStates.Visible) { btnLowerToneControl.Visibility = ViewStates.Visible; }
                                    if (btnUpperToneControl.Visibility != ViewStates.Invisible) { btnUpperToneControl.Visibility = ViewStates.Invisible; }


                                    btnZoneControl.Visibility = ViewStates.Gone;

                                    if ((TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.SP_A == true) || (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.SP_B == true))
                                    { btnSpeaker.SetImageResource(Resource.Drawable.volume_onzc1); }
                                    else
                                    { btnSpeaker.SetImageResource(Resource.Drawable.volume_on); }

                                    if (vol != null)
                                    {
                                        vol.Value = (TELLAVEL.TA_Net_API.net_api.master.Volume.LEVEL_ZONE_1);
                                        vol.angle = (TELLAVEL.TA_Net_API.net_api.master.Volume.LEVEL_ZONE_1);
                                        vol.lastAngle = (TELLAVEL.TA_Net_API.net_api.master.Volume.LEVEL_ZONE_1);


                                        vol.DrawNew(6);
                                    }
                                }
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Sends CMD_PLAY to the selected device, then flips MainEngine's local flags so the one
        /// button acts as play/pause in app state. From paused it goes to playing and returns;
        /// otherwise, if the playlist has a current item, it goes to paused. Example: isPause false
        /// and isPlay true with an item present give isPause true and isPlay false. With no current
        /// item and not paused, the flags stay unchanged; the command is sent in every case.
        /// </summary>
        public void PlayCommand()
        {
            
            
            WriteInLogFile("ucSiBaPl :\t\t","PlayCommand");
            TELLAVEL.TA_Net_API.net_api.SendCmdCheckMaster(TELLAVEL.TA_CMD.CMD_PLAY, TELLAVEL.TA_Net_API.net_api.SelectedDevice);
            MainEngine me = MainEngine.Instance;
            if(me.isPause == true)
            {
                me.isPause = false;
                me.isPlay = true;
                return;
            }

            if (me.playlist.currentMediaItem != null)
            {
                me.isPause = true;
                me.isPlay = false;
            }
        }

        /// <summary>
        /// Sends CMD_LOUD to the selected device, or nothing when net_api is null.
        /// </summary>
        private void ToneControl()
        {
            if (TELLAVEL.TA_Net_API.net_api != null)
            {
                TELLAVEL.TA_Net_API.net_api.SendCmdCheckMaster(TELLAVEL.TA_CMD.CMD_LOUD, TELLAVEL.TA_Net_API.net_api.SelectedDevice);
            }
        }

        /// <summary>
        /// A tap on the cover switches the main activity to the play screen with the "CoverImage"
        /// tag; it does nothing when the engine or its mainActivity is null.
        /// </summary>
        private void ImgCoverArt_Click(object sender, EventArgs e)
        {
            MainEngine me = MainEngine.Instance;
            if(me != null)
            {
                if(me.mainActivity != null)
                {
                    me.mainActivity.SwitchToPlayScreen("CoverImage");
                }
            }

        }
      
        /// <summary>
        /// Queues Mute on a pool thread, but only when the master's DeviceStatus exists and
        /// SHOW_SP_A_SP_B is true; in any other state a long press does nothing. The send therefore
        /// runs off the UI thread that delivered the long click.
        /// </summary>
        public void SpkLongCommand()
        {
            if(TELLAVEL.TA_Net_API.net_api != null)
            {
                if(TELLAVEL.TA_Net_API.net_api.master != null)
                {
                    if(TELLAVEL.TA_Net_API.net_api.master.DeviceStatus != null)
                    {
                        if(TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.SHOW_SP_A_SP_B == true)
                        {
                            ThreadPool.QueueUserWorkItem(o => Mute());
                       }
                    }
                }
            }
            
        }

        /// <summary>
        /// Picks between a plain mute and a speaker restore. Zone mode, and the case where neither
        /// mode flag is set, send CMD_MUTING. In A/B mode, if either speaker is on, both states are
        /// saved and CMD_MUTING is sent; if both are off, the saved states decide the command.
        /// Nothing is sent when net_api, its master or its DeviceStatus is null.
        /// </summary>
        public void Mute()
        {
            if(TELLAVEL.TA_Net_API.net_api != null)
            {
                if(TELLAVEL.TA_Net_API.net_api.master != null)
                {
                    if(TELLAVEL.TA_Net_API.net_api.master.DeviceStatus != null)
                    {
                        if(TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.ShowZoneControl == true)
                        {
                            TELLAVEL.TA_Net_API.net_api.SendCmdCheckMaster(TELLAVEL.TA_CMD.CMD_MUTING, TELLAVEL.TA_Net_API.net_api.SelectedDevice);
                        }
                        else
                        {
                            if (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.SHOW_SP_A_SP_B == true)
                            {
                                if((TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.SP_A == true) || (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.SP_B == true))
                                {
                                    OldSpeakerAStatus = TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.SP_A;
                                    OldSpeakerBStatus = TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.SP_B;
                                    TELLAVEL.TA_Net_API.net_api.SendCmdCheckMaster(TELLAVEL.TA_CMD.CMD_MUTING, TELLAVEL.TA_Net_API.net_api.SelectedDevice);
                                }
                                else
                                {
                                    // Both speakers are off: saved A and B both on sends
                                    // CMD_MUTING, only A sends CMD_SP_A, only B sends CMD_SP_B,
                                    // and neither (both fields still false, as before any save in
                                    // this instance) sends CMD_SP_A. Example: A on and B off at
                                    // mute time saves true and false, so this call sends CMD_SP_A.
                                    if ((OldSpeakerAStatus == true) && (OldSpeakerBStatus == true))
                                    {
                                        TELLAVEL.TA_Net_API.net_api.SendCmdCheckMaster(TELLAVEL.TA_CMD.CMD_MUTING, TELLAVEL.TA_Net_API.net_api.SelectedDevice);
                                    }
                                    else if (OldSpeakerAStatus == true)
                                    {
                                        TELLAVEL.TA_Net_API.net_api.SendCmdCheckMaster(TELLAVEL.TA_CMD.CMD_SP_A, TELLAVEL.TA_Net_API.net_api.SelectedDevice);
                                    }
                                    else if (OldSpeakerBStatus == true)
                                    {
                                        TELLAVEL.TA_Net_API.net_api.SendCmdCheckMaster(TELLAVEL.TA_CMD.CMD_SP_B, TELLAVEL.TA_Net_API.net_api.SelectedDevice);
                                    }
                                    else
                                    {
                                        TELLAVEL.TA_Net_API.net_api.SendCmdCheckMaster(TELLAVEL.TA_CMD.CMD_SP_A, TELLAVEL.TA_Net_API.net_api.SelectedDevice);
                                    }

                                }
                            }
                            else
                            {
                                TELLAVEL.TA_Net_API.net_api.SendCmdCheckMaster(TELLAVEL.TA_CMD.CMD_MUTING, TELLAVEL.TA_Net_API.net_api.SelectedDevice);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Toggles a speaker according to the device mode. In zone mode the speaker for ACT_ZONE (1
        /// to 4 map to A to D) is switched off if its flag is true and on otherwise; other ACT_ZONE
        /// values send nothing. A/B mode sends CMD_SP_B and the remaining case sends CMD_MUTING.
        /// RefreshPlayDisplay runs afterwards in every case, even when net_api or its state was
        /// null and nothing was sent.
        /// </summary>
        public void SpkCommand()
        {
            WriteInLogFile("ucSiBaPl :\t\t", "SpkCommand");
            if(TELLAVEL.TA_Net_API.net_api != null)
            {
                if(TELLAVEL.TA_Net_API.net_api.master != null)
                {
                    if(TELLAVEL.TA_Net_API.net_api.master.DeviceStatus != null)
                    {
                        if(TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.ShowZoneControl == true)
                        {
                            WriteInLogFile("ucSiBaPl :\t\t", "SpkCommand_1");
                            // Example: ACT_ZONE 2 with SP_B true sends CMD_SPB_OFF; with SP_B
                            // false it sends CMD_SPB_ON.
                            switch (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.ACT_ZONE)
                            {
                                case 1:
                                    if(TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.SP_A == true)
                                    {
                                        TELLAVEL.TA_Net_API.net_api.SendCmdCheckMaster(TELLAVEL.TA_CMD.CMD_SPA_OFF, TELLAVEL.TA_Net_API.net_api.SelectedDevice); // Command A OFF#
                                    }
                                    else
                                    {
                                        TELLAVEL.TA_Net_API.net_api.SendCmdCheckMaster(TELLAVEL.TA_CMD.CMD_SPA_ON, TELLAVEL.TA_Net_API.net_api.SelectedDevice); // Command A ON#

                                    }
                                break;
                                case 2:
                                    if (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.SP_B == true)
                                    {
                                        TELLAVEL.TA_Net_API.net_api.SendCmdCheckMaster(TELLAVEL.TA_CMD.CMD_SPB_OFF, TELLAVEL.TA_Net_API.net_api.SelectedDevice); // Command B OFF#
                                    }
                                    else
                                    {
                                        TELLAVEL.TA_Net_API.net_api.SendCmdCheckMaster(TELLAVEL.TA_CMD.CMD_SPB_ON, TELLAVEL.TA_Net_API.net_api.SelectedDevice); // Command B ON#

                                    }
                                    break;
                                    case 3:
                                    if (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.SP_C == true)
                                    {
                                        TELLAVEL.TA_Net_API.net_api.SendCmdCheckMaster(TELLAVEL.TA_CMD.CMD_SPC_OFF, TELLAVEL.TA_Net_API.net_api.SelectedDevice); // Command C OFF#
                                    }
                                    else
                                    {
                                        TELLAVEL.TA_Net_API.net_api.SendCmdCheckMaster(TELLAVEL.TA_CMD.CMD_SPC_ON, TELLAVEL.TA_Net_API.net_api.SelectedDevice); // Command c ON#

                                    }
                                break;
                                case 4:
                                    if (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.SP_D == true)
                                    {
                                        TELLAVEL.TA_Net_API.net_api.SendCmdCheckMaster(TELLAVEL.TA_CMD.CMD_SPD_OFF, TELLAVEL.TA_Net_API.net_api.SelectedDevice); // Command D OFF#
                                    }
                                    else
                                    {
                                        TELLAVEL.TA_Net_API.net_api.SendCmdCheckMaster(TELLAVEL.TA_CMD.CMD_SPD_ON, TELLAVEL.TA_Net_API.net_api.SelectedDevice); // Command D ON#

                                    }
                                break;
                                default:

                                 break;
                            }
                        }
                        else
                        {
                            if(TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.SHOW_SP_A_SP_B == true)
                            {
                                WriteInLogFile("ucSiBaPl :\t\t", "SpkCommand_2");
                                TELLAVEL.TA_Net_API.net_api.SendCmdCheckMaster(TELLAVEL.TA_CMD.CMD_SP_B, TELLAVEL.TA_Net_API.net_api.SelectedDevice);
                            }
                            else
                            {
                                WriteInLogFile("ucSiBaPl :\t\t", "SpkCommand_3");
                                TELLAVEL.TA_Net_API.net_api.SendCmdCheckMaster(TELLAVEL.TA_CMD.CMD_MUTING, TELLAVEL.TA_Net_API.net_api.SelectedDevice);
                            }

                        }
                    }
                }

            }
            MainEngine.Instance.RefreshPlayDisplay();
        }

        /// <summary>
        /// Sends CMD_STOP, then resets the engine's playback state locally without waiting for the
        /// device: current media and radio items cleared, the four play flags set false, default
        /// images restored and the play display refreshed.
        /// </summary>
        public void StopCommand()
        {
            WriteInLogFile("ucSiBaPl :\t\t", "StopCommand");
            MainEngine me = MainEngine.Instance;
            TELLAVEL.TA_Net_API.net_api.SendCmdCheckMaster(TELLAVEL.TA_CMD.CMD_STOP, TELLAVEL.TA_Net_API.net_api.SelectedDevice);
            
            me.currentMediaItem = null;
            me.currentRadioItem = null;
            me.isDirectPlay = false;
            me.isPlayLiPlay = false;
            me.isPlay = false;
            me.isPause = false;
            me.SetDefaultImages();
            me.RefreshPlayDisplay();
        }

       
       
        /// <summary>
        /// Zone mode sends CMD_F3; A/B mode sends CMD_SP_A, matching the zone button that shows
        /// speaker A's state in that mode. In the remaining case, or with net_api state missing,
        /// nothing is sent.
        /// </summary>
        public void ZoneControl()
        {
            if(TELLAVEL.TA_Net_API.net_api != null)
            {
                if(TELLAVEL.TA_Net_API.net_api.master!= null)
                {
                    if(TELLAVEL.TA_Net_API.net_api.master.DeviceStatus != null)
                    {
                        if(TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.ShowZoneControl == true)
                        {
                            TELLAVEL.TA_Net_API.net_api.SendCmdCheckMaster(TELLAVEL.TA_CMD.CMD_F3, TELLAVEL.TA_Net_API.net_api.SelectedDevice);
                        }
                        else
                        {
                            if (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.SHOW_SP_A_SP_B == true)
                            {
                                TELLAVEL.TA_Net_API.net_api.SendCmdCheckMaster(TELLAVEL.TA_CMD.CMD_SP_A, TELLAVEL.TA_Net_API.net_api.SelectedDevice);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the master for the timer, makes sure the hide timer exists, updates the label
        /// text and, unless the user is touching the dial, moves the dial to the reported level. It
        /// then shows the label and restarts the timer, so the label disappears about one second
        /// after the last call. Example: calls at 0 ms and 600 ms hide the label at about 1600 ms.
        /// </summary>
        public void UpdateVolumeInformation(TELLAVEL.ta_source master)
        {
            MainEngine me = MainEngine.Instance;

            last_master = master;

            // The timer is created once, inside a UI-thread action; the action that restarts it is
            // posted later from this same call, so it runs after this one and volumeTextTimer
            // already exists when Stop and Start are called.
            me.activity.RunOnUiThread(() => 
            {
                if (volumeTextTimer == null)
                {
                    volumeTextTimer = new System.Timers.Timer();
                    volumeTextTimer.Interval = 1000;
                    volumeTextTimer.Elapsed += new ElapsedEventHandler(VolumeTextTimer_Elapsed);
                    volumeTextTimer.Stop();
                    volumeTextTimer.Start();
                }
            });

            SetVolumeLabelInformations(master);
			
            // The dial is updated only when it exists and vol_is_touch is false, so a device
            // report does not move it while the user is dragging it; the label text above is
            // updated either way.
            if(vol != null)
            {
                if(!vol.vol_is_touch)
                {
            		SetVolumeInformations(master);
                
                    vol.DrawNew(7);
                }
            }

            me.activity.RunOnUiThread(() =>
            {
                // Showing the label and restarting the timer in one UI action pushes the hide back
                // by a full second on every report.
                this.VolumeText.Visibility = ViewStates.Visible;

                volumeTextTimer.Stop();
                volumeTextTimer.Start();                           
            });
           
        }
        /// <summary>
        /// Writes "Volume : " plus the active level into VolumeText on the UI thread. It returns
        /// without changing the text when SHOW_VOl is false or MAX_LEVEL is 0. The flags come from
        /// net_api.master, the levels from the master argument. Zone mode picks LEVEL_ZONE_1 to 4
        /// by ACT_ZONE and leaves the text alone for other values; otherwise LEVEL_ZONE_1 is used.
        /// Example: ACT_ZONE 2 with LEVEL_ZONE_2 at 35 gives "Volume : 35".
        /// </summary>
        private void SetVolumeLabelInformations(TELLAVEL.ta_source master)
        {
            if(TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.SHOW_VOl == false) { return; }
            if(TELLAVEL.TA_Net_API.net_api.master.Volume.MAX_LEVEL == 0) { return; }

            MainEngine me = MainEngine.Instance;

            if (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.ShowZoneControl == true)
            {
                switch (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.ACT_ZONE)
                {
                    case 1:
                        me.activity.RunOnUiThread(() => 
                        {
                            this.VolumeText.Text = "Volume : " + master.Volume.LEVEL_ZONE_1;
                        });
                        break;
                    case 2:
                        me.activity.RunOnUiThread(() => 
                        {
                            this.VolumeText.Text = "Volume : " + master.Volume.LEVEL_ZONE_2;
                        });
                        break;
                    case 3:
                        me.activity.RunOnUiThread(() => 
                        {
                            this.VolumeText.Text = "Volume : " + master.Volume.LEVEL_ZONE_3;
                        });
                        break;
                    case 4:
                        me.activity.RunOnUiThread(() => 
                        {
                            this.VolumeText.Text = "Volume : " + master.Volume.LEVEL_ZONE_4;
                        });
                        break;

                    default:

                        break;
                }
            }
            else
            {
                me.activity.RunOnUiThread(() => 
                {
                    this.VolumeText.Text = "Volume : " + master.Volume.LEVEL_ZONE_1;
                });
            }
        }

        /// <summary>
        /// Loads the dial's angle, lastAngle and ValueMax from the master argument and rewrites the
        /// label. When SHOW_VOl is false or MAX_LEVEL is 0, the dial is zeroed and repainted and
        /// the method returns, so a zero maximum never reaches the dial as a range. The normal path
        /// does not repaint; its callers call DrawNew afterwards. vol is used without a null check,
        /// so the dial must already exist.
        /// </summary>
        private void SetVolumeInformations(TELLAVEL.ta_source master)
		{
            MainEngine me = MainEngine.Instance;
            if (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.SHOW_VOl == false) 
            {
                this.vol.angle = 0;
			    this.vol.lastAngle = 0;
			    this.vol.ValueMax = 0;
                vol.DrawNew(8);
                return; 
            }
            if(TELLAVEL.TA_Net_API.net_api.master.Volume.MAX_LEVEL == 0) 
            {
                this.vol.angle = 0;
			    this.vol.lastAngle = 0;
			    this.vol.ValueMax = 0;
                vol.DrawNew(8);
                return; 
            }

            if (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.ShowZoneControl == true)
            {  
                // Same ACT_ZONE mapping as SetVolumeLabelInformations: the dial and label take
                // LEVEL_ZONE_1 to 4 with MAX_LEVEL as the range, and other values leave both
                // unchanged.
                switch (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.ACT_ZONE)
                {
                    case 1:
                        this.vol.angle = master.Volume.LEVEL_ZONE_1;
				        this.vol.lastAngle = master.Volume.LEVEL_ZONE_1;
                        this.vol.ValueMax = master.Volume.MAX_LEVEL;
                        me.activity.RunOnUiThread(() => 
                        {
                            this.VolumeText.Text = "Volume : " + master.Volume.LEVEL_ZONE_1;
                        });
                        break;
                    case 2:
                        this.vol.angle = master.Volume.LEVEL_ZONE_2;
				        this.vol.lastAngle = master.Volume.LEVEL_ZONE_2;
                        this.vol.ValueMax = master.Volume.MAX_LEVEL;
                        me.activity.RunOnUiThread(() => 
                        {
                            this.VolumeText.Text = "Volume : " + master.Volume.LEVEL_ZONE_2;
                        });
                        break;
                    case 3:
                        this.vol.angle = master.Volume.LEVEL_ZONE_3;
				        this.vol.lastAngle = master.Volume.LEVEL_ZONE_3;
                        this.vol.ValueMax = master.Volume.MAX_LEVEL;
                        me.activity.RunOnUiThread(() => 
                        {
                            this.VolumeText.Text = "Volume : " + master.Volume.LEVEL_ZONE_3;
                        });
                        break;
                    case 4:
                        this.vol.angle = master.Volume.LEVEL_ZONE_4;
				        this.vol.lastAngle = master.Volume.LEVEL_ZONE_4;
                        this.vol.ValueMax = master.Volume.MAX_LEVEL;
                        me.activity.RunOnUiThread(() => 
                        {
                            this.VolumeText.Text = "Volume : " + master.Volume.LEVEL_ZONE_4;
                        });
                        break;

                    default:

                        break;
                }
            }
            else
            {
                me.activity.RunOnUiThread(() => 
                {
                    this.vol.angle = master.Volume.LEVEL_ZONE_1;
				    this.vol.lastAngle = master.Volume.LEVEL_ZONE_1;
                    this.vol.ValueMax = master.Volume.MAX_LEVEL;
                    this.VolumeText.Text = "Volume : " + master.Volume.LEVEL_ZONE_1;
                });
            }
		}

        /// <summary>
        /// Runs on a thread-pool thread one second after the last restart. It applies last_master
        /// to the dial again, repaints it, hides the label and stops the timer; stopping here makes
        /// each restart fire once, because a System.Timers.Timer repeats by default.
        /// </summary>
        protected void VolumeTextTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            MainEngine me = MainEngine.Instance;


            SetVolumeInformations(last_master);

            me.activity.RunOnUiThread(() => 
            {
                this.vol.DrawNew(9);

                this.VolumeText.Visibility = ViewStates.Invisible;
  
                volumeTextTimer.Stop();
            });
            
        }

        /// <summary>
        /// Reloads the cover only when MainEngine's current item has a different ContentURI from
        /// CurrentmediaItem. A non-empty AlbumArtURL is loaded and the item remembered; an empty
        /// one shows the default cover and remembers the item; a null URL changes nothing and
        /// leaves the item unremembered, so the next call checks again. The first call, with
        /// CurrentmediaItem null, only stores an empty mediaItem, and a later call reloads as soon
        /// as the ContentURIs differ.
        /// </summary>
        public void UpdateCoverArtInformation(TELLAVEL.ta_source source, TELLAVEL.ta_source master)
        {
            MainEngine me = MainEngine.Instance;
            if (me != null)
            {
                if (me.currentMediaItem != null)
                {
                    if (CurrentmediaItem != null)
                    {
                        if (CurrentmediaItem.ContentURI != me.currentMediaItem.ContentURI)
                        {
                            if (me.currentMediaItem.AlbumArtURL != null)
                            {
                                if (me.currentMediaItem.AlbumArtURL != "")
                                {
                                    UpdateCoverArt(me.currentMediaItem.AlbumArtURL);
                                    this.CurrentmediaItem = me.currentMediaItem;
                                    return;
                                }
                                else
                                {
                                    DefaultCoverArt();

                                    if (me.currentMediaItem != null)
                                    {
                                        CurrentmediaItem = me.currentMediaItem;
                                    }                                   
                                }
                            }
                        }
                    }
                    else
                    {
                        CurrentmediaItem = new TELLAVEL.mediaItem();
                    }
                }
            }
        }
       
        /// <summary>
        /// Refreshes the panel from one source report. Order: log a change of source, sync app
        /// status through MainEngine, stop early when the app is in standby with the device off,
        /// then update the cover, the track labels and finally the progress row. The method returns
        /// right after posting a progress update; if any progress condition fails, the row is
        /// hidden instead.
        /// </summary>
        public void UpdateInformation(TELLAVEL.ta_source source, TELLAVEL.ta_source master)
        {
            // Compared by reference, so a new source object with the same name is logged again.
            if(this.LogFileSource != source)
            {
                WriteInLogFile("ucSiBaPl :\t\t", "UpdInfo :\t\t" + source.DeviceName);
                this.LogFileSource = source;
            }
            MainEngine me = MainEngine.Instance;
            if (me == null) { return; }

            // Runs before the standby check, so status sync happens even when the display is left
            // untouched.
            me.UpdateSyncDevice2AppStatus(source);
            if(TELLAVEL.TA_Net_API.net_api != null)
            {
                if(TELLAVEL.TA_Net_API.net_api.master != null)
                {
                    if(TELLAVEL.TA_Net_API.net_api.master.DeviceStatus != null)
                    {
                        if((TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.AppStandBy == true) && (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.ON == false))
                        {
                            return;
                        }
                    }
                }
            }


            // Same cover rule as UpdateCoverArtInformation, except that a non-empty URL is used
            // only for the device names listed below; a null AlbumArtURL still changes nothing.
            if (me.currentMediaItem != null)
            {
                if (CurrentmediaItem != null)
                {
                    if (CurrentmediaItem.ContentURI != me.currentMediaItem.ContentURI)
                    {
                        if (me.currentMediaItem.AlbumArtURL != null)
                        {
                            bool coverUpdated = false;
                            if (me.currentMediaItem.AlbumArtURL != "")
                            {
                                // Names are compared upper-cased, and only these use the item's
                                // artwork URL; any other source shows the default cover even when
                                // a URL is present. Example: "Internet Radio" becomes "INTERNET
                                // RADIO" and loads the URL, while "CD" falls through to
                                // DefaultCoverArt.
                                if (source.DeviceName.ToUpper() == "SCL" 
                                    || source.DeviceName.ToUpper() == "UPNP/DLNA" 
                                    || source.DeviceName.ToUpper() == "INTERNET RADIO"
                                    || source.DeviceName.ToUpper() == "INTERNET")
                                {
                                    UpdateCoverArt(me.currentMediaItem.AlbumArtURL);
                                    this.CurrentmediaItem = me.currentMediaItem;
                                    coverUpdated = true;
                                }
                            }
                            if (!coverUpdated)
                            {
                                DefaultCoverArt();

                                if(me.currentMediaItem != null)
                                {
                                    CurrentmediaItem = me.currentMediaItem;
                                }
                            }
                            
                        }
                    }  
                }
                else
                {
                    CurrentmediaItem = new TELLAVEL.mediaItem();
                }
            }

            // The caches are updated before the UI post, so if the posted action decides not to
            // show the text (any of GetLine0, GetLine1 or GetLine2 longer than one character), the
            // labels are not tried again until a track text changes.
            if ((temp_title != source.GetTrackName()) || (temp_artist != source.GetTrackArtist()) || (temp_album != source.GetAlbumName()))
            {
                temp_title = source.GetTrackName();
                temp_artist = source.GetTrackArtist();
                temp_album = source.GetAlbumName();
                me.activity.RunOnUiThread(() =>
                {
                    // On the SCL or SRC screens, and whenever the source is neither playing nor
                    // paused, labels and caches are emptied so the next report with text writes
                    // them again. While playing or paused, labels are filled only when all three
                    // lines have at most one character, and the display row is then made visible.
                    if((MainActivity.LastScreenString != "SCL") && (MainActivity.LastScreenString != "SRC"))
                    {

                        if (source.MediaStatus.status == TELLAVEL.ta_source.MS_PLAY || source.MediaStatus.status == TELLAVEL.ta_source.MS_PAUSE)
                        {
                            if ((source.GetLine0().Length <= 1) && (source.GetLine1().Length <= 1) && (source.GetLine2().Length <= 1))
                            {
                                lbSong.Text = temp_title;
                                lbArtist.Text = temp_artist;
                                lbAlbum.Text = temp_album;
                                this.linDisplay.Visibility = ViewStates.Visible;
                            }
                        }
                        else
                        {                          
                            lbSong.Text = "";
                            lbArtist.Text = "";
                            lbAlbum.Text = "";  
                            temp_title = "";
                            temp_artist = "";
                            temp_album = "";
                        }
                    }
                    else
                    {
                        lbSong.Text = "";
                        lbArtist.Text = "";
                        lbAlbum.Text = "";
                        temp_title = "";
                        temp_artist = "";
                        temp_album = "";
                    }

                });
            }



            // The progress row is shown only when the track has a length, the engine is playing,
            // the source is playing or paused, and currentScreen is neither 1 nor 3.
            if (source.TotalTrackTime > 0 && me.isPlay)
            {              
                if (source.MediaStatus.status == TELLAVEL.ta_source.MS_PLAY || source.MediaStatus.status == TELLAVEL.ta_source.MS_PAUSE)
                {
                    if (MainActivity.currentScreen != 1 && MainActivity.currentScreen != 3)
                    {

                        // Seconds part of the total length: 245 gives floor(245 / 60) * 60 = 240,
                        // so secondsPart is 5, seconds becomes "05" and the max label later reads
                        // "4:05".
                        double secondsPart = Math.Floor(source.TotalTrackTime - (Math.Floor(source.TotalTrackTime / 60d) * 60d));

                        string seconds = "";
                        if (secondsPart < 10)
                        {
                            seconds = "0" + secondsPart;
                        }
                        else
                        {
                            seconds =  secondsPart.ToString();
                        }
                        me.activity.RunOnUiThread(() =>
                        {
                            this.linDisplay.Visibility = ViewStates.Visible;
                            this.linProgressSBP.Visibility = ViewStates.Visible;
                            // A current time of 0 blanks both labels with a single space, while
                            // the bar below is still set.
                            if (source.CurrentTrackTime == 0)
                            {
                                lbCurrentTimeSBP.Text = " ";
                                lbMaxTimeSBP.Text = " ";
                            }
                            else
                            {
                                // Example: CurrentTrackTime 75 gives 1 minute and 15 seconds,
                                // shown as "1:15"; 65 gives "1:05" through the zero padding.
                                int currentMinutes = source.CurrentTrackTime / 60;
                                int currentSeconds = source.CurrentTrackTime - (currentMinutes * 60);
                                lbCurrentTimeSBP.Text = currentMinutes.ToString() + ":" + ((currentSeconds < 10) ? ("0" + currentSeconds.ToString()) : currentSeconds.ToString());
                                lbMaxTimeSBP.Text = Math.Floor(source.TotalTrackTime / 60d) + ":" + seconds;
                            }   


                            // Max is set before Progress, so the position is applied against the
                            // current track's length rather than clamped to the previous maximum.
                            pbMainSBP.Max = source.TotalTrackTime;
                            pbMainSBP.Progress = source.CurrentTrackTime;

                          
                        });

                        // Skips the hide at the end of the method.
                        return;
                    }
                }
                

            }

            // Reached whenever any of the progress conditions fails.
            me.activity.RunOnUiThread(() =>
            {
                this.linProgressSBP.Visibility = ViewStates.Invisible;
            });
        }

        /// <summary>
        /// Sets the three labels directly and turns null into empty text. The temp_ caches are not
        /// touched, so a later source-driven UpdateInformation whose track texts match the caches
        /// leaves these labels in place.
        /// </summary>
        public void UpdateInformation(string song, string artist, string album)
        {
            WriteInLogFile("ucSiBaPl :\t\t", "UpdateInformation_");
            MainEngine me = MainEngine.Instance;
            me.activity.RunOnUiThread(() =>
            {
                if (this.lbSong != null)
                {
                    this.lbSong.Text = (song != null) ? song : "";
                }
                if(this.lbArtist != null)
                {
                    this.lbArtist.Text = (artist != null) ? artist : "";
                }
                if(this.lbAlbum != null)
                {
                    this.lbAlbum.Text = (album != null) ? album : "";
                }
            });
        }

        /// <summary>
        /// Empties labels, caches and progress on the UI thread, then starts the delayed
        /// default-cover load; emptying the caches makes the next source report with text rewrite
        /// the labels.
        /// </summary>
        public void ClearInformations()
        {
            WriteInLogFile("ucSiBaPl :\t\t", "ClearInformations");
            MainEngine me = MainEngine.Instance;
            me.activity.RunOnUiThread(() =>
            {
                lbSong.Text = "";
                lbArtist.Text = "";
                lbAlbum.Text = "";
                temp_title = "";
                temp_artist = "";
                temp_album = "";

                this.pbMainSBP.Max = 0;
                this.pbMainSBP.Progress = 0;
                this.lbCurrentTimeSBP.Text = "";
                this.lbMaxTimeSBP.Text = "";
                linProgressSBP.Visibility = ViewStates.Invisible;

            });
            DefaultCoverArt();
        }

        /// <summary>
        /// Shows the off image scaled with FitCenter, replacing whatever cover was shown.
        /// </summary>
        public void SetOffCover()
        {
            WriteInLogFile("ucSiBaPl :\t\t", "SetOffCover");
            MainEngine me = MainEngine.Instance;
            me.activity.RunOnUiThread(() =>
            {
                imgCoverArt.SetScaleType(ImageView.ScaleType.FitCenter);
                imgCoverArt.SetImageResource(Resource.Drawable.on_off_off);

            });
        }

        /// <summary>
        /// Shows the on image scaled with FitCenter, replacing whatever cover was shown.
        /// </summary>
        public void SetOnCover()
        {
            WriteInLogFile("ucSiBaPl :\t\t", "SetOnCover");
            MainEngine me = MainEngine.Instance;
            me.activity.RunOnUiThread(() =>
            {
                imgCoverArt.SetScaleType(ImageView.ScaleType.FitCenter);
                imgCoverArt.SetImageResource(Resource.Drawable.on_off_on);

            });
        }

        /// <summary>
        /// After a one-second wait on a pool thread, decodes the default cover drawable to learn
        /// its size and picks FitCenter when the bitmap is taller or wider than the view's measured
        /// size, Center otherwise, before setting the image. Example: a 400x400 bitmap in a 300x300
        /// view gets FitCenter, a 200x200 one gets Center. A view not yet measured reports 0x0,
        /// which gives FitCenter for any non-empty bitmap. Exceptions are written to the user log,
        /// not thrown.
        /// </summary>
        public void DefaultCoverArt()
        {
            WriteInLogFile("ucSiBaPl :\t\t", "DefaultCoverArt");
            MainEngine me = MainEngine.Instance;

            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    Thread.Sleep(1000);
                    temp_Cover_Image = BitmapFactory.DecodeResource(me.context.Resources, Resource.Drawable.cover_image);
                    if ((temp_Cover_Image.Height > imgCoverArt.MeasuredHeight)
                        || (temp_Cover_Image.Width > imgCoverArt.MeasuredWidth))
                    {
                        me.activity.RunOnUiThread(() =>
                        {
                            imgCoverArt.SetScaleType(ImageView.ScaleType.FitCenter);
                        });
                    }
                    else
                    {
                        me.activity.RunOnUiThread(() =>
                        {
                            imgCoverArt.SetScaleType(ImageView.ScaleType.Center);
                        });
                    }

                    // The image is set in its own post, queued after the scale-type post, so the
                    // new scale type is in place when the image appears.
                    me.activity.RunOnUiThread(() =>
                    {
                        imgCoverArt.SetImageResource(Resource.Drawable.cover_image);
                    });
                }
                catch (Exception ex)
                {

                    Linn.UserLog.WriteLine("DefaultCoverArt" + ex.ToString());
                }
            });
            
        }
        /// <summary>
        /// Same flow as the parameterless overload, with a caller-supplied drawable id, and it does
        /// nothing when the app is in standby with the device off.
        /// </summary>
        public void DefaultCoverArt(int resid)
        {
            WriteInLogFile("ucSiBaPl :\t\t", "DefaultCoverArt :\t" + resid);
            MainEngine me = MainEngine.Instance;

            if(TELLAVEL.TA_Net_API.net_api != null)
            {
                if(TELLAVEL.TA_Net_API.net_api.master != null)
                {
                    if(TELLAVEL.TA_Net_API.net_api.master.DeviceStatus != null)
                    {
                        if((TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.AppStandBy == true) && (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.ON == false))
                        {
                            return;
                        }
                    }
                }
            }
            
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    Thread.Sleep(1000);
                    temp_Cover_Image = BitmapFactory.DecodeResource(me.context.Resources, resid);
                    if ((temp_Cover_Image.Height > imgCoverArt.MeasuredHeight)
                        || (temp_Cover_Image.Width > imgCoverArt.MeasuredWidth))
                    {
                        me.activity.RunOnUiThread(() =>
                        {
                            imgCoverArt.SetScaleType(ImageView.ScaleType.FitCenter);
                        });
                    }
                    else
                    {
                        me.activity.RunOnUiThread(() =>
                        {
                            imgCoverArt.SetScaleType(ImageView.ScaleType.Center);
                        });
                    }

                    me.activity.RunOnUiThread(() =>
                    {
                        imgCoverArt.SetImageResource(resid);
                    });
                }
                catch (Exception ex)
                {

                    Linn.UserLog.WriteLine("DefaultCoverArt_" + ex.ToString());
                }
            });
        }

        /// <summary>
        /// Hides the track display and the play and stop buttons with Invisible, so they keep their
        /// layout space; only views that are currently Visible are changed.
        /// </summary>
        public void EnableSCLView()
        {
            WriteInLogFile("ucSiBaPl :\t\t", "EnableSCLView");
            MainEngine me = MainEngine.Instance;
            me.activity.RunOnUiThread(() =>
                {
                    if(this.linDisplay.Visibility == ViewStates.Visible) { this.linDisplay.Visibility = ViewStates.Invisible; }
                    if(this.btnPlay.Visibility == ViewStates.Visible) { this.btnPlay.Visibility = ViewStates.Invisible; }
                    if(this.btnStop.Visibility == ViewStates.Visible) { this.btnStop.Visibility = ViewStates.Invisible; }
                    
                });
        }

        /// <summary>
        /// Undoes EnableSCLView: only views that are Invisible become Visible, so a view set to
        /// Gone elsewhere stays gone.
        /// </summary>
        public void DisableSCLViewRendererOff()
        {
            WriteInLogFile("ucSiBaPl :\t\t", "DisableSCLViewOff");
            MainEngine me = MainEngine.Instance;
            
            me.activity.RunOnUiThread(() =>
            {
                if(this.linDisplay.Visibility == ViewStates.Invisible) { this.linDisplay.Visibility = ViewStates.Visible; }
                if(this.btnPlay.Visibility == ViewStates.Invisible) { this.btnPlay.Visibility = ViewStates.Visible; }
                if(this.btnStop.Visibility == ViewStates.Invisible) { this.btnStop.Visibility = ViewStates.Visible; }
                 
            });
        }

        /// <summary>
        /// Does the same restore as DisableSCLViewRendererOff, preceded by the standby guard and,
        /// outside play-screen mode, a direct reset of the cover to the default image with
        /// FitCenter, without DefaultCoverArt's size check or delay.
        /// </summary>
        public void DisableSCLView()
        {
            WriteInLogFile("ucSiBaPl :\t\t", "DisableSCLView");
            MainEngine me = MainEngine.Instance;

            if(TELLAVEL.TA_Net_API.net_api != null)
            {
                if(TELLAVEL.TA_Net_API.net_api.master != null)
                {
                    if(TELLAVEL.TA_Net_API.net_api.master.DeviceStatus != null)
                    {
                        if((TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.AppStandBy == true) && (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.ON == false))
                        {
                            return;
                        }
                    }
                }
            }
            
            if (MainActivity.isPlayScreenMode == false)
            {
                if (imgCoverArt != null)
                {
                                      
                    me.activity.RunOnUiThread(() =>
                    {
                        imgCoverArt.SetScaleType(ImageView.ScaleType.FitCenter);
                        imgCoverArt.SetImageResource(Resource.Drawable.cover_image);
                        
                    });
                }
            }
            
            me.activity.RunOnUiThread(() =>
            {
                if(this.linDisplay.Visibility == ViewStates.Invisible) { this.linDisplay.Visibility = ViewStates.Visible; }
                if(this.btnPlay.Visibility == ViewStates.Invisible) { this.btnPlay.Visibility = ViewStates.Visible; }
                if(this.btnStop.Visibility == ViewStates.Invisible) { this.btnStop.Visibility = ViewStates.Visible; }
                  
            });
        }

        /// <summary>
        /// Logs the item's URL, or a marker when there is no item, returns on a null item and
        /// passes a non-null AlbumArtURL to UpdateCoverArt; an empty URL is passed on unchanged.
        /// </summary>
        public void UpdateCover(TELLAVEL.mediaItem mi)
        {
            if(mi != null)
                WriteInLogFile("ucSiBaPl :\t\t", "UpdateCover :\t\t" + mi.AlbumArtURL);
            else
                WriteInLogFile("ucSiBaPl :\t\t", "UpdateCoverNM");

            MainEngine me = MainEngine.Instance;
            if (mi == null) { return; }


            if (mi.AlbumArtURL != null)
            {
                UpdateCoverArt(mi.AlbumArtURL);
            }
        }

        /// <summary>
        /// Starts loading url into the cover view and later sets its scale type. It is skipped when
        /// the app is in standby with the device off. The UrlImageViewHelper extension
        /// SetUrlDrawable does the fetching; the pool thread checks the view's drawable after about
        /// 1.2 s and, if none is there yet, checks once more after about 2.2 s further.
        /// </summary>
        public void UpdateCoverArt(string url)
        {
            WriteInLogFile("ucSiBaPl :\t\t", "UpdateCover :\t\t" + url);

            MainEngine me = MainEngine.Instance;

            if(TELLAVEL.TA_Net_API.net_api != null)
            {
                if(TELLAVEL.TA_Net_API.net_api.master != null)
                {
                    if(TELLAVEL.TA_Net_API.net_api.master.DeviceStatus != null)
                    {
                        if((TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.AppStandBy == true) && (TELLAVEL.TA_Net_API.net_api.master.DeviceStatus.ON == false))
                        {
                            return;
                        }
                    }
                }
            }

            currentUrl = url;
            me.activity.RunOnUiThread(() =>
            {
                imgCoverArt.SetUrlDrawable(url);
                
            });

            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    Thread.Sleep(1000);

                    // The drawable is read here off the UI thread and again inside a UI post; the
                    // 200 ms sleep gives that post time to run before drawable is tested. The cast
                    // throws if the view holds a drawable other than a BitmapDrawable, which ends
                    // in the catch below.
                    Android.Graphics.Drawables.BitmapDrawable drawable = (Android.Graphics.Drawables.BitmapDrawable)imgCoverArt.Drawable;
                    me.activity.RunOnUiThread(() =>
                        {

                    drawable = (Android.Graphics.Drawables.BitmapDrawable)imgCoverArt.Drawable;
                    
                        });
                    Thread.Sleep(200);
                    // With a bitmap present, it is kept in temp_Cover_Image, compared with the
                    // view's measured size, and the view is set to FitCenter.
                    if (drawable != null)
                    {
                        temp_Cover_Image = drawable.Bitmap;
                        if ((temp_Cover_Image.Height > imgCoverArt.MeasuredHeight)
                        || (temp_Cover_Image.Width > imgCoverArt.MeasuredWidth))
                        {
                            me.activity.RunOnUiThread(() =>
                            {
                                imgCoverArt.SetScaleType(ImageView.ScaleType.FitCenter);
                            });
                        }
                        else
                        {
                            me.activity.RunOnUiThread(() =>
                            {
                                imgCoverArt.SetScaleType(ImageView.ScaleType.FitCenter);
                            });
                        }
                    }
                    else
                    {
                        // No bitmap yet: wait two more seconds, read the drawable again through
                        // the UI thread and repeat the same step once; if it is still missing, the
                        // scale type stays as it was.
                        Thread.Sleep(2000);
                    me.activity.RunOnUiThread(() =>
                        {

                    drawable = (Android.Graphics.Drawables.BitmapDrawable)imgCoverArt.Drawable;
                    
                        });
                        Thread.Sleep(200);

                        if (drawable != null)
                        {
                            temp_Cover_Image = drawable.Bitmap;
                            if ((temp_Cover_Image.Height > imgCoverArt.MeasuredHeight)
                            || (temp_Cover_Image.Width > imgCoverArt.MeasuredWidth))
                            {
                                me.activity.RunOnUiThread(() =>
                                {
                                    imgCoverArt.SetScaleType(ImageView.ScaleType.FitCenter);
                                });
                            }
                            else
                            {
                                me.activity.RunOnUiThread(() =>
                                {
                                    imgCoverArt.SetScaleType(ImageView.ScaleType.FitCenter);
                                });
                            }
                        }
                        
                    }

                }
                catch (Exception ex)
                {

                    Linn.UserLog.WriteLine("UpdateCoverArt " + ex.ToString());
                }
            });



        }

        #region Log Helper
        /// <summary>
        /// Writes routine followed by message to the user log only when
        /// MainActivity.SettingsLogFile is true. Exception messages in the catch blocks bypass this
        /// and are written whatever that setting is.
        /// </summary>
        private void WriteInLogFile(string routine, string message)
        {
            if (MainActivity.SettingsLogFile == true)
            {
                Linn.UserLog.WriteLine(routine + message);
            }
        }
        #endregion
    }
}
