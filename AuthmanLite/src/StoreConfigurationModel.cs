/*
 * Holds three settable strings: token service URL, OIDC configuration and auth domain.
 */
namespace AuthmanLite
{
    public class StoreConfigurationModel
    {
        public string tokenServiceURL { get; set; }
        public string oidcConfiguration { get; set; }
        public string authDomain { get; set; }
    }
}
