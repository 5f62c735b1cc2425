/*
 * Android header panel that shows the selected audio source's state: track or tuner text, a
 * progress bar with times, and status icons. It can also show a three-row window over the active
 * menu list, or a popup message. The constructor inflates the toeHeader layout and registers the
 * panel on MainEngine.Instance. ShowList, SetStartUp and ShowMenue post work to the UI thread that
 * removes all children, re-inflates a layout (toeHeader or toeHeaderM), rebinds fields through
 * InitComponents or InitMenuComp and then fills them, so the fields only point at live views after
 * the matching Init call. ShowList picks ShowListTuner, ShowListSCL, ShowListDisc or
 * ShowListSources by the selected source's name, then GeneralSourceUpdates sets the shared icons.
 * menuecounter and menueOpen are shared: the list paths reset them, and ShowMenueSCL reads them to
 * keep its scroll position between calls.
 */
using System;
using TELLAVEL;
using static TELLAVEL.TA_Net_API;
using Android.Widget;
using Android.Content;
using Android.Views;
using Android.Graphics;
namespace GarneTia{
	public class ucHeader :RelativeLayout
	{
		

		/// <summary>
		/// LinearLayout that holds this header, read from Parent. A newly built view has no parent,
		/// so the value taken in the constructor is null; RemoveHeader reads Parent again before it
		/// uses this field.
		/// </summary>
		public LinearLayout view;
		
		/// <summary>
		/// Per-line texts, used when the source supplies line texts longer than one character. The
		/// Center variants below are used instead when all three line texts are empty or a single
		/// character.
		/// </summary>
		public TextView Line0;
		public TextView Line1;
		public TextView Line2;
		public TextView Line0Center;
		public TextView Line1Center;
		public TextView Line2Center;


		/// <summary>
		/// CurrentTime and TotalTime are shown together with Progress, and only when the source
		/// reports a nonzero TotalTrackTime. InitComponents does not look up StatusLabel, so each
		/// write to it checks for null first.
		/// </summary>
		public TextView CurrentTime;
		public TextView TotalTime;
		public TextView StatusLabel;
		public TextView PopUpMessage;

		/// <summary>
		/// Rows of the menu layout (toeHeaderM). They are bound only by InitMenuComp and stay null
		/// until it has run.
		/// </summary>
		TextView Line0item;
		TextView Line1item;
		TextView Line2item;
		TextView Line0Value;
		TextView Line1Value;
		TextView Line2Value;
        TextView ListViewHeader;

		/// <summary>
		/// Status icons bound by InitComponents. imgRepeatStereo serves two purposes: it shows the
		/// repeat mode, or the stereo indicator when repeat is off.
		/// </summary>
		public ImageView imgSpeaker;
		public ImageView imageUSBconnection;
		public ImageView imgRepeatStereo;
		public ImageView imgPlayState;
		public ImageView imageView2C;
		public ImageView Line0Icon;
		public ImageView Line1Icon;
		public ImageView Line2Icon;
		public ProgressBar Progress;
        public ProgressBar Busy;

		/// <summary>
		/// menuecounter is the list index shown in the top of the three menu rows. menueOpen is
		/// false after any list view reset it; the next ShowMenueSCL call then moves the active
		/// item into the top row.
		/// </summary>
		public int menuecounter = 0;
		public bool menueOpen = false;
		/// <summary>
		/// Inflates toeHeader and adds it as the only child, then stores itself as me.ucHeader so
		/// other parts of the engine can reach it. No fields are bound here, so InitComponents must
		/// run before any Show method touches them.
		/// </summary>
		public ucHeader(Context context):base(context)
		{
			WriteInLogFile("ucHeader", "");
			MainEngine me = MainEngine.Instance;

			LayoutInflater inflater = (LayoutInflater)me.context.GetSystemService(Context.LayoutInflaterService);
			AddView((RelativeLayout)inflater.Inflate(Resource.Layout.toeHeader, null));
			me.ucHeader = this;
			view = (LinearLayout)Parent;
		}

		/// <summary>
		/// Reads the parent again because the header may have been attached since construction. It
		/// posts the removal to the UI thread only when a parent exists; when detached it does
		/// nothing.
		/// </summary>
		public void RemoveHeader(){
			WriteInLogFile("ucHeader :\t\t", "RemoveHeader");
			view = (LinearLayout)Parent;
			if (view != null) {
				MainEngine.Instance.activity.RunOnUiThread ((() => {
					view.RemoveView (this);
				}));
			}
		}
		/// <summary>
		/// Looks up the toeHeader views in the layout currently inflated. Call it after every
		/// re-inflation, because the old fields still point at the removed views. Any exception is
		/// logged and the fields not yet reached keep their old values.
		/// </summary>
		public void InitComponents()
		{
			try{
			Line0 = FindViewById<TextView>(Resource.Id.HLine0);
			Line1 = FindViewById<TextView>(Resource.Id.HLine1);
			Line2 = FindViewById<TextView>(Resource.Id.HLine2);
				Line0Icon = FindViewById<ImageView>(Resource.Id.imageAufnehmen);
				Line1Icon = FindViewById<ImageView>(Resource.Id.imageUhr);
				Line2Icon = FindViewById<ImageView>(Resource.Id.imageZurueck);
				imgSpeaker = FindViewById<ImageView>(Resource.Id.imgSpeaker);
			    imgRepeatStereo = FindViewById<ImageView>(Resource.Id.imageSpeakerErrror);
				imageUSBconnection= FindViewById<ImageView>(Resource.Id.imageUSB);
				imgPlayState = FindViewById<ImageView>(Resource.Id.imageJump);
				imageView2C= FindViewById<ImageView>(Resource.Id.imageView2);
				Line0Center = FindViewById<TextView>(Resource.Id.introLine0Center);
				Line1Center = FindViewById<TextView>(Resource.Id.introLine1Center);
				Line2Center = FindViewById<TextView>(Resource.Id.introLine2Center);
				Progress = FindViewById<ProgressBar> (Resource.Id.progressBar1);
				CurrentTime = FindViewById<TextView> (Resource.Id.introCurrentTime);
				TotalTime = FindViewById<TextView> (Resource.Id.introTotalTime);
				// Progress and both time labels start hidden. The Show methods reveal them only
				// when a total track time is known.
				Progress.Visibility = ViewStates.Invisible;
				CurrentTime.Visibility = ViewStates.Invisible;
				TotalTime.Visibility = ViewStates.Invisible;
                Busy = FindViewById<ProgressBar>(Resource.Id.progressBar);
				PopUpMessage= FindViewById<TextView>(Resource.Id.textViewMessage);

			}
			catch(Exception e)
			{
				WriteInLogFile("ucHeader :\t\t", "Init :\t\t" + e.ToString());
				WriteInLogFile("ucHeader :\t\t", "Init");
			}
		}

