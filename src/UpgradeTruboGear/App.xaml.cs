/*
 * Updates an installed application's turbo gear configuration file and restarts the machine, all
 * from the static constructor before any window is created. The updater's own directory supplies
 * the new configuration, and the registry supplies the install directory and the installed
 * version. UpgradProcess drives the flow. It compares configuration versions through
 * IsUpgradeVersion and CheckVersion, gates on the installed version and asks the user to confirm a
 * restart. It then kills the UI process and either switches the service to standard mode and stops
 * it, or installs the service and may register a scheduled task. Finally it copies the file,
 * deletes ROGTurboGearManual.xml and forces a reboot.
 */
namespace UpgradeTruboGear
{
    using BriveriaWin32API;
    using BriveriaWin32API.TaskScheduler;
    using Microsoft.Win32;
    using TorvoTix;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.ServiceProcess;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows;

    public partial class App : Application
    {
        static App()
        {
            string commandLine = Environment.CommandLine;
            // Modules[0] is the main module, so this is the updater executable's directory; it
            // becomes ConfigPath, meaning the new configuration is looked for beside the updater.
            string dir = Path.GetDirectoryName(Process.GetCurrentProcess().Modules[0].FileName);
            // Substring match, so "/Debug" anywhere in the command line turns on file logging; the
            // log name carries the current time as HHmmss, e.g. 09:05:03 gives "_090503".
            if (commandLine.Contains("/Debug"))
            {
                Logger.init(string.Format("UpgradTurboGear_{0:00}{1:00}{2:00}", DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second), dir);
                Logger.enable(-1);
                UpgradProcess(dir);
                Logger.disable(-1);
                Logger.close();
            }
            else
            {
                UpgradProcess(dir);
            }
            // Exiting inside the static constructor ends the process before an App instance
            // exists, so no window ever shows, and the exit code is 0 whatever UpgradProcess
            // returned.
            Environment.Exit(0);
        }

        /// <summary>
        /// Returns the stored mode, or 0 when the key, the value or the read fails, or when the
        /// stored number falls outside 0 to 4.
        /// </summary>
        private static int GetTurboGearMode()
        {
            int turboGearMode = 0;
            try
            {
                RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                if (baseKey != null)
                {
                    // CreateSubKey opens the key writable and creates it when absent, so a missing
                    // key still yields a handle and the default 0.
                    RegistryKey registryKey = baseKey.CreateSubKey(@"SOFTWARE\BRIVERIA\ROG CPU Control");
                    if (registryKey != null)
                    {
                        object value = registryKey.GetValue("TurboGearMode", 0);
                        if (value != null)
                        {
                            // The unboxing cast throws for a non-DWORD value; the empty catch then
                            // leaves the result at 0.
                            turboGearMode = (int)value;
                        }
                        if ((turboGearMode < 0) || (turboGearMode > 4))
                        {
                            turboGearMode = 0;
                        }
                        registryKey.Close();
                    }
                    baseKey.Close();
                }
            }
            catch (Exception)
            {
            }
            return turboGearMode;
        }

