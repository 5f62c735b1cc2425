// Stand-in for the Android host API: the Java.* types the app uses, handing on to the BCL.
using System;
using System.IO;
using System.IO.Compression;

namespace Java.Lang
{
	public partial class Object : IDisposable
	{
		public virtual void Dispose() { }
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
		public string AbsolutePath { get; }
		public bool Delete()
		{
			// A non-empty directory makes Directory.Delete throw IOException here, whereas Java's
			// File.delete returns false.
			if (Directory.Exists(AbsolutePath)) Directory.Delete(AbsolutePath);
			else if (System.IO.File.Exists(AbsolutePath)) System.IO.File.Delete(AbsolutePath);
			else return false;
			return true;
		}
		public override string ToString() => AbsolutePath;
	}
}

namespace Java.Util.Zip
{
	public class ZipEntry : Java.Lang.Object
	{
		public ZipEntry(string name) { Name = name; }
		public string Name { get; }
	}

	public class ZipOutputStream : Java.Lang.Object
	{
		readonly ZipArchive zip;
		Stream entry;
		public ZipOutputStream(Stream s) { zip = new ZipArchive(s, ZipArchiveMode.Create); }
		public void PutNextEntry(ZipEntry e) { CloseEntry(); entry = zip.CreateEntry(e.Name).Open(); }
		public void Write(byte[] buffer) => entry.Write(buffer, 0, buffer.Length);
		public void CloseEntry() { entry?.Dispose(); entry = null; }
		public void Close() { CloseEntry(); zip.Dispose(); }
		public override void Dispose() => Close();
	}
}
