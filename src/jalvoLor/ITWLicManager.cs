/*
 * Describes the licence manager: its product settings, the current licence and fault state, and
 * server actions that each return a success flag with a message to show. LicenseChanged tells
 * listeners to read all of it again.
 */
namespace jalvoLor;

/// <summary>The product's licence, and the licence server's actions that change it.</summary>
public interface ITWLicManager
{
    string ProductName { get; }
    string ProductCode { get; }
    Uri? StoreUrl { get; }
    string LicensePath { get; }
    TWLicense? License { get; }
    bool IsValid { get; }
    bool Faulted { get; }
    string FaultMessage { get; }
    bool NoInternetDetected { get; }
    DateTime? LastChecked { get; }

    event EventHandler? LicenseChanged;

    Task<(bool Success, string Message)> GetTrialAsync();
    Task<(bool Success, string Message)> ActivateAsync(string key);
    Task<(bool Success, string Message)> DeactivateAsync();
    void ClearLicenseData();
}
