/*
 * A single touchable row of the source list. ucSCL creates one row per source and calls
 * InitElement, which stores the source, sets the title and looks up the check-mark view; a row
 * must not be touched before that. Releasing a touch switches MainEngine to the row's source,
 * clears every row's mark through ucSCL and marks this row.
 */
#region Using Directives
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Views;
using TELLAVEL;
using Linn;

#endregion
namespace GarneTia
{
    public class ucSourceListItem : LinearLayout
    {
        #region Members
        public string name;

        public ta_source source;

        public ImageView selectedImage;

        private TextView lbTitle;
        #endregion
        #region Construction
        public ucSourceListItem(Context context) : base(context)
        {
            LayoutInflater inflater = (LayoutInflater)MainEngine.Instance.context.GetSystemService(Context.LayoutInflaterService);
            this.AddView(inflater.Inflate(Resource.Layout.ucsourcelistitem, null));

            this.Touch += SourceTouched;

            this.lbTitle = this.FindViewById<TextView>(Resource.Id.lbSource);
        }
        #endregion
        #region NonUser Actions

        /// <summary>
        /// Only Up acts. Down, Move and Cancel are ignored, so any Up event that reaches the row
        /// selects it, whether or not the finger moved.
        /// </summary>
        void SourceTouched(object sender, View.TouchEventArgs e)
        {
            this.WriteInLogFile("ucSoLiIt :\t\t", "SourceTouched");

            switch (e.Event.Action)
            {
                case MotionEventActions.Up:
                    {
                        this.WriteInLogFile("ucSoLiIt :\t\t", "SourceTouched");

                        MainEngine me = MainEngine.Instance;
                        me.SwitchSource(this.source);
                        // This hides the marks of all rows, this one included, so the line below
                        // must follow it.
                        me.ucSCL.ClearSelection();
                        this.selectedImage.Visibility = ViewStates.Visible;
                        break;
                    }
                case MotionEventActions.Down:
                    break;
                case MotionEventActions.Move:
                    break;
                case MotionEventActions.Cancel:
                    break;
            }
        }

        /// <summary>
        /// A null or empty DeviceName leaves the title as the layout defines it. Example: ".CD" is
        /// shown as "CD", while "Radio" is shown unchanged.
        /// </summary>
        public void InitElement(ta_source _source)
        {
            this.WriteInLogFile("ucSoLiIt :\t\t", "InitElement :\t\t" + _source.DeviceName);

            this.source = _source;
            MainEngine me = MainEngine.Instance;

            if(_source.DeviceName != null)
            {
                if(_source.DeviceName != "")
                {
                    string deviceName = _source.DeviceName;
                    if(deviceName.Substring(0,1) == ".")
                    {
                            this.lbTitle.Text = deviceName.Substring(1);
                    }
                    else
                    {
                            this.lbTitle.Text = this.source.DeviceName;
                    }

                }
            }

            ImageView selectSource = this.FindViewById<ImageView>(Resource.Id.selectImage);
                selectSource.SetImageResource(Resource.Drawable.selectsource2);

            this.selectedImage = this.FindViewById<ImageView>(Resource.Id.selected);
                this.selectedImage.SetImageResource(Resource.Drawable.check2);
        }
        #endregion

        private void WriteInLogFile(string routine, string message)
        {
            if (MainActivity.SettingsLogFile == true)
            {
                UserLog.WriteLine(routine + message);
            }
        }
    }
}
