using BellaRia.Views;
using Xamarin.Forms;

namespace BellaRia
{
    /// <summary>
    /// The three tabs are the app's roots; "Upgrade" is the Tutorial page, reached by route only.
    /// </summary>
    public class AppShell : Shell
    {
        public AppShell()
        {
            FlyoutBehavior = FlyoutBehavior.Disabled;
            var tabBar = new TabBar();
            tabBar.Items.Add(new ShellContent { Title = "Home", Route = "MainPage", ContentTemplate = new DataTemplate(typeof(MainPage)) });
            tabBar.Items.Add(new ShellContent { Title = "On Demand", Route = "OnDemandPage", ContentTemplate = new DataTemplate(typeof(OnDemandPage)) });
            tabBar.Items.Add(new ShellContent { Title = "Impostazioni", Route = "Impostazioni", ContentTemplate = new DataTemplate(typeof(Impostazioni)) });
            Items.Add(tabBar);
            Items.Add(new ShellContent { Route = "Upgrade", ContentTemplate = new DataTemplate(typeof(Tutorial)) });
        }
    }
}
