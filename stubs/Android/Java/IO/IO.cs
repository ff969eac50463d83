// Stand-in of Java's java.io (stubs/Android): File over System.IO paths, FileWriter, IOException.
namespace Java.IO
{
	public class IOException : Java.Lang.Exception
	{
		public IOException() { }
		public IOException(string message) : base(message) { }
	}

	public class File : Java.Lang.Object
	{
		public File(string pathname) { Path = pathname.Length > 1 ? pathname.TrimEnd('/') : pathname; }
		public File(string parent, string child) : this(parent == null ? child : parent.TrimEnd('/') + "/" + child) { }
		public File(File parent, string child) : this(parent?.Path, child) { }

		public string Path { get; }
		public string AbsolutePath => System.IO.Path.GetFullPath(Path);
		public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

		public bool Delete()
		{
			try
			{
				if (System.IO.File.Exists(Path)) { System.IO.File.Delete(Path); return true; }
				if (Directory.Exists(Path) && !Directory.EnumerateFileSystemEntries(Path).Any()) { Directory.Delete(Path); return true; }
			}
			catch (System.IO.IOException) { }
			// Only System.IO.IOException is caught, so a denied deletion throws
			// UnauthorizedAccessException. Java's delete returns false instead.
			return false;
		}

		public bool Mkdir()
		{
			var parent = System.IO.Path.GetDirectoryName(AbsolutePath);
			if (Exists() || (parent != null && !Directory.Exists(parent))) { return false; }
			Directory.CreateDirectory(Path);
			return true;
		}

		public bool Mkdirs()
		{
			if (Exists()) { return false; }
			Directory.CreateDirectory(Path);
			return true;
		}

		public bool CreateNewFile()
		{
			if (Exists()) { return false; }
			try { using (new FileStream(Path, FileMode.CreateNew)) { } return true; }
			catch (DirectoryNotFoundException) { throw new IOException("No such file or directory"); }
		}

		public override string ToString() => Path;
	}

	public class Writer : Java.Lang.Object
	{
		readonly TextWriter mWriter;
		protected Writer(TextWriter writer) { mWriter = writer; }
		public Writer Append(string csq) { mWriter.Write(csq); return this; }
		public void Close() => mWriter.Dispose();
		protected override void Dispose(bool disposing) { if (disposing) { mWriter.Dispose(); } base.Dispose(disposing); }
	}

	public class OutputStreamWriter : Writer
	{
		public OutputStreamWriter(Stream @out) : base(new StreamWriter(@out)) { }
	}

	public class FileWriter : OutputStreamWriter
	{
		public FileWriter(File file, bool append) : base(Open(file.Path, append)) { }

		static Stream Open(string path, bool append)
		{
			try { return new FileStream(path, append ? FileMode.Append : FileMode.Create); }
			catch (System.Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException) { throw new IOException(e.Message); }
		}
	}
}
