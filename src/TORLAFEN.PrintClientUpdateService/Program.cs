/*
 * Builds a generic host that runs as a Windows service under a fixed name and hosts UpdateService
 * as its only worker.
 */
using TORLAFEN.PrintClientUpdateService;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

HostApplicationBuilder builder = Host.CreateApplicationBuilder(args);

builder.Services.AddWindowsService(options =>
{
    options.ServiceName = "TORLAFEN.PrintClientUpdateService";
});

builder.Services.AddHostedService<UpdateService>();

IHost host = builder.Build();
host.Run();
