// Stand-in (replacement of the UPnP toolkit): base of the app's Application class, known to the toolkit as the single Instance.
using System;
using Android.App;
using Android.Runtime;

namespace Linn
{
	public class ApplicationDroid : Application
	{
		public static ApplicationDroid Instance { get; private set; }

		public ApplicationDroid(IntPtr aHandle, JniHandleOwnership aTransfer) : base(aHandle, aTransfer)
		{
			Instance = this;
		}

		/// <summary>
		/// Told of the activity in the foreground; nothing here uses it.
		/// </summary>
		public void ActivityStarted(Activity aActivity)
		{
		}
	}
}
