/*
 * Main window that ties the print API client to the locally configured terminals. On load it fills
 * the printer list from the installed printers. It then opens the connection dialog when the
 * settings are invalid, or refreshes straight away otherwise. A refresh clears the terminal list
 * and refills the server status, the print types and the terminals from the service and the
 * configuration host. Register, unregister and the settings dialog each end in such a refresh, so
 * the list shows the state after the last call.
 */
using System.Drawing.Printing;
using TORLAFEN.PrintClient.Api;
using TORLAFEN.PrintClient.PrintDriverContract;

namespace TORLAFEN.PrintClient;

/// <summary>
/// Lists this machine's print terminals and the server's status, and registers and unregisters
/// terminals.
/// </summary>
public partial class MainForm : Form
{
    private readonly IPrintApiClient _printApiClient;
    private readonly IDriverConfigurationHost _driverConfigurationHost;

    public MainForm(IPrintApiClient printApiClient, IDriverConfigurationHost driverConfigurationHost)
    {
        this.InitializeComponent();
        _printApiClient = printApiClient;
        _driverConfigurationHost = driverConfigurationHost;
    }

    private void MainForm_Load(object sender, EventArgs e)
    {
        // InstalledPrinters yields printer names as strings. The first one is preselected, so
        // Register has a printer unless none is installed.
        foreach (string printer in PrinterSettings.InstalledPrinters)
            this.comboBoxPrinter.Items.Add(printer);
        if (this.comboBoxPrinter.Items.Count > 0)
            this.comboBoxPrinter.SelectedIndex = 0;

        if (!JsonConfigManager.SettingsValid)
            OpenServiceUrlForm();
        else
            RefreshFromService();
    }

    /// <summary>
    /// The dialog closes with the same DialogResult after Save and Cancel, so list and status are
    /// refreshed either way.
    /// </summary>
    private void OpenServiceUrlForm()
    {
        using (var serviceUrlForm = new ServiceUrlForm(_printApiClient))
            serviceUrlForm.ShowDialog(this);
        RefreshFromService();
    }

    private void RefreshFromService()
    {
        // The list is cleared before the try, so a failed call leaves it empty rather than stale.
        this.listViewTerminals.Items.Clear();
        try
        {
            this.labelStatus.Text = _printApiClient.CheckStatus() ? "Connected" : "Not available";
            // A null print type list sets a null DataSource and empties the box. The designer's
            // DisplayMember shows each type's Name.
            this.comboBoxPrintType.DataSource = _printApiClient.GetPrintTypes()?.ToList();
            // The configuration is reloaded before enumerating, so registrations made just before
            // appear in the list.
            _driverConfigurationHost.ReloadConfiguration();
            foreach (var driverConfiguration in _driverConfigurationHost.DriverConfigurations)
            {
                this.listViewTerminals.Items.Add(new ListViewItem(new[]
                {
                    driverConfiguration.PrintTerminalName, driverConfiguration.PrinterName, driverConfiguration.PrinterType
                }));
            }
        }
        catch (Exception exception)
        {
            this.labelStatus.Text = "Not connected";
            ShowError(exception.Message);
        }
    }

    private void buttonRegister_Click(object sender, EventArgs e)
    {
        var printType = this.comboBoxPrintType.SelectedItem as PrintTypeData;
        // With no print type selected, 0 is sent as the id. With no printer selected, null is
        // sent.
        CallService(() => _printApiClient.Register(this.textBoxName.Text, printType?.Id ?? 0, this.comboBoxPrinter.SelectedItem as string));
    }

    private void buttonUnregister_Click(object sender, EventArgs e)
    {
        // With nothing selected, no call is made and no refresh happens.
        if (this.listViewTerminals.SelectedItems.Count > 0)
            CallService(() => _printApiClient.Unregister(this.listViewTerminals.SelectedItems[0].Text));
    }

    /// <summary>
    /// Shows the reply's faults, or the error, then refreshes the list.
    /// </summary>
    private void CallService(Func<Api.Responses.Response> call)
    {
        try
        {
            var response = call();
            // The faults are joined one per line, using each fault's ToString. A null Faults list
            // gives an empty message.
            if (!response.IsSuccess)
                ShowError(string.Join(Environment.NewLine, response.Faults ?? new List<Api.Responses.ValidationFailure>()));
        }
        catch (Exception exception)
        {
            ShowError(exception.Message);
        }
        // The list is refreshed after success, a refused reply, or an exception alike.
        RefreshFromService();
    }

    private void buttonSettings_Click(object sender, EventArgs e)
    {
        OpenServiceUrlForm();
    }

    private static void ShowError(string message)
    {
        // DefaultDesktopOnly shows the box on the default desktop without an owner window.
        MessageBox.Show(message, "TORLAFEN.PrintClient", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
    }
}
