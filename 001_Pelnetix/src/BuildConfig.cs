using System;

namespace Pelnetix
{
    /// <summary>
    /// Where the app's web API is. The settings PELNETIX_API_BASE_URL (ending in '/') and
    /// PELNETIX_API_VERSION point a run at a server; without them it is the server on this machine.
    /// </summary>
    public static class BuildConfig
    {
        public static string APIBaseURL => Environment.GetEnvironmentVariable("PELNETIX_API_BASE_URL") ?? "http://127.0.0.1:5080/";

        public static string APIVersion => Environment.GetEnvironmentVariable("PELNETIX_API_VERSION") ?? "v1";
    }
}
