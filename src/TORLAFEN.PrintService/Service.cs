using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Extensions.Hosting;
using Polly;
using TORLAFEN.PrintClient.Api;
using TORLAFEN.PrintClient.PrintDriverContract;

namespace TORLAFEN.PrintService;

public class Service : IHostedService
{
    #region -- Variables -----------------------------------

    private string appPath;
    private FileSystemWatcher configWatcher;

    private readonly IPrintApiClient _printApiClient;
    private readonly IDriverConfigurationHost _driverConfigurationHost;

    private readonly ConcurrentDictionary<string, BasePrintDriver> loadedDrivers = new();
    
    private readonly ResiliencePipeline _resiliencePipeline = ResiliencePipelines.RetryEvery10Seconds;

    #endregion

    public Service(IPrintApiClient printApiClient,
        IDriverConfigurationHost driverConfigurationHost)
    {
        _printApiClient = printApiClient;
        _driverConfigurationHost = driverConfigurationHost;
    }

    #region -- Public methods -----------------------------------

    public Task StartAsync(CancellationToken cancellationToken)
    {
#if DEBUG
        Console.WriteLine("START ASYNC");
#endif

        //Do not use async keyword, HostService start blocks OS BOOT
        return Task.Run(() => ServiceStarter(cancellationToken), cancellationToken);
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        ServiceStopper();
        return Task.CompletedTask;
    }

    #endregion

    #region -- Private functions -----------------------------------

    private void ServiceStarter(CancellationToken cancellationToken)
    {
        PrintWorkspace.LogEvent(Workspace.ModuleName, "Service starter", EventLogEntryType.Information);

        //Startup retries in case API server is not configured
        try
        {
            _resiliencePipeline
                .Execute(RetryStartupConfiguration, cancellationToken);
        }
        catch (Exception exception)
        {
            PrintWorkspace.LogEvent(Workspace.ModuleName, exception.Message, EventLogEntryType.Warning);
        }
    }

    private void RetryStartupConfiguration(CancellationToken cancellationToken)
    {
        try
        {
            _printApiClient.RegisterPrintClient();
            _driverConfigurationHost.ReadConfiguration();
            LoadPrintDrivers();
            StartConfiguredPrintDrivers();
        }
        catch (Exception exception)
        {
            PrintWorkspace.LogEvent(Workspace.ModuleName, exception.ToString(), EventLogEntryType.Error);
            throw;
        }
    }

    private void ServiceStopper()
    {
        try
        {
            loadedDrivers.ToList().ForEach(t =>
            {
                if (!string.IsNullOrEmpty(t.Value.PrintTerminalName))
                    t.Value.Dispose();
            });
            loadedDrivers.Clear();
        }
        catch (Exception exception)
        {
            PrintWorkspace.LogEvent(Workspace.ModuleName, exception.ToString(), EventLogEntryType.Error);
        }
    }

    private void LoadPrintDrivers()
    {
        PrintWorkspace.LogEvent(Workspace.ModuleName, "Loading print drivers", EventLogEntryType.Information);

        //driver_config contents one or more printers
        foreach (var driverConfiguration in _driverConfigurationHost.DriverConfigurations)
        {
            PrintWorkspace.LogEvent(Workspace.ModuleName,
                "Loading print driver..." + driverConfiguration.PrinterName, EventLogEntryType.Information);

            BasePrintDriver printDriver;
            if (driverConfiguration.PrinterType == PrintTypes.ZPL)
                printDriver = new PrintClient.ZPL.PrintDriver();
            else
                printDriver = new PrintClient.Generic.PrintDriver();

            printDriver.Faulted += printDriver_Faulted;

            printDriver.Initialize(_printApiClient,
                _driverConfigurationHost,
                driverConfiguration.PrintTerminalName,
                driverConfiguration.PrinterName,
                JsonConfigManager.Settings.ClientId);

            //Add or update print driver; one loaded by an earlier startup attempt is stopped
            loadedDrivers.AddOrUpdate(driverConfiguration.PrintTerminalName, printDriver,
                (key, oldValue) => { oldValue.Dispose(); return printDriver; });
        }
    }

    private void StartConfiguredPrintDrivers()
    {
        PrintWorkspace.LogEvent(Workspace.ModuleName, "StartConfiguredPrintDrivers", EventLogEntryType.Information);
        loadedDrivers.ToList().ForEach(t =>
        {
            if (!string.IsNullOrEmpty(t.Key))
            {
                PrintWorkspace.LogEvent(
                    Workspace.ModuleName,
                    string.Format("StartConfiguredPrintDriver, key={0}", t.Key),
                    EventLogEntryType.Information
                );
                t.Value.Start();
            }
            else
            {
                PrintWorkspace.LogEvent(Workspace.ModuleName,
                    $"Print terminal '{t.Key}' can not be started", EventLogEntryType.Error);
            }
        });
    }

    #endregion

    #region -- driver fault events -----------------------------------

    private void printDriver_Faulted(object sender, FaultedEventArgs e)
    {
        try
        {
            PrintWorkspace.LogEvent(Workspace.ModuleName, e.Message, EventLogEntryType.Error);
        }
        catch
        {
        }
    }

    #endregion
}
