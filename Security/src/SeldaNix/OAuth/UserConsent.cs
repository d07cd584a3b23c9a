/*
 * Body of the consent update; location defaults to a fixed add-in marker.
 */
namespace Security.SeldaNix.OAuth
{
    public class UserConsent
    {
        public UserConsent()
        {
            location = "window_outlook_addin";
        }
        public string location { get; set; }
    }
}
