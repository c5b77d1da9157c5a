/*
 * Reaches the platform's screen service and the app's preferences, which keep string values by key
 * across runs.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BellaRia.Services
{
    public static class GesGardarel
    {
        /// <summary>
        /// Resolved through DependencyService on every read, not cached here.
        /// </summary>
        public static ISchermo schermo => DependencyService.Get<ISchermo>();

        /// <summary>
        /// Null when the key was never saved.
        /// </summary>
        public static string GetPreferences(string key)
        {
            return Preferences.Get(key, null);
        }

        public static void SavePreferences(string key, string value)
        {
            Preferences.Set(key, value);
        }
    }
}
