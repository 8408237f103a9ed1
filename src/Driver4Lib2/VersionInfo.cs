namespace Driver4Lib2
{
    public static class VersionInfo
    {
        public static class DriverVersionInfo
        {
            /// <summary>
            /// The driver's folder beside the installer, registered with SteamVR through vrpathreg.
            /// </summary>
            public const string WalkinDriverDirectory = "walkin_driver";

            /// <summary>
            /// The installer's log file name, opened by D4Log.Init.
            /// </summary>
            public const string logFileInstaller = "installer.log";
        }
    }
}
