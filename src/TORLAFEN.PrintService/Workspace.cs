/*
 * Holds the module name the service passes as the source of its event log entries.
 */
namespace TORLAFEN.PrintService;

internal static class Workspace
{
	#region --- Constant declarations ---------------------

	internal const string ModuleName = "Print Service";

	#endregion
}
