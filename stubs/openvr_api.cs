// Stand-in for SteamVR's OpenVR C# binding (openvr_api.cs) and its runtime, which these
// machines lack. It holds only the members that MainWindow.RegisterMultipleDrivers calls.
// Init and Shutdown load and release no runtime, and VRSettings() returns null, as SteamVR
// after 2.8.3 does, so the installer writes steamvr.vrsettings through its JSON branch.
namespace Valve.VR
{
    public enum EVRInitError
    {
        None,
    }

    public enum EVRApplicationType
    {
        VRApplication_Utility,
    }

    public enum EVRSettingsError
    {
        None,
    }

    public class CVRSettings
    {
        public void Sync(bool bForce, ref EVRSettingsError peError)
        {
        }

        public void SetBool(string pchSection, string pchSettingsKey, bool bValue, ref EVRSettingsError peError)
        {
        }

        public void SetString(string pchSection, string pchSettingsKey, string pchValue, ref EVRSettingsError peError)
        {
        }
    }

    public class OpenVR
    {
        public class COpenVRContext
        {
            public CVRSettings VRSettings()
            {
                return null;
            }
        }

        public static void Init(ref EVRInitError peError, EVRApplicationType eApplicationType)
        {
        }

        public static void Shutdown()
        {
        }
    }
}
