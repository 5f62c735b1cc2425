// Stand-in (replacement of the UPnP toolkit): base of the app's Application class, known to the toolkit as the single Instance.
using System;
using Android.App;
using Android.Runtime;

namespace Linn
{
	public class ApplicationDroid : Application
	{
		private Activity iActivity;

		public static ApplicationDroid Instance { get; private set; }

		public ApplicationDroid(IntPtr aHandle, JniHandleOwnership aTransfer) : base(aHandle, aTransfer)
		{
			Instance = this;
		}

		/// <summary>
		/// Remembers the activity in the foreground.
		/// </summary>
		public void ActivityStarted(Activity aActivity)
		{
			iActivity = aActivity;
		}
	}
}
