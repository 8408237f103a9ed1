/*
 * Points LOCALAPPDATA at an empty temp folder to check that GetSteamConfigFile throws while
 * openvrpaths.vrpath is missing, then uses the first "config" entry once the file exists.
 */
using System;
using System.IO;
using Shared_CS_D4.Utils;
using Xunit;

namespace PostInstaller.Tests
{
    public class SteamVrExecUtilsTests
    {
        [Fact]
        public void GetSteamConfigFileReadsFirstConfigFolderOfVrpaths()
        {
            string localAppData = Path.Combine(Path.GetTempPath(), "vrpaths_test_" + Guid.NewGuid());
            string oldLocalAppData = Environment.GetEnvironmentVariable("LOCALAPPDATA");
            Environment.SetEnvironmentVariable("LOCALAPPDATA", localAppData);
            try
            {
                // No openvr folder exists yet, so reading the file throws
                // DirectoryNotFoundException, which is an IOException.
                Assert.ThrowsAny<IOException>(() => SteamVrExecUtils.GetSteamConfigFile());

                Directory.CreateDirectory(Path.Combine(localAppData, "openvr"));
                File.WriteAllText(Path.Combine(localAppData, "openvr", "openvrpaths.vrpath"),
                    "{ \"config\": [ \"/steam/config\", \"/other/config\" ], \"runtime\": [ \"/steam/SteamVR\" ] }");

                Assert.Equal(Path.Combine("/steam/config", "steamvr.vrsettings"), SteamVrExecUtils.GetSteamConfigFile());
            }
            finally
            {
                // The variable belongs to the whole process, so it is put back for later code in
                // the same process.
                Environment.SetEnvironmentVariable("LOCALAPPDATA", oldLocalAppData);
                Directory.Delete(localAppData, true);
            }
        }
    }
}
