namespace ZalnoNia.Properties
{
    /// <summary>
    /// Strongly-typed access to app_resources.resx (embedded as
    /// ZalnoNia.Properties.app_resources.resources), in the form the resx code generator writes.
    /// trial_key and short_trial_key are empty: no key is shipped.
    /// </summary>
    internal class app_resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("ZalnoNia.Properties.app_resources", typeof(app_resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        static string Get(string name) { return ResourceManager.GetString(name, Culture) ?? ""; }

        internal static string app_title => Get("app_title");
        internal static string product_id => Get("product_id");
        internal static string buy_url => Get("buy_url");
        internal static string trial_key => Get("trial_key");
        internal static string short_trial_key => Get("short_trial_key");
        internal static string dlg_about_copyright_long => Get("dlg_about_copyright_long");
    }
}
