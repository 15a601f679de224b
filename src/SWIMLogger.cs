/// <summary>
/// Static class whose Log method accepts a message string and returns nothing.
/// </summary>
public static class SWIMLogger
{
	private static string swimSessionFileName;

	public static void Log(string message)
	{
	}
}
