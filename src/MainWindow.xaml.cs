using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Driver4Lib2;
using Shared_CS_D4.Utils;
using Valve.VR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Media;

namespace PostInstaller
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private string steamVrFolder = "";

        private List<string> externalDrivers = new List<string>();

        public MainWindow()
        {
            InitializeComponent();
        }

        public static string AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                // CodeBase is a URI. Unescaping turns sequences such as %20 back into the real
                // characters of the folder name.
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        internal bool GetVrpaths()
        {
            bool success = true;
            // The list is read anew each run, so an Install after an Uninstall in the same window
            // does not match entries that the Uninstall removed.
            externalDrivers.Clear();
            string vrpaths = Path.Combine(Environment.GetEnvironmentVariable("LOCALAPPDATA"), "openvr\\openvrpaths.vrpath");
            success = File.Exists(vrpaths);

            if (success)
            {
                D4Log.Error("Found SteamVR JSON config folder: " + vrpaths);

                // we are not checking for versions because the steamv folder is returned by steam and is the only info we need that is not available elsewhere.
                try
                {
                    string content = File.ReadAllText(vrpaths);
                    D4Log.Error("JSON file: " + content);
                    dynamic jsonResponse = JsonConvert.DeserializeObject(content);
                    // Only the first entry of the "config" and "runtime" arrays is used. A missing
                    // key throws and lands in the catch below.
                    string configFolder = jsonResponse["config"].First.Value.ToString();
                    steamVrFolder = jsonResponse["runtime"].First.Value.ToString();

                    dynamic externalDriversSection = jsonResponse["external_drivers"];

                    if(externalDriversSection != null)
                    {
                        int numDrivers = externalDriversSection.Count;

                        if(numDrivers > 0)
                        {
                            // Walks the array token by token with First/Next for exactly Count
                            // items.
                            dynamic nextDriver = externalDriversSection.First;
                            for(int i=0; i<numDrivers; i++)
                            {
                                externalDrivers.Add(nextDriver.Value.ToString());
                                nextDriver = nextDriver.Next;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    D4Log.Error("Error when parsing JSON config folder: " + e.Message);
                    steamVrFolder = "";
                    // Partial results are dropped so a failed parse looks the same as no file.
                    externalDrivers.Clear();
                }
            }
            else
            {
                D4Log.Error("Can't find SteamVR JSON config folder: " + vrpaths);
            }
            return success;
        }

        private bool PathReg(bool register)
        {
            bool success = false;
            try
            {
                // Its return value only reports whether the file exists. Success is judged by
                // steamVrFolder instead, which is left empty when the JSON cannot be parsed.
                GetVrpaths();
                if (!string.IsNullOrEmpty(steamVrFolder))
                {
                    D4Log.Log("Got SteamVR folder from JSON: " + steamVrFolder);
                }
                else
                {
                    D4Log.Error("Could not get SteamVR folder from JSON, trying from registry.");
                    try
                    {
                        steamVrFolder = SteamVrExecUtils.GetVRFolder();
                    }
                    catch(Exception e)
                    {
                        D4Log.Error("Could not get SteamVR folder from registry: " + e.Message);
                    }
                }

                if (string.IsNullOrEmpty(steamVrFolder))
                {
                    labelStatus.Foreground = Brushes.Red;
                    labelStatus.Content = "SteamVR not found on this computer." + Environment.NewLine +
                                          Environment.NewLine +
                           "1. Please start Installer.exe when SteamVR is installed." + Environment.NewLine +
                           "2. Please start SteamVR at least once before installing Driver4VR.";
                    // Leave before any registration so nothing is added or removed without a
                    // runtime folder.
                    return false;
                }

                string vrpathreg = SteamVrExecUtils.GetVRPathRegPath(steamVrFolder);

                D4Log.Log("Found vrpathreg at : " + vrpathreg);

                // This full path under the installer's own folder is what gets registered and
                // compared against the listed drivers.
                string walkinLib = Path.Combine(AssemblyDirectory, VersionInfo.DriverVersionInfo.WalkinDriverDirectory);

                bool alreadyRegistered = false;
                foreach (string extDriver in externalDrivers)
                {
                    // Upper-casing both sides makes the match case-insensitive, as Windows paths
                    // are.
                    bool isWalkinDriver = extDriver.ToUpper().Contains(VersionInfo.DriverVersionInfo.WalkinDriverDirectory.ToUpper());
                    bool isCorrectHashDriver = extDriver.ToUpper().Contains(walkinLib.ToUpper());

                    // Any registered path that names the driver directory but is not this
                    // install's full path is treated as stale and removed, whether installing or
                    // uninstalling.
                    if(isWalkinDriver && !isCorrectHashDriver) // remove stale path (missing hash?) 
                    {
                        RunVrpathreg(false, vrpathreg, extDriver);
                    }
                    // The exact current path is already registered, so adding it again is skipped
                    // below to avoid a duplicate entry.
                    if(isWalkinDriver && isCorrectHashDriver)
                    {
                        alreadyRegistered = true;
                    }
                }

                if(register && !alreadyRegistered)
                {
                    RunVrpathreg(register, vrpathreg, walkinLib);
                } else if(!register)
                {
                    RunVrpathreg(register, vrpathreg, walkinLib);
                }

                labelStatus.Foreground = Brushes.Green;
                labelStatus.Content = register ? "Components have been installed successfully." : "Components have been uninstalled successfully.";
                    
                success = true;
            }
            catch (Exception ex)
            {
                labelStatus.Foreground = Brushes.Red;
                D4Log.Error("Could not register driver: " + ex.Message);
                labelStatus.Content = "Could not register driver:\r\n" +
                                      ex.Message + Environment.NewLine;
                success = false;
            }
            return success;
        }

        /// <summary>
        /// The tool is waited for, so runs do not edit SteamVR's paths file at the same time. Its
        /// exit code is never read, so success only means the process ran.
        /// </summary>
        private static void RunVrpathreg(bool register, string vrpathreg, string walkinLib)
        {
            // The path is quoted so folders with spaces stay one argument.
            string args = (register ? " adddriver " : " removedriver ") + "\"" + walkinLib + "\"";
            D4Log.Log("Register driver (" + register + "): >>" + vrpathreg + "<<, >>" + args + "<<");

            using (Process regp = new Process())
            {
                regp.StartInfo.FileName = vrpathreg;
                regp.StartInfo.Arguments = args;
                regp.StartInfo.CreateNoWindow = false;
                regp.Start();
                regp.WaitForExit();
            }
        }


        public bool RegisterMultipleDrivers()
        {
            bool success = false;

            try
            {

                // Loading the SteamVR Runtime
                var context = new Valve.VR.OpenVR.COpenVRContext();
                var error = EVRInitError.None;
                Valve.VR.OpenVR.Init(ref error, EVRApplicationType.VRApplication_Utility);

                CVRSettings settings = context.VRSettings();
                // When the settings interface is available, values go through the runtime.
                // Otherwise the config file is edited directly below.
                if(settings != null) // for SteamVR < 2.8.3
                {
                    EVRSettingsError settingsError = EVRSettingsError.None;
                    // The first sync loads current values. The final one writes the changes out.
                    settings.Sync(true, ref settingsError);

                    settings.SetBool("steamvr", "activateMultipleDrivers", true, ref settingsError);

                    settings.SetBool("steamvr", "forceFadeOnBadTracking", false, ref settingsError);

                    settings.SetString("trackers", "/devices/d4vr_tracker_1", "TrackerRole_LeftFoot", ref settingsError);
                    settings.SetString("trackers", "/devices/d4vr_tracker_2", "TrackerRole_RightFoot", ref settingsError);
                    settings.SetString("trackers", "/devices/d4vr_tracker_3", "TrackerRole_Waist", ref settingsError);

                    settings.SetBool("power", "pauseCompositorOnStandby", false, ref settingsError);

                    settings.SetString("steam.app.438100", "vive_tracker_left_foot_250820_CurrentURL", "vr-input-workshop://1530240885", ref settingsError);
                    settings.SetString("steam.app.438100", "vive_tracker_right_foot_250820_CurrentURL", "vr-input-workshop://1530249527", ref settingsError);
                    settings.SetString("steam.app.438100", "vive_tracker_waist_250820_CurrentURL", "vr-input-workshop://1530243739", ref settingsError);

                    settings.Sync(true, ref settingsError);
                    success = true;
                }
                else // for SteamVR > 2.8.3 use the JSON directly.
                {
                    string steamConfigFile = SteamVrExecUtils.GetSteamConfigFile();
                    string content = File.ReadAllText(steamConfigFile);
                    dynamic json = JsonConvert.DeserializeObject(content);

                    // driver4vr section
                    if (json == null) json = new JObject();

                    dynamic section = json["driver4vr"];
                    if(section == null)
                    {
                        // A new section gets the "empty0" placeholder, which nothing below
                        // replaces, so it is saved as written here.
                        json.Add("driver4vr", new JObject(new JProperty("empty0", new JObject())));
                        section = json["driver4vr"];
                    }


                    // steamvr section
                    dynamic steamvr = json["steamvr"];
                    if (steamvr == null)
                    {
                        // The placeholder value is replaced by the assignment below, so only real
                        // values are saved. The same holds for the trackers, steam.app and power
                        // sections.
                        json.Add("steamvr", new JObject(new JProperty("activateMultipleDrivers", new JObject())));
                        steamvr = json["steamvr"];
                    }

                    // trackers section
                    dynamic trackers = json["trackers"];
                    if (trackers == null)
                    {
                        json.Add("trackers", new JObject(new JProperty("/devices/d4vr_tracker_1", new JObject())));
                        trackers = json["trackers"];
                    }

                    steamvr["activateMultipleDrivers"] = true;
                    steamvr["forceFadeOnBadTracking"] = false;

                    trackers["/devices/d4vr_tracker_1"] = "TrackerRole_LeftFoot";
                    trackers["/devices/d4vr_tracker_2"] = "TrackerRole_RightFoot";
                    trackers["/devices/d4vr_tracker_3"] = "TrackerRole_Waist";

                    // steam.app section
                    dynamic steamapp = json["steam.app.438100"];
                    if (steamapp == null)
                    {
                        json.Add("steam.app.438100", new JObject(new JProperty("vive_tracker_left_foot_250820_CurrentURL", new JObject())));
                        steamapp = json["steam.app.438100"];
                    }

                    steamapp["vive_tracker_left_foot_250820_CurrentURL"] = "vr-input-workshop://1530240885";
                    steamapp["vive_tracker_right_foot_250820_CurrentURL"] = "vr-input-workshop://1530249527";
                    steamapp["vive_tracker_waist_250820_CurrentURL"] = "vr-input-workshop://1530243739";

                    // power section
                    dynamic power = json["power"];
                    if (power == null)
                    {
                        json.Add("power", new JObject(new JProperty("pauseCompositorOnStandby", new JObject())));
                        power = json["power"];
                    }
                    power["pauseCompositorOnStandby"] = false;

                    // The whole file is rewritten from the parsed object, so sections not touched
                    // here are kept.
                    File.WriteAllText(steamConfigFile, JsonConvert.SerializeObject(json, Formatting.Indented));
                    success = true;
                }
            }
            catch (Exception ex)
            {
                labelStatus.Foreground = Brushes.Red;
                labelStatus.Content = "Error when saving SteamVR configuration:.\r\n" + ex.Message;
            }
            finally
            {
                Valve.VR.OpenVR.Shutdown();
            }

            return success;
        }

        public bool RegisterDriver()
        {
            // Runtime settings are written only after path registration succeeds. A failure there
            // shows in the label but does not change the returned result.
            bool success = PathReg(true);
            if (success)
            {
                RegisterMultipleDrivers();
            }

            D4Log.Log("Registration completed with: " + success);
            return success;
        }

        public bool UnregisterDriver()
        {
            bool success = PathReg(false);
            D4Log.Log("Unregistration completed with: " + success);
            return success;
        }

        private void buttonRegister_Click(object sender, RoutedEventArgs e)
        {
            RegisterDriver();
        }

        private void buttonUnregister_Click(object sender, RoutedEventArgs e)
        {
            UnregisterDriver();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            // Check if we have command line params:
            string[] args = Environment.GetCommandLineArgs();
            // Index 0 holds the executable path, so a flag only counts from index 1 on. If
            // both /installer and /uninstaller are given, install wins.
            bool instmode = Array.IndexOf(args, "/installer") > 0;
            bool uinstmode = Array.IndexOf(args, "/uninstaller") > 0;
            bool quiet = Array.IndexOf(args, "/quiet") > 0;

            D4Log.Init(VersionInfo.DriverVersionInfo.logFileInstaller);
            D4Log.Log($"Starting installer: {instmode}, {uinstmode}, {quiet}");
            if (instmode || uinstmode)
            {
                // Hide buttons
                buttonRegister.Visibility = Visibility.Hidden;
                buttonUnregister.Visibility = Visibility.Hidden;

                bool success = false;
                // call the install/uninstall function
                if (instmode)
                {
                    success = RegisterDriver();
                } else
                {
                    success = UnregisterDriver();
                }


                // Only a quiet, successful run closes itself. On failure the window stays open
                // so the red message can be read.
                if(success && quiet)
                {
                    Application.Current.Shutdown();
                }


            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            D4Log.Log("Installer complete.");
            D4Log.Close();
        }
    }
}
