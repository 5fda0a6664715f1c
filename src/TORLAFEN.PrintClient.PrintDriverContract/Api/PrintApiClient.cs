/*
 * Calls the print server's JSON HTTP API through one HttpClient that carries the base address and
 * access token. Each public call builds a relative path, often with the machine identifier as a
 * query value, and goes through the GetDataAsync or PostDataAsync helpers. The sync wrappers
 * around those helpers block until they finish. Both helpers check SettingsValid first, turn HTTP
 * 401 into UnauthorizedAccessException and deserialize the JSON body. Settings must be valid
 * before the first request, and ReloadBaseAddress must run after they change.
 */
using TORLAFEN.PrintClient.Api.Responses;
using TORLAFEN.PrintClient.PrintDriverContract;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Reflection;
using System.Threading.Tasks;

namespace TORLAFEN.PrintClient.Api
{
    public class PrintApiClient : IPrintApiClient
    {
        /// <summary>
        /// ReloadBaseAddress swaps in a new client, so an instance given to the first constructor
        /// is dropped after a reload.
        /// </summary>
        private HttpClient _httpClient;

        /// <summary>
        /// The injected client is used as given; no base address or headers are added here.
        /// </summary>
        public PrintApiClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public PrintApiClient() 
        {
            // Base address and access token are read once here; later settings changes take effect
            // only after ReloadBaseAddress. Without settings, each call throws until then.
            _httpClient = new HttpClient() { BaseAddress = JsonConfigManager.SettingsValid ? new Uri(JsonConfigManager.Settings.FullApiUrl) : null };
            _httpClient.DefaultRequestHeaders.Clear();
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // The token goes out with the custom scheme "AccessToken", as in "AccessToken abc".
            _httpClient.DefaultRequestHeaders.Add("Authorization", "AccessToken " + JsonConfigManager.Settings.AccessToken);
        }

        /// <summary>
        /// Skips the settings check. A relative url resolves against BaseAddress and carries the
        /// token, and any non-success status, 401 included, yields null instead of an exception.
        /// </summary>
        public async Task<byte[]> DownloadDataAsync(string url)
        {
            var response = await _httpClient.GetAsync(url);
            if(response.IsSuccessStatusCode)
                return await response.Content.ReadAsByteArrayAsync();

            return null;
        }

        public async Task<string> DownloadStringAsync(string url)
        {
            var response = await _httpClient.GetAsync(url);
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsStringAsync();

            return null;
        }

        /// <summary>
        /// Unlike the constructor, this does not check SettingsValid, so the Uri constructor throws
        /// if FullApiUrl is missing or not absolute.
        /// </summary>
        public void ReloadBaseAddress()
        {
            _httpClient = new HttpClient() { BaseAddress = new Uri(JsonConfigManager.Settings.FullApiUrl) };
            _httpClient.DefaultRequestHeaders.Clear();
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            _httpClient.DefaultRequestHeaders.Add("Authorization", "AccessToken " + JsonConfigManager.Settings.AccessToken);
        }

        /// <summary>
        /// A 2xx response is deserialized into T, and 401 throws. Any other status, such as 404 or
        /// 500, returns default(T), which is null for the response classes; callers turn that into
        /// null or false.
        /// </summary>
        private async Task<T> GetDataAsync<T>(string path)
        {
            if (!JsonConfigManager.SettingsValid)
                throw new System.Configuration.ConfigurationErrorsException("Setting for ApiUrl or ClientId are empty.");

            HttpResponseMessage response = await _httpClient.GetAsync(path);

            if (response.IsSuccessStatusCode)
            {
                var respTemp = await response.Content.ReadAsStringAsync();
                // Reading the body a second time works because GetAsync buffers the whole content
                // by default.
                return await response.Content.ReadFromJsonAsync<T>();
            }
            else
            {
                if (!response.IsSuccessStatusCode && response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new UnauthorizedAccessException("Access Token missing or incorrect. Check Access Token");
                }
            }
            return default(T);
        }

        /// <summary>
        /// Unlike GetDataAsync, every status except 401 is deserialized. A 400 with a Response body
        /// reaches the caller with IsSuccess false and Faults filled, but a body that isn't valid
        /// JSON makes the call throw.
        /// </summary>
        async Task<T> PostDataAsync<T, K>(string path, K data)
        {
            if (!JsonConfigManager.SettingsValid)
                throw new System.Configuration.ConfigurationErrorsException("Setting for ApiUrl or ClientId are empty.");

            HttpResponseMessage response = await _httpClient.PostAsJsonAsync(path, data);
            var respTemp = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode && response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new UnauthorizedAccessException("Access Token missing or incorrect. Check Access Token");
            }