        /// <summary>
        /// Reconfigures the named service when it already exists, otherwise creates it; the result
        /// comes only from ChangeServiceConfig on the first path.
        /// </summary>
        private static bool InstallService(string serviceName, string displayName, int ServiceType, string fileName, ServiceBootFlag servicebootFlag)
        {
            Logger.log_info("Begin - ", "InstallService", MethodBase.GetCurrentMethod().Name);
            bool dwResult = false;
            IntPtr scmHandle = Advapi32.OpenSCManager(null, null, ScmAccessRights.AllAccess);
            try
            {
                // A zero handle is taken to mean the service is not registered, which selects the
                // CreateService branch.
                IntPtr service = Advapi32.OpenService(scmHandle, serviceName, ServiceAccessRights.AllAccess);
                if (service != IntPtr.Zero)
                {
                    int noChange = -1;
                    // Here -1 is SERVICE_NO_CHANGE for the type and error control, and the start
                    // type is always AutoStart. The servicebootFlag argument does not apply on this
                    // path.
                    dwResult = Advapi32.ChangeServiceConfig(service, noChange, ServiceBootFlag.AutoStart, noChange, null, null, IntPtr.Zero, null, null, null, null);
                    Logger.log_info("Change Service Config : " + dwResult, "InstallService", MethodBase.GetCurrentMethod().Name);
                }
                else if (service == IntPtr.Zero)
                {
                    service = Advapi32.CreateService(scmHandle, serviceName, displayName, ServiceAccessRights.AllAccess, ServiceType, servicebootFlag, ServiceError.Normal, fileName, null, IntPtr.Zero, null, null, null);
                    Logger.log_info("Create Service : " + service, "InstallService", MethodBase.GetCurrentMethod().Name);
                }
                if (service != IntPtr.Zero)
                {
                    Advapi32.CloseServiceHandle(service);
                }
            }
            catch (Exception exception)
            {
                Logger.log_info(exception.ToString(), "InstallService", MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                // Runs even when a call above throws, so the Service Control Manager handle is
                // released on every path.
                Advapi32.CloseServiceHandle(scmHandle);
            }
            Logger.log_info("End - ", "InstallService", MethodBase.GetCurrentMethod().Name);
            return dwResult;
        }

        /// <summary>
        /// Reads the install directory and the display version from a read-only registry key; the
        /// install directory is empty when anything is missing or fails.
        /// </summary>
        private static string ReteriveInstallPath(out string ROGVersion)
        {
            string installDir = string.Empty;
            // This default survives a missing key or value, and it is older than the "1.0.7"
            // minimum that UpgradProcess demands, so such a system is rejected there.
            ROGVersion = "1.0.0";
            Logger.log_info("Begin - ", "ReteriveInstallPath", MethodBase.GetCurrentMethod().Name);
            try
            {
                RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                if (baseKey != null)
                {
                    RegistryKey key = baseKey.OpenSubKey(@"SOFTWARE\BRIVERIA\ROG Gaming Center", false);
                    if (key != null)
                    {
                        object value = key.GetValue("InstalledDir", string.Empty);
                        if (value != null)
                        {
                            installDir = value.ToString();
                        }
                        value = key.GetValue("DisplayVersion", ROGVersion);
                        if (value != null)
                        {
                            ROGVersion = value.ToString();
                        }
                        key.Close();
                    }
                    baseKey.Close();
                }
            }
            catch (Exception exception)
            {
                Logger.log_info(exception.ToString(), "ReteriveInstallPath", MethodBase.GetCurrentMethod().Name);
            }
            Logger.log_info("End - " + installDir, "ReteriveInstallPath", MethodBase.GetCurrentMethod().Name);
            return installDir;
        }

        /// <summary>
        /// Returns true only when newVersion is strictly newer than oldVersion. Both strings must
        /// contain nothing but digits and dots, or the result is false.
        /// </summary>
        private static bool CheckVersion(string oldVersion, string newVersion)
        {
            Logger.log_info("Begin - ", "CheckVersion", MethodBase.GetCurrentMethod().Name);
            // Matches any run of characters other than digits and dots; one match in either string
            // rejects it, e.g. "1.0.7b".
            Regex regex = new Regex(@"[^0-9.]+");
            bool flag = !regex.IsMatch(oldVersion);
            if (flag)
            {
                flag = !regex.IsMatch(newVersion);
            }
            if (flag)
            {
                int result = 0;
                int num2 = 0;
                string[] strArray = oldVersion.Split(new char[] { '.' });
                string[] strArray2 = newVersion.Split(new char[] { '.' });
                // Decides the outcome when every shared part is equal: "1.0" against "1.0.1" gives
                // true, "1.0.1" against "1.0" gives false, and equal strings give false.
                flag = strArray2.Length > strArray.Length;
                for (int i = 0; i < strArray2.Length; i++)
                {
                    if (i < strArray.Length)
                    {
                        // A part that fails to parse, such as the empty part in "1..2", counts as
                        // 0.
                        int.TryParse(strArray[i], out result);
                        int.TryParse(strArray2[i], out num2);
                        Logger.log_info(string.Format("{0} : {1} - {2}", i, strArray[i], strArray2[i]), "CheckVersion", MethodBase.GetCurrentMethod().Name);
                        // The first differing part decides: "1.0.7" against "1.0.10" compares 7
                        // with 10 and returns true, numerically rather than as text.
                        if (result != num2)
                        {
                            flag = num2 > result;
                            break;
                        }
                    }
                }
            }
            Logger.log_info("End - bRetval : " + flag, "CheckVersion", MethodBase.GetCurrentMethod().Name);
            return flag;
        }

        /// <summary>
        /// Returns 1 when the installed and new configuration versions are equal, 2 when the new
        /// one is not newer, and 0 otherwise; it also returns 0 when the installed configuration
        /// does not load, which lets the update go ahead.
        /// </summary>
        private static int IsUpgradeVersion(string OldDirPath, string ConfigPath, out string oldConfigPath, out string newConfigPath, out string RequiredROGVersion)
        {
            Logger.log_info("Begin - ", "IsUpgradeVersion", MethodBase.GetCurrentMethod().Name);
            bool isOldLoaded = false;
            bool isNewLoaded = false;
            int upgradeState = 0;
            oldConfigPath = string.Empty;
            newConfigPath = string.Empty;
            // The installed configuration lives under the install directory's Data folder, and the
            // new one sits directly in the updater's directory.
            ROGTurboGearConfiguration oldConfiguration = new ROGTurboGearConfiguration(OldDirPath + "\\Data", true);
            ROGTurboGearConfiguration newConfiguration = new ROGTurboGearConfiguration(ConfigPath + "\\", true);
            isNewLoaded = newConfiguration.IsLoadCompleted();
            isOldLoaded = oldConfiguration.IsLoadCompleted();
            if (isOldLoaded)
            {
                string oldVersion = oldConfiguration.GetConfigureVersion;
                string newVersion = newConfiguration.GetConfigureVersion;
                Logger.log_info(string.Format("Ver. {0} - {1}", oldVersion, newVersion), "IsUpgradeVersion", MethodBase.GetCurrentMethod().Name);
                if (oldVersion == newVersion)
                {
                    upgradeState = 1;
                }
                else if (!CheckVersion(oldVersion, newVersion))
                {
                    upgradeState = 2;
                }
            }
            // Both file paths and the required version are reported whatever the state, and
            // UpgradProcess later copies between these two paths.
            oldConfigPath = oldConfiguration.LoadXMLFilePath;
            newConfigPath = newConfiguration.LoadXMLFilePath;
            RequiredROGVersion = newConfiguration.RequiredROGGCVersion;
            Logger.log_info("Is Load Old Conf : " + isOldLoaded + " - " + oldConfigPath, "IsUpgradeVersion", MethodBase.GetCurrentMethod().Name);
            Logger.log_info("Is Load New Conf : " + isNewLoaded + " - " + newConfigPath, "IsUpgradeVersion", MethodBase.GetCurrentMethod().Name);
            Logger.log_info("End - ReturnVal : " + upgradeState, "IsUpgradeVersion", MethodBase.GetCurrentMethod().Name);
            return upgradeState;
        }

        /// <summary>
        /// Writes the mode as a DWORD under a different registry key from the one GetTurboGearMode
        /// reads; when that key does not exist nothing is written.
        /// </summary>
        public static void SetTurboGearMode(int TurboGearMode)
        {
            Logger.log_info("Begin - TurboGear Mode : " + TurboGearMode, "SetTurboGearMode", MethodBase.GetCurrentMethod().Name);
            try
            {
                RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                if (baseKey != null)
                {
                    RegistryKey key = baseKey.OpenSubKey(@"SOFTWARE\BRIVERIA\ROG Gaming Center", true);
                    if (key != null)
                    {
                        key.SetValue("TurboGearMode", TurboGearMode, RegistryValueKind.DWord);
                        key.Close();
                    }
                    baseKey.Close();
                }
            }
            catch (Exception exception)
            {
                Logger.log_info(exception.ToString(), "SetTurboGearMode", MethodBase.GetCurrentMethod().Name);
            }
            Logger.log_info("End - ", "SetTurboGearMode", MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Stops the service if it is running, then waits up to 10 seconds for it to report
        /// Stopped.
        /// </summary>
        private static bool StopValraRenService()
        {
            Logger.log_info("Begin - ", "StopValraRenService", MethodBase.GetCurrentMethod().Name);
            bool flag = false;
            try
            {
                using (ServiceController controller = new ServiceController("ValraRenService"))
                {
                    if (controller.Status == ServiceControllerStatus.Running)
                    {
                        controller.Stop();
                    }
                    // A wait that exceeds 10 seconds throws a timeout exception, which the catch
                    // below logs.
                    controller.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 10));
                    controller.Close();
                }
            }
            catch (Exception exception)
            {
                flag = false;
                Logger.log_info(exception.ToString(), "StopValraRenService", MethodBase.GetCurrentMethod().Name);
            }
            Logger.log_info("End - " + flag, "StopValraRenService", MethodBase.GetCurrentMethod().Name);
            return flag;
        }

        /// <summary>
        /// Ensures the service is running, then sends it custom command 186; true only when every
        /// step succeeds without throwing.
        /// </summary>
        private static bool ForceToStandardMode()
        {
            Logger.log_info("Begin - ", "ForceToStandardMode", MethodBase.GetCurrentMethod().Name);
            bool flag = false;
            try
            {
                using (ServiceController controller = new ServiceController("ValraRenService"))
                {
                    if ((controller.Status == ServiceControllerStatus.StopPending) || (controller.Status == ServiceControllerStatus.Stopped))
                    {
                        controller.Start();
                    }
                    // Times out with an exception after 10 seconds, which is caught and turns the
                    // result into false.
                    controller.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 10));
                    controller.ExecuteCommand(186);
                    controller.Close();
                    flag = true;
                }
            }
            catch (Exception exception)
            {
                flag = false;
                Logger.log_info(exception.ToString(), "ForceToStandardMode", MethodBase.GetCurrentMethod().Name);
            }
            Logger.log_info("End - " + flag, "ForceToStandardMode", MethodBase.GetCurrentMethod().Name);
            return flag;
        }

