/*
 * Sets up a user control whose data context comes from a view-model factory resolved from the
 * shared service provider once the control has loaded.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Microsoft.Extensions.DependencyInjection;
using twLM;

namespace dalroLix.Avalonia.Views;

public partial class CurrentLicenseView : UserControl
{
    private CurrentLicenseViewModelFactory? _viewModelFactory;
    private ICurrentLicenseViewModel? _viewModel;

    public CurrentLicenseView()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private void OnLoaded(object? sender, RoutedEventArgs e)
    {
        _viewModelFactory = DIServiceProvider.Instance?.GetService<CurrentLicenseViewModelFactory>();
        // A missing provider or factory leaves DataContext unset without raising an error.
        if (_viewModelFactory != null)
        {
            _viewModel = _viewModelFactory.Create();
            DataContext = _viewModel;
        }
    }
}
