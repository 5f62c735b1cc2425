using System;
using Android.App;
using Android.Content;
using Android.Net.Wifi;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Text;
using Linn.Topology;

using System.Diagnostics.CodeAnalysis;

#if __ANDROID_9__
#endif

namespace GarneTia
{
	public class EventArgsMediaServer : EventArgs
	{
		public MediaServer MediaServer;

		internal EventArgsMediaServer(MediaServer aMediaServer)
		{
			this.MediaServer = aMediaServer ;
		}
	}


	public class Renderer
	{
		public string IP { get; set; }
		public string Name { get; set; }
		public string Model { get; set; }
		public string Udn { get; set; }
		public string Location { get; set; }

		public Renderer (string ip, string name, string model, string udn, string location)
		{
			IP       = ip;
			Name     = name;
			Model    = model;
			Udn      = udn;
			Location = location;
		}
	}

	public class ucListRender : LinearLayout
	{
		private ImageView imgPlay ;

		private TextView lbTitle ;
		private TextView lbInterpret ;
		private ProgressBar pbProgress ;

		public Renderer renderer ;
		public string ip ;


		public ucListRender(Context context) : base(context) 
		{
			WriteInLogFile ("ucListRend", "") ;

			var inflater = (LayoutInflater)MainEngine.Instance.context.GetSystemService (Context.LayoutInflaterService);
			this.AddView(inflater.Inflate(Resource.Layout.uclistrender, null));

			this.pbProgress     = FindViewById<ProgressBar> (Resource.Id.pbProgress);
			this.lbInterpret    = FindViewById <TextView> (Resource.Id.lbInterpret);
			this.lbTitle        = FindViewById<TextView> (Resource.Id.lbTitle);
			this.imgPlay        = FindViewById<ImageView> (Resource.Id.imgPlay);

			this.Click      += new EventHandler(this.HandleClick);
			this.LongClick  += new EventHandler<LongClickEventArgs> (this.HandleLongClick);
		}

		private void HandleLongClick (object sender, EventArgs e)
		{
		}


		private void HandleClick (object sender, EventArgs e)
		{
			MainEngine me = MainEngine.Instance;

			me.activeRenderer = this.renderer ;

			WriteInLogFile ("ucListRend :\t\t", "HandleClick :\t\t" + this.renderer.IP);
			WriteInLogFile ("ucListRend :\t\t", "HandleClick :\t\t" + this.renderer.Name);

			me.activity.RunOnUiThread (() => {
				pbProgress.Visibility = Android.Views.ViewStates.Visible;
			});

			MainActivity.LastRendererIP       = renderer.IP ;
			MainActivity.LastRendererName     = renderer.Name ;
			MainActivity.LastExternSource     = "" ;
			MainActivity.LastRendererModel    = renderer.Model ;
			MainActivity.LastRendererUdn      = renderer.Udn ;
			MainActivity.LastRendererLocation = renderer.Location ;

			me.mainActivity.saveSettings() ;

			me.InitDeviceConnection(renderer, true) ;
			MainEngine.isConnected = false;

			me.activity.RunOnUiThread (() => {
				me.ucNavigation.ClearButtons () ;
			});
		}


		public void InitElement (string _ip, Renderer _renderer) 
		{
			if (_renderer.Name != null) {
				WriteInLogFile ("ucListRend :\t\t", "InitElement :\t\t" + _ip + "  /  " + _renderer.Name);
			} else if (_ip != null) {
				WriteInLogFile ("ucListRend :\t\t", "InitElement :\t\t" + _ip);
			} else {	
				WriteInLogFile ("ucListRend :\t\t", "InitElement :\t\t");
			}

			MainEngine me = MainEngine.Instance;

			this.ip = _ip ;
			this.renderer = _renderer;

			if (renderer.Name == "ZXY123ASD") {
				lbTitle.Text      = MainActivity.NoNameMes ;
			} else {
				lbTitle.Text      = renderer.Name; 
			}

			lbInterpret.Text  = renderer.IP;

			if (me.activeRenderer != null) {
				if ( (renderer.IP == me.activeRenderer.IP)) {
					IsActiveRenderer (true) ;
				} else {
					IsActiveRenderer (false) ;
				}
			}
		}

		public void IsActiveRenderer (bool isRenderer)
		{
			MainEngine me = MainEngine.Instance;

			if (isRenderer  &&  MainEngine.isConnected) {
				me.activity.RunOnUiThread (() => {
					imgPlay.SetImageResource (Resource.Drawable.ic_menu_play);
					this.imgPlay.Visibility = Android.Views.ViewStates.Visible;
				});
			} else {
				me.activity.RunOnUiThread (() => {
					this.imgPlay.Visibility = Android.Views.ViewStates.Invisible;
				});
			}
		}

		private void WriteInLogFile (string routine, string message)
		{
			if (MainActivity.SettingsLogFile) {
				Linn.UserLog.WriteLine (routine + message) ;
			}
		}
	}
}
