/*
 * Lazily creates one shared license handler on the first call and returns that same instance on
 * every later call.
 */
namespace ZalnoNia
{
    public class LicenseFactory
    {
        private static ILicenseHandler m_LicenseHandler = null;

        public static ILicenseHandler InitLicenseHandler(string config)
        {
            if (m_LicenseHandler == null)
            {
                m_LicenseHandler = new ZalnoNia.Licensing.FvcLicenseImpl();
            }
            return m_LicenseHandler;
        }
    }
}
