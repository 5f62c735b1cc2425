/*
 * Builds the outer screen that holds two empty containers, one for the playlist pane and one for
 * the server list. InitThis creates both panes on the UI thread and adds their root views to those
 * containers. ucServerDispose drops the container references, so InitThis must run before it.
 */
using System;
using Android.Widget;
using Android.Views;
using Android.OS;
using Android.Content;
using Linn;
using Android.Graphics.Drawables;
using TELLAVEL;
using Android.Graphics;

namespace GarneTia
{
    public class ucServerMain
    {
        public Android.Widget.LinearLayout linPlaylist;
        public Android.Widget.LinearLayout linServer;
        public LinearLayout view;

        public ucServerMain()
        {
            WriteInLogFile("ucSerMa :\t\t\t", "ucServerMain");

            LayoutInflater inflater = (LayoutInflater)MainEngine.Instance.context.GetSystemService(Context.LayoutInflaterService);
            this.view = (LinearLayout)inflater.Inflate(Resource.Layout.activity_main_serverplaylist, null);
            View uc = this.view;

            linPlaylist = uc.FindViewById<Android.Widget.LinearLayout>(Resource.Id.linearLayoutPlaylist);
            linServer = uc.FindViewById<Android.Widget.LinearLayout>(Resource.Id.linearLayoutMain);
        }

        public void ucServerDispose()
        {
            WriteInLogFile("ucSerMa :\t\t\t", "ucServerDispose");

            this.linPlaylist = null;
            this.linServer = null;
        }

        /// <summary>
        /// Both panes are built inside the posted action, so their layouts are inflated on the UI
        /// thread. Creating ucPlaylist also starts its background playlist load.
        /// </summary>
        public void InitThis()
        {
            WriteInLogFile("ucSerMa :\t\t\t", "InitThis");
            Action addPanes = delegate ()
            {
                var ucpl = new ucPlaylist();
                this.linPlaylist.AddView(ucpl.view);
                var ucsv = new ucServerList();
                this.linServer.AddView(ucsv.view);
            };
            MainEngine.Instance.activity.RunOnUiThread(addPanes);

        }
        /// <summary>
        /// Writes only when the log-file setting is on, with the routine prefix before the message.
        /// </summary>
        private void WriteInLogFile(string routine, string message)
        {
            if (MainActivity.SettingsLogFile == true)
                UserLog.WriteLine(routine + message);
        }

    }
}
