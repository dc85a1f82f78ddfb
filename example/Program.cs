/*
 * Starts the example desktop app and wires the licence portal to one licence manager. After the
 * framework initialises, App builds the services and stores them in DIServiceProvider.Instance
 * before it creates the window, because the portal view resolves its view models from there when
 * it loads.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Themes.Fluent;
using dalroLix.Avalonia.Views;
using jalvoLor;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using twLM;

namespace dalroLix.Avalonia.Example;

/// <summary>The host's part: registers the licence services for an example product and shows the portal.</summary>
public static class Program
{
    [STAThread]
    public static void Main(string[] args) =>
        AppBuilder.Configure<App>().UsePlatformDetect().WithInterFont().StartWithClassicDesktopLifetime(args);

    /// <summary>
    /// All three services are singletons, so the portal view model and every current-licence view
    /// model the factory makes listen to the same manager's LicenseChanged event. The manager reads
    /// the licence file in its constructor, when it is first resolved.
    /// </summary>
    public static IServiceProvider BuildServices(string licenseServerUrl, string licensePath) => new ServiceCollection()
        .AddLogging(logging => logging.AddConsole())
        .AddSingleton<ITWLicManager>(services => new TWLicManager("dalroLix Example", "DLX-EXAMPLE",
            new Uri("https://store.example.com/dalrolix-example"), new Uri(licenseServerUrl), licensePath,
            services.GetRequiredService<ILogger<TWLicManager>>()))
        .AddSingleton<IPortalViewModel, PortalViewModel>()
        .AddSingleton<CurrentLicenseViewModelFactory>()
        .BuildServiceProvider();
}

public class App : Application
{
    public override void Initialize() => Styles.Add(new FluentTheme());

    public override void OnFrameworkInitializationCompleted()
    {
        // Each environment variable overrides its default when set: LICENSE_SERVER_URL for the
        // server, and LICENSE_FILE for the licence path, which otherwise is example-license.json
        // under the user's application-data folder.
        DIServiceProvider.Instance = Program.BuildServices(
            Environment.GetEnvironmentVariable("LICENSE_SERVER_URL") ?? "http://127.0.0.1:5080/",
            Environment.GetEnvironmentVariable("LICENSE_FILE") ?? Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "dalroLix", "example-license.json"));
        // Only a classic desktop lifetime gets a main window here.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new Window { Title = "dalroLix License Portal", Width = 720, Height = 760, Content = new LMPortalView() };
        }
        base.OnFrameworkInitializationCompleted();
    }
}
