/*
 * UI tests that build MainForm through the client's own service setup, show it, and drive its
 * controls against the print server fixture shared by the collection. A WinForms timer records and
 * closes each message box as it appears. It also hands the connection dialog to the action a test
 * has placed in onServiceUrlForm. Each test starts with one newly registered terminal and an open
 * main window. Dispose stops the timer, closes the window and unregisters every name still held in
 * terminals.
 */
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using TORLAFEN.PrintClient;
using TORLAFEN.PrintClient.Api;
using TORLAFEN.PrintClient.PrintDriverContract;
using Xunit;
using static tests.PrintServer;

namespace tests;

/// <summary>
/// The desktop client's windows on the X display that xvfb-run gives, joined as its Program joins them.
/// </summary>
[Collection(nameof(PrintServer))]
public class DesktopClientTests : IDisposable
{
    private readonly PrintServer server;
    private readonly IPrintApiClient api = new PrintApiClient();
    private readonly List<string> terminals = new();
    private readonly List<string> messages = new();
    /// <summary>
    /// Ticks only while a message loop runs, which modal dialogs and message boxes provide during
    /// the clicks.
    /// </summary>
    private readonly System.Windows.Forms.Timer watcher = new() { Interval = 100 };
    /// <summary>
    /// Set by a test before the dialog opens. It is cleared after one use so later dialogs are left
    /// alone.
    /// </summary>
    private Action<ServiceUrlForm> onServiceUrlForm;
    private readonly MainForm mainForm;

    public DesktopClientTests(PrintServer server)
    {
        this.server = server;
        // Message boxes are read and closed, and the connection dialog handed to the test, as they open.
        watcher.Tick += (_, _) =>
        {
            // Copied to a list first, because closing a form changes OpenForms during the loop.
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
            {
                // Matched by type name and read through the private field msgbox_text. The message
                // box form has no public type, so this depends on the internals of the WinForms
                // implementation running the tests.
                if (form.GetType().Name == "MessageBoxForm")
                {
                    messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                    form.Close();
                }
                else if (form is ServiceUrlForm serviceUrlForm && onServiceUrlForm != null)
                {
                    // Posted, so the message boxes it opens are read by later ticks.
                    serviceUrlForm.BeginInvoke(onServiceUrlForm, serviceUrlForm);
                    onServiceUrlForm = null;
                }
            }
        };
        watcher.Start();
        // Registered before the window opens, so the first refresh already lists it as
        // terminals[0].
        terminals.Add(RegisterTerminal(api, "PDF", PrintTypes.Generic));
        mainForm = OpenMainForm();
    }

    private static MainForm OpenMainForm()
    {
        var services = new ServiceCollection();
        // Calls Program's private ConfigureServices by reflection so the window gets the same
        // dependencies as in the application.
        typeof(MainForm).Assembly.GetType("TORLAFEN.PrintClient.Program")
            .GetMethod("ConfigureServices", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { services });
        var form = services.BuildServiceProvider().GetRequiredService<MainForm>();
        form.Show();
        return form;
    }

    /// <summary>
    /// Searches nested controls too. Single throws when the name is missing or repeated.
    /// </summary>
    private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

    /// <summary>
    /// Each row as its texts: terminal, printer, print type.
    /// </summary>
    private List<string[]> Listed() => Find<ListView>(mainForm, "listViewTerminals").Items.Cast<ListViewItem>()
        .Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToList();

