// Plain stand-in for Toolbelt.Blazor.HttpClientInterceptor and Toolbelt.Blazor.LoadingBar, which no
// registry here serves: the client keeps its calls, requests go out unintercepted and no loading bar
// is drawn.
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace Toolbelt.Blazor.Extensions.DependencyInjection
{
    public class LoadingBarOptions
    {
        public string LoadingBarColor { get; set; }
    }

    public static class ToolbeltExtensions
    {
        public static HttpClient EnableIntercept(this HttpClient httpClient, IServiceProvider services) => httpClient;

        public static IServiceCollection AddHttpClientInterceptor(this IServiceCollection services) => services;

        public static IServiceCollection AddLoadingBar(this IServiceCollection services, Action<LoadingBarOptions> configure)
        {
            var options = new LoadingBarOptions();
            configure?.Invoke(options);
            return services.AddSingleton(options);
        }

        public static WebAssemblyHostBuilder UseLoadingBar(this WebAssemblyHostBuilder builder) => builder;
    }
}