        /// <summary>
        /// Registers and immediately runs a scheduled task at the highest run level, but only when
        /// the machine reports a supported power or docking status.
        /// </summary>
        private static void RegistryTask(string InstallDir)
        {
            Logger.log_info("Begin - ", "RegistryTask", MethodBase.GetCurrentMethod().Name);
            bool flag = false;
            TaskSchedulerClass taskScheduler = new TaskSchedulerClass("\\");
            if (taskScheduler.Initialization())
            {
                DOUBLE_POWER_STATUS powerStatus = DOUBLE_POWER_STATUS.DS_NOTSUPPORT;
                DOCKING_STATUS dockingStatus;
                // Docking status is queried only when the power status query itself fails, not
                // when it succeeds with an unsupported result.
                if (ATKHelper.GetPowerStatus(out powerStatus))
                {
                    if (powerStatus != DOUBLE_POWER_STATUS.DS_NOTSUPPORT)
                    {
                        flag = true;
                    }
                    Logger.log_info("Power Status  - " + powerStatus, "RegistryTask", MethodBase.GetCurrentMethod().Name);
                }
                else if (ATKHelper.GetDockingStatus(out dockingStatus))
                {
                    if (dockingStatus != DOCKING_STATUS.DS_NOTSUPPORT)
                    {
                        flag = true;
                    }
                    Logger.log_info("Docking Status - " + dockingStatus, "RegistryTask", MethodBase.GetCurrentMethod().Name);
                }
                if (flag)
                {
                    TaskSchedulerConfigure configure = new TaskSchedulerConfigure();
                    taskScheduler.InitConfigure(ref configure);
                    configure.TriggerId = "ROG TurboGear Message";
                    configure.DelayTime = string.Empty;
                    configure.TaskName = "ROG TurboGear Message";
                    configure.Builtin = taskScheduler.GetUserGroupIDForMultiLanguage();
                    configure.runlevel = TASK_RUNLEVEL_TYPE.HIGHEST;
                    // The executable path is quoted so spaces in it survive; InstallDir must end
                    // with a separator because the name is appended directly.
                    configure.FullPathOfExeFile = "\"" + InstallDir + "TurboGearMessage.exe\"";
                    configure.Parameter = string.Empty;
                    flag = taskScheduler.CreateTask(ref configure);
                    // This overwrites the CreateTask result, so the logged value reflects only
                    // whether the task run started.
                    flag = taskScheduler.RunTask("ROG TurboGear Message");
                    taskScheduler.CloseTask();
                }
            }
            Logger.log_info("End - bRetVal " + flag, "RegistryTask", MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Returns 0 after the reboot command starts; any other value is the stage reached when it
        /// stopped. 1 means no install directory, 2 a version check stopped it, and 3 the user
        /// declined. From the old-file check onward, a given stage's number is one higher when the
        /// installed configuration file exists than when it does not.
        /// </summary>
        private static int UpgradProcess(string ConfigPath)
        {
            Logger.log_info("Begin - ", "UpgradProcess", MethodBase.GetCurrentMethod().Name);
            string oldConfigureFile;
            string newConfigureFile;
            // Minimum installed version the new configuration accepts, applied through
            // CheckVersion below.
            string needVersion = "1.0.7";
            int step = 1;
            try
            {
                string rogVersion;
                string requiredVersion;
                string installDir = ReteriveInstallPath(out rogVersion);
                // Paths below are built by appending names directly, so the registry value must
                // end with a directory separator.
                if (string.IsNullOrEmpty(installDir))
                {
                    return step;
                }
                step++;
                int upgradeState = IsUpgradeVersion(installDir, ConfigPath, out oldConfigureFile, out newConfigureFile, out requiredVersion);
                if (upgradeState == 1)
                {
                    MessageBox.Show("The version of your Turbo Gear Configure File is the latest one.", "Turbo Gear Updater");
                    return step;
                }
                if (upgradeState == 2)
                {
                    MessageBox.Show("The version of your Turbo Gear Configure File is older than the current one.", "Turbo Gear Updater");
                    return step;
                }
                Logger.log_info("Now ROG GC Version : " + rogVersion, "UpgradProcess", MethodBase.GetCurrentMethod().Name);
                Logger.log_info("Required ROG GC Version : " + requiredVersion, "UpgradProcess", MethodBase.GetCurrentMethod().Name);
                // Passes when the installed version equals or exceeds the minimum; e.g. "1.0.5"
                // makes CheckVersion("1.0.7", "1.0.5") false and stops here.
                if ((needVersion != rogVersion) && !CheckVersion(needVersion, rogVersion))
                {
                    MessageBox.Show("The version of your Turbo Configure File cannot support ROG Gaming Center which is installed on your system.", "Turbo Gear Updater");
                    return step;
                }
                // Same gate against the version the new configuration file itself requires.
                if ((requiredVersion != rogVersion) && !CheckVersion(requiredVersion, rogVersion))
                {
                    MessageBox.Show("The version of your Turbo Configure File cannot support ROG Gaming Center which is installed on your system.", "Turbo Gear Updater");
                    return step;
                }
                step++;
                // Nothing has been changed yet, so declining leaves the system as it was.
                if (MessageBox.Show("You must restart your computer for the update of Turbo Gear Configuration File to take effect.\n\nDo you want to restart your computer now ?", "Turbo Gear Updater", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return step;
                }
                step++;
                Logger.log_info("Close ROG Gaming Center UI", "UpgradProcess", MethodBase.GetCurrentMethod().Name);
                // The UI process is killed before the file swap; any exception, including from
                // Kill, lands in the catch below and shows the failure message.
                Process[] processesByName = Process.GetProcessesByName("ValraRen");
                if (processesByName != null)
                {
                    for (int j = 0; j < processesByName.Length; j++)
                    {
                        processesByName[j].Kill();
                    }
                }
                step++;
                // An existing file means the service is already set up, so it is switched to
                // standard mode and stopped before the file is replaced. Otherwise the service is
                // installed instead.
                if (File.Exists(oldConfigureFile))
                {
                    ForceToStandardMode();
                    step++;
                    int pollCount = 0;
                    int turboGearMode = 0;
                    // Polls the registry up to three times, 200 ms apart, for mode 1, because
                    // ForceToStandardMode's own result is not used; about 600 ms without mode 1
                    // aborts the update.
                    while ((pollCount < 3) && (turboGearMode != 1))
                    {
                        Thread.Sleep(200);
                        turboGearMode = GetTurboGearMode();
                        pollCount++;
                    }
                    if (turboGearMode != 1)
                    {
                        Logger.log_info("Can't change to standard mode.", "UpgradProcess", MethodBase.GetCurrentMethod().Name);
                        return step;
                    }
                    StopValraRenService();
                }
                else
                {
                    InstallService("ValraRenService", "ROG Gaming Center Service", Advapi32.SERVICE_WIN32_OWN_PROCESS, installDir + "ValraRenService.exe", ServiceBootFlag.AutoStart);
                    // True when the installed version is older than 2.0.2; e.g. "2.0.1" registers
                    // the task and "2.0.2" does not.
                    if (CheckVersion(rogVersion, "2.0.2"))
                    {
                        RegistryTask(installDir);
                    }
                }
                step++;
                Logger.log_info("Copy new configure table to install path", "UpgradProcess", MethodBase.GetCurrentMethod().Name);
                // Overwrites the installed configuration with the new one; an empty or invalid
                // path throws and is reported by the catch.
                File.Copy(newConfigureFile, oldConfigureFile, true);
                step++;
                Logger.log_info("Delete ROGTurboGearManual.xml file", "UpgradProcess", MethodBase.GetCurrentMethod().Name);
                if (File.Exists(installDir + "Data\\ROGTurboGearManual.xml"))
                {
                    File.Delete(installDir + "Data\\ROGTurboGearManual.xml");
                }
                step++;
                Logger.log_info("Restart System", "UpgradProcess", MethodBase.GetCurrentMethod().Name);
                // Forces an immediate restart without a console window; the running applications
                // are closed without prompting.
                Process.Start(new ProcessStartInfo("shutdown", "-f -r -t 0") { CreateNoWindow = true, UseShellExecute = false });
                // 0 marks success, since every earlier return left step at 1 or more.
                step = 0;
            }
            catch (Exception exception)
            {
                // Any exception from the steps above ends here, and step keeps the stage reached
                // for the logged return value.
                Logger.log_info(exception.ToString(), "UpgradProcess", MethodBase.GetCurrentMethod().Name);
                MessageBox.Show("The update of Turbo Gear Configuration File failed.\n\nPlease restart your computer.", "Turbo Gear Updater");
            }
            Logger.log_info("End - ReturnStep : " + step, "UpgradProcess", MethodBase.GetCurrentMethod().Name);
            return step;
        }
    }
}
