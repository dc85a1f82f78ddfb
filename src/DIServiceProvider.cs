namespace dalroLix.Avalonia;

/// <summary>
/// The services that the views resolve when they load; the host sets Instance before it shows them.
/// </summary>
public static class DIServiceProvider
{
    public static IServiceProvider? Instance { get; set; }
}
