/*
 * Shared helpers for message boxes, locating the install and exchange folders, running external
 * programs and waiting for them, reading an assembly ident from a tool name, writing the tool-list
 * file, and storing the system tolerance in the registry. The install folder comes from the
 * machine-wide App Paths registry entry. The exchange folder comes from an INI-style cfg file in
 * the app data folder, or defaults to its Exchange subfolder. GetExchangePath builds on
 * GetInstallPath, and CreateWTToolList builds on GetExchangePath. Failures show a message where
 * they occur, and callers just receive false.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

namespace WTMastercamHook
{
    public static class Utils
    {
        private const string AppName = "WT-Mastercam-Interface";

        /// <summary>
        /// Win32 INI reader, used only to read OutputPath from the cfg file.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public static void OkMsgBox(string msg)
        {
            MessageBox.Show(msg, AppName);
        }

        /// <summary>
        /// Show a YesNo messageBox
        /// </summary>
        public static bool YesNoMsgBox(string msg)
        {
            // Only the Yes button gives true; No or closing the box gives false.
            var msgResult = MessageBox.Show(msg, AppName, MessageBoxButton.YesNo);
            if (msgResult != MessageBoxResult.Yes)
                return false;

            return true;
        }

        public static void Warn(string msg)
        {
            System.Windows.MessageBox.Show(msg, AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static bool InstallPathOK()
        {
            return GetInstallPath(out _);
        }

        public static bool StartWTToolExport(out int exitCode)
        {
            return StartProcess("WT-ToolExport.exe", out exitCode);
        }

        private static bool StartWTMakeList(string arg)
        {
            return StartProcess("WTMakeList.exe", out _, arg);
        }

        /// <summary>
        /// Launches the program from the install folder and blocks the calling thread, polling
        /// every 500 ms until it exits. True means exit code 0. Any exception shows a message, sets
        /// exitCode to 2 and returns false.
        /// </summary>
        private static bool StartProcess(string exeToStart, out int exitCode, string arg = null)
        {
            try
            {
                GetInstallPath(out var installPath);

                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo = new System.Diagnostics.ProcessStartInfo();
                process.StartInfo.FileName = Path.Combine(installPath, exeToStart);
                if (!string.IsNullOrEmpty(arg))
                    process.StartInfo.Arguments = arg;
                // The install folder is the working directory, so relative paths used by the
                // program resolve there.
                process.StartInfo.WorkingDirectory = installPath;
                process.Start();
                while (!process.HasExited)
                    Thread.Sleep(500);
                exitCode = process.ExitCode;
                process.Close();
                return exitCode == 0;
            }
            catch (Exception ex)
            {
                Utils.OkMsgBox("Error while starting '" + exeToStart + "' " + (string.IsNullOrEmpty(arg) ? "" : " with argument '" + arg + "'") + ": " + ex.Message);
                exitCode = 2;
                return false;
            }
        }

        public static bool GetInstallPath(out string installPath)
        {
            // Registry.GetValue returns null when the key is missing, and the given empty default
            // when the Path value is missing. Both cases end at the failure message below.
            object registryObj = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + AppName + "-2023.exe", "Path", string.Empty);
            if (registryObj != null)
            {
                installPath = registryObj.ToString();
                if (!string.IsNullOrEmpty(installPath))
                {
                    // The path is normalized to end in a backslash.
                    if (!installPath.EndsWith("\\"))
                        installPath += "\\";
                    // A registered folder that no longer exists gets its own message and returns
                    // false, with installPath still set.
                    if (!Directory.Exists(installPath))
                    {
                        Utils.OkMsgBox(AppName + " install directory doesn't exist: '" + installPath + "'. Reinstall the interface.");
                        return false;
                    }   
                    return true;
                }
            }

            Utils.OkMsgBox("Reading " + AppName + " install path value in registry failed.");
            installPath = string.Empty;
            return false;
        }

        public static bool GetExchangePath(out string exchangePath)
        {
            exchangePath = string.Empty;
            if (GetInstallPath(out var installPath))
            {
                // The cfg file sits in the app data folder, which AppDataPath may place outside
                // the install folder.
                string filename = Path.Combine(AppDataPath(installPath), AppName + ".cfg");
                // The API copies at most 254 characters plus a terminator into this 255-character
                // buffer.
                StringBuilder sb = new StringBuilder(255);
                if (File.Exists(filename))
                    Utils.GetPrivateProfileString(AppName, "OutputPath", string.Empty, sb, 255, filename);

                // An empty result covers a missing cfg file, a missing key and an empty value
                // alike. All three fall back to the Exchange subfolder.
                if (string.IsNullOrEmpty(sb.ToString()))
                {
                    // Use the default path
                    exchangePath = Path.Combine(AppDataPath(installPath), "Exchange\\");
                }
                else
                {
                    exchangePath = sb.ToString();
                    if (!exchangePath.EndsWith("\\"))
                        exchangePath += "\\";
                }
                // Checked for both the configured and the default folder; a missing folder is
                // reported, not created.
                if (!Directory.Exists(exchangePath))
                {
                    Utils.OkMsgBox(AppName + " OutputPath directory doesn't exist: '" + exchangePath + "'. Check the interface configuration.");
                    return false;
                }   
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get the app data path according to installDirectory\AppData file. If AppData file doesn't exists, the data path is same as installDir.
        /// </summary>
        /// <param name="installDir"></param>
        /// <returns></returns>
        public static string AppDataPath(string installDir)
        {
            // The file's entire text becomes the data path, and GetExchangePath then combines file
            // and folder names onto it.
            string filePath = Path.Combine(installDir, "AppData");
            if (File.Exists(filePath))
                return File.ReadAllText(filePath);
            
            return installDir;
        }

        /// <summary>
        /// Convert tool name to integer ident string like 123
        /// </summary>
        /// <param name="toolName"></param>
        /// <returns></returns>
        public static string GetToolAssemblyIdent(string toolName)
        {
            // Three rules run in order, and the first non-empty result wins: a #!digits! marker
            // anywhere, then leading digits, then trailing digits. For example, "End mill 77" has
            // no marker and no leading digits, so it yields "77". A null or digit-free name yields
            // "", which WTPut then drops.
            string toolIdent = "";
            if (toolName != null)
            {
                // Substring(2, Length - 3) strips the leading "#!" and the closing "!". "#!42!"
                // has length 5, giving Substring(2, 2) = "42". Only the first marker counts.
                toolIdent = Regex.Match(toolName, "#\\!(\\d+)\\!").Value;
                if (toolIdent.Length != 0)
                    toolIdent = toolIdent.Substring(2, toolIdent.Length - 3);

                // Support legacy tools naming:
                // 123456 Tool standard name -> 123
                if (toolIdent.Length == 0)
                    toolIdent = new string(toolName.TakeWhile(char.IsDigit).ToArray());

                // Support legacy tools naming:
                // Tool standard name 123456 -> 123
                if (toolIdent.Length == 0)
                    toolIdent = new string(toolName.Reverse().ToArray().TakeWhile(char.IsDigit).Reverse().ToArray());
            }
            return toolIdent;
        }

        /// <summary>
        /// Create the temporary tls file and merge it to program list "ncname.lst".
        /// </summary>
        public static bool CreateWTToolList(List<string> tools, string ncFileName, string listDescription, string listNCP)
        {
            // When the exchange folder can't be resolved, nothing is written, and GetExchangePath
            // has already shown why.
            if (GetExchangePath(out var exchangePath))
            {
                string tlsFileName = string.Empty;
                try
                {
                    // *.tls file needs to be saved in the WT-Mastercam-Interface output folder
                    tlsFileName = Path.Combine(exchangePath, "makelist.tls");

                    // File.CreateText replaces any earlier makelist.tls, so each call starts from
                    // an empty list.
                    StreamWriter sw = File.CreateText(tlsFileName);
                    sw.WriteLine("*------- LanriNor MakeList File --------");
                    sw.WriteLine("FileVersion:\"2.0\"");
                    sw.WriteLine("*\tLanriNor tool list");
                    // Only the NC file's base name is used, so part1.nci gives
                    // ToolListsIdent:"part1".
                    sw.WriteLine("ToolListsIdent:\"" + Path.GetFileNameWithoutExtension(ncFileName) + "\"");
                    sw.WriteLine("ToolListsDescript:\"" + listDescription + "\"");
                    sw.WriteLine("ToolListsNCP:\"" + listNCP + "\"");
                    sw.WriteLine("*------- LanriNor tool assemblies -------");
                    sw.WriteLine("* Ident; Ver; T; D; H; R; Operating Time");
                    sw.WriteLine("Tools:");
                    // Each tool line is written verbatim after the Tools: marker, in the order
                    // given.
                    tools.ForEach(t => sw.WriteLine(t));
                    sw.Close();
                }
                catch (Exception ex)
                {
                    OkMsgBox("Makelist tls file creation failed.\n\nPath: '" + tlsFileName + "'\nError: " + ex.Message);
                    return false;
                }

                // The path is quoted so a folder name with spaces reaches the list program as one
                // argument. The result is whether that program exited with 0.
                bool res = StartWTMakeList("\"" + tlsFileName + "\"");
                
                // Don't delete the tls file. It may be usefull for debugging

                return res;
            }
            return false;
        }

        #region mastercam regisry functions

        /// <summary>
        /// This method is used to know where to save our own Mastercam related registry stuff
        /// </summary>
        private static string WTMastercamRegistryKey
        {
            get
            {
                // Picks one of two base keys under HKEY_CURRENT_USER, depending on whether the
                // first already exists, then appends the interface's own subkey.
                return (Registry.CurrentUser.SubKeyExists(@"Software\LanriNor", false) ? "HKEY_CURRENT_USER\\Software\\LanriNor"
                    : "HKEY_CURRENT_USER\\Software\\Datos") + "\\WT-Mastercam-Interface";
            }
        }

        private static bool SubKeyExists(this RegistryKey parentRegKey, string subKeyName = "", bool writable = false)
        {
            // The key is opened read-only by default and disposed at once; only whether it can be
            // opened matters.
            using (RegistryKey regKey = parentRegKey.OpenSubKey(subKeyName, writable))
                return regKey != null;
        }

        /// <summary>
        /// Save the current Mastercam system tolerance in registry. This value will le used by .wsm converter in WT-Mastercam-Interface.
        /// This value is used to compare radius from WT-Mastercam to Mastercam because max decimals are limited in nc code 
        /// </summary>
        /// <param name="systemTolerance"></param>
        public static void SaveSystemToleranceInRegistry(double systemTolerance)
        {
            // Invariant culture keeps '.' as the decimal separator whatever the user's locale, so
            // 0.0025 is stored as "0.0025", not "0,0025". Registry.SetValue creates the key if it
            // doesn't exist.
            Registry.SetValue(WTMastercamRegistryKey, "MCSystemTolerance", systemTolerance.ToString(System.Globalization.CultureInfo.InvariantCulture), RegistryValueKind.String);
        }

        #endregion
    }
}
