// Stand-in for the phone side of Xamarin.Essentials (DeviceDisplay, Preferences): the NuGet package's
// portable build throws NotImplementedInReferenceAssemblyException for both, as they need a phone.
// Preferences are kept in memory for the life of the process.
using System.Collections.Concurrent;

namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }
    }

    public static class Preferences
    {
        static readonly ConcurrentDictionary<string, string> valori = new ConcurrentDictionary<string, string>();

        public static string Get(string key, string defaultValue) => valori.TryGetValue(key, out var valore) ? valore : defaultValue;

        public static void Set(string key, string value) => valori[key] = value;

        public static void Clear() => valori.Clear();
    }
}
