/*
 * Backs the portal view by passing the user's actions to the licence manager and keeping the
 * outcome for the status panel. Every licence-derived property reads the manager on each get, and
 * a LicenseChanged event refreshes them all at once; only EntryKey, ActivatedMessage and
 * ActivatedSuccess are stored here. Each action ends in Report, so the last outcome replaces the
 * one before.
 */
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using jalvoLor.Common;

namespace jalvoLor;

public partial class PortalViewModel : ObservableObject, IPortalViewModel
{
    private readonly ITWLicManager _lm;

    /// <summary>
    /// Each change of the key also re-raises ActivateEnable, so the Activate button follows the key
    /// as it is typed.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ActivateEnable))]
    private string _entryKey = "";

    [ObservableProperty]
    private string? _activatedMessage;

    // Null until the first action, so the status panel stays neutral.
    [ObservableProperty]
    private bool? _activatedSuccess;

    public PortalViewModel(ITWLicManager lm)
    {
        _lm = lm;
        // An empty name tells the bindings that every value may have changed: all derive from the licence.
        _lm.LicenseChanged += (_, _) => OnPropertyChanged(string.Empty);
    }

    public event Func<string, string, TWMessageBoxButtons, Task<TWDialogResult>>? PromptForDeleteLicenseEvent;
    public event Action<Uri>? NavigateToStoreEvent;
    public event Action<Uri>? NavigateToUserPortalEvent;

    public bool InvalidLicenseViewVisibility => !_lm.IsValid;
    public bool ValidLicenseViewVisibility => _lm.IsValid;
    public bool Faulted => _lm.Faulted;
    public string FaultMessage => _lm.FaultMessage;
    public bool StoreLinkVisible => _lm.StoreUrl != null;
    /// <summary>
    /// The key must be four groups of four ASCII letters or digits joined by hyphens:
    /// ABCD-1234-EFGH-5678 matches, while a trailing exclamation mark or a missing group does not.
    /// </summary>
    public bool ActivateEnable => KeyPattern().IsMatch(EntryKey);

    public string GetTrialLicenseToolTip => "Ask the license server for a trial license";
    public string EntryKeyToolTip => "The license key you bought, as XXXX-XXXX-XXXX-XXXX";
    public string ActivateWithKeyToolTip => "Activate this product with the key";
    public string DeactivateLicenseToolTip => "Release this activation at the license server";
    public string ClearLicenseDataToolTip => "Delete the license file on this computer";

    public async Task GetTrialLicense() => Report(await _lm.GetTrialAsync());

    public async Task ActivateWithKey() => Report(await _lm.ActivateAsync(EntryKey));

    public async Task DeactivateLicense() => Report(await _lm.DeactivateAsync());

    [RelayCommand]
    private void GoToStore()
    {
        if (_lm.StoreUrl != null)
        {
            NavigateToStoreEvent?.Invoke(_lm.StoreUrl);
        }
    }

    [RelayCommand]
    private async Task ClearLicenseData()
    {
        // With no subscriber no dialog can be shown, so the answer counts as No and nothing is
        // deleted.
        var answer = PromptForDeleteLicenseEvent == null
            ? TWDialogResult.No
            : await PromptForDeleteLicenseEvent($"Delete the license file {_lm.LicensePath}?", "Clear License Data",
                TWMessageBoxButtons.YesNo);
        if (answer == TWDialogResult.Yes)
        {
            _lm.ClearLicenseData();
            // Clearing reports success without asking the server.
            Report((true, "License data cleared."));
        }
    }

    private void Report((bool Success, string Message) outcome)
    {
        ActivatedSuccess = outcome.Success;
        ActivatedMessage = outcome.Message;
    }

    [GeneratedRegex("^[A-Za-z0-9]{4}(-[A-Za-z0-9]{4}){3}$")]
    private static partial Regex KeyPattern();
}
