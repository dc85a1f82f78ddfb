/*
 * Presents the shared licence manager's current licence as text for the licence view. Each
 * property is recomputed from the manager and the current UTC time when it is read, and
 * LicenseChanged refreshes them all; nothing here raises a change as time passes. Without a
 * licence most values are empty strings, which hides their rows.
 */
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using jalvoLor;

namespace twLM;

public class CurrentLicenseViewModel : ObservableObject, ICurrentLicenseViewModel
{
    private readonly ITWLicManager _lm;

    public CurrentLicenseViewModel(ITWLicManager lm)
    {
        _lm = lm;
        // An empty name tells the bindings that every value may have changed: all derive from the licence.
        _lm.LicenseChanged += (_, _) => OnPropertyChanged(string.Empty);
    }

    private TWLicense? License => _lm.License;
    private static DateTime Now => DateTime.UtcNow;
    private bool GracePeriodStarted => License?.IsGracePeriodStartedAt(Now) == true;

    public string AuthorizationType => License?.AuthorizationType ?? "";
    public string ProductName => _lm.ProductName;
    public string ProductCode => _lm.ProductCode;
    public string LicenseKey => License?.Key ?? "";
    public string LicenseType => License?.LicenseType ?? "";
    public string IsValid => _lm.IsValid.ToString();
    public bool IsValidColor => _lm.IsValid;
    public string IsTrial => License?.IsTrial.ToString() ?? "";
    public bool IsTrialColor => License?.IsTrial == true;
    public string Status => License?.StatusAt(Now) ?? "No license";
    public string StartDate => License?.StartDate.ToString("u") ?? "";
    public string ValidityPeriod => License?.ValidTo.ToString("u") ?? "";
    /// <summary>
    /// Whole days to ValidTo, truncated and held at zero once it has passed: 12 days and 5 hours
    /// shows 12.
    /// </summary>
    public string DaysRemaining => License?.DaysRemainingAt(Now).ToString() ?? "";
    public string LastChecked => _lm.LastChecked?.ToString("u") ?? "";
    public string MaxActivations => License?.MaxActivations.ToString() ?? "";
    public string TimesActivated => License?.TimesActivated.ToString() ?? "";
    public string TotalCount => License?.TotalCount.ToString() ?? "";
    public string SubscriptionGracePeriod => License == null ? "" : $"{License.GracePeriodHours} hours";
    public string ValidityWithGracePeriod => License?.ValidityWithGracePeriod.ToString("u") ?? "";
    public string IsGracePeriodStarted => License == null ? "" : GracePeriodStarted.ToString();
    /// <summary>
    /// Both grace values stay blank until ValidTo has passed; the end reuses the formatted
    /// ValidityWithGracePeriod text.
    /// </summary>
    public string GracePeriodEndDateTime => GracePeriodStarted ? ValidityWithGracePeriod : "";
    public string GracePeriodHoursRemaining => GracePeriodStarted ? License!.GracePeriodHoursRemainingAt(Now).ToString() : "";
    /// <summary>
    /// Empty rather than False unless the last request failed to reach the server, so the row shows
    /// only then.
    /// </summary>
    public string NoInternetDetected => _lm.NoInternetDetected ? "True" : "";
    public string LicensePath => _lm.LicensePath;

    /// <summary>
    /// Opens the folder that holds the licence file, resolving a relative path against the working
    /// directory first. The work is done synchronously, and a completed task is returned.
    /// </summary>
    public Task ExploreLicensePathAsync()
    {
        // The shell opens a folder in the desktop's file manager.
        Process.Start(new ProcessStartInfo(Path.GetDirectoryName(Path.GetFullPath(LicensePath))!) { UseShellExecute = true });
        return Task.CompletedTask;
    }
}