		/// <summary>
		/// Binds the row views of toeHeaderM; call it only after that layout has been inflated.
		/// Fields bound by InitComponents are left pointing at whatever they held before.
		/// </summary>
		public void InitMenuComp()
		{
			try{
            Line0Value = FindViewById<TextView>(Resource.Id.HLine0ItemName);
            Line1Value = FindViewById<TextView>(Resource.Id.HLine1ItemName);
            Line2Value = FindViewById<TextView>(Resource.Id.HLine2ItemName);
			Line0item = FindViewById<TextView>(Resource.Id.HLine0ItemValue);
			Line1item = FindViewById<TextView>(Resource.Id.HLine1ItemValue);
			Line2item = FindViewById<TextView>(Resource.Id.HLine2ItemValue);
            ListViewHeader = FindViewById<TextView>(Resource.Id.textView1);

			}
			catch(Exception e)
			{
				WriteInLogFile("ucHeader :\t\t", "InitM :\t\t" + e.ToString());
				WriteInLogFile("ucHeader :\t\t", "InitM");
			}
		}
		/// <summary>
		/// Sets the icons shared by every view: repeat or stereo, play state, USB, busy spinner and
		/// speaker. A null source or null master skips its own part. Nothing here changes text.
		/// </summary>
		public void GeneralSourceUpdates(ta_source source, ta_source master){
			try{
				MainEngine me = MainEngine.Instance;
				//source------------------------------------------------

				        if (source != null) {
						// A repeat mode other than MS_RPT_PLAY takes priority over the stereo
						// indicator. An unrecognised mode still shows the icon, using repeat_off.
						if (source.MediaStatus.Repeat != ta_source.MS_RPT_PLAY) {
							switch (source.MediaStatus.Repeat) {
							case ta_source.MS_RPT_SINGLE:
								imgRepeatStereo.SetImageResource (Resource.Drawable.repeat_one);
								break;
							case ta_source.MS_RPT_ALL:
								imgRepeatStereo.SetImageResource (Resource.Drawable.repeat_all);
								break;
							case ta_source.MS_RPT_RSHUFFLE:
								imgRepeatStereo.SetImageResource (Resource.Drawable.repeat);
								break;
							case ta_source.MS_RPT_PSHUFFLE:
								imgRepeatStereo.SetImageResource (Resource.Drawable.repeat_one_activ);
								break;
							default:
								imgRepeatStereo.SetImageResource (Resource.Drawable.repeat_off);
								break;
							}
							imgRepeatStereo.Visibility = ViewStates.Visible;
						} else if (source.TuningFrequency.STEREO) {
							imgRepeatStereo.SetImageResource (Resource.Drawable.stereo_on);
							imgRepeatStereo.Visibility = ViewStates.Visible;
						} else {
							imgRepeatStereo.Visibility = ViewStates.Invisible;
						}
						// The play-state icon is shown only when one of the low four status bits
						// (mask 15) is set. If the status then equals none of the five listed
						// constants, the icon is set to Gone.
						if ((source.MediaStatus.status & 15) != 0) {
							imgPlayState.Visibility = ViewStates.Visible;
							if (source.MediaStatus.status == ta_source.MS_PLAY) {
								imgPlayState.SetImageResource (Resource.Drawable.PlayG);
							} else if (source.MediaStatus.status == ta_source.MS_PAUSE) {
								imgPlayState.SetImageResource (Resource.Drawable.PauseG);
							} else if (source.MediaStatus.status == ta_source.MS_FFWD) {
								imgPlayState.SetImageResource (Resource.Drawable.Forward);
							} else if (source.MediaStatus.status == ta_source.MS_FRWD) {
								imgPlayState.SetImageResource (Resource.Drawable.Rewind);
							} else if (source.MediaStatus.status == ta_source.MS_STOP) {
								imgPlayState.SetImageResource (Resource.Drawable.Stop);
							} else {
								imgPlayState.Visibility = ViewStates.Gone;
							}
						} else {
							imgPlayState.Visibility = ViewStates.Gone;
						}
						// ACT_USB value 1 selects the USB2 drawable and value 2 selects the USB3
						// drawable. Zero and every other value hide the icon.
						switch (source.DeviceStatus.ACT_USB) {
						case 0:
							imageUSBconnection.Visibility = ViewStates.Invisible;
							break;
						case 1:
							imageUSBconnection.SetImageResource (Resource.Drawable.USB2);
							imageUSBconnection.Visibility = ViewStates.Visible;
							break;
						case 2:
							imageUSBconnection.SetImageResource (Resource.Drawable.USB3);
							imageUSBconnection.Visibility = ViewStates.Visible;
							break;
						default:
							imageUSBconnection.Visibility = ViewStates.Invisible;
							break;
						}
                        if (source.MediaStatus.busy)
                        {
                            Busy.Visibility = ViewStates.Visible;
                        }
                        else
                        {
                            Busy.Visibility = ViewStates.Invisible;
                        }
					}
				//master-----------------------------------
				if(master!=null){
				// The speaker icon is visible when either speaker output A or speaker output B is
				// on in the master's device status.
				if(master.DeviceStatus.SP_A||master.DeviceStatus.SP_B)  
					imgSpeaker.Visibility =  ViewStates.Visible;
				else 
					imgSpeaker.Visibility =  ViewStates.Invisible;
				}
				
			}
			catch(Exception e)
			{
				WriteInLogFile("ucHeader :\t\t", "GeneralSourceUpdates :\t" + e.ToString());
				WriteInLogFile("ucHeader :\t\t", "GeneralSourceUpdates :\t" + source.DeviceName);

			}
		}
		/// <summary>
		/// Disc view. It resets the menu window state because the list view replaces the menu, then
		/// clears the line icons and always uses the centered lines.
		/// </summary>
		void ShowListDisc(ta_source source){
			try{
				MainEngine me = MainEngine.Instance;
				menuecounter = 0;
				menueOpen = false;
					Line0Icon.SetImageBitmap(null);
					Line1Icon.SetImageBitmap(null);
					Line2Icon.SetImageBitmap(null);
							imageView2C.Visibility = ViewStates.Visible;
							Line0Center.Visibility = ViewStates.Visible;
							Line1Center.Visibility = ViewStates.Visible;
							Line2Center.Visibility = ViewStates.Visible;
				// A track name longer than one character gives artist, name and album on the three
				// lines. Otherwise the middle line shows AlbumName0 with every "<TIME>" token
				// removed.
				if(source.GetTrackName().Length > 1){
						Line0Center.Text = " "+source.GetTrackArtist ().Trim ();
						Line1Center.Text = " "+source.GetTrackName ();
						Line2Center.Text = " "+source.GetAlbumName ();
					}else{
                    Line0Center.Text = "";
                    string AlbumName = source.AlbumName0.Replace("<TIME>","");
					Line1Center.Text = " "+AlbumName;
                    Line2Center.Text = " ";
					}
					if(source.TotalTrackTime!=0){
						// secondsPart is the seconds part of the total. For example, 185 gives
						// floor(185/60)=3 and 185-180=5, which is padded to "05", so the label
						// shows 3:05.
						double secondsPart = Math.Floor(source.TotalTrackTime - (Math.Floor(source.TotalTrackTime/(double)60)*60));
						string seconds = "";
						if(secondsPart<10){
							seconds = "0" + secondsPart;
						}else{
							seconds = secondsPart.ToString();

						}
						// Minutes are not padded, so 600 seconds gives 10 and a seconds part of 0,
						// padded to "00", for "10:00".
						TotalTime.Text = Math.Floor(source.TotalTrackTime/(double)60)+":"+seconds;
						CurrentTime.Text = source.GetTrackTime();
						// Progress.Max is set to the total so the filled share is current divided
						// by total; 60 of 185 seconds fills about a third.
						Progress.Max = source.TotalTrackTime;
						Progress.Progress = source.CurrentTrackTime;
						Progress.Visibility = ViewStates.Visible;
						TotalTime.Visibility = ViewStates.Visible;
						CurrentTime.Visibility = ViewStates.Visible;
						}
					else{
						// With no total time, the bar is reset and the bar and both time labels
						// are hidden.
						Progress.Progress =	0;
						Progress.Visibility = ViewStates.Invisible;
						TotalTime.Visibility = ViewStates.Invisible;
						CurrentTime.Visibility = ViewStates.Invisible;
					}
			}
			catch(Exception e)
			{
				WriteInLogFile("ucHeader :\t\t", "ShowListDisc :\t\t" + e.ToString());
				WriteInLogFile("ucHeader :\t\t", "ShowListDisc :\t\t" + source.DeviceName);

			}
		}
		/// <summary>
		/// Tuner view. The centered layout is used when all three line texts are at most one
		/// character; otherwise the per-line layout is used.
		/// </summary>
		public void ShowListTuner(ta_source source){
			try{
				MainEngine me = MainEngine.Instance;
				menuecounter = 0;
				menueOpen = false;
					Line0Icon.SetImageBitmap(null);
					Line1Icon.SetImageBitmap(null);
					Line2Icon.SetImageBitmap(null);

				if (source.GetLine0 ().Length <= 1 && source.GetLine1 ().Length <= 1 && source.GetLine2 ().Length <= 1) {
							imageView2C.Visibility = ViewStates.Visible;
							Line0Center.Visibility = ViewStates.Visible;
							Line1Center.Visibility = ViewStates.Visible;
							Line2Center.Visibility = ViewStates.Visible;
							// With a station name (RDS_PS), the frequency moves to the top line
							// and the name takes the middle line. Without one, the frequency alone
							// fills the middle line.
							if (source.RDS_PS != "") {
								Line0Center.Text = " " + source.TuningFrequency.Frequency;
								Line1Center.Text = source.RDS_PS;
							} else {
								Line0Center.Text = "";
								Line1Center.Text =source.TuningFrequency.Frequency;
							}
						if (source.RDS_Text0 != "") {
								Line2Center.Text = source.RDS_Text0;
						}else{
							Line2Center.Text = "";
						}
				}else{
					Line0Center.Visibility = ViewStates.Gone;
					Line1Center.Visibility = ViewStates.Gone;
					Line2Center.Visibility = ViewStates.Gone;

					// Per-line mode copies the three line texts without icons. The null checks
					// cover a call made before InitComponents.
					if(Line0!=null)
						Line0.Text = source.GetLine0();
					if(Line1!=null)
						Line1.Text = source.GetLine1();
					if(Line2!=null)
						Line2.Text = source.GetLine2();

				}
				if(StatusLabel!=null)
					StatusLabel.Text = " "+source.GetTrackTime();	
			}
			catch(Exception e)
			{
				WriteInLogFile("ucHeader :\t\t", "ShowListTuner :\t\t" + e.ToString());
				WriteInLogFile("ucHeader :\t\t", "ShowListTuner :\t\t" + source.DeviceName);

			}
		}
		/// <summary>
		/// Player view for the "SCL" source. Unlike ShowListTuner and ShowListDisc, it does not
		/// reset menuecounter or menueOpen.
		/// </summary>
		public void ShowListSCL(ta_source source){
			try{
				MainEngine me = MainEngine.Instance;
				
					if (source.GetLine0 ().Length <= 1 && source.GetLine1 ().Length <= 1 && source.GetLine2 ().Length <= 1) {
						imageView2C.Visibility = ViewStates.Visible;
						Line0Center.Visibility = ViewStates.Visible;
						Line1Center.Visibility = ViewStates.Visible;
						Line2Center.Visibility = ViewStates.Visible;
						Line1Center.Text = " " + source.GetTrackName();
						Line0Center.Text = " " + source.GetTrackArtist();
						Line2Center.Text = " " + source.GetAlbumName();
						// Same minutes and seconds formatting and progress setup as ShowListDisc.
						if(source.TotalTrackTime!=0){
							double secondsPart = Math.Floor(source.TotalTrackTime - (Math.Floor(source.TotalTrackTime/(double)60)*60));
							string seconds = "";
							if(secondsPart<10){
								seconds = "0" + secondsPart;
							}else{
								seconds = secondsPart.ToString();

							}
							TotalTime.Text = Math.Floor(source.TotalTrackTime/(double)60) + ":" + seconds;
							CurrentTime.Text = source.GetTrackTime();
							Progress.Max = source.TotalTrackTime;
							Progress.Progress = source.CurrentTrackTime;
							Progress.Visibility = ViewStates.Visible;
							TotalTime.Visibility = ViewStates.Visible;
							CurrentTime.Visibility = ViewStates.Visible;
						}else{
							Progress.Progress =	0;
							Progress.Visibility = ViewStates.Invisible;
							TotalTime.Visibility = ViewStates.Invisible;
							CurrentTime.Visibility = ViewStates.Invisible;
						}
						if(StatusLabel!=null)
							StatusLabel.Text = " "+source.GetTrackTime();	
					}else{
					// In per-line mode the status label shows the current line out of the line
					// count, for example "3/12".
					Line0Center.Visibility = ViewStates.Gone;
					Line1Center.Visibility = ViewStates.Gone;
					Line2Center.Visibility = ViewStates.Gone;
					if (StatusLabel != null)
						StatusLabel.Text = source.VariousLineStat.CurLine.ToString () + "/" + source.VariousLineStat.Count.ToString ();

					// Enabled mirrors the source's highlight flag for this line. The progress bar
					// is hidden only inside this Line0 branch.
					if(Line0!=null){
						Line0.Enabled = source.Line0_highlighted;
						Progress.Progress = 0;
						Progress.Visibility = ViewStates.Invisible;
						// Line type selects the icon: 1 track, 2 emphasis, 3 marker, and 0 or 7 no
						// icon. Any other type leaves both the icon and the text as they were.
						switch(source.Line0_type){
						case 0:	Line0Icon.SetImageBitmap(null);
							Line0.Text = source.GetLine0 ();
							break;
						case 1:	Line0Icon.SetImageResource (Resource.Drawable.icon_track);
							Line0.Text = source.GetLine0 ();
							break;
						case 2:	Line0Icon.SetImageResource (Resource.Drawable.icon_emphasis);
							Line0.Text = source.GetLine0 ();
							break;
						case 3:	Line0Icon.SetImageResource (Resource.Drawable.icon_marker);
							Line0.Text = source.GetLine0 ();
							break;
						case 7:	Line0Icon.SetImageBitmap(null);
							Line0.Text = source.GetLine0 ();
							break;
						}
						// Only Invisible is switched back to Visible; an icon set to Gone stays
						// hidden.
						if(Line0Icon!=null && Line0Icon.Visibility==ViewStates.Invisible)
							Line0Icon.Visibility = ViewStates.Visible;
					}else{}
					// Row 1 follows the same type-to-icon rules as row 0 but leaves the progress
					// bar alone.
					if(Line1!=null){
						Line1.Enabled = source.Line1_highlighted;
						switch(source.Line1_type){
						case 0:	Line1Icon.SetImageBitmap(null);
							Line1.Text = source.GetLine1 ();
							break;
						case 1:	Line1Icon.SetImageResource (Resource.Drawable.icon_track);
							Line1.Text = source.GetLine1 ();
							break;
						case 2:	Line1Icon.SetImageResource (Resource.Drawable.icon_emphasis);
							Line1.Text = source.GetLine1 ();
							break;
						case 3:	Line1Icon.SetImageResource (Resource.Drawable.icon_marker);
							Line1.Text = source.GetLine1 ();
							break;
						case 7:	Line1Icon.SetImageBitmap(null);
							Line1.Text = source.GetLine1 ();
							break;
						}
						if(Line1Icon!=null && Line1Icon.Visibility==ViewStates.Invisible)
							Line1Icon.Visibility = ViewStates.Visible;
					}else{}
					// Row 2 follows the same type-to-icon rules as row 0.
					if(Line2!=null){
						Line2.Enabled = source.Line2_highlighted;
						switch(source.Line2_type){
						case 0:	Line2Icon.SetImageBitmap(null);
							Line2.Text = source.GetLine2 ();
							break;
						case 1:	Line2Icon.SetImageResource (Resource.Drawable.icon_track);
							Line2.Text = source.GetLine2 ();
							break;
						case 2:	Line2Icon.SetImageResource (Resource.Drawable.icon_emphasis);
							Line2.Text = source.GetLine2 ();
							break;
						case 3:	Line2Icon.SetImageResource (Resource.Drawable.icon_marker);
							Line2.Text = source.GetLine2 ();
							break;
						case 7:	Line2Icon.SetImageBitmap(null);
							Line2.Text = source.GetLine2 ();
							break;
						}
						if(Line2Icon!=null && Line2Icon.Visibility==ViewStates.Invisible)
							Line2Icon.Visibility = ViewStates.Visible;
					}else{}
				}	
			}
			catch(Exception e)
			{
				WriteInLogFile("ucHeader :\t\t", "ShowListSCL :\t\t" + e.ToString());
				WriteInLogFile("ucHeader :\t\t", "ShowListSCL :\t\t" + source.DeviceName);

			}
		}
		/// <summary>
		/// Rebuilds the header for the selected source on the UI thread. When called from another
		/// thread, the lambda runs later: the menu state reset after it can happen before drawing,
		/// and exceptions thrown inside the lambda are outside this try block.
		/// </summary>
		public void ShowList(ta_source source, ta_source master){
			try{
				MainEngine me = MainEngine.Instance;
				me.activity.RunOnUiThread ((() => {
					// Starting from a fresh toeHeader means every call begins with the layout
					// defaults, such as a hidden progress bar, and not with leftovers from the
					// last source.
					RemoveAllViews ();
					LayoutInflater inflater = (LayoutInflater)me.context.GetSystemService (Context.LayoutInflaterService);
					AddView ((RelativeLayout)inflater.Inflate (Resource.Layout.toeHeader, null));

					InitComponents ();
			// With a null source or device name, only the rebuild happens; GeneralSourceUpdates is
			// skipped as well.
			if(source!=null && source.DeviceName!=null){

			// The branch is chosen from me.selectedSource, not from the source passed in. Tuner
			// names are compared in upper case, so "Fm Radio" matches. "SCL" and "Disc" must match
			// exactly, so "disc" falls through to ShowListSources.
			if(me.selectedSource.DeviceName.ToUpper()=="FM RADIO" || me.selectedSource.DeviceName.ToUpper()=="RADIO"  || me.selectedSource.DeviceName.ToUpper()=="TUNER"  || me.selectedSource.DeviceName.ToUpper()=="DAB RADIO"){
				// Named source types pass false and an empty name to the source label. Only the
				// generic branch passes true and the device name.
				me.ucSCL.SyncSelectedSourceLabel(false,"");
				ShowListTuner(source);
				}
			else if(me.selectedSource.DeviceName=="SCL"){
				me.ucSCL.SyncSelectedSourceLabel(false,"");
				// Each of Tab1, Tab2 and Tab3 makes the same cover art update, using the Sources
				// entry keyed by SelectedDevice as a string. Any other focus skips it.
				if(me.currentFocus==(int)Screen.Tab1){
					me.ucSidebarPlayer.UpdateCoverArtInformation(net_api.Sources[net_api.SelectedDevice.ToString()],net_api.master);
				}else if(me.currentFocus==(int)Screen.Tab2){
                    me.ucSidebarPlayer.UpdateCoverArtInformation(net_api.Sources[net_api.SelectedDevice.ToString()],net_api.master);
				}	else if(me.currentFocus==(int)Screen.Tab3){
					me.ucSidebarPlayer.UpdateCoverArtInformation(net_api.Sources[net_api.SelectedDevice.ToString()],net_api.master);
					
				}
				ShowListSCL(source);
			}
			else if(me.selectedSource.DeviceName=="Disc"){
				me.ucSCL.SyncSelectedSourceLabel(false,"");
				ShowListDisc(source);
			}
			else{
				me.ucSCL.SyncSelectedSourceLabel(true,source.DeviceName);
				ShowListSources(source);
				}		
			GeneralSourceUpdates(source,master);
			}
			
				}));
			menuecounter = 0;
			menueOpen = false;
			}
			catch(Exception e)
			{
				WriteInLogFile("ucHeader :\t\t", "ShowList :\t\t" + e.ToString());
				WriteInLogFile("ucHeader :\t\t", "ShowList :\t\t" + source.DeviceName);

			}
		}
		/// <summary>
		/// Rebuilds toeHeader and shows the Startup string resource on the middle centered line; no
		/// source data is read.
		/// </summary>
		public void SetStartUp(){

			MainEngine me = MainEngine.Instance;
			me.activity.RunOnUiThread ((() => {
				RemoveAllViews ();
				LayoutInflater inflater = (LayoutInflater)me.context.GetSystemService (Context.LayoutInflaterService);
				AddView ((RelativeLayout)inflater.Inflate (Resource.Layout.toeHeader, null));

				InitComponents ();
					Line1Center.Visibility = ViewStates.Visible;
					Line1Center.Text = me.mainActivity.GetString(Resource.String.Startup);
			}));
		}
		/// <summary>
		/// Runs entirely on the UI thread. An inline list (list view active, not popup style, no
		/// popup) gets the toeHeaderM layout. Every name branch calls ShowMenueSCL, which checks
		/// and re-inflates again, so the outcome does not depend on the source name.
		/// </summary>
		public void ShowMenue(ta_source source,ta_source master){
			MainEngine me = MainEngine.Instance;
			ta_menu menu = net_api.menu;
			me.activity.RunOnUiThread ((() => {
				try{
				if(menu.ListView.ListViewActive && !menu.ListView.PopupStyle && !menu.PopUp.PopUpActive){
				RemoveAllViews ();
				LayoutInflater inflater = (LayoutInflater)me.context.GetSystemService (Context.LayoutInflaterService);
				AddView ((RelativeLayout)inflater.Inflate (Resource.Layout.toeHeaderM, null));
				InitMenuComp();
				}

				if (source.DeviceName.ToUpper () == "FM RADIO" || source.DeviceName.ToUpper () == "RADIO" || me.selectedSource.DeviceName.ToUpper () == "TUNER" || me.selectedSource.DeviceName.ToUpper () == "DAB RADIO") {
					ShowMenueSCL (source, master);
				} else if (source.DeviceName == "Disc") {
					ShowMenueSCL (source, master);
				} else if (source.DeviceName == "SCL") {
					ShowMenueSCL (source, master);
				} else {
					ShowMenueSCL (source, master);
				}
				GeneralSourceUpdates(source,master);
				}
				catch(Exception e)
				{
					// The null-conditional keeps this logging call from throwing again when source
					// is null.
					WriteInLogFile("ucHeader :\t\t", "ShowMenue :\t\t" + source?.DeviceName +"  /  "+ e.ToString());
				}
			}));
		}
		/// <summary>
		/// Does not post to the UI thread itself; it relies on its caller, ShowMenue, already
		/// running there. It handles three cases in order: the inline list window, a popup-style
		/// list item, and a plain popup. If none is active it hides the message.
		/// </summary>
		public void ShowMenueSCL(ta_source source,ta_source master){
			MainEngine me = MainEngine.Instance;
			ta_menu menu = net_api.menu;
		if(menu.ListView.ListViewActive && !menu.ListView.PopupStyle && !menu.PopUp.PopUpActive){
			RemoveAllViews();
			LayoutInflater inflater = (LayoutInflater)me.context.GetSystemService (Context.LayoutInflaterService);
			AddView ((RelativeLayout)inflater.Inflate (Resource.Layout.toeHeaderM, null));
			InitMenuComp();


			// The window scrolls just far enough to keep the active item in rows menuecounter to
			// menuecounter+2, also when it jumps or wraps.
			if(menu.ListView.ActiveItem < menuecounter)
			menuecounter = menu.ListView.ActiveItem;
			// Example: menuecounter 0 and active item 4 gives 4 > 2, so menuecounter becomes 2 and
			// the rows show items 2, 3 and 4 with row 2 active. If the active item then becomes 1,
			// menuecounter becomes 1.
			if(menu.ListView.ActiveItem > (menuecounter+2))
			menuecounter = menu.ListView.ActiveItem - 2;
			// The first call after a list view reset puts the active item in the top row and
			// overrides the scroll. Active item 4 then shows items 4, 5 and 6.
			if(!menueOpen){
				menueOpen = true;
				menuecounter = menu.ListView.ActiveItem;
			}
				ListViewHeader.Text = " "+menu.ListView.ListViewHeader;
				if(StatusLabel!=null)
				StatusLabel.Text = " ("+(menu.ListView.ListViewItemNum+1)+"/"+(menu.ListView.ListViewItemMax)+")";
				// The rows are filled only if all three item views were found in toeHeaderM.
				if(Line0item!=null && Line1item!=null && Line2item!=null){
					if(menu.ListView.ShowValues){
						// Row 0 is read without a bound check against UsedItems: menuecounter is at
						// most the active item.
						Line0Value.Text = menu.ListView.ListViewValues[menuecounter]+" ";
						// Rows past UsedItems are blanked. With UsedItems 5 and menuecounter 3,
						// row 2 would be index 5 and shows "".
						if((menuecounter+1)<menu.ListView.UsedItems)
							Line1Value.Text = menu.ListView.ListViewValues[menuecounter+1]+" ";
						else
							Line1Value.Text = "";
						if((menuecounter+2)<menu.ListView.UsedItems)
							Line2Value.Text = menu.ListView.ListViewValues[menuecounter+2]+" ";
						else
							Line2Value.Text = "";
					Line0item.Text = " "+menu.ListView.ListViewItems[menuecounter];
					if((menuecounter+1)<menu.ListView.UsedItems)
						Line1item.Text = " "+menu.ListView.ListViewItems[menuecounter+1];
					else
						Line1item.Text = "";
					if((menuecounter+2)<menu.ListView.UsedItems)
						Line2item.Text = " "+menu.ListView.ListViewItems[menuecounter+2];
					else
						Line2item.Text = "";
						}else{
						// Without values the value column is cleared. Row 0 is guarded here too,
						// and keeps its layout text when menuecounter is at or past UsedItems.
						Line0Value.Text = "";
						Line1Value.Text = "";
						Line2Value.Text = "";
					if(menuecounter<menu.ListView.UsedItems)
						Line0item.Text = " "+menu.ListView.ListViewItems[menuecounter];
					if((menuecounter+1)<menu.ListView.UsedItems)
						Line1item.Text = " "+menu.ListView.ListViewItems[menuecounter+1];
					else
						Line1item.Text = "";
					if((menuecounter+2)<menu.ListView.UsedItems)
						Line2item.Text = " "+menu.ListView.ListViewItems[menuecounter+2];
					else
						Line2item.Text = "";
					
						}
					// Enabled marks the row that holds the active item. The scroll steps above
					// keep the active item within the three rows, so one row is marked.
					if(menuecounter==menu.ListView.ActiveItem){
						
						Line0item.Enabled = true;
					}else{
						
						Line0item.Enabled = false;
					}
				
					if(menuecounter+1==menu.ListView.ActiveItem){
						
						Line1item.Enabled = true;
					}else{
						
						Line1item.Enabled = false;
					}
					
					if(menuecounter+2==menu.ListView.ActiveItem){
						Line2item.Enabled = true;
					}else{
						
						Line2item.Enabled = false;
					}
					// A value view is enabled only on the active row, and only while EditItem is
					// set.
					if(menuecounter==menu.ListView.ActiveItem && menu.ListView.EditItem){
						Line0Value.Enabled = true;
					}else{
						Line0Value.Enabled = false;
					}
				
					if(menuecounter+1==menu.ListView.ActiveItem && menu.ListView.EditItem){
						
						Line1Value.Enabled = true;
					}else{
						
						Line1Value.Enabled = false;
					}
					
					if(menuecounter+2==menu.ListView.ActiveItem && menu.ListView.EditItem){
						Line2Value.Enabled = true;
					}else{
						
						Line2Value.Enabled = false;
					}
				}
			}
			// A popup-style list, or a list shown while a popup is active, shows only the active
			// item in PopUpMessage and returns before the hiding step at the end.
			if(menu.ListView.ListViewActive){
				if (menu.ListView.PopupStyle || menu.PopUp.PopUpActive){
				if(menu==null)
						return;
				// Rebinds through InitComponents when PopUpMessage has not been looked up yet.
				if(PopUpMessage==null)
					InitComponents ();
					PopUpMessage.Visibility = ViewStates.Visible;
					// Items named "+" or "++" show only their value; every other item shows its
					// name, a space, then its value.
					if (menu.ListView.ListViewItems [menu.ListView.ActiveItem] == "+") {
						PopUpMessage.Text = menu.ListView.ListViewValues[menu.ListView.ActiveItem];
						return;
					}
					if (menu.ListView.ListViewItems [menu.ListView.ActiveItem] == "++") {
						PopUpMessage.Text = menu.ListView.ListViewValues[menu.ListView.ActiveItem];
						return;
					}
					PopUpMessage.Text = menu.ListView.ListViewItems[menu.ListView.ActiveItem]+" "+ menu.ListView.ListViewValues[menu.ListView.ActiveItem];
					return;
				}
			}
			// A popup without an active list view shows its own message text.
			if(menu.PopUp.PopUpActive){
				PopUpMessage.Visibility = ViewStates.Visible;
				PopUpMessage.Text = menu.PopUp.PopUpMessage;
				return;
			}	
			// With neither a list view nor a popup active, the message is hidden if it was ever
			// bound.
			if(PopUpMessage!=null){
					PopUpMessage.Visibility = ViewStates.Invisible;
			}
		}

