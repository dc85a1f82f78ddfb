/*
 * Lists what the licence view shows, with one text value per row plus two flags for colouring the
 * validity and trial rows, and the action that opens the licence folder.
 */
using System.ComponentModel;

namespace twLM;

/// <summary>What CurrentLicenseView binds: each value as text, empty where it does not apply so that its row hides.</summary>
public interface ICurrentLicenseViewModel : INotifyPropertyChanged
{
    string AuthorizationType { get; }
    string ProductName { get; }
    string ProductCode { get; }
    string LicenseKey { get; }
    string LicenseType { get; }
    string IsValid { get; }
    bool IsValidColor { get; }
    string IsTrial { get; }
    bool IsTrialColor { get; }
    string Status { get; }
    string StartDate { get; }
    string ValidityPeriod { get; }
    string DaysRemaining { get; }
    string LastChecked { get; }
    string MaxActivations { get; }
    string TimesActivated { get; }
    string TotalCount { get; }
    string SubscriptionGracePeriod { get; }
    string ValidityWithGracePeriod { get; }
    string IsGracePeriodStarted { get; }
    string GracePeriodEndDateTime { get; }
    string GracePeriodHoursRemaining { get; }
    string NoInternetDetected { get; }
    string LicensePath { get; }

    Task ExploreLicensePathAsync();
}
