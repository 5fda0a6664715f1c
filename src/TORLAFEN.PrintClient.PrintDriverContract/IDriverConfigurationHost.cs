using System.Collections.Generic;

// Interface to interect with driver configuration engine
public interface IDriverConfigurationHost
{
    /// <summary>
    /// Driver configurations currently loaded by the host.
    /// </summary>
    List<TORLAFEN.PrintClient.PrintDriverContract.DriverConfiguration> DriverConfigurations { get; }

    /// <summary>
    /// Takes the print terminal name as the key.
    /// </summary>
    bool IsConfigured(string printTerminalName);
    void ReadConfiguration();
    /// <summary>
    /// Reloads configuration that has already been read.
    /// </summary>
    void ReloadConfiguration();
}
