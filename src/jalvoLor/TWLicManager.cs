/*
 * Keeps the product's licence in a JSON file and changes it through a licence server reached over
 * HTTP. Every server action posts the product code and a key to the server URL plus the action
 * name, writes or deletes the file on a granted answer, and reloads it. Load is the one place that
 * sets License and FaultMessage and raises LicenseChanged. An unreachable server leaves the file
 * alone and only sets NoInternetDetected.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace jalvoLor;

/// <summary>
/// Keeps the licence in a JSON file that it writes itself, and asks the licence server over HTTP for a trial,
/// an activation or a deactivation.
/// </summary>
public class TWLicManager : ITWLicManager
{
    /// <summary>
    /// One client is shared by all instances; a request that runs past 15 seconds is cancelled and
    /// reported like an unreachable server.
    /// </summary>
    private static readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(15) };
    private readonly Uri _serverUrl;
    private readonly ILogger<TWLicManager> _logger;

    public TWLicManager(string productName, string productCode, Uri? storeUrl, Uri serverUrl, string licensePath,
        ILogger<TWLicManager> logger)
    {
        ProductName = productName;
        ProductCode = productCode;
        StoreUrl = storeUrl;
        _serverUrl = serverUrl;
        LicensePath = licensePath;
        _logger = logger;
        // The file is read before any listener can subscribe, so views read the state when they
        // are created rather than from this first event.
        Load();
    }

    public string ProductName { get; }
    public string ProductCode { get; }
    public Uri? StoreUrl { get; }
    public string LicensePath { get; }
    public TWLicense? License { get; private set; }
    public bool IsValid => License?.IsValidAt(DateTime.UtcNow) == true;
    public bool Faulted => FaultMessage.Length > 0;
    public string FaultMessage { get; private set; } = "";
    public bool NoInternetDetected { get; private set; }
    public DateTime? LastChecked { get; private set; }

    public event EventHandler? LicenseChanged;

    public Task<(bool Success, string Message)> GetTrialAsync() => AskServerAsync("trial", null);

    public Task<(bool Success, string Message)> ActivateAsync(string key) => AskServerAsync("activate", key);

    /// <summary>
    /// Without a licence the key sent is null.
    /// </summary>
    public Task<(bool Success, string Message)> DeactivateAsync() => AskServerAsync("deactivate", License?.Key);

    public void ClearLicenseData()
    {
        // File.Delete does not throw when the file is already gone; the reload then clears License
        // and any fault.
        File.Delete(LicensePath);
        _logger.LogInformation("License data cleared: {Path}", LicensePath);
        Load();
    }

    private async Task<(bool Success, string Message)> AskServerAsync(string action, string? key)
    {
        Answer? answer;
        try
        {
            // The action resolves against the server URL as a relative URI, so a URL ending in a
            // slash keeps its path, and a base ending in /api/ posts to /api/trial. The web
            // options send productCode and key in camel case.
            using var response = await _http.PostAsJsonAsync(new Uri(_serverUrl, action),
                new { ProductCode, Key = key }, JsonSerializerOptions.Web);
            answer = await response.Content.ReadFromJsonAsync<Answer>(JsonSerializerOptions.Web);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            _logger.LogWarning(ex, "License server {Url} could not be reached", _serverUrl);
            NoInternetDetected = true;
            LicenseChanged?.Invoke(this, EventArgs.Empty);
            return (false, $"The license server {_serverUrl} could not be reached: {ex.Message}");
        }

        NoInternetDetected = false;
        LastChecked = DateTime.UtcNow;
        var granted = answer?.Granted == true;
        _logger.LogInformation("License server answered {Action}: granted {Granted}", action, granted);
        if (granted && action == "deactivate")
        {
            File.Delete(LicensePath);
        }
        else if (granted)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(LicensePath))!);
            File.WriteAllText(LicensePath, JsonSerializer.Serialize(answer!.License, JsonSerializerOptions.Web));
        }
        // Reloading raises LicenseChanged, so even a refusal refreshes LastChecked and
        // NoInternetDetected in the views.
        Load();
        return (granted, answer?.Message ?? $"The license server gave no answer to {action}.");
    }

    /// <summary>Reads the licence file, if there is one, and tells the listeners.</summary>
    private void Load()
    {
        // Both are reset first, so a missing file means no licence and no fault, and a failed read
        // leaves License null.
        License = null;
        FaultMessage = "";
        try
        {
            if (File.Exists(LicensePath))
            {
                License = JsonSerializer.Deserialize<TWLicense>(File.ReadAllText(LicensePath), JsonSerializerOptions.Web);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            _logger.LogError(ex, "License file {Path} could not be read", LicensePath);
            FaultMessage = $"The license file {LicensePath} could not be read: {ex.Message}";
        }
        LicenseChanged?.Invoke(this, EventArgs.Empty);
    }

    private record Answer(bool Granted, string? Message, TWLicense? License);
}
