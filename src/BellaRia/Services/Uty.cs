/*
 * Helpers for e-mail checks, named Label font sizes and http-to-https address rewrites.
 */
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace BellaRia.Services
{
    public static class Uty
    {
        public static bool IsValidEmailAddress(string email)
        {
            return email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        public static double FontMicro() => Device.GetNamedSize(NamedSize.Micro, typeof(Label));
        public static double FontPiccolo() => Device.GetNamedSize(NamedSize.Small, typeof(Label));
        public static double FontMedio() => Device.GetNamedSize(NamedSize.Medium, typeof(Label));
        public static double FontGrande() => Device.GetNamedSize(NamedSize.Large, typeof(Label));

        public static string ConvertUrlinHttps(string url)
        {
            // Replaces every "http:" in the string, not only a leading one; null stays null.
            return url?.Replace("http:", "https:");
        }
    }
}
