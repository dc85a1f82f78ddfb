/*
 * Value converters that the views bind: two turn values into visibility flags, and three pick a
 * status brush. The brush converters choose a colour set from their bound value and hand it, with
 * the binding's ConverterParameter, to StatusColors.Pick, which parses one entry into a brush on
 * each call.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace dalroLix.Avalonia.Converters;

/// <summary>
/// Avalonia shows and hides controls through a bool, so the value passes through unchanged.
/// </summary>
public class BoolToVisibilityConverter() : FuncValueConverter<bool, bool>(visible => visible);

public class StringNotEmptyConverter() : FuncValueConverter<string, bool>(text => !string.IsNullOrEmpty(text));

/// <summary>Green for success, red for failure, neutral before any outcome.</summary>
public class ActivationStatusColorConverter()
    : FuncValueConverter<bool?, string, IBrush>((success, part) => StatusColors.Pick(
        success switch { true => StatusColors.Success, false => StatusColors.Failure, _ => StatusColors.Neutral }, part));

public class IsValidColorConverter()
    : FuncValueConverter<bool, string, IBrush>((valid, part) => StatusColors.Pick(valid ? StatusColors.Success : StatusColors.Failure, part));

public class IsTrialColorConverter()
    : FuncValueConverter<bool, string, IBrush>((trial, part) => StatusColors.Pick(trial ? StatusColors.Warning : StatusColors.Neutral, part));

/// <summary>One colour each for the ConverterParameter Border, Background and Foreground of a status.</summary>
internal static class StatusColors
{
    public static readonly string[] Success = ["#4CAF50", "#E8F5E9", "#2E7D32"];
    public static readonly string[] Failure = ["#F44336", "#FFEBEE", "#C62828"];
    public static readonly string[] Warning = ["#FF9800", "#FFF3E0", "#E65100"];
    public static readonly string[] Neutral = ["Gray", "Transparent", "Black"];

    /// <summary>
    /// Background picks index 1 and Foreground index 2; any other parameter, Border or null
    /// included, picks index 0. Brush.Parse accepts both the hex entries and the colour names.
    /// </summary>
    public static IBrush Pick(string[] colors, string? part) =>
        Brush.Parse(colors[part switch { "Background" => 1, "Foreground" => 2, _ => 0 }]);
}
