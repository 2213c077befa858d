// Part of the replacement for Blazorise 0.9 (not served here): service registration. Only the text
// option is read; the provider and icon calls have nothing to set up, as no CSS or icon font ships.
using Microsoft.Extensions.DependencyInjection;

namespace Blazorise
{
    public class BlazoriseOptions
    {
        /// <summary>
        /// When true a TextEdit updates its text on every key, else when it loses focus.
        /// </summary>
        public bool ChangeTextOnKeyPress { get; set; }
    }

    public static class BlazoriseServiceCollectionExtensions
    {
        public static IServiceCollection AddBlazorise(this IServiceCollection services, Action<BlazoriseOptions> configure = null)
        {
            var options = new BlazoriseOptions();
            configure?.Invoke(options);
            return services.AddSingleton(options);
        }
    }
}

namespace Blazorise.Bootstrap
{
    public static class BootstrapExtensions
    {
        public static IServiceCollection AddBootstrapProviders(this IServiceCollection services) => services;

        public static IServiceProvider UseBootstrapProviders(this IServiceProvider provider) => provider;
    }
}

namespace Blazorise.Icons.FontAwesome
{
    public static class FontAwesomeExtensions
    {
        public static IServiceCollection AddFontAwesomeIcons(this IServiceCollection services) => services;

        public static IServiceProvider UseFontAwesomeIcons(this IServiceProvider provider) => provider;
    }
}
