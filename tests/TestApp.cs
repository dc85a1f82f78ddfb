/*
 * Runs the example's App on the headless platform so that tests get its theme; the assembly
 * attribute points the headless test runner at BuildAvaloniaApp.
 */
using Avalonia;
using Avalonia.Headless;
using dalroLix.Avalonia.Example;

[assembly: AvaloniaTestApplication(typeof(dalroLix.Avalonia.Tests.TestApp))]

namespace dalroLix.Avalonia.Tests;

/// <summary>The example's App on the headless platform.</summary>
public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
