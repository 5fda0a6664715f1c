/*
 * Lets the user enter a client id, service URL and access token, and keeps them only if the print
 * service accepts a client registration. Load fills the boxes from the stored JSON settings. Save
 * runs SaveApiUrl, which snapshots the old values, writes the new ones, reloads the API client's
 * base address and calls ValidateApiUrl. On a refusal or an exception, SaveApiUrl puts the
 * snapshot back. Save, Cancel and Escape all leave through CloseWizard.
 */
using TORLAFEN.PrintClient.Api;
using TORLAFEN.PrintClient.PrintDriverContract;

namespace TORLAFEN.PrintClient;

public partial class ServiceUrlForm : Form
{
    private readonly IPrintApiClient _printApiClient;

    public ServiceUrlForm(IPrintApiClient printApiClient)
    {
        this.InitializeComponent();
        _printApiClient = printApiClient;
    }

    private void ServiceUrlForm_Load(object sender, EventArgs e)
    {
        this.ActiveControl = this.TextBoxClientId ;
        this.AcceptButton = this.buttonSave;
        this.TextBoxClientId.Text = JsonConfigManager.Settings.ClientId;
        this.textBoxServiceUrl.Text = JsonConfigManager.Settings.ApiUrl;
        this.textBoxServiceUrl.SelectionStart = this.textBoxServiceUrl.Text.Length;
        this.textBoxAccessToken.Text = JsonConfigManager.Settings.AccessToken;
        // Setting Text above raises the TextChanged handlers, which enable Save, so Save must be
        // disabled after the boxes are filled. It turns on again at the first edit.
        this.buttonSave.Enabled = false;

        // A stored token starts masked. With no saved token, PasswordChar stays '\0' and the
        // toggle reads Hide.
        if(this.textBoxAccessToken.Text.Length > 0){
          this.textBoxAccessToken.PasswordChar = '*';
        }
        this.AccessTokenToggle.Text = this.textBoxAccessToken.PasswordChar == '*' ? "Show" : "Hide";
    }

    private void buttonSave_Click(object sender, EventArgs e)
    {
        if (SaveApiUrl())
        {
          // Registration is requested again after ValidateApiUrl's own call. The dialog closes
          // only when this call also succeeds; otherwise it stays open and shows a message.
          var registerResponse = _printApiClient.RegisterPrintClient();

          if(!registerResponse.IsSuccess)
          {
              MessageBox.Show("Cannot register Print Client. Check access token and endpoint address.");
              return;
          }
          CloseWizard();
        }
    }

    private bool SaveApiUrl()
    {
        // The snapshot is taken before any write so that both failure paths can return to it.
        var saved = (JsonConfigManager.Settings.ApiUrl, JsonConfigManager.Settings.ClientId, JsonConfigManager.Settings.AccessToken);
        try
        {
            // Settings are written before the base address is reloaded, so the client picks up the
            // new URL; refused ones are put back.
            JsonConfigManager.UpdateApiUrl(this.textBoxServiceUrl.Text, this.TextBoxClientId.Text);
            JsonConfigManager.UpdateAccessToken(this.textBoxAccessToken.Text);
            _printApiClient.ReloadBaseAddress();
            if (!this.ValidateApiUrl())
            {
                RestoreSettings(saved);
                return false;
            }
            return true;
        }
        catch (Exception exception)
        {
            MessageBox.Show(exception.Message, "TORLAFEN.PrintClient", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            RestoreSettings(saved);
            return false;
        }
    }

    /// <summary>
    /// Writes the settings back as they were and points the shared client at them again; without
    /// settings its calls throw anyway.
    /// </summary>
    private void RestoreSettings((string ApiUrl, string ClientId, string AccessToken) saved)
    {
        // A null stored client id is written back as an empty string.
        JsonConfigManager.UpdateApiUrl(saved.ApiUrl, saved.ClientId ?? string.Empty);
        JsonConfigManager.UpdateAccessToken(saved.AccessToken);
        if (JsonConfigManager.SettingsValid)
            _printApiClient.ReloadBaseAddress();
    }

    private void CloseWizard()
    {
        this.DialogResult = DialogResult.Cancel;
        this.Close();
    }

    private void buttonCancel_Click(object sender, EventArgs e)
    {
        CloseWizard();
    }

    private void textBoxServiceUrl_TextChanged(object sender, EventArgs e)
    {
        this.buttonSave.Enabled = true;
    }

    private void ServiceUrlForm_KeyPress(object sender, KeyPressEventArgs e)
    {
        // KeyPreview lets the form see Escape before the focused control.
        if (e.KeyChar == (char)Keys.Escape)
        {
            CloseWizard();
        }
    }

    private bool ValidateApiUrl()
    {
        var urlText = this.textBoxServiceUrl.Text;
        // Only absolute URIs pass, so text without a scheme, such as print-host/api, is logged,
        // reported and refused before any request is made.
        var uriCreated = Uri.TryCreate(urlText, UriKind.Absolute, out _);

        if (!uriCreated)
        {
            PrintWorkspace.LogEvent("PrintService", $"Incorrect URI format provided: {urlText}.", System.Diagnostics.EventLogEntryType.Error);
            System.Windows.Forms.MessageBox.Show("The format of the URI could not be determined.");
            return false;
        }

        var tempClientId = this.TextBoxClientId.Text;

        var errorDetails = "";
        try
        {
            // The settings are written again from the boxes, so registration uses exactly the text
            // being validated.
            JsonConfigManager.UpdateApiUrl(urlText, tempClientId);
            JsonConfigManager.UpdateAccessToken(this.textBoxAccessToken.Text);

            var response = _printApiClient.RegisterPrintClient();

            if (!response.IsSuccess)
                MessageBox.Show("Unable to find the Zallelor print service at that address. Please double-check that the service URL is correct.");

            return response.IsSuccess;
        }
        catch (Exception exc)
        {
            // The full exception text goes to the event log while the user sees only the message.
            // The log line below is reached only from the catch, because the try block always
            // returns.
            errorDetails = exc.ToString();
            MessageBox.Show(exc.Message);
        }

        PrintWorkspace.LogEvent("PrintService", errorDetails, System.Diagnostics.EventLogEntryType.Error);
        return false;
    }

    private void AccessTokenToggle_Click(object sender, EventArgs e)
    {
      // '\0' turns masking off and '*' turns it on. The label is then set to the action the next
      // click performs.
      this.textBoxAccessToken.PasswordChar = (this.textBoxAccessToken.PasswordChar == '*' ? '\0' : '*');
        this.AccessTokenToggle.Text = this.textBoxAccessToken.PasswordChar == '*' ? "Show" : "Hide";
    }

    private void textBoxAccessToken_TextChanged(object sender, EventArgs e)
    {
        this.buttonSave.Enabled = true;
    }

    private void TextBoxClientId_TextChanged(object sender, EventArgs e)
    {
      this.buttonSave.Enabled = true;
    }
}
