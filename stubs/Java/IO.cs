// Stand-in for Java.IO.File (Mono.Android): a path on the host's disk.
namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }

        public string AbsolutePath { get; }

        /// <summary>
        /// Absolute here; Java's getPath returns the path as given.
        /// </summary>
        public string Path => AbsolutePath;

        public string Name => System.IO.Path.GetFileName(AbsolutePath);

        public bool Exists() => System.IO.File.Exists(AbsolutePath) || Directory.Exists(AbsolutePath);

        public override string ToString() => AbsolutePath;
    }
}