		/// <summary>
		/// View for every source not matched by name. It uses the centered layout when all three
		/// line texts are at most one character; otherwise it uses per-line rows with the same
		/// rules as ShowListSCL.
		/// </summary>
		void ShowListSources(ta_source source){
			MainEngine me = MainEngine.Instance;
			try{
				
					if (source.GetLine0 ().Length <= 1 && source.GetLine1 ().Length <= 1 && source.GetLine2 ().Length <= 1) {
						imageView2C.Visibility = ViewStates.Visible;
						Line0Center.Visibility = ViewStates.Visible;
						Line1Center.Visibility = ViewStates.Visible;
						Line2Center.Visibility = ViewStates.Visible;
					menuecounter = 0;
					menueOpen = false;
					// Artist and album are written only when their raw fields are non-empty.
					// Otherwise the lines keep the text of the freshly inflated layout.
					if (source.TrackArtist0 != "") {
						Line0Center.Text = " " + source.GetTrackArtist ();
					}
					if (source.AlbumName0 != "") {
						Line1Center.Text = " " + source.GetAlbumName ();
					}
					// A non-empty track name takes the bottom line and the progress bar keeps its
					// state from InitComponents. Without a name, the time information is shown
					// instead.
					if (source.TrackName0 != "") {
						
						Line2Center.Text = " " + source.TrackName0;
					} else{
						if(source.TotalTrackTime!=0){
							double secondsPart = Math.Floor(source.TotalTrackTime - (Math.Floor(source.TotalTrackTime/(double)60)*60));
							string seconds = "";
							if(secondsPart<10){
								seconds = "0" + secondsPart;
							}else{
								seconds = secondsPart.ToString();

							}
							TotalTime.Text = Math.Floor(source.TotalTrackTime/(double)60) + ":" + seconds;
							CurrentTime.Text = source.GetTrackTime();
							Progress.Max = source.TotalTrackTime;
							Progress.Progress = source.CurrentTrackTime;
							Progress.Visibility = ViewStates.Visible;
							TotalTime.Visibility = ViewStates.Visible;
							CurrentTime.Visibility = ViewStates.Visible;
						}else if(source.CurrentTrackTime!=0 && source.MediaStatus.status==ta_source.MS_PLAY){
							Line2Center.Text = source.GetTrackTime();
						} else{
							Progress.Progress =	0;
							Progress.Visibility = ViewStates.Invisible;
							TotalTime.Visibility = ViewStates.Invisible;
							CurrentTime.Visibility = ViewStates.Invisible;
						}
					}
					}else{
						Line0Center.Visibility = ViewStates.Gone;
						Line1Center.Visibility = ViewStates.Gone;
						Line2Center.Visibility = ViewStates.Gone;
					// Per-line mode shows the current line out of the line count, as in
					// ShowListSCL.
					if (StatusLabel != null)
						StatusLabel.Text = source.VariousLineStat.CurLine.ToString () + "/" + source.VariousLineStat.Count.ToString ();

					// Same per-line rules as ShowListSCL: highlight flag, type 1/2/3 icons, no
					// icon for types 0 and 7, and other types left unchanged.
					if(Line0!=null){
						Line0.Enabled = source.Line0_highlighted;
						Progress.Progress = 0;
						Progress.Visibility = ViewStates.Invisible;
						switch(source.Line0_type){
						case 0:	Line0Icon.SetImageBitmap(null);
							Line0.Text = source.GetLine0 ();
							break;
						case 1:	Line0Icon.SetImageResource (Resource.Drawable.icon_track);
							Line0.Text = source.GetLine0 ();
							break;
						case 2:	Line0Icon.SetImageResource (Resource.Drawable.icon_emphasis);
							Line0.Text = source.GetLine0 ();
							break;
						case 3:	Line0Icon.SetImageResource (Resource.Drawable.icon_marker);
							Line0.Text = source.GetLine0 ();
							break;
						case 7:	Line0Icon.SetImageBitmap(null);
							Line0.Text = source.GetLine0 ();
							break;
						}
						if(Line0Icon!=null && Line0Icon.Visibility==ViewStates.Invisible)
						Line0Icon.Visibility = ViewStates.Visible;
						}else{}
					if(Line1!=null){
						Line1.Enabled = source.Line1_highlighted;
						switch(source.Line1_type){
						case 0:	Line1Icon.SetImageBitmap(null);
							Line1.Text = source.GetLine1 ();
							break;
						case 1:	Line1Icon.SetImageResource (Resource.Drawable.icon_track);
							Line1.Text = source.GetLine1 ();
							break;
						case 2:	Line1Icon.SetImageResource (Resource.Drawable.icon_emphasis);
							Line1.Text = source.GetLine1 ();
							break;
						case 3:	Line1Icon.SetImageResource (Resource.Drawable.icon_marker);
							Line1.Text = source.GetLine1 ();
							break;
						case 7:	Line1Icon.SetImageBitmap(null);
							Line1.Text = source.GetLine1 ();
							break;
						}
						if(Line1Icon!=null && Line1Icon.Visibility==ViewStates.Invisible)
							Line1Icon.Visibility = ViewStates.Visible;
						}else{}
					if(Line2!=null){
						Line2.Enabled = source.Line2_highlighted;
						switch(source.Line2_type){
						case 0:	Line2Icon.SetImageBitmap(null);
							Line2.Text = source.GetLine2 ();
							break;
						case 1:	Line2Icon.SetImageResource (Resource.Drawable.icon_track);
							Line2.Text = source.GetLine2 ();
							break;
						case 2:	Line2Icon.SetImageResource (Resource.Drawable.icon_emphasis);
							Line2.Text = source.GetLine2 ();
							break;
						case 3:	Line2Icon.SetImageResource (Resource.Drawable.icon_marker);
							Line2.Text = source.GetLine2 ();
							break;
						case 7:	Line2Icon.SetImageBitmap(null);
							Line2.Text = source.GetLine2 ();
							break;
						}
						if(Line2Icon!=null && Line2Icon.Visibility==ViewStates.Invisible)
							Line2Icon.Visibility = ViewStates.Visible;
					}else{}
				}			
			}
			catch(Exception e)
			{
				WriteInLogFile("ucHeader :\t\t", "ShowListSources :\t" + e.ToString());
				WriteInLogFile("ucHeader :\t\t", "ShowListSources :\t" + source.DeviceName);

			}
		}
		/// <summary>
		/// Writes only when MainActivity.SettingsLogFile is set. The routine and message are joined
		/// with nothing between them, so callers include their own tabs.
		/// </summary>
		void WriteInLogFile(string routine, string message)
		{
			if (MainActivity.SettingsLogFile) {
				Linn.UserLog.WriteLine (routine + message);
			}
		}
	}
}
