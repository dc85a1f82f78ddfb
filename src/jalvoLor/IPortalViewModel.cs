/*
 * Defines the portal's bindable state, its three licence actions and the events through which the
 * view model asks the view to prompt or navigate. The prompt event returns the user's answer as a
 * task, so the view model awaits the dialog before it acts.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using jalvoLor.Common;

namespace jalvoLor;

/// <summary>What LMPortalView binds and the events it answers.</summary>
public interface IPortalViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// The arguments are the message, the caption and the buttons to show.
    /// </summary>
    event Func<string, string, TWMessageBoxButtons, Task<TWDialogResult>>? PromptForDeleteLicenseEvent;
    event Action<Uri>? NavigateToStoreEvent;
    event Action<Uri>? NavigateToUserPortalEvent;

    bool InvalidLicenseViewVisibility { get; }
    bool ValidLicenseViewVisibility { get; }
    bool Faulted { get; }
    string FaultMessage { get; }
    bool StoreLinkVisible { get; }
    string EntryKey { get; set; }
    bool ActivateEnable { get; }
    string? ActivatedMessage { get; }
    bool? ActivatedSuccess { get; }
    string GetTrialLicenseToolTip { get; }
    string EntryKeyToolTip { get; }
    string ActivateWithKeyToolTip { get; }
    string DeactivateLicenseToolTip { get; }
    string ClearLicenseDataToolTip { get; }
    IRelayCommand GoToStoreCommand { get; }
    IAsyncRelayCommand ClearLicenseDataCommand { get; }

    Task GetTrialLicense();
    Task ActivateWithKey();
    Task DeactivateLicense();
}
