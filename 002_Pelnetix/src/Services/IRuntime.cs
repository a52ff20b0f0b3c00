/*
 * Reports the current platform, gives a cache directory path and opens bundled asset streams.
 */
using System.IO;

namespace Pelnetix.Services
{
    public interface IRuntime
    {
        bool iOS { get; }
        bool Android { get; }
        string CacheDirectoryPath { get; }
        Stream LoadBundledAsset(string assetPath);
    }
}
