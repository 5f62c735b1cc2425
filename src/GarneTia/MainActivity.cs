/*
 * Main activity of a remote-control app for network audio devices. On creation it gets storage
 * permission, copies the previous session's user log aside, loads stored settings into static
 * fields, starts the TA_Net_API service, builds the views through the MainEngine singleton and
 * tries to reconnect the last renderer. Click, touch and key handlers open and close overlays that
 * share the PopUpBackground layer, send remote commands through TA_Net_API.net_api, and swap the
 * main content between the server, internet radio, external-source and play screens. Many methods
 * are called from worker threads, so view changes are posted through
 * MainEngine.Instance.activity.RunOnUiThread. CheckLoadedSettings copies TA_settings into the
 * static fields, and saveSettings copies them back and persists them.
 */
using System;
using System.Net;
using System.IO;
using System.Timers;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using Android;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Content;
using Android.Net;
using Android.Util;
using TELLAVEL;
using OssToolkitDroid;

namespace GarneTia
{
	/// <summary>
	/// Launcher activity locked to sensor landscape. Because orientation and screen-size changes
	/// are declared as handled, Android calls OnConfigurationChanged instead of recreating the
	/// activity on rotation, so the views and engine links built in OnCreate survive a turn of the
	/// device.
	/// </summary>
	[Activity (Label = "BRATAZA Control", MainLauncher = true, Theme = "@android:style/Theme.NoTitleBar",WindowSoftInputMode =SoftInput.StateHidden,ConfigurationChanges =Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = Android.Content.PM.ScreenOrientation.SensorLandscape)]			
	public class MainActivity : Activity
	{
		/// <summary>
		/// True while the play screen fills the main content; SwitchToPlayScreen flips it, and
		/// ResetPlayViewButton clears it.
		/// </summary>
		public static bool isPlayScreenMode = false;
		public static bool touched = false;
		/// <summary>
		/// Screen selector used by SwitchToPlayScreen to return: 0 server/UPnP view, 1 the SCL
		/// view, 2 internet radio; InitRCView sets 3 for disc, tuner and other external sources,
		/// which SwitchToPlayScreen does not switch back to.
		/// </summary>
		public static int currentScreen = 0;
		public static int touchcount = 0;
		public static int touchcountrefresh = 0;

		/// <summary>
		/// Recipient placed in the ExtraEmail field by SendEMail for contact mails and log mails.
		/// </summary>
		public static string EMailAddr = "androidlog@audio-vendor.example";
		/// <summary>
		/// Recipient used only by SendDMail for the device-log mail.
		/// </summary>
		public static string DMailAddr = "streaminglog@audio-vendor.example";
		/// <summary>
		/// Opened by GoToSupport through an ActionView intent, so the system picks the browser.
		/// </summary>
		public static string SupportAddr = "http://www.audio-vendor.example/index.php?id=577";
		/// <summary>
		/// The initial text is replaced in OnCreate by the package version name and code; the
		/// result prefixes every mail subject.
		/// </summary>
		public static string VersionName = "V 1.9.7/26";

		/// <summary>
		/// Localized texts filled once in OnCreate from string resources; being static, other views
		/// read them through the class without needing a Context.
		/// </summary>
		public static string IRadioLanguage = "";
		public static string TuneInLanguage = "";
		public static string ComingSoon = "";
		public static string NoStream = "";
		public static string InfoAndAction = "";
		public static string SelectPlaylist = "";
		public static string ShowArtist = "";
		public static string ShowAlbum = "";
		public static string NoContent = "";
		public static string EnterPlayListName = "";
		public static string NewPlayListName = "";
		public static int ServerListCount = 0;

		public static bool newVolumeValue { get; set; }

		public Android.Content.Context context;

		public Android.Widget.LinearLayout mainContent;
		public Android.Widget.LinearLayout contact;
		public Android.Widget.LinearLayout Support;
		public Android.Widget.LinearLayout CoverArt;
		public Android.Widget.LinearLayout LogFile;
		public Android.Widget.LinearLayout EPowerPlant;
		public Android.Widget.LinearLayout MServiceQuali;

		public Android.Widget.LinearLayout mainPlayer;
		public Android.Widget.LinearLayout mainNavigation;
		public Android.Widget.ImageButton btnRenderer;
		public Android.Widget.ImageView btnRendererImage;
		public Android.Widget.ImageButton btnPlayScreen;
		public Android.Widget.ImageButton btnPowerButton;
		public Android.Widget.LinearLayout PopUpBackground;

		public Android.Widget.LinearLayout linRenderer;
		public Android.Widget.LinearLayout linPlaylists;
		public Android.Widget.LinearLayout canPlaylists;
		public Android.Widget.LinearLayout canRenderer;
		public Android.Widget.LinearLayout DeviceLogBusyFrame;
		public Android.Widget.RelativeLayout StartUpFrame;

		public Android.Widget.Button btnRendererText;
		public Android.Widget.ImageButton btnSave;
		public Android.Widget.LinearLayout canSave;
		public Android.Widget.LinearLayout TextInputFrame;
		public Android.Widget.EditText tbSave;
		public Android.Widget.ImageButton ibSave;

		public Android.Widget.ProgressBar DeviceLogBusy;

		public Android.Widget.TextView InputTextHeader;
		public Android.Widget.Button CancelButton;
		public Android.Widget.Button OKButton;
		public Android.Widget.EditText TextInput; 
		public Android.Widget.TextView SettingsHeader;
		public Android.Widget.TextView MusicServiceLabel;

		public Stack      iStack;
		public Android.App.Activity activity;

		/// <summary>
		/// True while the renderer selector overlay is open; ShowRenderSelector sets it,
		/// ButtonRendererClicked clears it inside its UI post, and ResetRendererButton clears it
		/// without hiding anything.
		/// </summary>
		public bool ShowModeRenderer = false;
		/// <summary>
		/// Static flag with no reader in this class.
		/// </summary>
		public static bool ShowOutPut = false;
		public Android.Widget.ImageView btnSettingsClose;
		public Android.Widget.ImageView ImageCoverArt;
		public Android.Widget.ImageView ImageLogfile;
		public Android.Widget.ImageView btnRendererClose;
		public Android.Widget.ImageView btnRescan;
		public Android.Widget.Button btnSupport;
		public Android.Widget.ToggleButton btnLogFile;
		public Android.Widget.ToggleButton btnCoverArt;
		public Android.Widget.Button btnSendLogFile;
		public Android.Widget.ToggleButton btnPowerPlant;
		public Android.Widget.Button btnMusicService;
		public TA_settings tasettings;

		public Android.Widget.LinearLayout settingsFrame;
		public Android.Widget.RelativeLayout PopUpFrame;
		public Android.Widget.TextView PopUpMessage;
		public Android.Widget.ImageView btnSBUpButton;
		public Android.Widget.ImageView btnSBLeftButton;
		public Android.Widget.ImageView btnSBOkButton;
		public Android.Widget.ImageView btnSBRightButton;
		public Android.Widget.ImageView btnSBDownButton;

		/// <summary>
		/// Attached to the user log in OnCreate, before the settings decide whether anything is
		/// written.
		/// </summary>
		AndroidUserLogListener iUserLogListener;
		/// <summary>
		/// Logfile instance field; this class never assigns it.
		/// </summary>
		public TELLAVEL.Logfile logfile;
		/// <summary>
		/// File name of the copy of the previous session's log; it sits in the same external folder
		/// as UserLog.txt.
		/// </summary>
		private const string LastLogFile = "LastUserLog.txt";
		/// <summary>
		/// Full path of the current session's UserLog.txt, built in OnCreate before CheckLogOldFile
		/// and SendLogFile use it.
		/// </summary>
		private string FilePath;
		/// <summary>
		/// Full path of the previous-session copy; SendLastReport and SendLastLogFile attach its
		/// content.
		/// </summary>
		private string LastFilePath;
		public  string lastlogfile;
		private string TempFilePath;

		public static bool ShowSourceList = false;

		public Android.Widget.Button btnContact;

		public Android.Content.Intent      NetApiIntent;

		private HttpWebRequest httpsxml;
		/// <summary>
		/// KeepAliveStart and KeepAliveStop do nothing while this is null; when set, its Elapsed
		/// handler is expected to be KeepAlive.
		/// </summary>
		private System.Timers.Timer keep_alive_timer;
		private Android.App.AlertDialog.Builder ad;
		private int selectedtext;
		private Android.App.AlertDialog.Builder ad1;
		private Android.App.AlertDialog alertdialog;

		public static string LastScreenString ="";
		/// <summary>
		/// Defaults used until CheckLoadedSettings copies stored values over them; saveSettings
		/// writes them back, so they are the one source of truth while the app runs.
		/// </summary>
		public static bool SettingsCoverArt = true;
		public static bool SettingsLogFile =  false;
		public static bool SettingsPowerPlant = false;
		/// <summary>
		/// Set when an unhandled exception switched logging on; on the next start CheckLogFileState
		/// offers to mail the last report and then turns logging off again.
		/// </summary>
		public static bool ExceptionSetLogFile = false;
		/// <summary>
		/// Cleared by either answer of CheckPowerPlantAlert, so the question is asked once and the
		/// answer is persisted.
		/// </summary>
		public static bool CheckPowerPlant = true;
		/// <summary>
		/// Music-service quality step: 1 high, 2 medium, 3 low, matching the labels chosen in
		/// SetbtnMusikService.
		/// </summary>
		public static int SettingsMSerHighQuali = 1;
		public static string Settings ="";
		public static string tempSettings ="";
		public static string SettingsFileName = "SettingsFile";
		private string[] PermissionsLocation = {
			global::Android.Manifest.Permission.ReadExternalStorage,
			global::Android.Manifest.Permission.WriteExternalStorage
		};

		public static string AktionsString = "";
		public static string RemoveFavString = "";
		public static string AddFavString = "";
		public static string NoActionsString = "";
		public static string AddOneTrackString = "";
		public static string AddAllTrackString = "";
		public static string RemoveOneTrackString = "";
		public static string RemoveAllTrackString = "";
		public static string LoadThisPLString = "";
		public static string RemoveThisPLString = "";
		public static string NoNameMes;

		public static bool InitLvserver = false;
		public static bool InitLvplaylist = true;
		public static bool InitByClick = false;

		public static bool FirstStart = false;
		/// <summary>
		/// Incremented by each SwitchToInternetRadio call; a delayed tuner check acts only if its
		/// captured value still equals this counter.
		/// </summary>
		static int radioChecks = 0;

		public static BuildVersionCodes SdkInt;
		/// <summary>
		/// The only permission OnCreate asks for at runtime.
		/// </summary>
		const string permission = Manifest.Permission.WriteExternalStorage;
		static int REQUEST_CODE = 1;
		private static int LONG_DELAY = 5000;

		/// <summary>
		/// Last used playlist and renderer, restored by CheckLoadedSettings and written by
		/// saveSettings; TryConnect rebuilds a Renderer from the renderer fields at start.
		/// </summary>
		public static string LastPlayList = "";
		public static string LastRendererName = "";
		public static string LastRendererIP = "";
		public static string LastRendererModel = "";
		public static string LastRendererUdn = "";
		public static string LastRendererLocation = "";
		/// <summary>
		/// Default port written into the settings by saveSettings.
		/// </summary>
		public static int LastRendererPort = 50001;
		public static string LastExternSource = "";

		public static bool Should_Reconnect = false;			//für den Server

		/// <summary>
		/// Exception whose constructor itself writes a line to the user log, so merely creating one
		/// leaves a log entry, thrown or not.
		/// </summary>
		private class HttpPostFailed : System.Exception
		{
			public HttpPostFailed() : base("HTTP Post Failed")
			{
				Linn.UserLog.WriteLine("HttpPostFailed");
			}
		}

		// grundsätzliches
		protected override void OnCreate (Bundle bundle)
		{
			// Android6+ - Über die Berechtigungen
			if(int.Parse(Android.OS.Build.VERSION.Sdk) >= 23)
			{
				// On Android 6 and later storage permission is granted at runtime.
				// RequestPermissions returns at once, so the loop polls the permission state and
				// OnCreate continues only after it reads Granted.
				if (this.CheckCallingOrSelfPermission(permission) != Android.Content.PM.Permission.Granted)
				{
					base.RequestPermissions(new string[]{ permission }, REQUEST_CODE);
					bool granted=false;
					while (!granted) {
						if (this.CheckCallingOrSelfPermission(permission) == Android.Content.PM.Permission.Granted) {
							granted=true;
						}
					}
				}
			}

			// The engine singleton is fetched first; its activity, context and mainActivity links
			// are filled in only after the service has been started below.
			MainEngine me =MainEngine.Instance;

			// The layout must be inflated before FinishStartUp looks up its views with
			// FindViewById.
			SetContentView(Resource.Layout.Main);

			// Both log paths point into one folder on external storage: UserLog.txt for this
			// session and LastLogFile for the copy of the previous one.
			String headPath = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
			headPath = System.IO.Path.Combine(headPath, "BRATAZA Control");
			headPath = System.IO.Path.Combine(headPath,"UserLog.txt");
			FilePath = headPath;

			String headPath2 = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
			headPath2 = System.IO.Path.Combine(headPath2, "BRATAZA Control");
			headPath2 = System.IO.Path.Combine(headPath2,LastLogFile);
			LastFilePath = headPath2;

			// Needs FilePath and LastFilePath set above; it copies the previous session's log
			// before this session's listener is attached.
			CheckLogOldFile();

			// From here on every UserLog.WriteLine call also reaches this listener.
			this.iUserLogListener = new AndroidUserLogListener();
			Linn.UserLog.AddListener(iUserLogListener);

			// Localized texts are read once here into the static fields declared above.
			NoNameMes = GetString(Resource.String.NoName);

			// Strings
			IRadioLanguage	= GetString(Resource.String.IRadioF);
			TuneInLanguage	= GetString(Resource.String.TuneInF);
			ComingSoon		= GetString(Resource.String.ComingSoon);
			NoStream		= GetString(Resource.String.NoStream);
			InfoAndAction	= GetString(Resource.String.InfoAndAction);
			SelectPlaylist	= GetString(Resource.String.SelectPlaylist);
			ShowArtist		= GetString(Resource.String.ShowArtistAlbum);
			ShowAlbum		= GetString(Resource.String.ShowAlbum);
			NoContent		= GetString(Resource.String.NoContent);

			EnterPlayListName = GetString(Resource.String.EnterPlaylistName);
			NewPlayListName = GetString(Resource.String.NewPlaylist);
			AktionsString = GetString(Resource.String.Aktions);
			RemoveFavString = GetString(Resource.String.RemoveFav);
			AddFavString = GetString(Resource.String.AddFav);
			NoActionsString = GetString(Resource.String.NoActions);
			AddOneTrackString = GetString(Resource.String.AddOneTrack);
			AddAllTrackString = GetString(Resource.String.AddAllTrack);
			RemoveOneTrackString = GetString(Resource.String.RemoveOneTrack);
			RemoveAllTrackString = GetString(Resource.String.RemoveAllTrack);
			LoadThisPLString = GetString(Resource.String.LoadThisPL);
			RemoveThisPLString = GetString(Resource.String.RemoveThisPL);


			// Nothing is written here yet: SettingsLogFile is still its default false until
			// CheckLoadedSettings runs below.
			TA_WriteLogFile("Main Activity :\t\t"," OnCreate");

			// Settings are loaded and copied into the static fields; logging can turn on only from
			// this point, so earlier TA_WriteLogFile calls write nothing.
			tasettings = new TA_settings();
			tasettings.loadSettings();

			CheckLoadedSettings();

			// Copy notification resource to newMusic
			string notificationPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),"newMusic");
			// The raw notification sound is copied into a file named newMusic in the personal
			// folder; ReadWriteStream closes both streams. FileMode.OpenOrCreate writes from the
			// start of an existing file without truncating it first.
			Stream rawStream = this.Resources.OpenRawResource(Resource.Raw.notification);
			Stream fileStream = new FileStream(notificationPath, FileMode.OpenOrCreate, FileAccess.Write);
			ReadWriteStream(rawStream, fileStream);

