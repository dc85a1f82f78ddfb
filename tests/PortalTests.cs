/*
 * Tests the portal end to end on Avalonia's headless platform, building services the way the
 * example host does with a fresh temporary licence path per test. Open writes the file, builds the
 * services against a server URL and shows the portal; helpers then find controls by their visible
 * labels and read the licence rows. Server answers come from a local HttpListener that refuses
 * every request and echoes its path, or from a free port where nothing listens.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Threading;
using dalroLix.Avalonia.Example;
using dalroLix.Avalonia.Views;
using jalvoLor;
using Microsoft.Extensions.DependencyInjection;

namespace dalroLix.Avalonia.Tests;

/// <summary>The portal as the example host joins it, each job through its view and view model.</summary>
public class PortalTests : IDisposable
{
    // Ended on 2025-02-01 and its 48-hour grace period on 2025-02-03, so it never passes the licence check.
    private const string ExpiredLicense = """
        {"key":"ABCD-1234-EFGH-5678","licenseType":"Subscription","authorizationType":"Key","isTrial":false,
         "startDate":"2025-01-01T00:00:00Z","validTo":"2025-02-01T00:00:00Z","gracePeriodHours":48,
         "maxActivations":3,"timesActivated":1,"totalCount":1}
        """;

    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own file name, which Dispose
    /// removes again.
    /// </summary>
    private readonly string _licensePath = Path.Combine(Path.GetTempPath(), $"dalrolix-{Guid.NewGuid()}.json");

    /// <summary>
    /// File.Delete ignores a file that was never written.
    /// </summary>
    public void Dispose() => File.Delete(_licensePath);

    [AvaloniaFact]
    public void PortalOpensUnlicensed()
    {
        var window = Open();

        Assert.True(Label(window, "Get A Trial License").IsEffectivelyVisible);
        Assert.True(Label(window, "Our Store").IsEffectivelyVisible);
        Assert.False(Label(window, "License Management").IsEffectivelyVisible);
        Assert.False(Label(window, "License Manager Faulted").IsEffectivelyVisible);
        var rows = Rows(window);
        Assert.Equal("dalroLix Example", rows["Product Name:"]);
        Assert.Equal("False", rows["Is Valid:"]);
        Assert.Equal("No license", rows["Status:"]);
        // Rows with an empty value are hidden, so with no licence the key row is absent from Rows.
        Assert.False(rows.ContainsKey("License Key:"));
    }

    [AvaloniaFact]
    public void ExpiredLicenseShowsItsDatesAndIsNotValid()
    {
        var window = Open(ExpiredLicense);

        Assert.True(Label(window, "Get A Trial License").IsEffectivelyVisible);
        Assert.False(Label(window, "License Management").IsEffectivelyVisible);
        var rows = Rows(window);
        Assert.Equal("ABCD-1234-EFGH-5678", rows["License Key:"]);
        Assert.Equal("2025-01-01 00:00:00Z", rows["Start Date:"]);
        Assert.Equal("2025-02-01 00:00:00Z", rows["Validity Period:"]);
        Assert.Equal("2025-02-03 00:00:00Z", rows["Grace Period End:"]);
        // Both counts are held at zero once their time has passed rather than going negative.
        Assert.Equal("0", rows["Days Remaining:"]);
        Assert.Equal("True", rows["Grace Period Started:"]);
        Assert.Equal("0", rows["Grace Period Hours Remaining:"]);
        Assert.Equal("False", rows["Is Valid:"]);
        Assert.Equal("Expired", rows["Status:"]);
    }

    [AvaloniaFact]
    public void CorruptLicenseFileShowsTheFault()
    {
        var window = Open("{ not json");

        Assert.True(Label(window, "License Manager Faulted").IsEffectivelyVisible);
        // The fault text names the licence file that failed to parse.
        Assert.Contains(_licensePath, Sibling<TextBox>(window, "License Manager Faulted").Text);
        Assert.Equal("No license", Rows(window)["Status:"]);
    }

    [AvaloniaFact]
    public async Task TrialRefusedShowsTheServersMessageInRed()
    {
        using var server = new HttpListener();
        var window = Open(serverUrl: Refusing(server));

        await Vm(window).GetTrialLicense();

        Assert.Equal("Refused by the test: /trial", Sibling<TextBox>(window, "Status").Text);
        // The Status label sits in a panel whose parent is the status Border; a refusal gives that
        // Border the Failure border colour.
        var border = (Border)Label(window, "Status").Parent!.Parent!;
        Assert.Equal(Color.Parse("#F44336"), ((ISolidColorBrush)border.BorderBrush!).Color);
        // Any parsed answer sets LastChecked, which makes its row appear even on a refusal.
        Assert.True(Rows(window).ContainsKey("Last Checked:"));
        Assert.False(File.Exists(_licensePath));
    }

    [AvaloniaFact]
    public async Task UnreachableServerIsReported()
    {
        // No server listens at the default URL, so the connection fails and the manager sets
        // NoInternetDetected.
        var window = Open();

        await Vm(window).GetTrialLicense();

        Assert.Contains("could not be reached", Sibling<TextBox>(window, "Status").Text);
        Assert.Equal("True", Rows(window)["No Internet Detected:"]);
    }

    [AvaloniaFact]
    public async Task ActivateNeedsAWellFormedKeyAndIsRefused()
    {
        using var server = new HttpListener();
        var window = Open(serverUrl: Refusing(server));
        var key = window.GetLogicalDescendants().OfType<TextBox>().Single(box => box.Name == "teKeyEntry");
        var activate = window.GetLogicalDescendants().OfType<Button>().Single(button => "Activate".Equals(button.Content));

        Assert.False(activate.IsEnabled);
        // The exclamation mark is not a letter or digit, so the key pattern fails and the button
        // stays disabled.
        key.Text = "ABCD-1234-EFGH-567!";
        Assert.False(activate.IsEnabled);
        key.Text = "ABCD-1234-EFGH-5678";
        Assert.True(activate.IsEnabled);
        await Vm(window).ActivateWithKey();

        Assert.Equal("Refused by the test: /activate", Sibling<TextBox>(window, "Status").Text);
    }

    [AvaloniaFact]
    public void OurStoreHandsTheStoreUrlToNavigation()
    {
        // The view model alone: the view would hand the URL on to the desktop's browser.
        var portal = Program.BuildServices("http://127.0.0.1:1/", _licensePath).GetRequiredService<IPortalViewModel>();
        Uri? navigated = null;
        portal.NavigateToStoreEvent += uri => navigated = uri;

        portal.GoToStoreCommand.Execute(null);

        Assert.Equal(new Uri("https://store.example.com/dalrolix-example"), navigated);
    }

    [AvaloniaFact]
    public async Task ClearLicenseDataAsksAndClearsOnlyOnYes()
    {
        // A corrupt file makes the fault visible, so the test can see it survive a No and vanish
        // after a Yes.
        var window = Open("{ not json");

        await ClearAnswering(window, "No");
        Assert.True(File.Exists(_licensePath));
        Assert.True(Label(window, "License Manager Faulted").IsEffectivelyVisible);

        // Yes deletes the file, and the reload clears the fault and shows the unlicensed view.
        await ClearAnswering(window, "Yes");
        Assert.False(File.Exists(_licensePath));
        Assert.False(Label(window, "License Manager Faulted").IsEffectivelyVisible);
        Assert.True(Label(window, "Get A Trial License").IsEffectivelyVisible);
        Assert.Equal("License data cleared.", Sibling<TextBox>(window, "Status").Text);
    }

    [AvaloniaFact]
    public async Task DeactivationRefusedKeepsTheFile()
    {
        using var server = new HttpListener();
        var window = Open(ExpiredLicense, Refusing(server));

        // A refusal leaves the file in place, and the reload reads the same expired licence again.
        await Vm(window).DeactivateLicense();

        Assert.Equal("Refused by the test: /deactivate", Sibling<TextBox>(window, "Status").Text);
        Assert.True(File.Exists(_licensePath));
        Assert.Equal("Expired", Rows(window)["Status:"]);
    }

    /// <summary>Opens the portal as the example host does; by default no server listens at its URL.</summary>
    private Window Open(string? licenseJson = null, string? serverUrl = null)
    {
        // The file is written before the services are built because the manager reads it in its
        // constructor.
        if (licenseJson != null)
        {
            File.WriteAllText(_licensePath, licenseJson);
        }
        DIServiceProvider.Instance = Program.BuildServices(serverUrl ?? $"http://127.0.0.1:{FreePort()}/", _licensePath);
        var window = new Window { Content = new LMPortalView() };
        window.Show();
        // Running the dispatcher's queued jobs lets the views load and bind before the test reads
        // them.
        Dispatcher.UIThread.RunJobs();
        return window;
    }

    private static IPortalViewModel Vm(Window window) => (IPortalViewModel)((Control)window.Content!).DataContext!;

    private static TextBlock Label(Window window, string text) =>
        window.GetLogicalDescendants().OfType<TextBlock>().First(label => label.Text == text);

    /// <summary>
    /// Finds the single control of type T beside the label in the label's parent panel, such as the
    /// TextBox that shows the status message.
    /// </summary>
    private static T Sibling<T>(Window window, string label) => ((Panel)Label(window, label).Parent!).Children.OfType<T>().Single();

    /// <summary>The shown rows of the current licence, by their labels.</summary>
    private static Dictionary<string, string?> Rows(Window window) =>
        window.GetLogicalDescendants().OfType<CurrentLicenseView>().Single().GetLogicalDescendants().OfType<Grid>()
            .Where(row => row.IsVisible)
            .ToDictionary(row => ((TextBlock)row.Children[0]).Text!, row => ((TextBox)row.Children[1]).Text);

    /// <summary>Clears the licence data, answering the portal's own dialog with the named button.</summary>
    private static async Task ClearAnswering(Window window, string answer)
    {
        // The command is started but not awaited, so its prompt can be answered first; RunJobs
        // lets the dialog open as the one window that the portal window owns.
        var clearing = Vm(window).ClearLicenseDataCommand.ExecuteAsync(null);
        Dispatcher.UIThread.RunJobs();
        var dialog = Assert.Single(window.OwnedWindows);
        dialog.GetLogicalDescendants().OfType<Button>().Single(button => answer.Equals(button.Content))
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // Awaiting afterwards lets the command finish acting on the answer before the test checks
        // the file.
        await clearing;
    }

    /// <summary>Answers every request with a refusal that names the action, as the licence server may.</summary>
    private static string Refusing(HttpListener server)
    {
        var url = $"http://127.0.0.1:{FreePort()}/";
        server.Prefixes.Add(url);
        server.Start();
        // The loop runs in the background while the listener is listening, answering each request
        // with granted false and a message that names its path, such as /trial.
        _ = Task.Run(async () =>
        {
            while (server.IsListening)
            {
                var context = await server.GetContextAsync();
                var answer = $$"""{"granted":false,"message":"Refused by the test: {{context.Request.Url!.AbsolutePath}}"}""";
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(answer));
                context.Response.Close();
            }
        });
        return url;
    }

    private static int FreePort()
    {
        // Binding to port 0 lets the system choose a free port; the probe is disposed on return,
        // which frees the port for the caller.
        using var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        return ((IPEndPoint)probe.LocalEndpoint).Port;
    }
}
