/*
 * Lets CoreWCF endpoint setup be chained on a WebApplication and returns the same app as an IHost.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace CoreWCF.Configuration
{
    [ExcludeFromCodeCoverage]
    internal static class WebApplicationExtensions
    {
        public static global::Microsoft.Extensions.Hosting.IHost UseServiceModel(this global::Microsoft.AspNetCore.Builder.WebApplication app, Action<IServiceBuilder> configureServices)
        {
            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }

            // WebApplication is itself an IApplicationBuilder, so it goes straight to CoreWCF's
            // builder overload.
            ServiceModelApplicationBuilderExtensions.UseServiceModel(app, configureServices);

            return app;
        }
    }
}
