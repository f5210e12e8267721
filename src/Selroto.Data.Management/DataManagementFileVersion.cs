/// <summary>
/// Exposes the assembly file version as a public static string.
/// </summary>
internal static class DataManagementFileVersion
{
   public static string FileVersionString = "1.4.2.97743";
}
