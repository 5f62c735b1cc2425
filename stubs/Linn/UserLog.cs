// Stand-in (replacement of the UPnP toolkit): the process-wide user log; keeps the whole text and hands each line to the listeners.
using System.Collections.Generic;
using System.Text;

namespace Linn
{
	public interface IUserLogListener
	{
		void WriteLine(string aMessage);
	}

	public static class UserLog
	{
		private static readonly object iLock = new object();
		private static readonly StringBuilder iText = new StringBuilder();
		private static readonly List<IUserLogListener> iListeners = new List<IUserLogListener>();

		public static string Text
		{
			get { lock (iLock) { return iText.ToString(); } }
		}

		public static void AddListener(IUserLogListener aListener)
		{
			lock (iLock)
			{
				iListeners.Add(aListener);
			}
		}

		public static void WriteLine(string aMessage)
		{
			lock (iLock)
			{
				iText.AppendLine(aMessage);
				foreach (IUserLogListener listener in iListeners)
				{
					listener.WriteLine(aMessage);
				}
			}
		}
	}
}
