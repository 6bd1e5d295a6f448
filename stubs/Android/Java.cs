// Stand-in for the Java bindings of Mono.Android (Java.Lang, Java.IO, Java.Util), over System.IO.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Java.Lang
{
    /// <summary>
    /// Base of every Java-side object; there is no Java peer to release.
    /// </summary>
    public class Object : IDisposable
    {
        /// <summary>
        /// Releases the (absent) Java peer.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A Java exception.
    /// </summary>
    public class Exception : System.Exception
    {
        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public Exception(string message) : base(message)
        {
        }
    }
}

namespace Java.IO
{
    /// <summary>
    /// A failed file operation.
    /// </summary>
    public class IOException : Java.Lang.Exception
    {
        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        public IOException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A file or folder path, answered from the local file system.
    /// </summary>
    public class File : Java.Lang.Object
    {
        /// <summary>
        /// Names the file or folder at the given path.
        /// </summary>
        public File(string pathname)
        {
            Path = pathname;
        }

        /// <summary>
        /// The path as given.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// The full path.
        /// </summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        /// <summary>
        /// This file with its full path.
        /// </summary>
        public File AbsoluteFile => new File(AbsolutePath);

        /// <summary>
        /// Whether a file or folder is there.
        /// </summary>
        public bool Exists()
        {
            return System.IO.File.Exists(Path) || Directory.Exists(Path);
        }

        /// <summary>
        /// Creates the folder and its parents; false when it existed already.
        /// </summary>
        public bool Mkdirs()
        {
            if (Exists())
            {
                return false;
            }

            Directory.CreateDirectory(Path);
            return true;
        }

        /// <summary>
        /// Deletes the file or the empty folder; false when nothing was deleted.
        /// </summary>
        public bool Delete()
        {
            try
            {
                if (Directory.Exists(Path))
                {
                    Directory.Delete(Path);
                    return true;
                }

                if (System.IO.File.Exists(Path))
                {
                    System.IO.File.Delete(Path);
                    return true;
                }
            }
            catch (System.IO.IOException)
            {
            }

            return false;
        }

        /// <summary>
        /// Creates the empty file; false when it existed already.
        /// </summary>
        public bool CreateNewFile()
        {
            if (Exists())
            {
                return false;
            }

            try
            {
                System.IO.File.Create(Path).Dispose();
                return true;
            }
            catch (System.IO.IOException e)
            {
                throw new IOException(e.Message);
            }
        }

        /// <summary>
        /// Last write time in milliseconds since the Unix epoch, 0 when nothing is there.
        /// </summary>
        public long LastModified()
        {
            return Exists() ? new DateTimeOffset(System.IO.File.GetLastWriteTimeUtc(Path)).ToUnixTimeMilliseconds() : 0;
        }

        /// <summary>
        /// The files and folders in this folder, null when this is no folder.
        /// </summary>
        public File[] ListFiles()
        {
            return Directory.Exists(Path) ? Directory.GetFileSystemEntries(Path).Select(entry => new File(entry)).ToArray() : null;
        }

        /// <summary>
        /// The path as given.
        /// </summary>
        public override string ToString()
        {
            return Path;
        }
    }

    /// <summary>
    /// A character stream writer.
    /// </summary>
    public abstract class Writer : Java.Lang.Object
    {
        internal TextWriter Target;

        /// <summary>
        /// Writes the text.
        /// </summary>
        public Writer Append(string text)
        {
            Target.Write(text);
            return this;
        }

        /// <summary>
        /// Flushes and closes the stream.
        /// </summary>
        public void Close()
        {
            Target.Dispose();
        }
    }

    /// <summary>
    /// Writes text to a file.
    /// </summary>
    public class FileWriter : Writer
    {
        /// <summary>
        /// Opens the file for writing, at its end when append is true.
        /// </summary>
        public FileWriter(File file, bool append)
        {
            try
            {
                Target = new StreamWriter(file.Path, append);
            }
            catch (System.IO.IOException e)
            {
                throw new IOException(e.Message);
            }
        }
    }

    /// <summary>
    /// Buffers the writes to another writer.
    /// </summary>
    public class BufferedWriter : Writer
    {
        /// <summary>
        /// Writes through the given writer.
        /// </summary>
        public BufferedWriter(Writer writer)
        {
            Target = writer.Target;
        }

        /// <summary>
        /// Writes a line separator.
        /// </summary>
        public void NewLine()
        {
            Target.WriteLine();
        }
    }
}

namespace Java.Util
{
    /// <summary>
    /// A language and region, as Java writes it ("de_DE").
    /// </summary>
    public class Locale : Java.Lang.Object
    {
        private readonly string _name;

        private Locale(string name)
        {
            _name = name;
        }

        /// <summary>
        /// The locale of this machine: the current culture.
        /// </summary>
        public static Locale Default => new Locale(CultureInfo.CurrentCulture.Name.Replace('-', '_'));

        /// <summary>
        /// The locale as Java writes it, e.g. "de_DE".
        /// </summary>
        public override string ToString()
        {
            return _name;
        }

        /// <summary>
        /// The language part, e.g. "de".
        /// </summary>
        public string Language => _name.Split('_')[0];
    }
}