    private static string SettingsFile() => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "config", "printclientsettings.json"));

    /// <summary>
    /// Opens the connection dialog from the main window and runs act in it.
    /// </summary>
    private void InConnectionSettings(Action<ServiceUrlForm> act)
    {
        onServiceUrlForm = act;
        // PerformClick runs the modal dialog, so this returns only after the dialog has closed.
        Find<Button>(mainForm, "buttonSettings").PerformClick();
    }

    private static void Fill(ServiceUrlForm form, string url, string token)
    {
        Find<TextBox>(form, "textBoxServiceUrl").Text = url;
        Find<TextBox>(form, "textBoxAccessToken").Text = token;
        // Each Fill saves at once. When the entry is refused, the dialog stays open, as the
        // refusal test asserts.
        Find<Button>(form, "buttonSave").PerformClick();
    }

    [Fact]
    public void Opens_ListingThisMachinesTerminalsAndServerStatus()
    {
        Assert.Contains(Listed(), row => row.SequenceEqual(new[] { terminals[0], "PDF", PrintTypes.Generic }));
        Assert.Equal("Connected", Find<Label>(mainForm, "labelStatus").Text);
        Assert.Empty(messages);
    }

    [Fact]
    public void Opens_WithoutSettings_AsksForThemFirst()
    {
        try
        {
            // The test relies on an empty ApiUrl making SettingsValid false, so Load opens the
            // dialog that the queued action fills.
            JsonConfigManager.Settings.ApiUrl = "";
            onServiceUrlForm = form => Fill(form, server.Url, Token);

            // Show fires Load, which runs the modal dialog, so the window is fully set up when
            // this returns.
            using var firstRun = OpenMainForm();

            Assert.True(JsonConfigManager.SettingsValid);
            Assert.Equal("Connected", Find<Label>(firstRun, "labelStatus").Text);
            Assert.Empty(messages);
        }
        finally
        {
            // Restores the server URL and client id that the other tests share.
            JsonConfigManager.UpdateApiUrl(server.Url, "test");
        }
    }

    [Fact]
    public void ConnectionSettings_SaveWritesTheSettingsAndRegistersTheClient()
    {
        // localhost differs from the saved text but reaches the same server, so a written file
        // shows the new value.
        var url = server.Url.Replace("127.0.0.1", "localhost");
        // Counted beforehand, so the assertion checks that Save added at least one register call.
        var registrations = server.Console.Count(l => l.Contains("printclient/register"));
        try
        {
            InConnectionSettings(form => Fill(form, url, Token));

            Assert.Contains($"\"ApiUrl\": \"{url}\"", SettingsFile());
            Assert.Contains($"\"AccessToken\": \"{Token}\"", SettingsFile());
            Assert.Contains("\"ClientId\": \"test\"", SettingsFile());
            Assert.True(server.Console.Count(l => l.Contains("printclient/register")) >= registrations + 1);
            Assert.Empty(messages);
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is ServiceUrlForm);
        }
        finally
        {
            JsonConfigManager.UpdateApiUrl(server.Url, "test");
        }
    }

    [Fact]
    public void ConnectionSettings_RefusesATextThatIsNoAbsoluteUriAndAWrongToken()
    {
        var saved = SettingsFile();
        try
        {
            InConnectionSettings(form =>
            {
                // Both refused entries run in the same dialog, so their messages arrive in this
                // order.
                Fill(form, "not a url", Token);
                Fill(form, server.Url, "wrong");
                Assert.True(form.Visible);
                Find<Button>(form, "buttonCancel").PerformClick();
            });

            Assert.Equal("Invalid URI: The format of the URI could not be determined.", messages[0]);
            Assert.Equal("Access Token missing or incorrect. Check Access Token", messages[1]);
            // Refused settings are neither kept nor used.
            Assert.Equal(saved, SettingsFile());
            // The status still reads Connected because the refresh used the unchanged saved
            // settings.
            Assert.Equal("Connected", Find<Label>(mainForm, "labelStatus").Text);
        }
        finally
        {
            JsonConfigManager.UpdateApiUrl(server.Url, "test");
            // The token is restored too, since the refused entry could have touched it.
            JsonConfigManager.UpdateAccessToken(Token);
        }
    }

    [Fact]
    public void ConnectionSettings_ShowHideCancelAndEscape()
    {
        var saved = SettingsFile();
        InConnectionSettings(form =>
        {
            var token = Find<TextBox>(form, "textBoxAccessToken");
            var toggle = Find<Button>(form, "AccessTokenToggle");
            Assert.Equal('*', token.PasswordChar);
            toggle.PerformClick();
            Assert.Equal(('\0', "Hide"), (token.PasswordChar, toggle.Text));
            toggle.PerformClick();
            Assert.Equal(('*', "Show"), (token.PasswordChar, toggle.Text));
            // An unreachable address is typed and then discarded, to check that Cancel does not
            // write it.
            Find<TextBox>(form, "textBoxServiceUrl").Text = "http://127.0.0.1:1";
            Find<Button>(form, "buttonCancel").PerformClick();
        });
        InConnectionSettings(form =>
        {
            Find<TextBox>(form, "textBoxServiceUrl").Text = "http://127.0.0.1:1";
            // With no real keystroke available, the protected OnKeyPress is invoked directly with
            // character 27, Escape.
            typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { new KeyPressEventArgs((char)27) });
        });

        // Neither Cancel nor Escape changed the file or raised a message.
        Assert.Equal(saved, SettingsFile());
        Assert.Empty(messages);
    }

    [Fact]
    public void RegisterTerminals_OfTwoPrintTypes_AndAnEmptyNameShowsTheServersFault()
    {
        // Random suffixes keep the names unique. They are added to terminals first so that Dispose
        // unregisters them even if an assertion fails.
        var pdf = "PDF-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        var label = "ZPL-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        terminals.AddRange(new[] { pdf, label });
        void RegisterInForm(string name, string printer, string printType)
        {
            Find<TextBox>(mainForm, "textBoxName").Text = name;
            Find<ComboBox>(mainForm, "comboBoxPrinter").SelectedItem = printer;
            var types = Find<ComboBox>(mainForm, "comboBoxPrintType");
            // The items are PrintTypeData objects from the server, so the wanted one is chosen by
            // Name.
            types.SelectedItem = types.Items.Cast<PrintTypeData>().Single(t => t.Name == printType);
            Find<Button>(mainForm, "buttonRegister").PerformClick();
        }

        RegisterInForm(pdf, "PDF", PrintTypes.Generic);
        RegisterInForm(label, "Labels", PrintTypes.ZPL);
        RegisterInForm("", "Labels", PrintTypes.ZPL);

        Assert.Contains(Listed(), row => row.SequenceEqual(new[] { pdf, "PDF", PrintTypes.Generic }));
        Assert.Contains(Listed(), row => row.SequenceEqual(new[] { label, "Labels", PrintTypes.ZPL }));
        // Only the empty name produced a message.
        Assert.Equal(new[] { "Print terminal name must not be empty." }, messages);
        // What a print service reads when it starts.
        var printApiClient = new PrintApiClient();
        // A fresh host reads the configuration as a separately started print service would.
        var configurationHost = new DriverConfigurationHost(printApiClient);
        configurationHost.ReadConfiguration();
        Assert.True(configurationHost.IsConfigured(pdf) && configurationHost.IsConfigured(label));
        // A reload that gets no terminals back keeps those read before.
        JsonConfigManager.Settings.ApiUrl = server.Url + "/gone";
        printApiClient.ReloadBaseAddress();
        JsonConfigManager.Settings.ApiUrl = server.Url;
        configurationHost.ReloadConfiguration();
        Assert.True(configurationHost.IsConfigured(pdf) && configurationHost.IsConfigured(label));
    }

    [Fact]
    public void UnregisterTerminal_LeavesTheListAndQueuesItsRemoval()
    {
        var list = Find<ListView>(mainForm, "listViewTerminals");
        // Selects the terminal registered in the constructor.
        list.Items.Cast<ListViewItem>().Single(i => i.Text == terminals[0]).Selected = true;

        Find<Button>(mainForm, "buttonUnregister").PerformClick();

        Assert.DoesNotContain(Listed(), row => row[0] == terminals[0]);
        Assert.Empty(messages);
        // After unregistering, a single request with DataXml "REMOVE" waits for that terminal.
        Assert.Single(Assert.IsType<List<PrintRequestData>>(api.GetPrintRequests(terminals[0], "1.0.0.0")), r => r.DataXml == "REMOVE");
        // Dropped from terminals so Dispose does not unregister it again.
        terminals.RemoveAt(0);
    }

    public void Dispose()
    {
        watcher.Dispose();
        mainForm.Close();
        // Unregisters every terminal the test left registered, keeping the shared server clean for
        // the next test.
        terminals.ForEach(terminal => api.Unregister(terminal));
    }
}
