/*
 * Application object: it stores a new API client in a static of MainPage, makes the tab Shell its
 * root page, and offers a content colour, a no-event image, the platform check and the device id.
 */
using BellaRia.API;
using Plugin.DeviceInfo;
using Xamarin.Forms;

namespace BellaRia
{
    public class App : Application
    {
        public static Color ColorSfondoContenuto = Color.FromHex("212121");
        public static string UrlImgNoEvento = "nessunevento.png";

        public App()
        {
            Views.MainPage.ClientGlobale = new ApiRestClient();
            MainPage = new AppShell();
        }

        public static bool isAppleDevice()
        {
            return Device.RuntimePlatform == Device.iOS;
        }

        public static string GetDeviceId()
        {
            return CrossDeviceInfo.Current.Id;
        }
    }
}
