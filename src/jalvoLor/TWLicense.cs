namespace jalvoLor;

/// <summary>
/// A licence as the licence server grants it and the licence file keeps it (dates in UTC), with the rules
/// derived from it at a given time.
/// </summary>
public record TWLicense(
    string Key,
    string LicenseType,
    string AuthorizationType,
    bool IsTrial,
    DateTime StartDate,
    DateTime ValidTo,
    int GracePeriodHours,
    int MaxActivations,
    int TimesActivated,
    int TotalCount)
{
    public DateTime ValidityWithGracePeriod => ValidTo.AddHours(GracePeriodHours);

    public bool IsValidAt(DateTime now) => now <= ValidityWithGracePeriod;

    public int DaysRemainingAt(DateTime now) => Math.Max(0, (ValidTo - now).Days);

    public bool IsGracePeriodStartedAt(DateTime now) => now > ValidTo;

    public int GracePeriodHoursRemainingAt(DateTime now) => Math.Max(0, (int)(ValidityWithGracePeriod - now).TotalHours);

    public string StatusAt(DateTime now) => now <= ValidTo ? "Active" : IsValidAt(now) ? "In grace period" : "Expired";
}
