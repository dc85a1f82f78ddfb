/*
 * Hosts the license portal screen. When loaded, it resolves a view model, a license manager and a
 * logger from the DI container, sets the view model as the data context and subscribes to three of
 * its events. The delete-license prompt event is answered by a small modal window built in code,
 * which returns the button the user clicked as a dialog result. The two navigation events open a
 * URI in the system browser. OnUnloaded removes the subscriptions made on load.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using jalvoLor;
using jalvoLor.Common;

namespace dalroLix.Avalonia.Views;

public partial class LMPortalView : UserControl
{
    private ITWLicManager? _lm;
    /// <summary>
    /// Null until OnLoaded runs, and stays null if the provider or the registration is missing;
    /// each use checks for null first.
    /// </summary>
    private IPortalViewModel? _pvm;
    private ILogger<LMPortalView>? _logger;

    public LMPortalView()
    {
        InitializeComponent();
        
        // Service lookup is deferred to the Loaded event instead of running in the constructor,
        // and OnUnloaded undoes the subscriptions made there.
        Loaded += OnLoaded;
    }

    private void OnLoaded(object? sender, RoutedEventArgs e)
    {
        // Get services from DI
        _lm = DIServiceProvider.Instance?.GetService<ITWLicManager>();
        _pvm = DIServiceProvider.Instance?.GetService<IPortalViewModel>();
        _logger = DIServiceProvider.Instance?.GetService<ILogger<LMPortalView>>();
        
        if (_pvm != null)
        {
            // Use the injected ViewModel from DI
            DataContext = _pvm;
            
            // Wire up the modal dialog handlers
            _pvm.PromptForDeleteLicenseEvent += OnPromptForDeleteLicense;
            _pvm.NavigateToStoreEvent += OnNavigateToStore;
            _pvm.NavigateToUserPortalEvent += OnNavigateToUserPortal;
            
            _logger?.LogInformation("LMPortalView loaded successfully");
        }
        else
        {
            _logger?.LogError("Failed to initialize LMPortalView - IPortalViewModel not available from DI");
        }
    }

    /// <summary>
    /// Any exception from building or showing the dialog is logged and answered with No, so the
    /// caller gets a result instead of an exception.
    /// </summary>
    private async Task<TWDialogResult> OnPromptForDeleteLicense(string message, string title, TWMessageBoxButtons buttons)
    {
        try
        {
            var result = await ShowMessageBoxAsync(message, title, buttons);
            _logger?.LogInformation("User responded to delete license prompt: {Result}", result);
            return result;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error showing delete license prompt");
            return TWDialogResult.No; // Safe default
        }
    }

    private async Task<TWDialogResult> ShowMessageBoxAsync(string message, string title, TWMessageBoxButtons buttons)
    {
        // A fixed 400x150, non-resizable window centred on its owner, holding the message above a
        // right-aligned row of buttons.
        var window = new Window
        {
            Title = title,
            Width = 400,
            Height = 150,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            CanResize = false,
            ShowInTaskbar = false
        };

        var panel = new StackPanel
        {
            Margin = new Thickness(20)
        };

        var textBlock = new TextBlock
        {
            Text = message,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 20)
        };

        var buttonPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right
        };

        // Starts as Cancel and changes only when a button is clicked, so closing the window from
        // its title bar returns Cancel.
        TWDialogResult dialogResult = TWDialogResult.Cancel;

        // Add buttons based on the requested button type
        if (buttons == TWMessageBoxButtons.YesNo || buttons == TWMessageBoxButtons.YesNoCancel)
        {
            var yesButton = new Button { Content = "Yes", Width = 75, Margin = new Thickness(0, 0, 10, 0) };
            yesButton.Click += (s, e) =>
            {
                dialogResult = TWDialogResult.Yes;
                window.Close();
            };

            var noButton = new Button { Content = "No", Width = 75, Margin = new Thickness(0, 0, 10, 0) };
            noButton.Click += (s, e) =>
            {
                dialogResult = TWDialogResult.No;
                window.Close();
            };

            buttonPanel.Children.Add(yesButton);
            buttonPanel.Children.Add(noButton);
        }

        if (buttons == TWMessageBoxButtons.YesNoCancel || buttons == TWMessageBoxButtons.OKCancel)
        {
            var cancelButton = new Button { Content = "Cancel", Width = 75 };
            cancelButton.Click += (s, e) =>
            {
                dialogResult = TWDialogResult.Cancel;
                window.Close();
            };
            buttonPanel.Children.Add(cancelButton);
        }
        else if (buttons == TWMessageBoxButtons.OK)
        {
            var okButton = new Button { Content = "OK", Width = 75 };
            okButton.Click += (s, e) =>
            {
                dialogResult = TWDialogResult.OK;
                window.Close();
            };
            buttonPanel.Children.Add(okButton);
        }

        panel.Children.Add(textBlock);
        panel.Children.Add(buttonPanel);
        window.Content = panel;

        // Show as modal dialog
        var owner = TopLevel.GetTopLevel(this) as Window;
        // With no owning Window, Show returns at once without waiting, so dialogResult is still
        // Cancel when the method returns.
        if (owner != null)
        {
            // Completes once a button handler has set dialogResult and closed the window.
            await window.ShowDialog(owner);
        }
        else
        {
            window.Show();
        }

        return dialogResult;
    }

    private void OnNavigateToStore(Uri uri)
    {
        try
        {
            OpenUrlInBrowser(uri);
            _logger?.LogInformation("Navigated to store: {Url}", uri);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to navigate to store URL: {Url}", uri);
        }
    }

    private void OnNavigateToUserPortal(Uri uri)
    {
        try
        {
            OpenUrlInBrowser(uri);
            _logger?.LogInformation("Navigated to user portal: {Url}", uri);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to navigate to user portal URL: {Url}", uri);
        }
    }

    /// <summary>
    /// Shell execution is tried first, so the URI opens with the system's default handler. If that
    /// throws, xdg-open and then open are tried. An exception from the last attempt reaches the
    /// navigation handlers, which log it.
    /// </summary>
    private static void OpenUrlInBrowser(Uri uri)
    {
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = uri.ToString(),
                UseShellExecute = true
            });
        }
        catch
        {
            // Fallback for different platforms
            try
            {
                Process.Start("xdg-open", uri.ToString()); // Linux
            }
            catch
            {
                Process.Start("open", uri.ToString()); // macOS
            }
        }
    }

    protected override void OnUnloaded(RoutedEventArgs e)
    {
        base.OnUnloaded(e);
        
        // Unwire events to prevent memory leaks
        if (_pvm != null)
        {
            // Removes, one for one, the three handlers added in OnLoaded; if the view model was
            // never resolved there is nothing to remove.
            _pvm.PromptForDeleteLicenseEvent -= OnPromptForDeleteLicense;
            _pvm.NavigateToStoreEvent -= OnNavigateToStore;
            _pvm.NavigateToUserPortalEvent -= OnNavigateToUserPortal;
        }
    }
}
