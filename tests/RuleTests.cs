/*
 * Tests the licence's time rules and the status converters on fixed values, with no window or
 * server. The licence ends with a 48-hour grace period, and the rules are checked before its end,
 * inside the grace period and just after it.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using dalroLix.Avalonia.Converters;
using jalvoLor;

namespace dalroLix.Avalonia.Tests;

public class RuleTests
{
    // Ended on 2025-02-01 and its 48-hour grace period on 2025-02-03: the rules are asked at times before that.
    private static readonly TWLicense License = new("ABCD-1234-EFGH-5678", "Subscription", "Key", false,
        Utc(2025, 1, 1), Utc(2025, 2, 1), 48, 3, 1, 1);

    [Fact]
    public void RulesFollowTheValidityAndTheGracePeriod()
    {
        var active = Utc(2025, 1, 20);
        Assert.True(License.IsValidAt(active));
        Assert.Equal("Active", License.StatusAt(active));
        // Twelve whole days are left before ValidTo, so DaysRemainingAt gives 12.
        Assert.Equal(12, License.DaysRemainingAt(active));
        Assert.False(License.IsGracePeriodStartedAt(active));

        var inGrace = Utc(2025, 2, 2);
        Assert.True(License.IsValidAt(inGrace));
        Assert.Equal("In grace period", License.StatusAt(inGrace));
        Assert.Equal(0, License.DaysRemainingAt(inGrace));
        Assert.True(License.IsGracePeriodStartedAt(inGrace));
        // One day into the 48-hour grace period, 24 hours remain.
        Assert.Equal(24, License.GracePeriodHoursRemainingAt(inGrace));
        // The grace period's last instant still counts as valid, because the check is less than or
        // equal.
        Assert.True(License.IsValidAt(Utc(2025, 2, 3)));

        // One second later the licence has expired, and the remaining hours are held at zero.
        var expired = Utc(2025, 2, 3).AddSeconds(1);
        Assert.False(License.IsValidAt(expired));
        Assert.Equal("Expired", License.StatusAt(expired));
        Assert.Equal(0, License.GracePeriodHoursRemainingAt(expired));
    }

    [Fact]
    public void ConvertersColourEachStatus()
    {
        var activation = new ActivationStatusColorConverter();
        Assert.Equal(Color.Parse("#4CAF50"), Colour(activation, true, "Border"));
        Assert.Equal(Color.Parse("#FFEBEE"), Colour(activation, false, "Background"));
        // A null outcome picks the Neutral set, whose foreground is a colour name rather than hex.
        Assert.Equal(Colors.Black, Colour(activation, null, "Foreground"));
        Assert.Equal(Color.Parse("#2E7D32"), Colour(new IsValidColorConverter(), true, "Foreground"));
        Assert.Equal(Color.Parse("#F44336"), Colour(new IsValidColorConverter(), false, "Border"));
        Assert.Equal(Color.Parse("#FFF3E0"), Colour(new IsTrialColorConverter(), true, "Background"));
        Assert.Equal(Colors.Transparent, Colour(new IsTrialColorConverter(), false, "Background"));

        var notEmpty = new StringNotEmptyConverter();
        Assert.Equal(false, notEmpty.Convert("", typeof(bool), null, CultureInfo.InvariantCulture));
        // Any non-empty text counts, so a False value still shows its row.
        Assert.Equal(true, notEmpty.Convert("False", typeof(bool), null, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Passes the part as the ConverterParameter, which selects the entry from the status's colour
    /// set.
    /// </summary>
    private static Color Colour(IValueConverter converter, bool? value, string part) =>
        ((ISolidColorBrush)converter.Convert(value, typeof(IBrush), part, CultureInfo.InvariantCulture)!).Color;

    private static DateTime Utc(int year, int month, int day) => new(year, month, day, 0, 0, 0, DateTimeKind.Utc);
}
