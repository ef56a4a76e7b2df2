// Stand-in for the NuGet package AspNetCore.HealthChecks.UI (not served here): only the members the
// API calls. The UI it serves is a plain JSON list of the configured health endpoints.
using HealthChecks.UI.Configuration;
using Microsoft.AspNetCore.Http;

namespace HealthChecks.UI.Configuration
{
    public class Settings
    {
        internal List<(string Name, string Uri)> Endpoints { get; } = new();
        internal int EvaluationTimeInSeconds { get; private set; } = 10;

        public Settings AddHealthCheckEndpoint(string name, string uri)
        {
            Endpoints.Add((name, uri));
            return this;
        }

        public Settings SetEvaluationTimeInSeconds(int seconds)
        {
            EvaluationTimeInSeconds = seconds;
            return this;
        }
    }

    public class Options
    {
        public string UIPath { get; set; } = "/healthchecks-ui";
        /// <summary>
        /// This stub never reads this flag; in the real library it decides whether the UI calls its
        /// API through a relative path.
        /// </summary>
        public bool UseRelativeApiPath { get; set; }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class HealthChecksUIServiceCollectionExtensions
    {
        public static IServiceCollection AddHealthChecksUI(this IServiceCollection services, Action<Settings> setupSettings)
        {
            var settings = new Settings();
            setupSettings(settings);
            return services.AddSingleton(settings);
        }
    }
}

namespace Microsoft.AspNetCore.Builder
{
    public static class HealthChecksUIApplicationBuilderExtensions
    {
        public static IApplicationBuilder UseHealthChecksUI(this IApplicationBuilder app, Action<Options> setupOptions)
        {
            var options = new Options();
            setupOptions(options);
            var settings = app.ApplicationServices.GetService(typeof(Settings)) as Settings ?? new Settings();
            return app.Map(options.UIPath, ui => ui.Run(context => context.Response.WriteAsJsonAsync(
                settings.Endpoints.Select(e => new { name = e.Name, uri = e.Uri, evaluationTimeInSeconds = settings.EvaluationTimeInSeconds }))));
        }
    }
}
