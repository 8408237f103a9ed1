using System;
using System.IO;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace Shared_CS_D4.Utils
{
    /// <summary>
    /// Finds SteamVR's folder, its vrpathreg tool and its settings file.
    /// </summary>
    public static class SteamVrExecUtils
    {
        /// <summary>
        /// SteamVR's folder under Steam's folder from the registry, or "" where there is none.
        /// </summary>
        public static string GetVRFolder()
        {
            string steamPath = Registry.GetValue("HKEY_CURRENT_USER\\Software\\Valve\\Steam", "SteamPath", null) as string;
            if (string.IsNullOrEmpty(steamPath))
            {
                return "";
            }
            string vrFolder = Path.Combine(steamPath, "steamapps", "common", "SteamVR");
            return Directory.Exists(vrFolder) ? vrFolder : "";
        }

        public static string GetVRPathRegPath(string steamVrFolder)
        {
            return Path.Combine(steamVrFolder, "bin", "win64", "vrpathreg.exe");
        }

        /// <summary>
        /// steamvr.vrsettings in the first "config" folder of openvrpaths.vrpath. Throws when that
        /// file is missing or unreadable.
        /// </summary>
        public static string GetSteamConfigFile()
        {
            string vrpaths = Path.Combine(Environment.GetEnvironmentVariable("LOCALAPPDATA"), "openvr", "openvrpaths.vrpath");
            JObject json = JObject.Parse(File.ReadAllText(vrpaths));
            return Path.Combine((string)json["config"][0], "steamvr.vrsettings");
        }
    }
}