			// If starting the service throws, the error is logged and one more attempt follows 200
			// ms later; a second failure leaves OnCreate with the exception.
			try
			{
				this.StartService(new Intent(this, typeof(TA_Net_API)));
			}
			catch(System.Exception e)
			{
				TA_WriteLogFile(e.ToString(),"OnCreate_ex");
				Thread.Sleep(200);
				this.StartService(new Intent(this, typeof(TA_Net_API)));
			}

			// Gives the service a moment to come up; TryConnect still polls, since net_api may be
			// null at that point.
			Thread.Sleep(200);

			// mainActivity always points to the newest instance, while activity and context are
			// set only if still null, so the first values stored remain in use.
			me.mainActivity = this;

			if(me.activity == null)
				me.activity = this;

			if(me.context == null)
				me.context = this.BaseContext;

			// VersionName becomes name and code joined by " / ": a version name "2.1" with code 40
			// gives "2.1 / 40".
			string appVersionName = me.context.PackageManager.GetPackageInfo(me.context.PackageName, 0).VersionName;
			int appVersionCode = me.context.PackageManager.GetPackageInfo(me.context.PackageName, 0).VersionCode;
			VersionName = appVersionName + " / " + appVersionCode;
			// Order matters: the stack is initialized, FinishStartUp binds the views, mainContent
			// is emptied, and NewView then fills the containers that FinishStartUp found.
			me.InitStack();
			FinishStartUp();

			mainContent.RemoveAllViewsInLayout();
			mainContent.RemoveAllViews();
			NewView();

			// settings und display allgemein
			var metrics = this.Resources.DisplayMetrics;

			// With logging restored as on, the user is asked whether to send the previous log or
			// the last crash report.
			if(SettingsLogFile)
			{
				TA_WriteLogFile("OnCreate :\t\t","create and load logfile");
				CheckLogFileState();
			}

			TryConnect();

