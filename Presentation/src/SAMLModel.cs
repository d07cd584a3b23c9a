namespace Presentation
{
    /// <summary>
    /// View model of the SAML browser dialog. The SAML view stores the identity provider's answer
    /// (the page text holding the token) in doc_content on the shared Instance; SeldaNixData reads
    /// and clears it.
    /// </summary>
    public class SAMLModel : ViewModelBase
    {
        public static SAMLModel Instance = new SAMLModel();

        public string doc_content { get; set; }
    }
}
