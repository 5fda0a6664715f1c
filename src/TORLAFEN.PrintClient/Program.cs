/*
 * Builds a dependency-injection container, resolves the main form from it and runs that form as
 * the Windows Forms message loop, so the application runs as long as the main form stays open.
 */
namespace TORLAFEN.PrintClient;

using TORLAFEN.PrintClient.Api;
using Microsoft.Extensions.DependencyInjection;
using TORLAFEN.PrintClient.PrintDriverContract;

internal static class Program
{
    /// <summary>
    ///  The main entry point for the application.
    /// </summary>
    private static void Main(string[] args)
    {
        // Enable TLS 1.2/1.3
        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls13;

        var services = new ServiceCollection();
        ConfigureServices(services);

        var serviceProvider = services.BuildServiceProvider();

        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        Application.Run(serviceProvider.GetRequiredService<MainForm>());
    }

    private static void ConfigureServices(IServiceCollection services)
    {
        // A single PrintApiClient instance answers every request for IPrintApiClient, so
        // base-address reloads made through it reach every holder.
        services.AddSingleton<IPrintApiClient, PrintApiClient>();
        services.AddScoped<MainForm>();
        services.AddSingleton<IDriverConfigurationHost, DriverConfigurationHost>();
    }
}