            return await response.Content.ReadFromJsonAsync<T>();
        }

        /// <summary>
        /// Task.Run moves the work to the thread pool, so blocking on GetResult does not wait on
        /// the caller's synchronization context. GetResult rethrows the original exception, such as
        /// UnauthorizedAccessException, not an AggregateException.
        /// </summary>
        T GetDataSync<T>(string path)
        {
            return Task.Run<T>(async () => await GetDataAsync<T>(path)).GetAwaiter().GetResult();
        }

        T PostDataSync<T, K>(string path, K data)
        {
            return Task.Run(async () => await PostDataAsync<T, K>(path, data)).GetAwaiter().GetResult();
        }

        public PrintConfig GetPrintConfig()
        {
            // The machine identifier is put into the query as it stands, without escaping.
            return GetDataSync<PrintConfig>($"config?machineIdentifier={SharedConfigManager.MachineIdentifier}");
        }

        public PrintDriverContract.Api.Responses.GetPrintClientTerminalsResponse GetPrintClientTerminals(string machineIdentifier)
        {
            return GetDataSync<PrintDriverContract.Api.Responses.GetPrintClientTerminalsResponse>($"printclient/terminals?machineIdentifier={machineIdentifier}");
        }


        public IEnumerable<PrintTypeData> GetPrintTypes()
        {
            // The null-conditional makes a non-success status other than 401 return null instead
            // of throwing.
            return GetDataSync<Api.Responses.PrintTypesResponse>($"types?machineIdentifier={SharedConfigManager.MachineIdentifier}")?.PrintTypes;
        }

        public bool CheckStatus()
        {
            // A 500 makes GetDataSync return null, so the result is false; a 401 throws instead of
            // returning false.
            return GetDataSync<Api.Responses.Response>($"checkstatus?machineIdentifier={SharedConfigManager.MachineIdentifier}")?.IsSuccess ?? false;
        }

        public List<PrintRequestData> GetPrintRequests(string printTerminalName, string version)
        {
            // Only the terminal name is escaped, so "Label 1" is sent as "Label%201"; version and
            // machine identifier go in unescaped.
            return GetDataSync<Api.Responses.PrintRequestsResponse>($"requests?printTerminalName={Uri.EscapeDataString(printTerminalName)}&printClientVersion={version}&machineIdentifier={SharedConfigManager.MachineIdentifier}")?.PrintRequests;
        }

        public Api.Responses.Response RegisterPrintClient()
        {
            // Version is that of the assembly holding this class, sent with the machine
            // identifier.
            return PostDataSync<Api.Responses.Response, object>($"printclient/register", new
            {
                MachineIdentifier = SharedConfigManager.MachineIdentifier,
                Version = Assembly.GetExecutingAssembly().GetName().Version
            });
        }
        public Api.Responses.Response Register(string name, int printTypeId, string physicalName)
        {
            // PostAsJsonAsync serializes the anonymous object with web defaults, so property names
            // go out in camelCase, such as printTypeId.
            return PostDataSync<Api.Responses.Response, object>($"printer/register", new
            {
                MachineIdentifier = SharedConfigManager.MachineIdentifier,
                Name = name,
                PrintTypeId = printTypeId,
                PhysicalName = physicalName
            });
        }

        public Api.Responses.Response Unregister(string name)
        {
            return PostDataSync<Api.Responses.Response, object>($"printer/unregister", new
            {
                MachineIdentifier = SharedConfigManager.MachineIdentifier,
                Name = name,
            });
        }

        public Api.Responses.Response ReportCompletion(int printRequestId)
        {
            return PostDataSync<Api.Responses.Response, object>($"completion", new
            {
                MachineIdentifier = SharedConfigManager.MachineIdentifier,
                PrintRequestId = printRequestId
            });
        }

        public Api.Responses.Response ReportFault(int printRequestId, string message)
        {
            return PostDataSync<Api.Responses.Response, object>($"fault", new
            {
                MachineIdentifier = SharedConfigManager.MachineIdentifier,
                Message = message,
                PrintRequestId = printRequestId
            });
        }

        public Api.Responses.Response Log(LogData[] array)
        {
            // The whole array is sent as one batch under Messages in a single request.
            return PostDataSync<Api.Responses.Response, object>($"logger/log", new
            {
                MachineIdentifier = SharedConfigManager.MachineIdentifier,
                Messages = array
            });
        }
    }
}
