/*
 * Holds process-wide log text and an install-success flag as shared static state.
 */
namespace QuasaRo
{
	internal static class Logger
	{
		internal static string LogText = "";
        internal static bool Installsuccess = true;
	}
}
