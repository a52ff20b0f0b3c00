// Stand-in for Android.Content.Res (Mono.Android): AssetManager on the app's Assets folder, Resources with fixed display metrics and named drawables, ColorStateList.
using System.Reflection;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content.Res
{
    public sealed class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Shared = new AssetManager();

        private AssetManager() { }

        private static string PathOf(string fileName) => Path.Combine(HostPaths.AssetsFolder, fileName.Replace('\\', '/'));

        /// <summary>Opens a file of the app's Assets folder; a missing one throws FileNotFoundException, as Android's does.</summary>
        public Stream Open(string fileName) => File.OpenRead(PathOf(fileName));

        public AssetFileDescriptor OpenFd(string fileName) => new AssetFileDescriptor(PathOf(fileName));

        public string[] List(string path)
        {
            var dir = PathOf(path);
            return Directory.Exists(dir) ? Directory.GetFileSystemEntries(dir).Select(Path.GetFileName).OrderBy(n => n).ToArray() : Array.Empty<string>();
        }
    }

    public sealed class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(string path)
        {
            if (!File.Exists(path)) throw new FileNotFoundException(path);
            FilePath = path;
            Length = new FileInfo(path).Length;
        }

        /// <summary>The host path of the asset (the stand-in's MediaPlayer reads it).</summary>
        public string FilePath { get; }

        public long Length { get; }

        public void Close() { }

        protected override void Dispose(bool disposing) { }
    }

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Shared = new Resources();

        protected Resources() { }

        public DisplayMetrics DisplayMetrics => DisplayMetrics.Default;

        /// <summary>A drawable resource: a plain drawable that keeps its resource name (from the app's Resource.Drawable ids).</summary>
        public Drawable GetDrawable(int id, Theme theme) => new BitmapDrawable(ResourceNames.Name("Drawable", id) ?? ResourceNames.Name("Mipmap", id) ?? $"drawable#{id:x}");

        public Drawable GetDrawable(int id) => GetDrawable(id, null);

        public string GetString(int id) => ResourceNames.Name("String", id) ?? string.Empty;

        public sealed class Theme : Java.Lang.Object { }
    }

    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int[][] states, int[] colors)
        {
            States = states;
            Colors = colors;
        }

        public int[][] States { get; }

        public int[] Colors { get; }

        public int DefaultColor => Colors.Length > 0 ? Colors[Colors.Length - 1] : 0;

        public static ColorStateList ValueOf(Color color) => new ColorStateList(new[] { Array.Empty<int>() }, new[] { color.ToArgb() });
    }

    /// <summary>
    /// Resource ids to names and back, read by reflection from the app's generated resource class (its nested Id, Layout, Drawable...
    /// classes of constants), found by name among the loaded assemblies; the stand-in references nothing of the app.
    /// </summary>
    internal static class ResourceNames
    {
        private static readonly string[] ClassNames = { "_Microsoft.Android.Resource.Designer.ResourceConstant", "Pelnetix.Resource" };
        private static readonly Dictionary<string, Dictionary<int, string>> byKind = new Dictionary<string, Dictionary<int, string>>();

        private static Dictionary<int, string> Table(string kind)
        {
            lock (byKind)
            {
                if (byKind.TryGetValue(kind, out var table) && table.Count > 0) return table;
                table = new Dictionary<int, string>();
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    foreach (var className in ClassNames)
                    {
                        var nested = assembly.GetType(className + "+" + kind, false);
                        if (nested == null) continue;
                        foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                        {
                            if (field.FieldType == typeof(int) && field.GetValue(null) is int value) table.TryAdd(value, field.Name);
                        }
                    }
                }
                byKind[kind] = table;
                return table;
            }
        }

        internal static string Name(string kind, int id) => Table(kind).TryGetValue(id, out var name) ? name : null;

        internal static int Id(string kind, string name)
        {
            kind = kind.Length == 0 ? kind : char.ToUpperInvariant(kind[0]) + kind.Substring(1);
            return Table(kind).FirstOrDefault(p => p.Value == name).Key;
        }
    }
}
