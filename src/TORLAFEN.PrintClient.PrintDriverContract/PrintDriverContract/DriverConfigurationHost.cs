/*
 * Fetches the print terminals assigned to this machine from the print API and keeps them in
 * memory. It also reads and writes the client settings as a JSON file, found by walking up from
 * the application's base directory. Until ReadConfiguration runs, DriverConfigurations is null and
 * IsConfigured returns false. BasePrintDriver removes entries from this same list when a terminal
 * receives "REMOVE". JsonConfigManager loads the file once, on first use of the class, and each
 * update method writes the whole settings object back.
 */
using Polly;
using TORLAFEN.PrintClient.Api;
using TORLAFEN.PrintClient.PrintDriverContract.Api.Responses;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TORLAFEN.PrintClient.PrintDriverContract
{
    public class DriverConfigurationHost : IDriverConfigurationHost
    {
        private readonly IPrintApiClient _printApiClient;
        /// <summary>
        /// A call that throws is tried up to three more times before the exception reaches the
        /// caller of ReadConfiguration.
        /// </summary>
        private readonly ResiliencePipeline _resiliencePipeline = ResiliencePipelines.Retry3Times;
        /// <summary>
        /// This is created once and then cleared and refilled in place, so anyone holding the list,
        /// such as BasePrintDriver's RemoveTerminal, sees each reload.
        /// </summary>
        private List<DriverConfiguration> driverConfigurations;

        public DriverConfigurationHost(IPrintApiClient printApiClient)
        {
            _printApiClient = printApiClient;
        }

        public List<DriverConfiguration> DriverConfigurations
        {
            get { return driverConfigurations; }
        }

        /// <summary>
        /// Uses ordinal, case-sensitive equality, so "Lab1" does not match "lab1".
        /// </summary>
        public bool IsConfigured(string printTerminalName)
        {
            bool result = false;
            if (driverConfigurations != null)
            {
                foreach (DriverConfiguration item in driverConfigurations)
                {
                    if (item.PrintTerminalName == printTerminalName)
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        public void ReloadConfiguration()
        {
            // ReadConfiguration replaces the terminals only once they are read, so a failed read
            // keeps those loaded before.
            ReadConfiguration();
        }

        /// <summary>
        /// Replaces the list with the terminals for this machine, retrying a call that throws. A
        /// null or failed API result leaves the existing list as it is.
        /// </summary>
        public void ReadConfiguration()
        {
            if (driverConfigurations == null)
                driverConfigurations = new List<DriverConfiguration>();

            var apiResult = _resiliencePipeline.Execute(() => _printApiClient.GetPrintClientTerminals(SharedConfigManager.MachineIdentifier));
            // A null response or one with IsSuccess false skips the Clear, so the terminals loaded
            // before stay in place.
            if (apiResult != null && apiResult.IsSuccess)
            {
                driverConfigurations.Clear();
                foreach (var terminal in apiResult.Terminals)
                {
                    // Maps PhysicalName to PrinterName, PrintTypeName to PrinterType and Name to
                    // PrintTerminalName; ClientId is left null.
                    driverConfigurations.Add(new DriverConfiguration
                    {
                        PrinterName = terminal.PhysicalName,
                        PrinterType = terminal.PrintTypeName,
                        PrintTerminalName = terminal.Name
                    });
                }
            }
        }
    }

    public class Config
    {
        public string PdfToolName { get; set; }
        public string PdfToolPath { get; set; }
        public string ClientId { get; set; }
        public string AccessToken { get; set; }
        public string ApiUrl { get; set; }
        /// <summary>
        /// Read by BasePrintDriver.Poll as the wait in milliseconds between polls, for example 5000
        /// gives five seconds.
        /// </summary>
        public int PollingInterval { get; set; }

        /// <summary>
        /// Kept out of the saved JSON and ignored on load, since it is rebuilt from ApiUrl and
        /// ClientId.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public string FullApiUrl
        {
            get
            {
                // Plain concatenation: an ApiUrl of "X" and a ClientId of "7" give "X/7/print/". A
                // trailing "/" on ApiUrl is not trimmed, so it yields "//".
                return ApiUrl + "/" + ClientId + "/print/";
            }
        }
    }
    public static class JsonConfigManager
    {
        public static Config Settings { get; private set; } = new Config();
        private static readonly string _fileName = "printclientsettings.json";
        private static readonly string _folderName = "config";

        /// <summary>
        /// Runs once, before the first use of any member, so Settings holds the file's values from
        /// the start.
        /// </summary>
        static JsonConfigManager() => LoadConfig();

        public static bool SettingsValid
        {
            get
            {
                // Only ApiUrl and ClientId are checked; AccessToken and PollingInterval may still
                // be empty or zero.
                return (!string.IsNullOrEmpty(Settings.ApiUrl) && !string.IsNullOrEmpty(Settings.ClientId));
            }
        }
        private static void LoadConfig()
        {
            var f = FindConfigFolder(_folderName);
            var path = Path.Combine(f, _fileName);

            var json = File.ReadAllText(path);
            // A file containing the JSON literal null deserializes to null, so an empty Config is
            // used instead.
            Settings = System.Text.Json.JsonSerializer.Deserialize<Config>(json) ?? new Config();
        }

        public static void SaveSettings(string apiUrl, int pollingInterval)
        {
            Settings.ApiUrl = apiUrl;
            Settings.PollingInterval = pollingInterval;
            SaveConfig();
        }
        public static void UpdateApiUrl(string newUrl, string clientId)
        {
            Settings.ApiUrl = newUrl;
            // A null clientId keeps the current one; an empty string replaces it.
            if (clientId != null)
                Settings.ClientId = clientId;
            SaveConfig();
        }
        public static void UpdateAccessToken(string accessToken)
        {
            Settings.AccessToken = accessToken;
            SaveConfig();
        }
        public static void UpdatePollinginterval(int interval)
        {
            Settings.PollingInterval = interval;
            SaveConfig();
        }

        /// <summary>
        /// Overwrites the file with all current Settings, indented, including values changed in
        /// memory by earlier calls.
        /// </summary>
        private static void SaveConfig()
        {
            var f = FindConfigFolder(_folderName);
            var path = Path.Combine(f, _fileName);

            var options = new System.Text.Json.JsonSerializerOptions { WriteIndented = true };
            var json = System.Text.Json.JsonSerializer.Serialize(Settings, options);
            File.WriteAllText(path, json);
        }
        /// <summary>
        /// Checks the base directory first, then each parent in turn. For a base of a/b, it tries
        /// a/b/config and then a/config, and the nearest match wins.
        /// </summary>
        private static string FindConfigFolder(string configFolderName)
        {
            // 1. Start from the application’s base directory
            var baseDir = AppContext.BaseDirectory;

            // 2. Look up the folder hierarchy for a folder named configFolderName
            var current = baseDir;
            while (current != null)
            {
                var candidate = Path.Combine(current, configFolderName);
                if (Directory.Exists(candidate))
                    return candidate;

                // Move up one directory
                current = Directory.GetParent(current)?.FullName;
            }

            // 3. Not found: return null to indicate “not found”.
            return null;
        }

    }

    public class DriverConfiguration
    {
        public string PrintTerminalName { get; set; }
        public string PrinterName { get; set; }
        public string PrinterType { get; set; }
        public string ClientId { get; set; }
    }
}
