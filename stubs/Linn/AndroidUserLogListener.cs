// Stand-in (replacement of the UPnP toolkit): writes the user log of this run to "BRATAZA Control/UserLog.txt" in external storage.
using System.IO;

namespace OssToolkitDroid
{
	public class AndroidUserLogListener : Linn.IUserLogListener
	{
		private readonly string iPath;

		/// <summary>
		/// Each run starts a new file; MainActivity has copied the previous one to LastUserLog.txt before.
		/// </summary>
		public AndroidUserLogListener()
		{
			string folder = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "BRATAZA Control");
			Directory.CreateDirectory(folder);
			iPath = Path.Combine(folder, "UserLog.txt");
			File.WriteAllText(iPath, "");
		}

		public void WriteLine(string aMessage)
		{
			File.AppendAllText(iPath, aMessage + System.Environment.NewLine);
		}
	}
}