			base.OnCreate (bundle);
		}

		private void TryConnect()
		{
			// If the service has not yet created net_api, TryConnect requeues itself on the thread
			// pool every 100 ms until it exists, and only then decides whether to reconnect.
			if(TA_Net_API.net_api == null)
			{
				ThreadPool.QueueUserWorkItem(o =>
				{
						Thread.Sleep(100);
						TryConnect();			
				});
				return;
			}

			// Reconnects only if the tunnel is not already up and the stored renderer IP, name,
			// UDN and location are non-empty; the model only needs to be non-null.
			if(!TA_Net_API.net_api.TunnelConnected && LastRendererIP != null && LastRendererName != null && LastRendererUdn != null &&
				LastRendererModel != null && LastRendererLocation != null &&
				LastRendererIP != "" && LastRendererName != "" && LastRendererUdn != "" &&
				LastRendererUdn != "" && LastRendererLocation != "")
			{
				// Any error while building the renderer or starting the connection is swallowed,
				// so the app starts without a connection and the user can pick a renderer by hand.
				try
				{
					MainEngine me =MainEngine.Instance;
					Renderer lastRenderer = new Renderer(LastRendererIP,LastRendererName,LastRendererModel,LastRendererUdn,LastRendererLocation);
					lastRenderer.IP = LastRendererIP;
					lastRenderer.Name = LastRendererName;
					lastRenderer.Model = LastRendererModel;
					lastRenderer.Udn = LastRendererUdn;
					lastRenderer.Location = LastRendererLocation;

					me.InitDeviceConnection(lastRenderer, false);
				}
				catch(System.Exception e)
				{
					// nix
				}
			}
		}

		/// <summary>
		/// Copies the whole stream in 256-byte chunks until Read returns 0, writing only the bytes
		/// actually read: 600 bytes go out as 256, 256 and 88. Both streams are closed at the end,
		/// so callers must not reuse them.
		/// </summary>
		private void ReadWriteStream(Stream readStream, Stream writeStream)
		{
			int Length = 256;
			Byte[] buffer = new Byte[Length];
			int bytesRead = readStream.Read(buffer, 0, Length);
			while (bytesRead > 0)
			{
				writeStream.Write(buffer, 0, bytesRead);
				bytesRead = readStream.Read(buffer, 0, Length);
			}
			readStream.Close();
			writeStream.Close();
		}

		public void CheckLogOldFile()
		{
			// Used as the content of the copy when there is no UserLog.txt, so the copy always
			// holds some text.
			string text ="Can not read LogFile";
			String headPath = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
			headPath = System.IO.Path.Combine(headPath, "BRATAZA Control");
			// File.Exists is false for a directory, so CreateDirectory runs on every call; it does
			// nothing when the folder already exists.
			if (!File.Exists(headPath))
			{
				System.IO.Directory.CreateDirectory(headPath);
			}

			if (File.Exists(FilePath))
			{
				StreamReader sr1 = new StreamReader (FilePath);
				text = sr1.ReadToEnd ();
				sr1.Close ();
			}

			// An existing copy is opened with Truncate so the old text is fully replaced;
			// otherwise the file is created through append mode, and WriteLine adds a trailing
			// newline.
			if(File.Exists(LastFilePath))
			{
				using (TextWriter tw = new StreamWriter(new FileInfo(LastFilePath).Open(FileMode.Truncate)))
				{
					tw.Write(text);
				}
			}
			else
			{
				using (StreamWriter outputFile = new StreamWriter(LastFilePath, true))
				{
					outputFile.WriteLine(text);
				}
			}
		}

		private void WriteLogFile(string filename)
		{
			// Writes the in-memory user-log text into the private file named LastLogFile, opened
			// world-readable; the filename argument does not choose the target.
			using (StreamWriter logfile = new StreamWriter (OpenFileOutput (LastLogFile, FileCreationMode.WorldReadable)))
			{
				logfile.Write (Linn.UserLog.Text);
			}
		}

		/// <summary>
		/// Returns the whole content of a private app file, or an empty string when opening or
		/// reading fails for any reason, including a file that does not exist.
		/// </summary>
		private string ReadLogFile(string filename)
		{
			try
			{
				using (StreamReader logfile = new StreamReader (OpenFileInput(filename)))
				{
					return logfile.ReadToEnd ();
				}
			}
			catch(System.Exception e)
			{
				return "";
			}
		}

		protected void StartUp(object sender, ElapsedEventArgs e)
		{
		}

		/// <summary>
		/// The lifecycle overrides only log a line and call the base method; their entries appear
		/// only while logging is on.
		/// </summary>
		protected override void OnStart ()
		{
			TA_WriteLogFile("OnStart called :\t\tApp is Active","");
			base.OnStart ();
		}

		protected override void OnResume ()
		{
			TA_WriteLogFile("OnResume called :\t\tApp is ready to interact with the user","");
			base.OnResume ();
		}

		protected override void OnPause ()
		{
			TA_WriteLogFile("OnPause called :\t\tApp is moving to background","");
			base.OnPause ();
		}

		protected override void OnStop ()
		{
			TA_WriteLogFile("OnStop called :\t\tApp is in the background","");
			base.OnStop ();
		}

		public override void OnConfigurationChanged (Android.Content.Res.Configuration newConfig)
		{
			TA_WriteLogFile("OnConfigurationChanged called","");
			base.OnConfigurationChanged (newConfig);
		}

		protected override void OnSaveInstanceState (Bundle outState)
		{
			TA_WriteLogFile("OnSaveInstanceState called","");
			base.OnSaveInstanceState (outState);
		}

		/// <summary>
		/// Stops the service, ignoring any failure such as a null net_api, and then ends the whole
		/// process.
		/// </summary>
		protected override void OnDestroy()
		{
			TA_WriteLogFile("OnDestroy called :\t\tApp is in the background","");

			try
			{
				TA_Net_API.net_api.StopSelf();
			}
			catch(Exception e)
			{
				// do nothing
			}

			// Killing the process also drops all static fields, so the next launch starts again
			// from OnCreate with the field defaults and the stored settings.
			Android.OS.Process.KillProcess(Android.OS.Process.MyPid());

			base.OnDestroy();
		}

		/// <summary>
		/// Runs once from OnCreate after SetContentView: hooks the unhandled-exception handler,
		/// reports the activity to the application object, looks up every view, sets the initial
		/// visibility and attaches the handlers. The toggles take their state from static fields,
		/// so CheckLoadedSettings must have run first.
		/// </summary>
		public void FinishStartUp()
		{
			TA_WriteLogFile("MainActivity :\t\t","FinishStartUp");
			// HandleAndroidException turns logging on after an unhandled exception, so the next
			// start can offer to send a report.
			Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += this.HandleAndroidException;
			Linn.ApplicationDroid.Instance.ActivityStarted (this);

			MainEngine me =MainEngine.Instance;

			mainContent 	= FindViewById<LinearLayout> (Resource.Id.ScrollViewWrapper);
			mainPlayer 		= FindViewById<LinearLayout> (Resource.Id.linPlayer);
			mainNavigation 	= FindViewById<LinearLayout> (Resource.Id.linNavigation);
			btnRenderer 	= FindViewById<ImageButton> (Resource.Id.btnRenderer);
			// A short click and a long click on this button both open or close the settings.
			btnRenderer.Click += new System.EventHandler(BtnSettingsClick);
			btnRenderer.LongClick += BtnRenderer_LongClick;
			btnPlayScreen	= FindViewById<ImageButton> (Resource.Id.btnPlayView);
			btnPlayScreen.Click += new System.EventHandler (ButtonPlayScreenClicked);
			btnRendererText	= FindViewById<Button>(Resource.Id.btnRendererText);
			btnRendererText.Text = GetString(Resource.String.BtnRendererTextString);
			btnRendererText.Click += new System.EventHandler(ButtonRendererClicked);

			btnPowerButton				= FindViewById<ImageButton>(Resource.Id.btnPowerButton);
			// Kept hidden until SetPowerButtonLayout or ShowStartUpAlert shows it.
			btnPowerButton.Visibility	= ViewStates.Gone;
			btnPowerButton.Click		+= new System.EventHandler(ButtonPowerClicked);
			btnPowerButton.LongClick	+= BtnPowerButton_LongClick;

			// DoOnce only writes a log line.
			DoOnce();

			linPlaylists 	= FindViewById<LinearLayout>(Resource.Id.linlayoutPlaylists);
			linPlaylists.Visibility = ViewStates.Invisible;
			linRenderer 	= FindViewById<LinearLayout>(Resource.Id.linlayoutListRenderer);
			linRenderer.Visibility = ViewStates.Invisible;
			canRenderer 	= FindViewById<LinearLayout>(Resource.Id.canMenuRenderer);
			canRenderer.Visibility = ViewStates.Invisible;
			canPlaylists 	= FindViewById<LinearLayout>(Resource.Id.canPlaylists);
			canPlaylists.Visibility = ViewStates.Invisible;
			StartUpFrame	= FindViewById<RelativeLayout>(Resource.Id.StartUpFrame);
			StartUpFrame.Visibility = ViewStates.Gone;
			canSave 		= FindViewById<LinearLayout>(Resource.Id.canSave);
			canSave.Visibility = ViewStates.Invisible;
			SettingsHeader 	= FindViewById<TextView>(Resource.Id.SettingsHeader);
			SettingsHeader.Text = GetString(Resource.String.settings);
			MusicServiceLabel	= FindViewById<TextView>(Resource.Id.tvMusicService);
			MusicServiceLabel.Text = GetString(Resource.String.MusicService);
			PopUpBackground = FindViewById<LinearLayout>(Resource.Id.PopUpScreen);
			PopUpBackground.Visibility = ViewStates.Invisible;

			// A tap on the dimmed background closes whatever overlay is open: each check calls
			// that overlay's toggle, which hides it because it is visible. Only Down events act,
			// so one tap toggles once; if several overlays are open, each one is closed.
			PopUpBackground.Touch +=  (object sender, View.TouchEventArgs e) =>
			{
				if(e.Event.Action == MotionEventActions.Down && canSave.Visibility == ViewStates.Visible)
				{
					ButtonSaveClicked(null,null);
				}

				if(e.Event.Action == MotionEventActions.Down && canRenderer.Visibility == ViewStates.Visible)
				{
					ButtonRendererClicked(null,null);
				}

				if(e.Event.Action == MotionEventActions.Down && linPlaylists.Visibility == ViewStates.Visible)
				{
					ButtonPlaylistsClicked(null,null);
				}

				if(e.Event.Action == MotionEventActions.Down && settingsFrame.Visibility == ViewStates.Visible)
				{
					SwitchSettingsMenu();
				}
			};

			// Text entry frame; OK and Cancel hand the result to the engine.
			TextInputFrame = FindViewById<LinearLayout>(Resource.Id.linTextInput);
			InputTextHeader = FindViewById<TextView>(Resource.Id.tvInputTextDescription);
			CancelButton	= FindViewById<Button>(Resource.Id.btnCancelTextInput);
			CancelButton.Click += HandleCancelButtonClick;
			OKButton		= FindViewById<Button>(Resource.Id.btnOKTextInput);
			OKButton.Click += HandleOKButtonClick;
			TextInput 		= FindViewById<EditText>(Resource.Id.etInputText);
			TextInput.TextChanged += TextInput_TextChanged;
			TextInput.SetCursorVisible(true);

			tbSave 			= FindViewById<EditText> (Resource.Id.plname);
			ibSave 			= FindViewById<ImageButton> (Resource.Id.ibsave);
			ibSave.Click += new System.EventHandler(SavePlayList);

			btnSupport 		= FindViewById<Button>(Resource.Id.btnSupport);
			btnSupport.Click += new System.EventHandler(GoToSupport);

			btnLogFile			= FindViewById<ToggleButton>(Resource.Id.tbLogFile);
			// Each toggle starts from the value CheckLoadedSettings loaded.
			btnLogFile.Checked	= SettingsLogFile;
			btnLogFile.Click	+= new System.EventHandler(ToggleLogFile);

			btnCoverArt			= FindViewById<ToggleButton>(Resource.Id.tbCoverArt);
			btnCoverArt.Checked	= SettingsCoverArt;
			btnCoverArt.Click 	+= new System.EventHandler(ToggleCoverArt);

			btnPowerPlant 		= FindViewById<ToggleButton>(Resource.Id.tbPowerPlant);
			btnPowerPlant.Checked = SettingsPowerPlant;
			btnPowerPlant.Click	+= new System.EventHandler(TogglePowerPlant);

			btnMusicService 	= FindViewById<Button>(Resource.Id.btMusicService);
			// Sets the quality label from SettingsMSerHighQuali; it also saves the settings.
			SetbtnMusikService();
			btnMusicService.Click 	+= new System.EventHandler(ToggleMusicService);

			btnSendLogFile		= FindViewById<Button>(Resource.Id.btSendLogFile);
			btnSendLogFile.Click 	+= new System.EventHandler(SendLogFile);
			// The send-log button is made visible only while logging is on; ToggleLogFile and
			// CheckLogFileState hide it again.
			if(SettingsLogFile)
				btnSendLogFile.Visibility = ViewStates.Visible;

			btnSettingsClose	= FindViewById<ImageView>(Resource.Id.btnCloseSettings);
			btnSettingsClose.Click += new System.EventHandler(ButtonCloseSettingsClicked);
			btnSettingsClose.Visibility = ViewStates.Invisible;
			btnRendererClose	= FindViewById<ImageView>(Resource.Id.btnCloseRnderer);
			btnRendererClose.Click += new System.EventHandler(ButtonRendererClicked);
			btnRendererClose.Visibility = ViewStates.Invisible;
			btnRescan			= FindViewById<ImageView>(Resource.Id.btnRescanRenderer);
			btnRescan.Click += new System.EventHandler(ButtonRescanClicked);
			btnRescan.Visibility = ViewStates.Invisible;

			settingsFrame		= FindViewById<LinearLayout>(Resource.Id.linlayoutSettings);
			settingsFrame.Visibility = ViewStates.Invisible;

			PopUpFrame			= FindViewById<RelativeLayout>(Resource.Id.PopUpFrame);
			PopUpFrame.Visibility = ViewStates.Invisible;
			PopUpFrame.Click	+= new System.EventHandler(PopUpFrame_Click);
			PopUpMessage		= FindViewById<TextView>(Resource.Id.targetText);

			// The row layouts forward their clicks to the same handlers as their buttons, so a tap
			// on the row or on the control has the same effect.
			btnContact			= FindViewById<Button>(Resource.Id.btnConntact);
			btnContact.Click	+= new System.EventHandler(ButtonContactClicked);
			contact				= FindViewById<LinearLayout>(Resource.Id.linConntact);
			contact.Click		+= new System.EventHandler(ButtonContactClicked);

			Support				= FindViewById<LinearLayout>(Resource.Id.linSupport);
			Support.Click		+= new System.EventHandler(GoToSupport);
			CoverArt			= FindViewById<LinearLayout>(Resource.Id.linCoverArt);
			CoverArt.Click		+= new System.EventHandler(ToggleCoverArt);
			EPowerPlant			= FindViewById<LinearLayout>(Resource.Id.linPowerPlant);
			EPowerPlant.Click	+= new System.EventHandler(TogglePowerPlant);
			MServiceQuali		= FindViewById<LinearLayout>(Resource.Id.linService);
			MServiceQuali.Click	+= new System.EventHandler(ToggleMusicService);
			LogFile				= FindViewById<LinearLayout>(Resource.Id.linLogFile);
			LogFile.Click		+= new System.EventHandler(ToggleLogFile);

			// Five navigation arrows, each sending one remote command to the selected device.
			btnSBUpButton 	= FindViewById<ImageView>(Resource.Id.ImageButtonUp);
			btnSBUpButton.Click	+= new System.EventHandler(ButtonUpClicked);
			btnSBLeftButton	= FindViewById<ImageView>(Resource.Id.ImageButtonLeft);
			btnSBLeftButton.Click += new System.EventHandler(ButtonLeftClicked);
			btnSBOkButton	= FindViewById<ImageView>(Resource.Id.ImageButtonOk);
			btnSBOkButton.Click += new System.EventHandler(ButtonOkClicked);
			btnSBRightButton= FindViewById<ImageView>(Resource.Id.ImageButtonRight);
			btnSBRightButton.Click += new System.EventHandler(ButtonRightClicked);
			btnSBDownButton = FindViewById<ImageView>(Resource.Id.ImageButtonDn);
			btnSBDownButton.Click += new System.EventHandler(ButtonDownClicked);

			// Busy indicator for the device log; SendDMail hides it again when there is no zip to
			// send.
			DeviceLogBusyFrame 	= FindViewById<LinearLayout>(Resource.Id.linDeviceLogBusyFrame);
			DeviceLogBusyFrame.Visibility = ViewStates.Gone;
			DeviceLogBusy 	= FindViewById<ProgressBar>(Resource.Id.pbDeviceLogBusy);
			DeviceLogBusy.Visibility = ViewStates.Gone;
		}

		private void TextInput_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
		{

		}

		/// <summary>
		/// Hands cancellation of the text entry to the engine, which owns the input session.
		/// </summary>
		private void HandleCancelButtonClick(object sender, System.EventArgs e)
		{
			MainEngine me =MainEngine.Instance;
			me.CancelInputText();
		}

		private void HandleOKButtonClick(object sender, System.EventArgs e)
		{
			MainEngine me =MainEngine.Instance;
			String text = TextInput.Text;
			// Appends a NUL character unless the text already holds one, so the engine always
			// receives a terminated string: "abc" is sent as "abc\0", while "a\0b" is sent
			// unchanged.
			if(!text.Contains(Convert.ToChar(0).ToString()))
			{
				text += Convert.ToChar(0).ToString();
			}
			me.SendInputText(text);
		}	

		void BtnRenderer_LongClick (object sender, View.LongClickEventArgs e)
		{
			SwitchSettingsMenu();
		}

		void BtnSettingsClick (object sender, EventArgs e)
		{
			SwitchSettingsMenu();
		}

		void PopUpFrame_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Runs on the thread pool: clears the device list, stops the stack and starts it again on
		/// the stored address, restarts its timer, and rebuilds the renderer list, which posts its
		/// own view changes to the UI thread.
		/// </summary>
		public void ButtonRescanClicked (object sender, EventArgs e)
		{
			MainEngine me = MainEngine.Instance;

			ThreadPool.QueueUserWorkItem(o =>
			{
				me.CleanCompleteList();
				me.iStack.Stop();

				me.iStack.Start(Stack.iIpAddress);
				me.iStack.TimerStop();
				me.iStack.TimerStart();
				ShowRenderSelector();
			});
		}

		/// <summary>
		/// Ends the stack's current connection through the engine.
		/// </summary>
		public void StackStop()
		{
			MainEngine me =MainEngine.Instance;
			me.iStack.ConnectStop();
		}

		/// <summary>
		/// Contact mail with no attachment; SendEMail gives it the message/rfc822 type.
		/// </summary>
		public void ButtonContactClicked(object sender, EventArgs e)
		{
			TA_WriteLogFile("MainActivity :\t\t","ButtonConntactClicked");
			SendEMail(GetString(Resource.String.mesSubjectWithFile),GetString(Resource.String.mesTextWithLastLogFile),false,"","");
		}

		public void SwitchSettingsMenu()
		{
			TA_WriteLogFile("MainActivity :\t\t","SwitchSettingsMenu");
			// Checks for null because the handler can be reached before FinishStartUp has bound
			// settingsFrame; the visibility decides whether to open or close.
			if(settingsFrame != null)
			{
				if(settingsFrame.Visibility == ViewStates.Visible)
				{
					CloseSettings();
				}
				else
				{
					OpenSettings();
				}
			}
		}

		/// <summary>
		/// Posts the view changes and returns true at once, so the result says nothing about
		/// whether the frame is visible yet; OnKeyUp passes the true on as "key handled".
		/// </summary>
		public bool OpenSettings()
		{
			TA_WriteLogFile("MainActivity :\t\t","OpenSettings");
			MainEngine.Instance.activity.RunOnUiThread( () =>
				{	
					PopUpBackground.Visibility = ViewStates.Visible;
					settingsFrame.Visibility = ViewStates.Visible;
					btnSettingsClose.Visibility = ViewStates.Visible;
				});
			return true;
		}

		public bool CloseSettings()
		{
			TA_WriteLogFile("MainActivity :\t\t","CloseSettings");
			MainEngine.Instance.activity.RunOnUiThread( () =>
				{	
					PopUpBackground.Visibility = ViewStates.Invisible;
					settingsFrame.Visibility = ViewStates.Invisible;
					btnSettingsClose.Visibility = ViewStates.Invisible;
				});
			return true;
		}

		void ButtonCloseSettingsClicked (object sender, EventArgs e)
		{
			TA_WriteLogFile("MainActivity :\t\t","ButtonCloseSettingsClicked");
			CloseSettings();
		}

		/// <summary>
		/// Toggles rather than only opening, so a Menu key press closes settings that are already
		/// open.
		/// </summary>
		public bool OpenSettingsMenu()
		{
			TA_WriteLogFile("MainActivity :\t\t","OpenSettingsMenu");
			SwitchSettingsMenu();

			return true;
		}

		/// <summary>
		/// Opens SupportAddr through an ActionView intent.
		/// </summary>
		public void GoToSupport(object sender, EventArgs e)
		{
			TA_WriteLogFile("MainActivity :\t\t","GoToSupport");
			Android.Net.Uri uri = Android.Net.Uri.Parse (SupportAddr);
			var intent = new Intent(Intent.ActionView, uri);
			StartActivity(intent);
		}

		/// <summary>
		/// Flips SettingsLogFile and TA_settings.LogFile together, updates the toggle and the send
		/// button on the UI thread, then persists. The log line above is written only when turning
		/// logging off, because logging is still on at that moment.
		/// </summary>
		public void ToggleLogFile (object sender, EventArgs e)
		{
			TA_WriteLogFile("MainActivity :\t\t","ToggleLogFile");
			MainEngine me =MainEngine.Instance;

			if(SettingsLogFile)
			{
				tasettings.LogFile = false;
				SettingsLogFile = false;
				me.activity.RunOnUiThread( () =>
				{	
					btnLogFile.Checked = false;
					btnSendLogFile.Visibility = ViewStates.Invisible;
				});
			}
			else
			{
				tasettings.LogFile = true;
				SettingsLogFile = true;
				me.activity.RunOnUiThread( () =>
				{	
					btnLogFile.Checked = true;
					btnSendLogFile.Visibility = ViewStates.Visible;
				});
			}

			tasettings.saveSettings();
		}

		/// <summary>
		/// Flips the cover-art setting and persists it; only the server list or the radio list
		/// redraws, and only when it has focus, so other views pick up the change when they next
		/// redraw.
		/// </summary>
		public void ToggleCoverArt (object sender, EventArgs e)
		{
			TA_WriteLogFile("MainActivity :\t\t","ToggleCoverArt");
			MainEngine me =MainEngine.Instance;

			if(SettingsCoverArt)
			{
				tasettings.CoverArt = false;
				SettingsCoverArt = false;
				me.activity.RunOnUiThread( () =>
				{	
					btnCoverArt.Checked = false;
				});

				// Only the list in focus is refreshed, so it redraws with or without cover art.
				if(me.currentFocus == MainEngine.FOCUS_SL)
				{
					me.activity.RunOnUiThread( () =>
						{	
							me.ucServerList.adapter.NotifyDataSetChanged();
						});	
				}
				else if(me.currentFocus == MainEngine.FOCUS_IR)
				{
					me.activity.RunOnUiThread( () =>
						{	
							me.ucInternetRadio.adapter.NotifyDataSetChanged();
						});
				}
			}
			else
			{
				tasettings.CoverArt = true;
				SettingsCoverArt = true;
				me.activity.RunOnUiThread( () =>
				{	
					btnCoverArt.Checked = true;
				});

				if(me.currentFocus == MainEngine.FOCUS_SL)
				{
					me.activity.RunOnUiThread( () =>
						{	
							me.ucServerList.adapter.NotifyDataSetChanged();
						});	
				}
				else if(me.currentFocus == MainEngine.FOCUS_IR)
				{
					me.activity.RunOnUiThread( () =>
						{	
							me.ucInternetRadio.adapter.NotifyDataSetChanged();
						});
				}
			}

			tasettings.saveSettings();
		}

		void ToggleMusicService (object sender, EventArgs e)
		{
			MainEngine me =MainEngine.Instance;

			// von 1 auf 2, von 2 auf 3 und von 3 auf 1
			if(SettingsMSerHighQuali == 3)
			{
				SettingsMSerHighQuali = 1;
				me.activity.RunOnUiThread( () =>
				{	
					btnMusicService.Text = GetString(Resource.String.MS_High);
				});
			}
			else if(SettingsMSerHighQuali == 1)
			{
				SettingsMSerHighQuali = 2;
				me.activity.RunOnUiThread( () =>
				{	
					btnMusicService.Text = GetString(Resource.String.MS_Medium);
				});
			}
			else if(SettingsMSerHighQuali == 2)
			{
				SettingsMSerHighQuali = 3;
				me.activity.RunOnUiThread( () =>
				{	
					btnMusicService.Text = GetString(Resource.String.MS_Low);
				});
			}

			tasettings.MusicServiceHighQuali = SettingsMSerHighQuali;
			tasettings.saveSettings();
		}

		/// <summary>
		/// Sets the button label for the stored step; a value outside 1 to 3 leaves the layout's
		/// label. It saves the settings even though nothing changed.
		/// </summary>
		void SetbtnMusikService ()
		{
			MainEngine me =MainEngine.Instance;
			if(SettingsMSerHighQuali == 1)
			{
				me.activity.RunOnUiThread( () =>
					{	
						btnMusicService.Text = GetString(Resource.String.MS_High);
					});
			}
			else if(SettingsMSerHighQuali == 2)
			{
				me.activity.RunOnUiThread( () =>
					{	
						btnMusicService.Text = GetString(Resource.String.MS_Medium);
					});
			}
			else if(SettingsMSerHighQuali == 3)
			{
				me.activity.RunOnUiThread( () =>
					{	
						btnMusicService.Text = GetString(Resource.String.MS_Low);
					});
			}

			tasettings.saveSettings();
		}


		/// <summary>
		/// Flips the power setting in the static field and in TA_settings, updates the toggle on
		/// the UI thread and persists.
		/// </summary>
		public void TogglePowerPlant (object sender, EventArgs e)
		{
			TA_WriteLogFile("MainActivity :\t\t","TogglePowerPlant");
			MainEngine me =MainEngine.Instance;

			if(SettingsPowerPlant)
			{
				SettingsPowerPlant = false;
				tasettings.PowerPlant = false;
				me.activity.RunOnUiThread( () =>
				{	
					btnPowerPlant.Checked = false;
				});
			}
			else
			{
				SettingsPowerPlant = true;
				tasettings.PowerPlant = true;
				me.activity.RunOnUiThread( () =>
				{	
					btnPowerPlant.Checked = true;
				});
			}

			tasettings.saveSettings();
		}


		/// <summary>
		/// Writes only while logging is enabled; prefix and message are joined with no separator.
		/// </summary>
		public void TA_WriteLogFile(String prefix, String message)
		{
			if(SettingsLogFile)
			{
				Linn.UserLog.WriteLine(prefix+message);
			}
		}

		/// <summary>
		/// The filename "LastLogFile" makes SendEMail read the text of the file at LastFilePath,
		/// the copy made by CheckLogOldFile at start.
		/// </summary>
		public void SendLastReport()
		{
			TA_WriteLogFile("MainActivity :\t\t","SendLastReport");
			SendEMail(GetString(Resource.String.mesSubjectLastReport),GetString(Resource.String.mesTextWithLastReport),true,LastFilePath,"LastLogFile");
		}

		/// <summary>
		/// Sends the same previous-session file as SendLastReport, with a different subject and
		/// text.
		/// </summary>
		public void SendLastLogFile()
		{
			TA_WriteLogFile("MainActivity :\t\t","SendLastLogFile");
			SendEMail(GetString(Resource.String.mesSubjectFullLogFile),GetString(Resource.String.mesTextWithLastLogFile),true,LastFilePath,"LastLogFile");
		}

		public void SendDMail(string text)
		{
			// Builds a mail to the device-log recipient with the version and time in the subject,
			// attaching a zip from the app folder. The text argument does not go into the mail;
			// the body comes from a resource string.
			DateTime datetime = DateTime.Now;

			Android.Content.Intent email = new Intent(Android.Content.Intent.ActionSend);

			email.PutExtra(Android.Content.Intent.ExtraEmail, new [] { DMailAddr });
			email.PutExtra(Android.Content.Intent.ExtraSubject,VersionName+" / DeviceLog / "+ datetime);
			email.PutExtra(Android.Content.Intent.ExtraText, "\r\n" + GetString(Resource.String.mesTextWithLastLogFile));

			String nameheaderPath =  System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "BRATAZA Control");
			string logfilePath = System.IO.Path.Combine(nameheaderPath,"DeviceLogFile2.zip");

			// When the zip does not exist, the busy indicator is hidden and no mail is built.
			if(!File.Exists(logfilePath))
			{
				this.activity.RunOnUiThread(() =>
				{
						DeviceLogBusyFrame.Visibility = ViewStates.Gone;
						DeviceLogBusy.Visibility = ViewStates.Gone;
				});
				return;
			}

			Java.IO.File devlogfile = new Java.IO.File(logfilePath);
			// The file is shared through a FileProvider content URI; the authority string must
			// match the provider declared for the app, or GetUriForFile throws.
			Android.Net.Uri uri = Android.Support.V4.Content.FileProvider.GetUriForFile(this, "garnetia.garnetia.provider", devlogfile);
			email.PutExtra(Android.Content.Intent.ExtraStream,uri);

			email.SetType("text/plain");
			// Request code 1234 brings the result back to OnActivityResult when the mail app
			// returns.
			SetResult(Android.App.Result.Ok, email);
			StartActivityForResult(email, 1234); 
		}

		public void SendEMail(string subject, string text, bool with_logfile,string logfilepath,string filename)
		{
			// Builds and starts a send intent. With a log, a text file named after filename plus
			// the time in yyyy-MM-dd HH-mm-ss form is written to the app folder and attached. Any
			// exception, including a failed file read, ends in a "Mail not sent" dialog.
			try
			{
				DateTime datetime = DateTime.Now;

				Android.Content.Intent email = new Intent(Android.Content.Intent.ActionSend);

				email.PutExtra(Android.Content.Intent.ExtraEmail, new [] { EMailAddr });
				email.PutExtra(Android.Content.Intent.ExtraSubject,VersionName+" / "+ subject+" / "+ datetime);
				email.PutExtra(Android.Content.Intent.ExtraText, "\r\n" + text);

				lastSentFileName = filename;
				String headPath = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
				headPath = System.IO.Path.Combine(headPath, "BRATAZA Control");
				if (!File.Exists(headPath))
				{
					System.IO.Directory.CreateDirectory(headPath);
				}

				// The time is taken once, so the file path and lastSentFileName carry the same
				// timestamp.
				string path = System.IO.Path.Combine(headPath,filename+" "+ datetime.ToString("yyyy-MM-dd HH-mm-ss")+".txt");
				string logText ="Can not read LogFile";

				lastSentFileName = filename+" "+ datetime.ToString("yyyy-MM-dd HH-mm-ss") + ".txt";

				if(with_logfile)
				{
					// "LastLogFile" reads the file at logfilepath, retrying once after 20 ms if
					// the first read throws; any other name takes the in-memory user-log text, so
					// SendLogFile's path argument is never read.
					if(filename == "LastLogFile")
					{
						if(File.Exists(logfilepath))
						{
							try
							{
								StreamReader sr1 = new StreamReader (logfilepath);
								logText = sr1.ReadToEnd ();
								sr1.Close ();
							}
							catch
							{
								Thread.Sleep(20);
								StreamReader sr1 = new StreamReader (logfilepath);
								logText = sr1.ReadToEnd ();
								sr1.Close ();
							}
						}
					}
					else
					{
						logText = Linn.UserLog.Text;
					}

					// Opened in append mode, so two sends within the same second add their text to
					// one file.
					using (StreamWriter outputFile = new StreamWriter(path, true))
					{
						outputFile.WriteLine(logText);
					}

					Java.IO.File attachedfile = new Java.IO.File(path);
					Android.Net.Uri uri = Android.Support.V4.Content.FileProvider.GetUriForFile(this,"garnetia.garnetia.provider", attachedfile);
					email.PutExtra(Android.Content.Intent.ExtraStream, uri);

					// With an attachment the type is text/html; without one it is message/rfc822.
					email.SetType("text/html");
				}
				else
				{
					email.SetType("message/rfc822");
				}

				SetResult(Android.App.Result.Ok, email);
				StartActivityForResult(email, 1234); 
			}
			catch(Exception e)
			{
				TA_WriteLogFile("MainActivity :\t\t","SendMailExc_ "+e.ToString());

				Android.App.AlertDialog.Builder ad = new Android.App.AlertDialog.Builder(this);
				ad.SetTitle("Mail not sent");

				ad.SetPositiveButton(GetString(Resource.String.OK) , delegate
					{
					});

				ad.Show();
			}
		}

		/// <summary>
		/// Builds a send intent of the given type whose stream is a file URI pointing to a private
		/// app file.
		/// </summary>
		private Intent CreateIntent(string type, string path)
		{
			Intent email = new Intent(Android.Content.Intent.ActionSend);

			email.SetType(type);
			Android.Net.Uri uri = Android.Net.Uri.FromFile(GetFileStreamPath(path));
			email.PutExtra(Android.Content.Intent.ExtraStream, uri);

			return email;
		}

		protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
		{
			// Ignores the request and result codes. After two seconds it deletes the attachment
			// from the app folder if its name contains "LogFile", which also covers "LastLogFile"
			// names. A contact mail is recorded as a name like " <time>.txt", so nothing is
			// deleted after it.
			ThreadPool.QueueUserWorkItem(o =>
				{
					Thread.Sleep(2000);
					if(lastSentFileName.Contains("LastLogFile") || lastSentFileName.Contains("LogFile"))
					{
						String chosenPath = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
						chosenPath = System.IO.Path.Combine(chosenPath, "BRATAZA Control");

						Java.IO.File fdelete = new Java.IO.File(System.IO.Path.Combine(chosenPath,lastSentFileName));
						fdelete.Delete();
					}
				});

		}

		/// <summary>
		/// NoSend and CreateNewLogFile only write a log line for the user's choice.
		/// </summary>
		public void NoSend()
		{
			TA_WriteLogFile("MainActivity :\t\t","SendNoLogFile");
		}

		public void CreateNewLogFile()
		{
			TA_WriteLogFile("MainActivity :\t\t","CreateNewLogFile");
		}

		/// <summary>
		/// Asks for confirmation; only Yes removes the playlist, and No closes the dialog without
		/// changes.
		/// </summary>
		public void DeletePlayList(xmlPlaylist mainPL)
		{
			Android.App.AlertDialog.Builder ad = new Android.App.AlertDialog.Builder(this);
			ad.SetTitle(Resource.String.ResumeDelPL);

			ad.SetPositiveButton(GetString(Resource.String.Yes) , delegate
				{
					YesDeletePlayList(mainPL);
				});

			ad.SetNegativeButton(GetString(Resource.String.No), delegate
				{
				});
			ad.Show();
		}

		private void ReloadPlayLists()
		{
			// Reloads the saved playlist state through the engine, rebuilds the playlist overlay
			// items, clears and refreshes the playlist view, and redraws the server list.
			MainEngine me =MainEngine.Instance;
			me.LoadOldPlaylist();
			UpdatePlayListItems();
			me.ucPlaylist.adapter.Clear();
			me.ucPlaylist.MediaSourceChanged();
			me.ucServerList.adapter.NotifyDataSetChanged();
		}

		/// <summary>
		/// Removes the playlist and saves. If it was the current one, LastPlayList falls back to
		/// the default name and the default playlist is loaded into the view; the settings are
		/// persisted either way.
		/// </summary>
		private void YesDeletePlayList(xmlPlaylist mainPL)
		{
			MainEngine me =MainEngine.Instance;
			me.playlists.Remove(mainPL);

			me.SavePlaylist(false);

			bool reload = false;
			if(LastPlayList == mainPL.name)
			{
				LastPlayList = PlNameDefault();
				reload = true;
			}

			me.SavePlaylist(false);
			me.mainActivity.saveSettings();

			foreach(xmlPlaylist pl in me.playlists)
			{
				if(reload && pl.name == PlNameDefault())
				{
					me.ucPlaylist.LoadPlaylist(pl);
					me.ucPlaylist.adapter.NotifyDataSetChanged();
					mainPL = pl;
					break;
				}
			}

			// The title reads "<playlists label> / <LastPlayList>", e.g. the default name after
			// the current list was deleted.
			me.ucPlaylist.lbTitle.Text = me.mainActivity.PlName() + " / "+ LastPlayList;

			UpdatePlayListItems();
		}

		/// <summary>
		/// Posts a Yes/No dialog; either answer clears CheckPowerPlant, sets SettingsPowerPlant to
		/// match and persists both through saveSettings.
		/// </summary>
		public void CheckPowerPlantAlert()
		{
			MainEngine me = MainEngine.Instance;
			me.activity.RunOnUiThread( () =>
				{
					Android.App.AlertDialog.Builder ad = new Android.App.AlertDialog.Builder(this);
					ad.SetTitle(Resource.String.CheckPowerPlant);

					ad.SetPositiveButton(GetString(Resource.String.Yes) , delegate
						{
							CheckPowerPlantYes();
						});

					ad.SetNegativeButton(GetString(Resource.String.No) , delegate
						{
							CheckPowerPlantNo();
						});
					ad.Show();
				});
		}

		private void CheckPowerPlantNo()
		{
			MainEngine me = MainEngine.Instance;
			CheckPowerPlant = false;
			SettingsPowerPlant = false;
			me.activity.RunOnUiThread( () =>
				{	
					btnPowerPlant.Checked = false;

				});
			saveSettings();
		}

		private void CheckPowerPlantYes()
		{
			MainEngine me = MainEngine.Instance;
			CheckPowerPlant = false;
			SettingsPowerPlant = true;
			me.activity.RunOnUiThread( () =>
				{	
					btnPowerPlant.Checked = true;
				});
			saveSettings();
		}

		/// <summary>
		/// Runs at start while logging is on. After an exception-enabled log, it offers to send the
		/// last report and turns logging off. Otherwise it offers to send the previous log, cancel,
		/// or keep creating a new one, and logging stays on.
		/// </summary>
		public void CheckLogFileState()
		{
			MainEngine me =MainEngine.Instance;
			TA_WriteLogFile("MainActivity :\t\t","CheckLogFileState");
			if(ExceptionSetLogFile)
			{
				me.activity.RunOnUiThread( () =>
					{
						Android.App.AlertDialog.Builder ad = new Android.App.AlertDialog.Builder(this);
						ad.SetTitle(Resource.String.AskSendReport);

						ad.SetPositiveButton(GetString(Resource.String.Yes) , delegate
							{
								SendLastReport();
							});

						ad.SetNegativeButton(GetString(Resource.String.No), delegate
							{
								NoSend();
							});
						ad.Show();
					});

				// The flags are reset and saved right away, before the user answers the dialog;
				// the view changes run directly, so this needs the UI thread, as in OnCreate.
				ExceptionSetLogFile = false;
				SettingsLogFile = false;
				btnLogFile.Checked = false;
				btnSendLogFile.Visibility = ViewStates.Invisible;

				saveSettings();
			}
			else
			{
				me.activity.RunOnUiThread( () =>
					{
						Android.App.AlertDialog.Builder ad = new Android.App.AlertDialog.Builder(this);
						ad.SetTitle(Resource.String.AskSendLogFile);

						ad.SetPositiveButton(GetString(Resource.String.SendPositive) , delegate
							{
								SendLastLogFile();
							});

						ad.SetNegativeButton(GetString(Resource.String.Cancel), delegate
							{
								NoSend();
							});

						ad.SetNeutralButton(GetString(Resource.String.Create), delegate
							{
								CreateNewLogFile();
							});
						ad.Show();
					});
			}

			if(ExceptionSetLogFile)
			{
				ExceptionSetLogFile = false;
				SettingsLogFile = false;
				saveSettings();
			}
		}

		/// <summary>
		/// Logs the exception, which is written only if logging was already on, and if logging was
		/// off turns it on and marks it as exception-enabled so the next start offers the report.
		/// Handled is left unset, so the default handling of the exception goes on.
		/// </summary>
		public void HandleAndroidException(object sender, Android.Runtime.RaiseThrowableEventArgs e)
		{
			TA_WriteLogFile("MainActivity :\t\tHandleAndroidException : ",e.Exception.ToString());

			if(!SettingsLogFile)
			{
				SettingsLogFile = true;
				ExceptionSetLogFile = true;
				saveSettings();
			}
		}

		public void SendLogFile(object sender, EventArgs e)
		{
			// The filename "LogFile" makes SendEMail attach the in-memory log text rather than the
			// file at FilePath.
			SendEMail(GetString(Resource.String.mesSubjectFullLogFile),GetString(Resource.String.mesTextWithLastLogFile),true,FilePath,"LogFile");
		}

		public void CheckLoadedSettings()
		{
			// Only non-null stored values replace the defaults; a stored playlist name that is
			// null falls back to the localized default playlist name.
			TA_WriteLogFile("MainActivity :\t\t","CeckLoadedSettings");
			if(tasettings.RendererIP != null)
				LastRendererIP = tasettings.RendererIP;
			if(tasettings.RendererName != null)
				LastRendererName = tasettings.RendererName;
			if(tasettings.CoverArt != null)
				SettingsCoverArt = tasettings.CoverArt;
			if(tasettings.LogFile != null)
				SettingsLogFile = tasettings.LogFile;
			if(tasettings.LastExternSource != null)
				LastExternSource = tasettings.LastExternSource;
			if(tasettings.LastPlayList != null)
				LastPlayList = tasettings.LastPlayList;
			else
				LastPlayList = PlNameDefault();
			if(tasettings.ExceptionSetLogFile != null)
				ExceptionSetLogFile = tasettings.ExceptionSetLogFile;
			if(tasettings.PowerPlant != null)
				SettingsPowerPlant = tasettings.PowerPlant;
			if(tasettings.CheckPowerPlant != null)
				CheckPowerPlant = tasettings.CheckPowerPlant;
			if(tasettings.MusicServiceHighQuali != null)
				SettingsMSerHighQuali = tasettings.MusicServiceHighQuali;
			if(tasettings.RendererModel != null)
				LastRendererModel = tasettings.RendererModel;
			if(tasettings.RendererUdn != null)
				LastRendererUdn = tasettings.RendererUdn;
			if(tasettings.RendererLocation != null)
				LastRendererLocation = tasettings.RendererLocation;
		}

		public void saveSettings()
		{
			// Copies every persisted static field, including the port, into TA_settings and saves;
			// a change to one of those static fields is kept only after this runs.
			TA_WriteLogFile("MainActivity :\t\t","saveSettings");
			tasettings.RendererName = LastRendererName;
			tasettings.RendererPort = LastRendererPort;
			tasettings.RendererModel = LastRendererModel;
			tasettings.RendererIP =  LastRendererIP;
			tasettings.RendererUdn = LastRendererUdn;
			tasettings.RendererLocation = LastRendererLocation;
			tasettings.CoverArt = SettingsCoverArt;
			tasettings.LogFile = SettingsLogFile;
			tasettings.LastExternSource = LastExternSource;
			tasettings.LastPlayList = LastPlayList;
			tasettings.ExceptionSetLogFile = ExceptionSetLogFile;
			tasettings.PowerPlant = SettingsPowerPlant;
			tasettings.CheckPowerPlant = CheckPowerPlant;
			tasettings.MusicServiceHighQuali = SettingsMSerHighQuali;

			tasettings.saveSettings();
		}

		// play liste
		public void SavePlayList(object sender, EventArgs e)
		{
			// If the typed name already exists, an overwrite dialog takes over and nothing else
			// happens here. Otherwise a new playlist is built from the current queue, added, made
			// current and saved; the save bar closes, the default playlist is emptied and saved,
			// and the overlays reload.
			TA_WriteLogFile("MainActivity :\t\t","SavePlayList");
			MainEngine me =MainEngine.Instance;
			bool nameExists=false;

			if(me.playlists != null)
			{
				foreach(xmlPlaylist pl in me.playlists)
				{
					if(pl != null && tbSave != null && pl.name == tbSave.Text)
					{
						nameExists = true;
						Android.App.AlertDialog.Builder ad = new Android.App.AlertDialog.Builder(this);
						ad.SetTitle(Resource.String.AskOverwrite);

						ad.SetPositiveButton(GetString(Resource.String.Yes) , delegate
							{
							    Overwrite();
							});

						ad.SetNegativeButton(GetString(Resource.String.No), delegate
							{
								NoOverwrite();
							});
						ad.Show();
						break;

					}
				}
			}

			if(!nameExists)
			{
				xmlPlaylist newpl = new xmlPlaylist();
				newpl.name = tbSave.Text;
				// The media list is copied, so later edits to the queue do not change the saved
				// playlist; the loaded list goes back to its saved state.
				newpl.mediaList = new List<mediaItem>(me.playlist.playlist.mediaList);
				me.LoadOldPlaylist();

				me.playlists.Add(newpl);

				LastPlayList = newpl.name;
				me.ucPlaylist.lbTitle.Text = me.mainActivity.PlName() + " / "+ newpl.name;

				me.SavePlaylist(false);

				// Closes the save bar: showSaveMenu is true while it is open, so this call hides
				// it and the keyboard.
				ButtonSaveClicked(null,null);

				// After the copy, the default working playlist is emptied, so the queue starts
				// fresh under the default name.
				foreach(xmlPlaylist pl in me.playlists)
				{
				
					if(pl.name == PlNameDefault())
					{
                        pl.ClearList();
						break;
					}
				}	
				me.SavePlaylist(false);
				ReloadPlayLists();
			}
		}

		/// <summary>
		/// Replaces the playlist with the typed name by a copy of the current queue, then empties
		/// the default playlist, saves and reloads. Removing from the list inside the foreach works
		/// only because break follows at once; going on with the loop would throw on the changed
		/// collection.
		/// </summary>
		public void Overwrite()
		{
			TA_WriteLogFile("MainActivity :\t\t","Overwrite");
			MainEngine me =MainEngine.Instance;
			foreach(xmlPlaylist pl in me.playlists)
			{
				if(pl.name == tbSave.Text)
				{
					me.playlists.Remove(pl);

					xmlPlaylist newpl = new xmlPlaylist();
					newpl.name = tbSave.Text;
					newpl.mediaList = new List<mediaItem>(me.playlist.playlist.mediaList);
					me.LoadOldPlaylist();

					me.playlists.Add(newpl);
					me.SavePlaylist(false);

					ButtonSaveClicked(null,null);
					break;
				}
			}

			foreach(xmlPlaylist xl in me.playlists)
			{
				if(xl.name == PlNameDefault())
				{
					xl.ClearList();
				}
			}	

			me.SavePlaylist(false);
			ReloadPlayLists();
		}

		/// <summary>
		/// Declining only reloads the lists; the save bar stays open with the typed name.
		/// </summary>
		public void NoOverwrite()
		{
			TA_WriteLogFile("MainActivity :\t\t","NoOverwrite");
			ReloadPlayLists();
		}

		public void ShowMessage(String Message)
		{	
			TA_WriteLogFile("MainActivity :\t\t","ShowMessage");
			MainEngine me =MainEngine.Instance;
			me.activity.RunOnUiThread( () =>
				{	
					// The message is shown after a fixed "Fav " prefix.
					Android.Widget.Toast.MakeText(this, "Fav "+Message, Android.Widget.ToastLength.Long).Show();
				});
		}

		/// <summary>
		/// Shows the busy toast and, if the renderer selector is open, closes it, because
		/// ButtonRendererClicked toggles and ShowModeRenderer is true.
		/// </summary>
		public void ShowConnectionBusy()
		{
			TA_WriteLogFile("MainActivity :\t\t","ShowConnectionBusy");
			MainEngine me =MainEngine.Instance;
			me.activity.RunOnUiThread( () =>
				{	
					Android.Widget.Toast.MakeText(this, GetString(Resource.String.RendererBusy), Android.Widget.ToastLength.Long).Show();
					if(ShowModeRenderer)
					{
						ButtonRendererClicked(null,null);
					}
				});

		}

		/// <summary>
		/// The localized default playlist name also serves as the identity of the working playlist,
		/// so every comparison with it follows the current language.
		/// </summary>
		public  string PlNameDefault()
		{
			return GetString(Resource.String.PlaylistenDefaultName);
		}

		public  string PlName()
		{
			return GetString(Resource.String.Playlisten);
		}

		/// <summary>
		/// Posted dialog: the renderer button returns to the server view, and OK sends SendNA with
		/// argument 1 and an empty string to the device.
		/// </summary>
		public void ShowPlayListStopp()
		{
			MainEngine me =MainEngine.Instance;
			TA_WriteLogFile("MainActivity :\t\t","PlayListSopp");
			me.activity.RunOnUiThread( () =>
				{	
					Android.App.AlertDialog.Builder ad = new Android.App.AlertDialog.Builder(this);
					ad.SetTitle(GetString(Resource.String.LostPlaylist));

					ad.SetPositiveButton(GetString(Resource.String.RendererButton) , delegate
						{
							SwitchBackToUpnpNoSourceSelected();
						});

					ad.SetNegativeButton(GetString(Resource.String.OK) , delegate
						{
							TA_Net_API.net_api.SendNA(1,"");
						});
					ad.Show();
				});
		}

		/// <summary>
		/// Shows the start-up frame and the power button with the power-off image.
		/// </summary>
		public void ShowStartUpAlert()
		{
			TA_WriteLogFile("MainActivity :\t\t","ShowStartUpMessage");
			MainEngine me =MainEngine.Instance;
			me.activity.RunOnUiThread( () =>
				{	
					StartUpFrame.Visibility = ViewStates.Visible;
					btnPowerButton.Visibility = ViewStates.Visible;
					btnPowerButton.SetImageResource(Resource.Drawable.power_off);
				});
		}

		/// <summary>
		/// Hides the start-up frame unless it is already gone.
		/// </summary>
		public void HideStartUpAlert()
		{
			TA_WriteLogFile("MainActivity :\t\t","HideStartUpMessage");
			MainEngine me =MainEngine.Instance;
			me.activity.RunOnUiThread( () =>
				{	
					if(StartUpFrame.Visibility != ViewStates.Gone)
					{
						StartUpFrame.Visibility = ViewStates.Gone;
					}
				});
		}

		public void ShowPlayListStopped()
		{
			TA_WriteLogFile("MainActivity :\t\t","ShowPlayListStoped");
			MainEngine me =MainEngine.Instance;
			me.activity.RunOnUiThread( () =>
				{	
					Android.Widget.Toast.MakeText(this, GetString(Resource.String.PLStoped), Android.Widget.ToastLength.Long).Show();
				});
		}

		public void ShowConnectionFailure()
		{
			// The toast is guarded separately, and so is closing the selector:
			// ButtonRendererClicked runs on the calling thread and posts its own view changes.
			TA_WriteLogFile("MainActivity :\t\t","ShowConnectionFailure");
			MainEngine me =MainEngine.Instance;
			me.activity.RunOnUiThread( () =>
				{	
					try
					{
						Android.Widget.Toast.MakeText(this, GetString(Resource.String.ConnectionFailure), Android.Widget.ToastLength.Long).Show();
					}
					catch(Exception ex)
					{
						TA_WriteLogFile("MainActivity :\t\t","ShowConnectionFailure_e : "+ex);
					}
				});

				if(ShowModeRenderer)
				{
						try
						{
							ButtonRendererClicked(null,null);
						}
						catch(Exception ex)
						{
							TA_WriteLogFile("MainActivity :\t\t","ShowConnectionFailureButton_e : "+ex);
						}
				}
		}

		/// <summary>
		/// Toast for "no playlist"; also closes the renderer selector when it is open.
		/// </summary>
		public void ShowNoPlaylist()
		{
			TA_WriteLogFile("MainActivity :\t\t","ShowNoPlaylist");
			MainEngine me =MainEngine.Instance;
			me.activity.RunOnUiThread( () =>
				{	
					Android.Widget.Toast.MakeText(this, GetString(Resource.String.noPlaylist), Android.Widget.ToastLength.Short).Show();
				});
			if(ShowModeRenderer)
			{
				ButtonRendererClicked(null,null);
			}
		}

		/// <summary>
		/// KeepAliveStart and KeepAliveStop only start and stop an existing timer.
		/// </summary>
		public void KeepAliveStart()
		{
			if(keep_alive_timer != null)
			{
				keep_alive_timer.Start();
			}
		}

		public void KeepAliveStop()
		{
			if(keep_alive_timer != null)
			{
				keep_alive_timer.Stop();
			}
		}

		/// <summary>
		/// Timer callback: the ping runs on the thread pool, so the timer thread does not wait for
		/// the network.
		/// </summary>
		protected void KeepAlive(object sender, ElapsedEventArgs e)
		{
			ThreadPool.QueueUserWorkItem(o =>
			{
				TA_Net_API.net_api.KeepAlivePing();
			});
		}

		public void ShowConnectionSuccess()
		{
			TA_WriteLogFile("MainActivity :\t\t","ShowConnectionSuccess");
			MainEngine me =MainEngine.Instance;

			if(me.activeRenderer != null)
			{

				#region VTuner
				// VTunerEnable is false only when the model string equals the one streaming-board
				// model named here, and true for every other model.
				if(me.activeRenderer.Model == "BRATAZA Streaming Board")
				{
					me.VTunerEnable = false;
				}
				else
				{
					me.VTunerEnable = true;
				}
				#endregion VTuner

				// For this one fixed name string the localized no-name text is shown on the button
				// and in the toast instead of the device name.
				if(me.activeRenderer.Name == "ZXY123ASD")
				{
					me.activity.RunOnUiThread( () =>
					{	
						me.mainActivity.btnRendererText.Text = NoNameMes;
						Android.Widget.Toast.MakeText(this, GetString(Resource.String.ConnectionSuccessful)+" "+NoNameMes, Android.Widget.ToastLength.Short).Show();
					});
				}
				else
				{
					me.activity.RunOnUiThread( () =>
					{	
						me.mainActivity.btnRendererText.Text = me.activeRenderer.Name;
						Android.Widget.Toast.MakeText(this, GetString(Resource.String.ConnectionSuccessful)+" "+me.activeRenderer.Name, Android.Widget.ToastLength.Short).Show();
					});
				}
			}
		}

		/// <summary>
		/// Long toast posted to the UI thread, so any thread may call it.
		/// </summary>
		public void ShowToast(String message)
		{	
			MainEngine me =MainEngine.Instance;
			me.activity.RunOnUiThread( () =>
				{	
					Android.Widget.Toast.MakeText(this, message, Android.Widget.ToastLength.Long).Show();
				});
		}

		/// <summary>
		/// True while the playlist overlay is shown; opening sets it inside the UI post, closing
		/// sets it at once.
		/// </summary>
		public bool showPlaylists = false;
		public void ButtonPlaylistsClicked(object Sender, EventArgs e)
		{
			TA_WriteLogFile("MainActivity :\t\t","ButtonPlaylistsClicked");
			MainEngine me =MainEngine.Instance;

			// Opening needs me.playlist set and at least one saved playlist; otherwise only the
			// "no playlist" toast is shown. Items are built on the calling thread and added
			// through separate posts, which run in order after the post that empties the list.
			if(!showPlaylists)
			{
				if(me.playlist != null)
				{
					if(me.playlists.Count > 0)
					{
						me.activity.RunOnUiThread( () =>
							{	
								PopUpBackground.Visibility = ViewStates.Visible;
								linPlaylists.Visibility = ViewStates.Visible;
								canPlaylists.Visibility = ViewStates.Visible;
								showPlaylists = true;
								linPlaylists.RemoveAllViews();
							});

						foreach (xmlPlaylist xpl in me.playlists)
						{
							LoadPlayListItem pli = new LoadPlayListItem(me.context);
							pli.InitElement(xpl);
							me.activity.RunOnUiThread( () =>
								{	
									linPlaylists.AddView(pli);
								});
						}
					}
					else
					{
						ShowNoPlaylist();
					}
				}
				else
				{
					ShowNoPlaylist();
				}
			}
			else
			{
				me.activity.RunOnUiThread( () =>
					{	
						PopUpBackground.Visibility = ViewStates.Invisible;
						linPlaylists.Visibility = ViewStates.Invisible;
						canPlaylists.Visibility = ViewStates.Invisible;
					});
				showPlaylists = false;
			}
		}

		/// <summary>
		/// Rebuilds the overlay items from me.playlists without changing any visibility; the post
		/// that empties the list runs before the posts that add items.
		/// </summary>
		public void UpdatePlayListItems()
		{
			MainEngine me =MainEngine.Instance;

			me.activity.RunOnUiThread( () =>
				{	
					linPlaylists.RemoveAllViews();
				});

			foreach (xmlPlaylist xpl in me.playlists)
			{
				LoadPlayListItem pli = new LoadPlayListItem(me.context);
				pli.InitElement(xpl);
				me.activity.RunOnUiThread( () =>
					{	
						linPlaylists.AddView(pli);
					});
			}
		}

		/// <summary>
		/// Saves the current playlist under its own name.
		/// </summary>
		private void Oversave()
		{
			MainEngine.Instance.SavePlaylist(false);
		}

		public bool showSaveMenu = false;
		/// <summary>
		/// Opening: when the loaded playlist has a name other than the default, a dialog offers to
		/// overwrite it, reload it, or open the save bar for a new name; otherwise the bar opens at
		/// once. Closing hides the bar and the keyboard. The views change directly, so callers must
		/// be on the UI thread.
		/// </summary>
		public void ButtonSaveClicked(object Sender, EventArgs e)
		{
			MainEngine me =MainEngine.Instance;
			bool dialogShown=false;
			TA_WriteLogFile("MainActivity :\t\t","ButtonSaveClicked");
			if(!showSaveMenu)
			{
				if(me.playlist != null && me.playlist.playlist != null && me.playlist.playlist.name != null && me.playlist.playlist.name != PlNameDefault())
				{
					Android.App.AlertDialog.Builder ad = new Android.App.AlertDialog.Builder(this);
					ad.SetTitle(Resource.String.AskOverwriteEdit);

					ad.SetPositiveButton(GetString(Resource.String.Yes) , delegate
						{
							Oversave();
						});
					ad.SetNegativeButton(GetString(Resource.String.No) , delegate
						{
							ReloadPlayLists();
						});
					ad.SetNeutralButton(Resource.String.OverwriteNew, delegate
						{
							PopUpBackground.Visibility = ViewStates.Visible;
							canSave.Visibility = ViewStates.Visible;
							tbSave.Visibility = ViewStates.Visible;
							ibSave.Visibility = ViewStates.Visible;
							showSaveMenu = true;
						});
					ad.Show();
					dialogShown=true;
				}

				if(!dialogShown)
				{
					PopUpBackground.Visibility = ViewStates.Visible;
					canSave.Visibility = ViewStates.Visible;
					tbSave.Visibility = ViewStates.Visible;
					ibSave.Visibility = ViewStates.Visible;
					showSaveMenu = true;
				}
			}
			else
			{
				PopUpBackground.Visibility = ViewStates.Invisible;
				canSave.Visibility = ViewStates.Invisible;
				tbSave.Visibility = ViewStates.Invisible;
				ibSave.Visibility = ViewStates.Invisible;
				showSaveMenu = false;
				me.mainActivity.HideKeyboard(tbSave);
			}
		}

		/// <summary>
		/// Renderer switched on: the sidebar shows its default cover art.
		/// </summary>
		public void RendererOn()
		{
			TA_WriteLogFile("MainActivity :\t\t","RendererOn");
			MainEngine me =MainEngine.Instance;
			me.ucSidebarPlayer.DefaultCoverArt();
		}

		public void RendererOff()
		{
			TA_WriteLogFile("MainActivity :\t\t","RendererOff");
			MainEngine me =MainEngine.Instance;

			// Content returns to the server view. It is added only when it has no parent, since
			// Android refuses to add a view that already belongs to a layout.
			me.activity.RunOnUiThread( () =>
				{	
					mainContent.RemoveAllViews();
					IViewParent parentManager = me.ucServerMain.view.Parent;
					me.ucSidebarPlayer.DisableSCLViewRendererOff();

					if(parentManager == null)
					{
						mainContent.AddView (me.ucServerMain.view);
					}

					me.ucPlayScreen.layoutPB.Visibility = ViewStates.Visible;
				});

			// These sidebar and navigation resets run on the calling thread, after the posted view
			// swap has been queued.
			me.ucSidebarPlayer.ClearInformations();
			me.ucNavigation.DefaultButtonLayout();
			me.ucSidebarPlayer.SetOffCover();
		}

		/// <summary>
		/// Back to the server view with the button text reset and the navigation buttons cleared.
		/// </summary>
		public void RendererDisconnect()
		{
			TA_WriteLogFile("MainActivity :\t\t","RendererDisconnect");
			MainEngine me =MainEngine.Instance;
			SwitchToUpnpNoSourceSelected();
			me.activity.RunOnUiThread( () =>
				{	
					me.mainActivity.btnRendererText.Text = GetString(Resource.String.BtnRendererTextString);
					me.ucNavigation.ClearButtons();
				});
		}

		/// <summary>
		/// Clears the navigation buttons and sets SelectedDevice to 0, the value the other methods
		/// treat as no device selected.
		/// </summary>
		public void RendererDisconnectNoUPnP()
		{
			TA_WriteLogFile("MainActivity :\t\t","RendererDisconnectNoUPnP");
			MainEngine me =MainEngine.Instance;
			if(me.ucNavigation != null)
				me.ucNavigation.ClearButtons();
			TA_Net_API.net_api.SelectedDevice = 0;
		}

		/// <summary>
		/// Rebuilds the renderer list only while the selector is open.
		/// </summary>
		public void UpdateRender()
		{
			TA_WriteLogFile("MainActivity :\t\t","UpdateRender");
			MainEngine me =MainEngine.Instance;
			me.activity.RunOnUiThread( () =>
				{
					if(ShowModeRenderer)
					{
						ShowRenderSelector();
					}
				});
		}

		/// <summary>
		/// Empties and shows the renderer list, marks the selector open, adds one list item per
		/// non-null renderer in key order, then shows the overlay and its buttons. Every view
		/// change is posted, so the method may run on the thread pool, as in ButtonRescanClicked.
		/// </summary>
		public void ShowRenderSelector()
		{
			TA_WriteLogFile("MainActivity :\t\t","ShowRenderSelector");
			MainEngine me =MainEngine.Instance;

			me.activity.RunOnUiThread( () =>
				{	
					linRenderer.RemoveAllViews();
					linRenderer.Visibility 		= ViewStates.Visible;
				});

			ShowModeRenderer = true;

			// The renderers are copied into a SortedList, so they appear sorted by key with the
			// default string comparer; the copy sits outside the try, so an error in it reaches
			// the caller.
			SortedList<string, Renderer> sortedRenders = new SortedList<string, Renderer>(me.GetRenderer());
			try
			{
				foreach (Renderer aRender in sortedRenders.Values)
				{
					if (aRender != null)
					{
						ucListRender ulr = new ucListRender(me.context);
						ulr.InitElement(aRender.IP,aRender);
						me.activity.RunOnUiThread( () =>
							{	
								linRenderer.AddView(ulr);
							});
					}
				}
			}
			catch(System.Exception e)
			{
				TA_WriteLogFile("MainActivity :\t\t","ShowRenderSelector_e : "+e.ToString());
			}
			me.activity.RunOnUiThread( () =>
				{	
					PopUpBackground.Visibility 	= ViewStates.Visible;
					canRenderer.Visibility		= ViewStates.Visible;
					btnRescan.Visibility 		= ViewStates.Visible;
					btnRendererClose.Visibility	= ViewStates.Visible;
				});
		}

		/// <summary>
		/// Hides the power button on the UI thread.
		/// </summary>
		public void HidePowerButtonLayout()
		{
			MainEngine me =MainEngine.Instance;
			me.activity.RunOnUiThread( () =>
				{	
					btnPowerButton.Visibility = ViewStates.Gone;
				});
		}

		/// <summary>
		/// Null source or master hides the button. With AppStandBy on the source, a master that is
		/// on shows the power-off image and calls RendererOn, and a master that is off shows the
		/// power-on image and calls RendererOff. A source without AppStandBy hides the button.
		/// </summary>
		public void SetPowerButtonLayout(ta_source source, ta_source master)
		{
			MainEngine me =MainEngine.Instance;

			if(master == null || source == null)
			{
				me.activity.RunOnUiThread( () =>
					{	
						btnPowerButton.Visibility = ViewStates.Gone;
					});
				return;
			}

			if(source.DeviceStatus.AppStandBy)
			{
				if(master.DeviceStatus.ON)
				{
					//App&Master ON
					me.activity.RunOnUiThread( () =>
						{	
							btnPowerButton.Visibility = ViewStates.Visible;
							btnPowerButton.SetImageResource(Resource.Drawable.power_off);
						});
					RendererOn();
				}
				else if(!master.DeviceStatus.ON)
				{
					//App ON & Master OFF
					me.activity.RunOnUiThread( () =>
						{	
							btnPowerButton.Visibility = ViewStates.Visible;
							btnPowerButton.SetImageResource(Resource.Drawable.power_on);
						});
					RendererOff();
				}
				else
				{
					// Something went wrong
					me.activity.RunOnUiThread( () =>
						{	
							btnPowerButton.Visibility = ViewStates.Gone;
						});
				}
			}
			else
			{
				// LinP
				me.activity.RunOnUiThread( () =>
					{	
						btnPowerButton.Visibility = ViewStates.Gone;
					});
			}
		}

		/// <summary>
		/// A long press sends standby to the selected device; a short press only shows a hint
		/// toast.
		/// </summary>
		void BtnPowerButton_LongClick (object sender, View.LongClickEventArgs e)
		{
			TA_Net_API.net_api.SendCmdCheckMaster(TA_CMD.CMD_STANDBY,TA_Net_API.net_api.SelectedDevice);
		}

		public void	ButtonPowerClicked(object sender, EventArgs e)
		{
			MainEngine me =MainEngine.Instance;
			me.activity.RunOnUiThread( () =>
				{	
					Android.Widget.Toast.MakeText(this, GetString(Resource.String.PowerBtnMessage), Android.Widget.ToastLength.Long).Show();
				});
		}

		/// <summary>
		/// Toggles the renderer selector. The list is emptied first in both cases; when closing,
		/// ShowModeRenderer is cleared inside the UI post, after the overlay is hidden.
		/// </summary>
		public void ButtonRendererClicked(object sender, EventArgs e)
		{
			TA_WriteLogFile("MainActivity :\t\t","ButtonRendererClicked");
			MainEngine me =MainEngine.Instance;

			me.activity.RunOnUiThread( () =>
				{	
					linRenderer.RemoveAllViews();
				});

			if(!ShowModeRenderer)
			{
				ShowRenderSelector();
			}
			else
			{
				me.activity.RunOnUiThread( () =>
					{	
						PopUpBackground.Visibility 	= ViewStates.Invisible;
						linRenderer.Visibility		= ViewStates.Invisible;
						canRenderer.Visibility		= ViewStates.Invisible;
						btnRendererClose.Visibility	= ViewStates.Invisible;
						btnRescan.Visibility 		= ViewStates.Invisible;
						ShowModeRenderer 			= false;
					});
			}
		}

		/// <summary>
		/// Clears the flag only; the overlay's visibility is not touched.
		/// </summary>
		public void ResetRendererButton()
		{
			TA_WriteLogFile("MainActivity :\t\t","ResetRendererButton");
			ShowModeRenderer = false;
		}

		public void ResetPlayViewButton()
		{
			TA_WriteLogFile("MainActivity :\t\t","ResetPlayViewButton");
			isPlayScreenMode = false;
		}

		private void ButtonPlayScreenClicked(object sender, EventArgs e)
		{
			TA_WriteLogFile("MainActivity :\t\t","ButtonPlayScreenClicked");
			SwitchToPlayScreen("ButtonPlayScreenClicked");
		}

		public void DoOnce()
		{
			TA_WriteLogFile("MainActivity :\t\t","DoOnce");
			MainEngine me =MainEngine.Instance;
		}

		/// <summary>
		/// Empties the main content directly, so it must run on the UI thread.
		/// </summary>
		public void ClearContent()
		{
			TA_WriteLogFile("MainActivity :\t\t","ClearContent");
			mainContent.RemoveAllViews();
		}

		/// <summary>
		/// Disposes the previous server view and creates every user control afresh on the engine,
		/// then adds the server, sidebar and navigation views. Fields still null are looked up
		/// again first, and exceptions are logged. With an active renderer that has an IP, the
		/// connection is set up again 1.5 s later on the thread pool.
		/// </summary>
		public void NewView()
		{
			TA_WriteLogFile("MainActivity :\t\t","NewView");
			MainEngine me =MainEngine.Instance;
			try
			{
				if(me.ucServerMain != null)
					me.ucServerMain.ucServerDispose();

				me.ucServerMain = new ucServerMain();
				me.ucInternetRadio = new ucInternetRadio();
				me.ucSidebarPlayer = new ucSidebarPlayer();
				me.ucNavigation = new ucNavigation(me.context);
				me.ucHeader = new ucHeader(me.context);
				me.ucPlayScreen = new ucPlayScreen(me.context);
				me.ucSCL = new ucSCL(me.context);

				me.ucSCL.InitThis();
				me.ucSCL.InitTabs();

				if(mainContent != null)
					mainContent.AddView (me.ucServerMain.view);
				else
				{
					mainContent = FindViewById<LinearLayout> (Resource.Id.ScrollViewWrapper);
					mainContent.AddView (me.ucServerMain.view);
				}

				if(mainPlayer != null)
					mainPlayer.AddView (me.ucSidebarPlayer.view);
				else
				{
					mainPlayer = FindViewById<LinearLayout> (Resource.Id.linPlayer);
					mainPlayer.AddView (me.ucSidebarPlayer.view);
				}

				mainNavigation.AddView (me.ucNavigation);
				me.ucServerMain.InitThis();
				me.ucSCL.TabsAreInit = false;
				// The RC focus is stored here although the server view is what gets added.
				me.currentSource = MainEngine.FOCUS_RC;
			}
			catch(Exception e)
			{
				TA_WriteLogFile("MainContentContains view 1 ",e.ToString());
			}

			if(me.activeRenderer != null && me.activeRenderer.IP != null)
			{
				ThreadPool.QueueUserWorkItem (o =>
				{
						Thread.Sleep(1500);
						me.InitInitDeviceConnection();

				});
			}
		}

		/// <summary>
		/// Each arrow sends one command to the selected device: up/next, left/tune down, OK,
		/// right/tune up, down/previous.
		/// </summary>
		void ButtonUpClicked(object sender, EventArgs e)
		{
			TA_Net_API.net_api.SendCmdCheckMaster(TA_CMD.CMD_UP_NEXT,TA_Net_API.net_api.SelectedDevice);
		}

		void ButtonLeftClicked(object sender, EventArgs e)
		{
			TA_Net_API.net_api.SendCmdCheckMaster(TA_CMD.CMD_L_TUNE_DN,TA_Net_API.net_api.SelectedDevice);
		}

		void ButtonOkClicked(object sender, EventArgs e)
		{
			TA_Net_API.net_api.SendCmdCheckMaster(TA_CMD.CMD_OK,TA_Net_API.net_api.SelectedDevice);
		}

		void ButtonRightClicked(object sender, EventArgs e)
		{
			TA_Net_API.net_api.SendCmdCheckMaster(TA_CMD.CMD_R_TUNE_UP,TA_Net_API.net_api.SelectedDevice);
		}

		void ButtonDownClicked(object sender, EventArgs e)
		{
			TA_Net_API.net_api.SendCmdCheckMaster(TA_CMD.CMD_DOWN_PREV,TA_Net_API.net_api.SelectedDevice);
		}

		/// <summary>
		/// Empties the pop-up text and hides the frame on the UI thread.
		/// </summary>
		private void DisablePopUpMessage()
		{
			MainEngine me =MainEngine.Instance;
			me.activity.RunOnUiThread( () =>
				{	
					PopUpMessage.Text = "";
					PopUpFrame.Visibility = ViewStates.Invisible;
				});
		}
		/// <summary>
		/// True while ShowPopUpMessage has the pop-up frame shown.
		/// </summary>
		public bool PopUpVisible = false;
		/// <summary>
		/// Shows the frame when the menu's list view is in pop-up style or its pop-up is active.
		/// Items "+" and "++" show only their value; any other item shows item and value joined by
		/// a space, so an item "Volume" with value "12" reads "Volume 12". ActiveItem must index
		/// both lists.
		/// </summary>
		public void ShowPopUpMessage(ta_menu menu)
		{
			MainEngine me =MainEngine.Instance;
			if(PopUpFrame != null && menu != null)
			{
				if(menu.ListView.PopupStyle || menu.PopUp.PopUpActive)
				{
					PopUpVisible = true;
					me.activity.RunOnUiThread( () =>
						{	
							PopUpFrame.RequestFocusFromTouch();
							PopUpFrame.Visibility = ViewStates.Visible;
						});

						if(menu.ListView.ListViewItems[menu.ListView.ActiveItem] == "+")
					{
						me.activity.RunOnUiThread( () =>
							{	
								PopUpMessage.Text = menu.ListView.ListViewValues[menu.ListView.ActiveItem];
							});
					}
					else if(menu.ListView.ListViewItems[menu.ListView.ActiveItem] == "++")
					{
						me.activity.RunOnUiThread( () =>
							{	
								PopUpMessage.Text = menu.ListView.ListViewValues[menu.ListView.ActiveItem];
							});
					}
					else
					{
						me.activity.RunOnUiThread( () =>
							{	
								PopUpMessage.Text = menu.ListView.ListViewItems[menu.ListView.ActiveItem] +" "+menu.ListView.ListViewValues[menu.ListView.ActiveItem];
							});
					}
				}
				else
				{
					PopUpVisible = false;

					me.activity.RunOnUiThread( () =>
						{	
							PopUpMessage.Text = "";
							PopUpFrame.Visibility = ViewStates.Invisible;
						});
				}
			}
		}

		/// <summary>
		/// Creates any missing user control, then adds the server, sidebar and navigation views
		/// directly, so the UI thread is required; adding a view that already has a parent throws,
		/// and the error is only logged.
		/// </summary>
		public void ServerView()
		{
			TA_WriteLogFile("MainActivity :\t\t","ServerView");
			MainEngine me =MainEngine.Instance;
			ClearContent();

			if(me.ucServerMain == null)
			{
				me.ucServerMain = new ucServerMain();
				me.ucServerMain.InitThis();
			}

			if(me.ucSidebarPlayer == null)
			{
				me.ucSidebarPlayer = new ucSidebarPlayer();
			}

			if(me.ucNavigation == null)
			{
				me.ucNavigation = new ucNavigation(me.context);
			}

			if(me.ucHeader == null)
			{
				me.ucHeader = new ucHeader(me.context);
			}

			if(me.ucPlayScreen == null)
			{
				me.ucPlayScreen = new ucPlayScreen(me.context);
			}

			{
				try
				{
					mainContent.AddView (me.ucServerMain.view);
					mainPlayer.AddView (me.ucSidebarPlayer.view);
					mainNavigation.AddView (me.ucNavigation);
					me.currentSource = MainEngine.FOCUS_SL;
				}
				catch(Exception e)
				{
					TA_WriteLogFile("MainContentContains view",e.ToString());
				}
			}
		}



		/// <summary>
		/// Resets the navigation to UPnP first, then shows the server view.
		/// </summary>
		public void SwitchBackToUpnpNoSourceSelected()
		{
			MainEngine me =MainEngine.Instance;
			me.ucNavigation.setUPnP();
			SwitchToUpnpNoSourceSelected();
		}

		/// <summary>
		/// Sets screen 0 and the server focus, refreshes the pop-up, and swaps the main content to
		/// the server view. The cover is set to empty unless the focus is radio or server, then the
		/// sidebar gets the selected source's information; a failed lookup is ignored.
		/// </summary>
		public void SwitchToUpnpNoSourceSelected()
		{
			TA_WriteLogFile("MainActivity :\t\t","SwitchToUpnpNoSourceSelected");

			LastScreenString = "UPnP";
			currentScreen = 0;

			MainEngine me =MainEngine.Instance;
			me.currentSource = MainEngine.FOCUS_SL;
			if(TA_Net_API.net_api != null && TA_Net_API.net_api.menu != null)
				ShowPopUpMessage(TA_Net_API.net_api.menu);

			me.activity.RunOnUiThread( () =>
				{	
					this.mainContent.RemoveAllViews();
					IViewParent parentManager = me.ucServerMain.view.Parent;
					me.ucSidebarPlayer.DisableSCLView();

					if(parentManager == null)
					{
						mainContent.AddView (me.ucServerMain.view);
					}

					me.ucPlayScreen.layoutPB.Visibility = ViewStates.Visible;
				});

			if(me.currentFocus != MainEngine.FOCUS_IR && me.currentFocus != MainEngine.FOCUS_SL)
			{
				me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.empty);
			}

			if(TA_Net_API.net_api.SelectedDevice != 0)
			{
				try
				{
					me.ucSidebarPlayer.UpdateInformation(TA_Net_API.net_api.Sources[TA_Net_API.net_api.SelectedDevice.ToString()],TA_Net_API.net_api.master);
				}
				catch(System.Exception e)
				{
				}
			}
		}

		/// <summary>
		/// Like SwitchToUpnpNoSourceSelected, and it also refreshes the playlist and server
		/// displays. If the device's source is neither "SCL" nor "UPNP/DLNA", both names are
		/// requested in turn.
		/// </summary>
		public void SwitchToUpnp()
		{
			TA_WriteLogFile("MainActivity :\t\t","SwitchToUpnp");
			LastScreenString = "UPnP";
			currentScreen = 0;
			MainEngine me =MainEngine.Instance;
			me.currentSource = MainEngine.FOCUS_SL;
			if(TA_Net_API.net_api != null && TA_Net_API.net_api.menu != null)
				ShowPopUpMessage(TA_Net_API.net_api.menu);

			me.activity.RunOnUiThread( () =>
				{	
					mainContent.RemoveAllViews();
					IViewParent parentManager = me.ucServerMain.view.Parent;
					me.ucSidebarPlayer.DisableSCLView();

					if(parentManager == null)
					{
						mainContent.AddView (me.ucServerMain.view);
					}

					me.ucPlayScreen.layoutPB.Visibility = ViewStates.Visible;
					me.ucPlaylist.RefreshPlaylist();
					me.ucServerList.RefreshPlaylistDisplay();
				});

			if(me.selectedSource != null)
			{
				if(me.selectedSource.DeviceName.ToUpper() != "SCL" && me.selectedSource.DeviceName.ToUpper() != "UPNP/DLNA")
				{
					TA_Net_API.net_api.SelectSource("SCL");
					TA_Net_API.net_api.SelectSource("UPNP/DLNA");
				}
			}

			// Cover art follows the focus: radio shows the station logo or the radio icon;
			// playlist and server show coverUrl when the item has album art, else the empty image.
			// With no item and neither playing nor paused, the default image is used. Any other
			// focus clears cover and information.
			if(me.currentFocus == MainEngine.FOCUS_IR)	// iRadio
			{
				if(me.currentRadioItem != null)
				{
					if(me.currentRadioItem.vti.Logo != "")
					{
						me.ucSidebarPlayer.UpdateCoverArt(me.currentRadioItem.vti.Logo);
					}
					else
					{
						me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.radio);
					}

					if(TA_Net_API.net_api.SelectedDevice != 0)
					{
						me.ucSidebarPlayer.UpdateInformation(TA_Net_API.net_api.Sources[TA_Net_API.net_api.SelectedDevice.ToString()],TA_Net_API.net_api.master);
					}
				}
				else
				{
					if(!me.isPlay && !me.isPause)
					{
						me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.radio);
					}
				}
			}
			else if(me.currentFocus == MainEngine.FOCUS_PL) // playlist
			{
				if(me.playlist.currentMediaItem != null)
				{
					if(me.playlist.currentMediaItem.AlbumArtURL != "")
					{
						me.ucSidebarPlayer.UpdateCoverArt(me.coverUrl);
					}
					else
					{
						me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.empty);
					}

					if(TA_Net_API.net_api.SelectedDevice != 0)
					{
						me.ucSidebarPlayer.UpdateInformation(TA_Net_API.net_api.Sources[TA_Net_API.net_api.SelectedDevice.ToString()],TA_Net_API.net_api.master);
					}
				}
				else
				{
					if(!me.isPlay && !me.isPause)
					{
						me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.empty);
					}
				}
			}
			else if(me.currentFocus == MainEngine.FOCUS_SL) // server
			{
				if(me.currentMediaItem != null)
				{
					if(me.currentMediaItem.AlbumArtURL != "")
					{
						me.ucSidebarPlayer.UpdateCoverArt(me.coverUrl);
					}
					else
					{
						me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.empty);
					}

					if(TA_Net_API.net_api.SelectedDevice != 0)
					{
						me.ucSidebarPlayer.UpdateInformation(TA_Net_API.net_api.Sources[TA_Net_API.net_api.SelectedDevice.ToString()],TA_Net_API.net_api.master);
					}
				}
				else
				{
					if(!me.isPlay && !me.isPause)
					{
						me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.empty);
					}
				}
			}
			else
			{
				me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.empty);
				me.ucSidebarPlayer.ClearInformations();
			}

			// Final refresh of the sidebar information, guarded by ContainsKey so an unknown
			// selected device is skipped.
			if(TA_Net_API.net_api.SelectedDevice != 0 && TA_Net_API.net_api.Sources.ContainsKey(TA_Net_API.net_api.SelectedDevice.ToString()))
			{
				me.ucSidebarPlayer.UpdateInformation(TA_Net_API.net_api.Sources[TA_Net_API.net_api.SelectedDevice.ToString()],TA_Net_API.net_api.master);
			}
		}

		/// <summary>
		/// Sets screen 2 and the radio focus, empties the content, creates the radio control if
		/// needed and schedules a tuner check. It sets the cover by focus, shows the radio view,
		/// hides the play button and progress layout, and then asks the device for a matching
		/// source.
		/// </summary>
		public void SwitchToInternetRadio()
		{
			TA_WriteLogFile("MainActivity :\t\t","SwitchToInternetRadio");
			MainEngine me =MainEngine.Instance;
			LastScreenString = "iRadio";
			currentScreen = 2;

			me.ucSidebarPlayer.DisableSCLView();
			me.currentSource = MainEngine.FOCUS_IR;
			if(TA_Net_API.net_api != null && TA_Net_API.net_api.menu != null)
				ShowPopUpMessage(TA_Net_API.net_api.menu);

			me.activity.RunOnUiThread( () =>
				{	
					this.mainContent.RemoveAllViews();
				});

			if(me.ucInternetRadio == null)
			{
				me.ucInternetRadio = new ucInternetRadio();
				me.ucInternetRadio.InitRadio();
				me.ucInternetRadio.RefreshPlaylistDisplay();
			}

			// Four seconds later the tuner connection is checked and the radio is set up again if
			// it failed. A later call's check replaces one still waiting, so the device's report of
			// the source a tap selected does not set the radio up a second time.
			int check = ++radioChecks;
			ThreadPool.QueueUserWorkItem (o =>
				{
						Thread.Sleep(4000);
						if(check == radioChecks && !me.ucInternetRadio.Connected2Tuner())
						{
							me.ucInternetRadio.InitRadio();
						}
				});


			if(me.currentFocus == MainEngine.FOCUS_IR)	// iRadio
			{
				// For the three play modes listed, the cover and information come from the current
				// media item instead of the radio item.
				if(TA_Net_API.PlayMode == "TIDAL" || TA_Net_API.PlayMode == "DEEZER" || TA_Net_API.PlayMode == "QOBUZ")
				{
					if(me.currentMediaItem != null)
					{
						if(me.currentMediaItem.AlbumArtURL != "")
						{
							me.ucSidebarPlayer.UpdateCoverArt(me.currentMediaItem.AlbumArtURL);
						}
						else
						{
							me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.radio);
						}

						if(TA_Net_API.net_api.SelectedDevice != 0)
						{
							me.ucSidebarPlayer.UpdateInformation(TA_Net_API.net_api.Sources[TA_Net_API.net_api.SelectedDevice.ToString()],TA_Net_API.net_api.master);
						}
					}
					else
					{
						if(!me.isPlay && !me.isPause)
						{
							me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.radio);
						}
					}
				}
				else
				{
					if(me.currentRadioItem != null)
					{
						if(me.currentRadioItem.vti.Logo != "")
						{
							me.ucSidebarPlayer.UpdateCoverArt(me.currentRadioItem.vti.Logo);
						}
						else
						{
							me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.radio);
						}

						if(TA_Net_API.net_api.SelectedDevice != 0)
						{
							me.ucSidebarPlayer.UpdateInformation(TA_Net_API.net_api.Sources[TA_Net_API.net_api.SelectedDevice.ToString()],TA_Net_API.net_api.master);
						}
					}
					else
					{
						if(!me.isPlay && !me.isPause)
						{
							me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.radio);
						}
					}

				}
			}
			else if(me.currentFocus == MainEngine.FOCUS_PL) // playlist
			{
				if(me.playlist.currentMediaItem != null)
				{
					if(me.playlist.currentMediaItem.AlbumArtURL != "")
					{
						me.ucSidebarPlayer.UpdateCoverArt(me.coverUrl);
					}
					else
					{
						me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.empty);
					}

					if(TA_Net_API.net_api.SelectedDevice != 0)
					{
						me.ucSidebarPlayer.UpdateInformation(TA_Net_API.net_api.Sources[TA_Net_API.net_api.SelectedDevice.ToString()],TA_Net_API.net_api.master);
					}
				}
				else
				{
					if(!me.isPlay && !me.isPause)
					{
						me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.empty);
					}
				}
			}
			else if(me.currentFocus == MainEngine.FOCUS_SL) // server
			{
				if(me.currentMediaItem != null)
				{
					if(me.currentMediaItem.AlbumArtURL != "")
					{
						me.ucSidebarPlayer.UpdateCoverArt(me.coverUrl);
					}
					else
					{
						me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.empty);
					}

					if(TA_Net_API.net_api.SelectedDevice != 0)
					{
						me.ucSidebarPlayer.UpdateInformation(TA_Net_API.net_api.Sources[TA_Net_API.net_api.SelectedDevice.ToString()],TA_Net_API.net_api.master);
					}
				}
				else
				{
					if(!me.isPlay && !me.isPause)
					{
						me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.empty);
					}
				}
			}

			try
			{
				me.activity.RunOnUiThread( () =>
					{	
						// Runs after the earlier posted clear, so the check usually finds no
						// children; it still guards against views added in between.
						if(mainContent.ChildCount != 0)
							mainContent.RemoveAllViews();
						mainContent.AddView(me.ucInternetRadio.view);
						me.ucInternetRadio.SetHeight();
						me.ucSidebarPlayer.btnPlay.Visibility = ViewStates.Invisible;
						me.ucPlayScreen.layoutPB.Visibility = ViewStates.Invisible;
					});
			}
			catch(Exception e)
			{
				TA_WriteLogFile("MainActivity :\t\t","SwitchToInternetRadio_ "+e.ToString());
			}

			// The streaming-board model is sent "Internet Radio" and then "Internet"; other models
			// get "SCL" unless their source is already "SCL" or "UPNP/DLNA".
			if(me.activeRenderer != null && me.activeRenderer.Model == "BRATAZA Streaming Board")
			{
				if(me.selectedSource != null && me.selectedSource.DeviceName != null)
				{
					if(me.selectedSource.DeviceName.ToUpper() != "INTERNET RADIO" && me.selectedSource.DeviceName.ToUpper() != "INTERNET")
					{
						TA_Net_API.net_api.SelectSource("Internet Radio");
						TA_Net_API.net_api.SelectSource("Internet");
					}
				}
			}
			else
			{
				if(me.selectedSource != null && me.selectedSource.DeviceName != null)
				{
					if(me.selectedSource.DeviceName.ToUpper() != "SCL" && me.selectedSource.DeviceName.ToUpper() != "UPNP/DLNA")
					{
						TA_Net_API.net_api.SelectSource("SCL");
					}
				}
			}
		}

		/// <summary>
		/// Hides or shows the sidebar play button, changing the view only when its state differs.
		/// </summary>
		public void SetSidebarPlayerPlayButton(bool hidden)
		{
			MainEngine me =MainEngine.Instance;
			if(hidden)
			{
				me.activity.RunOnUiThread( () =>
					{
						if(me.ucSidebarPlayer.btnPlay.Visibility != ViewStates.Invisible)
						{
							me.ucSidebarPlayer.btnPlay.Visibility = ViewStates.Invisible;
						}
					});
			}
			else
			{
				me.activity.RunOnUiThread( () =>
					{
						if(me.ucSidebarPlayer.btnPlay.Visibility != ViewStates.Visible)
						{
							me.ucSidebarPlayer.btnPlay.Visibility = ViewStates.Visible;
						}
					});
			}

		}

		/// <summary>
		/// For tuner-like source names the DAB and FM buttons are shown when dab_is_available and
		/// highlighted by dab_is_selected, and the cover is set to match; other sources hide both
		/// buttons. If the selected device is not yet in Sources, one more attempt follows after a
		/// second, and is_second_try stops further ones.
		/// </summary>
		public void CheckFMDABButtonState(bool is_second_try)
		{
			MainEngine me =MainEngine.Instance;
			try
			{
				if(me.ucSCL != null && TA_Net_API.net_api.Sources.ContainsKey(TA_Net_API.net_api.SelectedDevice.ToString()))
				{
					string devicename = TA_Net_API.net_api.Sources[TA_Net_API.net_api.SelectedDevice.ToString()].DeviceName.ToUpper();
					if(devicename == "TUNER" || devicename == "RADIO" || devicename == "DAB RADIO" || devicename == "FM RADIO")
					{
						if(TA_Net_API.dab_is_available)
						{
							me.activity.RunOnUiThread( () =>
								{
									me.ucSCL.btndab.Visibility = ViewStates.Visible;
									me.ucSCL.btnfm.Visibility = ViewStates.Visible;
								});
						}
						else
						{
							me.activity.RunOnUiThread( () =>
								{
									me.ucSCL.btndab.Visibility = ViewStates.Invisible;
									me.ucSCL.btnfm.Visibility = ViewStates.Invisible;
								});
						}

						if(TA_Net_API.dab_is_selected)
						{
							me.activity.RunOnUiThread( () =>
								{
									me.ucSCL.btndab.SetImageResource(Resource.Drawable.dabblue);
									me.ucSCL.btnfm.SetImageResource(Resource.Drawable.fm);
									me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.dabLogo);
								});
						}
						else
						{
							me.activity.RunOnUiThread( () =>
								{
									me.ucSCL.btndab.SetImageResource(Resource.Drawable.dab);
									me.ucSCL.btnfm.SetImageResource(Resource.Drawable.fmblue);
									me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.radio);
								});
						}
					}
					else
					{
						me.activity.RunOnUiThread( () =>
							{
								me.ucSCL.btndab.Visibility = ViewStates.Invisible;
								me.ucSCL.btnfm.Visibility = ViewStates.Invisible;
						});		
					}
				}
				else
				{
					if(!is_second_try)
					{
						ThreadPool.QueueUserWorkItem (o =>
						{
								Thread.Sleep(1000);
								CheckFMDABButtonState(true);
						});		
					}
				}
			}
			catch(System.Exception e)
			{
				TA_WriteLogFile("MainActivity :\t\t","CheckFMDABButtonState "+e.ToString());
			}
		}

		/// <summary>
		/// With DAB selected, "DAB Radio" is requested; otherwise "Tuner", "FM Radio" and "Radio"
		/// are sent in turn.
		/// </summary>
		public void SwitchToTuner()
		{
			TA_WriteLogFile("MainActivity :\t\t","SwitchToTuner");
			MainEngine me =MainEngine.Instance;

			InitRCView("TUNER");
			DisablePopUpMessage();

			if(TA_Net_API.dab_is_selected)
			{
				me.ucSCL.InitExtSourceSelector("Tuner");
				TA_Net_API.net_api.SelectSource("DAB Radio");
			}
			else
			{
				me.ucSCL.InitExtSourceSelector("Tuner");
				TA_Net_API.net_api.SelectSource("Tuner");
				TA_Net_API.net_api.SelectSource("FM Radio");
				TA_Net_API.net_api.SelectSource("Radio");
			}

		}

		/// <summary>
		/// Shows the view for "DISC", hides the DAB and FM buttons directly, so the UI thread is
		/// required, and selects "Disc".
		/// </summary>
		public void SwitchToCD()
		{
			TA_WriteLogFile("MainActivity :\t\t","SwitchToCD");
			MainEngine me =MainEngine.Instance;
			DisablePopUpMessage();
			InitRCView("DISC");
			me.ucSCL.btndab.Visibility = ViewStates.Invisible;
			me.ucSCL.btnfm.Visibility = ViewStates.Invisible;
			me.ucSCL.InitExtSourceSelector("Disc");
			TA_Net_API.net_api.SelectSource("Disc");
		}

		/// <summary>
		/// Shows the SCL view; the streaming-board model gets "USB Media", other models "SCL" and
		/// then "UPNP/DLNA". In play mode "UPNP" the stopped-playlist dialog follows.
		/// </summary>
		public void SwitchToSCL()
		{
			TA_WriteLogFile("MainActivity :\t\t","SwitchToSCL");
			MainEngine me =MainEngine.Instance;
			DisablePopUpMessage();
			InitRCView("SCL");
			me.activity.RunOnUiThread( () =>
				{
					me.ucSCL.btndab.Visibility = ViewStates.Invisible;
					me.ucSCL.btnfm.Visibility = ViewStates.Invisible;
				});

			me.ucSCL.InitExtSourceSelector("SCL");
			if(me.activeRenderer != null && me.activeRenderer.Model == "BRATAZA Streaming Board")
			{
				TA_Net_API.net_api.SelectSource("USB Media");
			}
			else
			{
				TA_Net_API.net_api.SelectSource("SCL");
				TA_Net_API.net_api.SelectSource("UPNP/DLNA");
			}

			if(TA_Net_API.PlayMode == "UPNP")
				ShowPlayListStopp();
		}

		/// <summary>
		/// Coming from another screen, it restores the last external source, or opens the source
		/// pop-up when none is stored. Called again while already on "SRC", it only sets
		/// ShowSourceList. InitRCView then stores "SRC" as the last screen, so the next call takes
		/// the second branch.
		/// </summary>
		public void SwitchToSources()
		{
			TA_WriteLogFile("MainActivity :\t\t","SwitchToSources");
			MainEngine me =MainEngine.Instance;
			DisablePopUpMessage();

			if(LastScreenString != "SRC" && me.ucSCL != null)
			{
				ShowSourceList = false;
				if(LastExternSource != null && LastExternSource != "")
				{
					me.ucSCL.InitExtSourceSelector(LastExternSource);
					TA_Net_API.net_api.SelectSource(LastExternSource);
				}
				else if(LastExternSource != null && LastExternSource == "" && me.ucSCL != null)
				{
					me.ucSCL.OpenPopUp();
					ShowSourceList = false;
				}
			}
			else
			{
				ShowSourceList = true;
			}

			InitRCView("SRC");
			me.ucSCL.btndab.Visibility = ViewStates.Invisible;
			me.ucSCL.btnfm.Visibility = ViewStates.Invisible;
		}

		/// <summary>
		/// Stores the screen, creates the SCL view if needed, sets the RC focus and sets the cover
		/// by source, then shows the SCL view with its header. The previous SelectedDevice is kept
		/// so a worker can wait for the device to report the new source.
		/// </summary>
		public void InitRCView(string source)
		{
			TA_WriteLogFile("MainActivity :\t\t","InitRCView");
			MainEngine me =MainEngine.Instance;
			LastScreenString = source;
			int OldSource = TA_Net_API.net_api.SelectedDevice;

			if(me.ucSCL == null)
			{
				me.ucSCL = new ucSCL(me.context);
				me.ucSCL.InitThis();
			}

			// Tabs are initialized again only when SetTabs holds -200.
			if(TA_Net_API.net_api.SetTabs == -200)
			{
				me.ucSCL.InitTabs();
			}

			me.ucSidebarPlayer.EnableSCLView();
			me.currentSource = MainEngine.FOCUS_RC;
			// Screen 1 stays only for "SCL"; every other source below sets 3.
			currentScreen = 1;
			me.ucHeader.RemoveHeader();

			if(source == "SCL")
			{
				if(me.currentFocus == MainEngine.FOCUS_IR)	// iRadio
				{
					if(me.currentRadioItem != null)
					{
						if(me.currentRadioItem.vti.Logo != "")
						{
							me.ucSidebarPlayer.UpdateCoverArt(me.currentRadioItem.vti.Logo);
						}
						else
						{
							me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.radio);
						}

						if(TA_Net_API.net_api.SelectedDevice != 0)
						{
							me.ucSidebarPlayer.UpdateInformation(TA_Net_API.net_api.Sources[TA_Net_API.net_api.SelectedDevice.ToString()],TA_Net_API.net_api.master);
						}
					}
					else
					{
						me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.radio);
					}
				}
				else if(me.currentFocus == MainEngine.FOCUS_PL) // playlist
				{
					if(me.playlist.currentMediaItem != null)
					{
						if(me.playlist.currentMediaItem.AlbumArtURL != "")
						{
							me.ucSidebarPlayer.UpdateCoverArt(me.coverUrl);
						}
						else
						{
							me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.empty);
						}
					}
					else
					{
						if(!me.isPlay && !me.isPause)
						{
							me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.empty);
						}
					}
				}
				else if(me.currentFocus == MainEngine.FOCUS_SL) // server
				{
					if(me.currentMediaItem != null)
					{
						if(me.currentMediaItem.AlbumArtURL != "")
						{
							me.ucSidebarPlayer.UpdateCoverArt(me.coverUrl);
						}
						else
						{
							me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.empty);
						}
					}
					else
					{
						me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.empty);
					}
				}

				me.ucSCL.InitExtSourceSelector("SCL");
			}
			else if(source == "DISC")
			{
				currentScreen = 3;
				me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.cd);
				me.ucSCL.InitExtSourceSelector("DISC");
			}
			else if(source == "TUNER")
			{
				currentScreen = 3;
				me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.radio);
				me.ucSCL.InitExtSourceSelector("TUNER");
			}
			else if (source == "DAB RADIO")
			{
				currentScreen = 3;
				me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.dabLogo);
				me.ucSCL.InitExtSourceSelector("TUNER");
			}
			else
			{
				// Any other source name, "SRC" included, gets this logo and no selector call here.
				currentScreen = 3;
				me.ucSidebarPlayer.DefaultCoverArt(Resource.Drawable.tnplogo);
			}

			ThreadPool.QueueUserWorkItem (o =>
				{
						// Waits up to 100 × 5 ms = 500 ms for SelectedDevice to change: a change
						// after 120 ms ends the loop after about 24 turns, while no change runs
						// all 100. The DAB/FM check runs in either case.
						for (int i = 100; OldSource == TA_Net_API.net_api.SelectedDevice && i > 0; i--)
						{
							Thread.Sleep (5);
						}
						CheckFMDABButtonState(false);
				});

			me.activity.RunOnUiThread( () =>
				{
					this.mainContent.RemoveAllViews();
					this.mainContent.AddView (me.ucSCL);
				});

			me.ucSCL.AddHeader();
		}

		/// <summary>
		/// Case-insensitive match on the names shown in the navigation bar; "USB MEDIA" counts only
		/// for the streaming-board model.
		/// </summary>
		public bool isNavBarSource(String source)
		{
			MainEngine me =MainEngine.Instance;

			if(me.activeRenderer != null && me.activeRenderer.Model == "BRATAZA Streaming Board")
			{
				if(	source.ToUpper() == "RADIO"					||
					source.ToUpper() == "FM RADIO"				||
					source.ToUpper() == "TUNER"					||
					source.ToUpper() == "DAB RADIO"				||

					source.ToUpper() == "DISC"					||

					source.ToUpper() == "INTERNET RADIO"		||
					source.ToUpper() == "INTERNET"				||

					source.ToUpper() == "USB MEDIA"				||
					source.ToUpper() == "UPNP/DLNA"				||
					source.ToUpper() == "SCL"
					)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else if(source.ToUpper() == "RADIO"					||
				source.ToUpper() == "FM RADIO"				||
				source.ToUpper() == "TUNER"					||
				source.ToUpper() == "DAB RADIO"				||

				source.ToUpper() == "DISC"					||

				source.ToUpper() == "INTERNET RADIO"		||
				source.ToUpper() == "INTERNET"				||

				source.ToUpper() == "UPNP/DLNA"				||
				source.ToUpper() == "SCL"
				)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// False for null, empty, and the four service names listed, compared case-insensitively;
		/// true for anything else.
		/// </summary>
		public bool isValidSource(String source)
		{
			if(source != null && source != "" && source.ToUpper() != "TIDAL" && source.ToUpper() != "QOBUZ" && source.ToUpper() != "DEEZER" && source.ToUpper() != "PODCASTS")
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		// new screen funktions
		public void UpdateCoverPlayView()
		{
			MainEngine me =MainEngine.Instance;
			mainContent.RemoveAllViews();
			mainContent.AddView(me.ucPlayScreen);
		}

		/// <summary>
		/// Acts only for the sources "SCL", "UPNP/DLNA", "INTERNET RADIO" and "INTERNET"; for
		/// others only the renderer flag is reset. Entering hides the sidebar cover, shows the play
		/// screen with its buttons, information and cover. Leaving restores the sidebar and, when
		/// called from the button or "PlayListStopp", goes back to screen 0, 1 or 2; screen 3 stays
		/// as it is.
		/// </summary>
		public void SwitchToPlayScreen(string ComeFrom)
		{
			TA_WriteLogFile("MainActivity :\t\t","SwitchToPlayScreen\t" + ComeFrom);
			MainEngine me =MainEngine.Instance;

			ResetRendererButton();
			if(me != null && me.selectedSource != null && me.selectedSource.DeviceName != null)
			{
				if(!isPlayScreenMode)
				{
					if(me.selectedSource.DeviceName.ToUpper() == "SCL" || me.selectedSource.DeviceName.ToUpper() == "UPNP/DLNA" || me.selectedSource.DeviceName.ToUpper() == "INTERNET RADIO" || me.selectedSource.DeviceName.ToUpper() == "INTERNET")
					{
						me.activity.RunOnUiThread( () =>
							{	
								btnPlayScreen.SetImageResource(Resource.Drawable.menu);
							});
						isPlayScreenMode = true;

						me.ucSidebarPlayer.EnableSCLView();
						me.activity.RunOnUiThread( () =>
							{	
								me.ucSidebarPlayer.imgCoverArt.Visibility = ViewStates.Invisible;
								me.ucSidebarPlayer.ClearInformations();
							});
						me.ucHeader.RemoveHeader();
						me.activity.RunOnUiThread( () =>
							{	
								mainContent.RemoveAllViews();
							});

						if(me.ucPlayScreen == null)
						{
							me.ucPlayScreen = new ucPlayScreen(me.context);
						}

						if(me.ucPlayScreen != null)
						{
							me.ucPlayScreen.SetButtons(me.selectedSource);
							me.ucPlayScreen.UpdateInformation(me.selectedSource);
						}
						
						me.activity.RunOnUiThread( () =>
							{	
								mainContent.AddView(me.ucPlayScreen);
							});

						// An empty coverUrl leaves both covers as they are.
						if(me.coverUrl != "")
						{
							me.ucSidebarPlayer.UpdateCoverArt(me.coverUrl);
							me.ucPlayScreen.UpdateCoverArt(me.coverUrl);
						}

						if(currentScreen != 3 && currentScreen == 1 && !isPlayScreenMode && TA_Net_API.net_api != null && TA_Net_API.net_api.menu != null)
						{
							ShowPopUpMessage(TA_Net_API.net_api.menu);
						}
					}
				}
				else
				{
					if(me.selectedSource.DeviceName.ToUpper() == "SCL" || me.selectedSource.DeviceName.ToUpper() == "UPNP/DLNA" || me.selectedSource.DeviceName.ToUpper() == "INTERNET RADIO" || me.selectedSource.DeviceName.ToUpper() == "INTERNET")
					{
						me.activity.RunOnUiThread( () =>
							{
								me.ucSidebarPlayer.imgCoverArt.Visibility = ViewStates.Visible;
								me.ucSidebarPlayer.UpdateInformation(me.selectedSource, TA_Net_API.net_api.master);
								btnPlayScreen.SetImageResource(Resource.Drawable.player);
							});
						isPlayScreenMode = false;
						if(ComeFrom == "ButtonPlayScreenClicked" || ComeFrom =="PlayListStopp")
						{
							if(currentScreen == 0)
							{
								SwitchToUpnp();
							}

							if(currentScreen == 1)
							{
								SwitchToSCL();
							}

							if(currentScreen == 2)
							{
								SwitchToInternetRadio();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// A long Back press sets IsLongClick and shows the exit dialog, so OnKeyUp skips its own
		/// handling for the key release that follows.
		/// </summary>
		public override bool OnKeyLongPress(Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				IsLongClick = true;
				Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
				builder.SetTitle(GetString(Resource.String.Exit));
				builder.SetPositiveButton(GetString(Resource.String.Yes), OkClicked);
				builder.SetNegativeButton(GetString(Resource.String.No), CancelClicked);
				builder.Create();
				builder.Show();

				return true;
			}
			return base.OnKeyDown(keyCode, e);
		}

		/// <summary>
		/// After a long press the release is only logged. Otherwise the list in focus may consume
		/// the key; Back then shows the exit dialog and Menu toggles the settings, and other keys
		/// go to the base class.
		/// </summary>
		public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
		{
			MainEngine me = MainEngine.Instance;
			if(IsLongClick)
			{
				TA_WriteLogFile("MainActivity :\t\t","OnKeyUpLongClick");
				IsLongClick = false;
			}
			else
			{
				TA_WriteLogFile("MainActivity :\t\t","OnKeyUp");
				// The source list in focus gets the key first.
				if(me.currentSource == MainEngine.FOCUS_IR && me.ucInternetRadio.KeyDown(keyCode)
					|| me.currentSource == MainEngine.FOCUS_SL && me.ucServerList.KeyDown(keyCode)
					|| me.currentSource == MainEngine.FOCUS_RC && me.ucSCL.KeyDown(keyCode))
				{
					return true;
				}

				if(keyCode == Keycode.Back)
				{
					Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
					builder.SetTitle(GetString(Resource.String.Exit));
					builder.SetPositiveButton(GetString(Resource.String.Yes), OkClicked);
					builder.SetNegativeButton(GetString(Resource.String.No), CancelClicked);
					builder.Create();
					builder.Show();
					return true;
				}

				if(keyCode == Keycode.Menu)
				{
					return OpenSettingsMenu();
				}
			}

			return base.OnKeyUp ( keyCode, e );
		}


		/// <summary>
		/// "No" in the exit dialog only logs.
		/// </summary>
		private void CancelClicked(object sender, DialogClickEventArgs dialogClickEventArgs)
		{
			TA_WriteLogFile("MainActivity :\t\t","CancelClicked");
		}

		/// <summary>
		/// "Yes" stops the service, logging any failure, and ends the process, which clears all
		/// static state.
		/// </summary>
		private void OkClicked(object sender, DialogClickEventArgs dialogClickEventArgs)
		{
			TA_WriteLogFile("MainActivity :\t\t","OkClicked");
			try
			{
				TA_Net_API.net_api.StopSelf();
			}
			catch(Exception e)
			{
				TA_WriteLogFile("MainActivity :\t\t","OkClicked : "+e.ToString());
			}

			Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
		}

		/// <summary>
		/// Set by a long Back press and cleared by the next OnKeyUp.
		/// </summary>
		private bool IsLongClick = false;

		/// <summary>
		/// Hides the soft keyboard for the window that holds the given view.
		/// </summary>
		public void HideKeyboard (TextView tv)
		{
			TA_WriteLogFile("MainActivity :\t\t","HideKeyboard");
			var imm = (InputMethodManager)GetSystemService (Context.InputMethodService);
			imm.HideSoftInputFromWindow (tv.WindowToken, 0);
		}

		public void ShowKeyboard(TextView tv)
		{
			TA_WriteLogFile("MainActivity :\t\t","HideKeyboard");
			var imm = (InputMethodManager)GetSystemService (Context.InputMethodService);
			// ShowSoftInput asks politely; the forced toggle follows so the keyboard also appears
			// when the implicit request is refused.
			imm.ShowSoftInput(tv, ShowFlags.Implicit);
			imm.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
		}

		/// <summary>
		/// File name only; OnActivityResult joins it with the app folder before deleting.
		/// </summary>
		private string lastSentFileName = "";
		private string action = "";

		public string currentView = "Server";

		public static string CurrentCoverArt = " ";
	}
}
