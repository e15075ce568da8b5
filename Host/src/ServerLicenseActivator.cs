using System;
using System.Threading;
using System.Threading.Tasks;
using ZalnoNia.Licensing;
using VideoCatalogService;

namespace Host
{
    /// <summary>
    /// Activates this server's license and publishes its user allowance to the catalog.
    ///
    /// A cached license is applied first. When no key is configured, or activation fails,
    /// the allowance already in effect is kept; a license without a user count allows 2.
    /// </summary>
    public class ServerLicenseActivator : IDisposable
    {
        private readonly ServerConfiguration m_Config;
        private readonly Action<string> m_Log;
        private Timer? m_RefreshTimer;
        private static readonly TimeSpan RefreshInterval = TimeSpan.FromHours(12);

        public ServerLicenseActivator(ServerConfiguration config, Action<string>? log = null)
        {
            m_Config = config;
            m_Log = log ?? (_ => { });
        }

        /// <summary>Activate the server license once and apply its user allowance.</summary>
        public async Task ActivateAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // Must run before ReadCached so the cache is read from the app data folder.
                FvcServerLicense.UseStoreDirectory(ServerConfiguration.GetAppDataFolder());

                var cached = FvcServerLicense.ReadCached();
                if (cached != null)
                {
                    // A missing user count defaults to 2, so a cached licence never leaves the
                    // allowance unset.
                    ServerLicenseState.Apply(cached.MaxUsers ?? 2);
                    m_Log($"Server license: applied cached license ({ServerLicenseState.MaxUsers} user account(s)).");
                }

                string key = m_Config?.LicenseKey;
                // Without a key the cached allowance stays in effect and no online activation is
                // tried.
                if (string.IsNullOrWhiteSpace(key))
                {
                    m_Log($"Server license: no license key configured; limited to {ServerLicenseState.MaxUsers} user account(s).");
                    return;
                }

                await RefreshAsync(key);
            }
            catch (Exception ex)
            {
                // Never let licensing break server startup; keep whatever allowance is
                // already in effect (the cached license or the base server allowance).
                m_Log($"Server license: activation failed ({ex.Message}); continuing on the cached allowance.");
            }
        }

        /// <summary>Start a background timer that periodically re-validates the license.</summary>
        public void StartPeriodicRefresh()
        {
            // Repeated calls keep the first timer rather than stacking several.
            if (m_RefreshTimer != null) return;

            // The async callback runs as async void; the catch inside is what keeps a failed
            // refresh from escaping the timer thread.
            m_RefreshTimer = new Timer(async _ =>
            {
                try
                {
                    // Read on every tick, so a key changed in the configuration object is used by
                    // the next refresh.
                    string key = m_Config?.LicenseKey;
                    if (!string.IsNullOrWhiteSpace(key))
                    {
                        await RefreshAsync(key);
                    }
                }
                catch (Exception ex)
                {
                    m_Log($"Server license: periodic refresh failed ({ex.Message}).");
                }
            }, null, RefreshInterval, RefreshInterval);
        }

        private async Task RefreshAsync(string key)
        {
            var result = await FvcServerLicense.ActivateOnlineAsync(key).ConfigureAwait(false);
            // A failed online check leaves the current allowance unchanged rather than dropping
            // it.
            if (!result.Ok)
            {
                m_Log($"Server license: {result.Error} Using the cached allowance of {ServerLicenseState.MaxUsers}.");
                return;
            }

            ServerLicenseState.Apply(result.Payload.MaxUsers ?? 2);
            m_Log($"Server license: activated for {ServerLicenseState.MaxUsers} user account(s).");
        }

        public void Dispose()
        {
            m_RefreshTimer?.Dispose();
            m_RefreshTimer = null;
        }
    }
}
