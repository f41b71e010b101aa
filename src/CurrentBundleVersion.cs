/// <summary>
/// The app's bundle version as "major.minor"; Main parses it as a float and compares it with the
/// versions the server gives.
/// </summary>
public static class CurrentBundleVersion
{
	public static readonly string version = "1.0";
}
