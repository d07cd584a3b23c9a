/*
 * Hosts a browser control that starts the single sign-on flow at SecurityViewModel.Url and checks
 * each completed page load for the token response. A load counts only when it lands on the SSO
 * redirect path and the page text holds both the access_token and expires_in keys. In that case
 * the raw text is stored in SAMLModel.Instance.doc_content, the session cache is cleared and the
 * hosting window closes, which ends the flow.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Utils;
using System.Windows.Navigation;
using System.Timers;
using Infrastructure;
using System.Windows.Controls.Primitives;

namespace Presentation
{
    /// <summary>
    /// Interaction logic for SAML.xaml
    /// </summary>
    public partial class SAML : UserControl
    {
        //Logger
        static ICustomLogger Logger = NLogLogger.CreateLoggerInstance();

        /// <summary>
        /// Path fragment searched for in the page text, to recognise a page that still carries the
        /// SAML request instead of the token.
        /// </summary>
        static readonly string SSO_SAML_REQUEST = "/sso/saml2";

        public SAML()
        {
            try
            {
                InitializeComponent();
                browser.Height = 600;
                browser.Width = 900;
                browser.Margin = new Thickness(-10, 0, 0, 0);

                Logger.Info("URL Before conversion" + SecurityViewModel.Url);
                // A malformed or null Url throws here and falls through to the catch, which leaves
                // the browser blank and logs only a stack trace.
                Uri SAMLURI = new Uri(SecurityViewModel.Url);
                Logger.Info("SAMLURI in constructor is: "+SAMLURI);
                browser.Navigate(SAMLURI);
                // The handler is attached right after Navigate and runs for every later page load,
                // including each redirect.
                browser.LoadCompleted += this.Browser_LoadCompleted;
               

            }
            catch (Exception ex)
            {
                Logger.Error("An issue occurred in SAML constructor :"+ex.StackTrace);
            }

        }


        void Browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // Loads that have no Uri are ignored.
            if(e.Uri != null)
            {
                Logger.Info("Browser_LoadCompleted fired and URL is: " + e.Uri.ToString());
                if (e.Uri.ToString().Contains("seldanix.com/sso/saml2/"))
            {
                Logger.Info("Browser_LoadCompleted has redirected to SAML response");
                    dynamic content = browser.Document;
                    String details = "";
                    // The whole page text is read through dynamic, so a missing member fails only
                    // at run time.
                    details = content.documentElement.InnerText;
                    if(details.Contains("{\"access_token\":") && details.Contains("\"expires_in\""))
                    {
                        try
                        {
                            SAMLModel.Instance.doc_content = (content.documentElement.InnerText);

                            Logger.Info("SAML response received");

                            // The token text is stored before the window closes, so it is already
                            // available once the window is gone.
                            InternetConnectivity.ClearSessionCache();
                            Window.GetWindow(this).Close();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Exception in Browser_LoadCompleted :"+ex.StackTrace);
                        }
                        
                    }
                    else if (details.Contains(SSO_SAML_REQUEST) && details.Contains((String)this.Tag))
                        {
                            Logger.Info("SAML response dont have access_token info :" + content.documentElement.InnerText);
                        }
                }
            else
            {
                return;
            }
            }
        }


    }

}
