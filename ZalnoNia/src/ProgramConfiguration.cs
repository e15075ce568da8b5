using System;
using System.Linq;
using System.Xml.Serialization;

namespace ZalnoNia
{
    /// <summary>
    /// Serialized as the "config" root element. Properties missing from the file keep the defaults
    /// set by the constructor.
    /// </summary>
    [XmlRoot("config")]
    public class ProgramConfiguration
    {
        /// <summary>
        /// Global instance. It holds the defaults until ReadConfig succeeds, and ReadConfig
        /// replaces it wholesale.
        /// </summary>
        public static ProgramConfiguration m_Config = new ProgramConfiguration();

        public const string ServerAccountsProduct = "fvc-server-5-user-pack";
        public ProgramConfiguration()
        {
            TrialEnabled = true; // Default is true unless something is found in config file - if no config the program is not available anyway, so we need to have a value
            Configname = "fvc";
            HomeUrl = "https://vendor-site.example/";
            NewsURL = "https://vendor-site.example/news/news.php";

            ForceFirstStartup = false;
        }

#region Run Time Functions

        /// <summary>
        /// True only for the configuration names "fvc" and "fvc_ws".
        /// </summary>
        public static bool IsFVC()
        {
            if (m_Config != null)
            {
                if (m_Config.Configname == "fvc") { return true; }
                if (m_Config.Configname == "fvc_ws") { return true; }
            }
            return false;
        }

        /// <summary>
        /// Any failure, such as a missing file or bad XML, is logged and leaves the previous
        /// m_Config unchanged.
        /// </summary>
        public static void ReadConfig(string path)
        {
            try
            {
                // The stream is not closed if Deserialize throws.
                System.IO.FileStream fs = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                XmlSerializer serializer = new XmlSerializer(typeof(ProgramConfiguration));
                m_Config = (ProgramConfiguration)serializer.Deserialize(fs);
                fs.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to open config.xml : " + e.Message);
            }
        }

        public static string MakeServerUpgradeLink()
        {
            string url = "https://vendor-site.example/server-licensing/";
            return url;
        }

        /// <summary>
        /// Builds the purchase link from the built-in buy URL. OrderURL from the config replaces it
        /// only when the built-in URL contains one of the listed hosts.
        /// </summary>
        public static string MakeBuyLink()
        {
            string url = Properties.app_resources.buy_url;
            try
            {
                if (m_Config != null)
                {
                    if (m_Config.OrderURL != null)
                    {
                        if (url.Contains("partner-site.example") || url.Contains("vendor-site.example") || url.Contains("ccbill.com"))
                        {
                            url = m_Config.OrderURL;
                        }
                    }
                    // Affiliate tags are added as a fresh query string. For example, source "a"
                    // and campaign "b" give "...?source=a&campaign=b". Campaign is ignored when
                    // there is no source.
                    if (m_Config.AffSource != null)
                    {
                        string refer_part = "source=" + m_Config.AffSource;
                        if (m_Config.AffCampaign != null)
                        {
                            refer_part += "&campaign=" + m_Config.AffCampaign;
                        }
                        // This always adds a "?", so an OrderURL that already has a query string
                        // ends up with two.
                        url += "?" + refer_part;
                    }
                }
            }
            catch (Exception b)
            {
                Console.WriteLine("Error getting affiliate info: " + b.Message);
            }
            return url;
        }
#endregion

#region Config File Read Write

        /// <summary>
        /// Some pages that could be opened when visiting the index_url (or when none is provided)
        /// </summary>
        public string StartPageUrl { get; set; }

        /// <summary>
        /// the internal name of the this specific configuration used
        /// </summary>
        public string Configname { get; set; }

        public string LoginUrl { get; set; }

        public string HomeUrl { get; set; }

        public string SupportUrl { get; set; }

        public string OrderURL { get; set; }

        public bool TrialEnabled { get; set; }

        /// <summary>
        /// Trial or Registered
        /// </summary>
        public string TrialType { get; set; }

        /// <summary>
        /// SORCE FOR AFFILIATE TRACKING
        /// </summary>
        public string AffSource { get; set; }

        /// <summary>
        /// CAMPAIGN FOR AFFILIATE TRACKING
        /// </summary>
        public string AffCampaign { get; set; }

        /// <summary>
        /// FVC NEWS URL
        /// </summary> 
        public string NewsURL { get; set; }

        /// <summary>
        /// Fore the first launch ( create templates etc)
        /// </summary>
        public bool ForceFirstStartup { get; set; }
#endregion
    }
}
