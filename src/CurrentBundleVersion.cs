/// <summary>
/// The build's version, shown on the title screen.
/// </summary>
public static class CurrentBundleVersion
{
	public static readonly string version = "1.0.0";
}
