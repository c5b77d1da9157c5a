/*
 * Holds only a page title, which starts as "VelleVel".
 */
namespace BellaRia.ViewModels
{
    public class MainPageViewModel
    {
        public string Title { get; set; } = "VelleVel";
    }
}
