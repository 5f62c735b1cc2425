using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Net.Wifi;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Text;
using Linn.Topology;

using System.Diagnostics.CodeAnalysis;

#if __ANDROID_9__
#endif

namespace GarneTia
{
	public class ucRendererList : LinearLayout
	{
		public LinearLayout linRenderer ;


		public ucRendererList (Context context) : base (context)
		{
			WriteInLogFile ("ucRendList :\t\t", "ucRendererList") ;

			MainEngine me = MainEngine.Instance;

			var inflater = (LayoutInflater)me.context.GetSystemService (Context.LayoutInflaterService);

			this.AddView(inflater.Inflate(Resource.Layout.uclistrender, null));

			linRenderer = FindViewById<LinearLayout> (Resource.Id.linRenderer) ;

			me.ucRendererList = this ;
		}
    
    
		public void UpdateRenderer ()
		{
			WriteInLogFile ("ucRendList :\t\t", "UpdateRenderer");

			MainEngine me = MainEngine.Instance;

			SortedList<string, Renderer> rds = new SortedList<string, Renderer>(me.GetRenderer ());

			// remove all device from listview
			this.linRenderer.RemoveAllViews () ;

			// add all devices to ListView
			foreach (Renderer rd in rds.Values)
			{
				ucListRender ucLRend = new ucListRender (me.context);

				ucLRend.InitElement (rd.IP, rd);
				linRenderer.AddView(ucLRend);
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
