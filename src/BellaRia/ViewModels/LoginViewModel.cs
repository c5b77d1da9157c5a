/*
 * Holds only a page title, which starts as "Login".
 */
namespace BellaRia.ViewModels
{
    public class LoginViewModel
    {
        public string Title { get; set; } = "Login";
    }
}
