/*
 * The push service's application code and GCM project number of this app; placeholders, not real keys.
 */
public static class PWIDs
{
	public static string pushwooshID = "00000-00000";
	public static string pushwooshGCM = "000000000000";
}
