/*
 * Resolves the data folder and its subfolders, keeping the data path in saved application
 * settings. Audio follows the configured path, while resource, HTML and PDF paths always derive
 * from the default.
 */
using System;
using System.IO;

namespace GeneralSettings
{
    public class LocationSettings
    {
        public static string CompanyName = "Valmebex";

        public static string GetCurrentPhocusDBPath()
        {
            var currentDBPath   = "";
            // An empty setting is filled with the default and saved, so later calls return the
            // stored value.
            if (string.IsNullOrEmpty(Settings.Default.DBPath))
            {
                currentDBPath = GetDefaultPath();
                Settings.Default.DBPath = currentDBPath;
                Settings.Default.Save();
            }
            else
                currentDBPath = Settings.Default.DBPath;
            return currentDBPath;
        }

        public static string GetDefaultPath()
        { 
            // Nested Path.Combine gives CommonApplicationData, then CompanyName, then Enigma3.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),Path.Combine(CompanyName,"Enigma3"));
        }

		public static void SetDBPath(string dbPath){
		   Settings.Default.DBPath=dbPath;
           Settings.Default.Save();
		}

        public static string GetPhocusAudioPath()
        {
            return GetCurrentPhocusDBPath()+"/Audio";
        }

        public static string GetPhocusHTMLPath()
        {
            return GetPhocusResourcesPath() + "/Files/HTML";
        }

        public static string GetPhocusPDFPath()
        {
            return GetPhocusResourcesPath() + "/Files/PDF";
        }

        public static string GetPhocusResourcesPath()
        {
            // Uses the default path, so SetDBPath never relocates resources.
            return GetDefaultPath() + "/Resources";
        }
    }
}
