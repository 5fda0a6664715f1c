/*
 * Builds the generic host, registers one shared driver configuration host and one print API client
 * as singletons, and runs Service as the hosted service.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Hosting;
using TORLAFEN.PrintClient.Api;
using TORLAFEN.PrintClient.PrintDriverContract;

namespace TORLAFEN.PrintService;

internal static class Program
{
    private static void Main()
    {
        // Limits connections made through ServicePointManager to TLS 1.2 and 1.3.
        System.Net.ServicePointManager.SecurityProtocol =
            System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls13;
        var hostBuilder = Host.CreateDefaultBuilder()
            .ConfigureServices((hostContext, services) =>
            {
                services
                    .AddSingleton<IDriverConfigurationHost, DriverConfigurationHost>()
                    .AddSingleton<IPrintApiClient, PrintApiClient>()
                    .AddHostedService<Service>();
            });
 
        // On other platforms it stays a console host, and Run blocks until shutdown.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) hostBuilder.UseWindowsService();
        hostBuilder.Build().Run();
    }
}
