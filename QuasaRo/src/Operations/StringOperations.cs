using System.Runtime.CompilerServices;
using System.Windows;

namespace QuasaRo.Operations
{
    public class StringOperations
    {
        /// <summary>
        /// The text or setting stored under key in the application's resources. The key itself is
        /// returned when there is no such resource or no WPF application, so log keys without a
        /// text are still written.
        /// </summary>
        public static string GetDictionaryValues(string key)
        {
            try
            {
                return GetResource(key);
            }
            catch
            {
                return key;
            }
        }

        /// <summary>
        /// Kept apart, and never inlined, so that a missing WPF assembly fails here, inside the
        /// caller's try.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetResource(string key)
        {
            return Application.Current.Resources[key].ToString();
        }
    }
}
