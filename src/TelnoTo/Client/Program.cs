/*
 * Starts the Blazor WebAssembly client. The builder first gets the Blazorise UI providers, the App
 * root component and an authorized HttpClient aimed at the server. It then gets the two API
 * services, a loading bar and one AutoMapper instance, and only after that is the host built and
 * run. Every registration has to come before Build, while the Bootstrap and icon providers are
 * switched on afterwards from the built host's services.
 */
using AutoMapper;
using Blazorise;
using Blazorise.Bootstrap;
using Blazorise.Icons.FontAwesome;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using TelnoTo.Client.Services;
using Toolbelt.Blazor.Extensions.DependencyInjection;
using TelnoTo.Client.Models;
using TelnoTo.Shared;

namespace TelnoTo.Client
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            var builder = WebAssemblyHostBuilder.CreateDefault(args);

            builder.Services
               .AddBlazorise(options =>
               {
                   // Bound inputs push their text on each key press rather than only when the
                   // field loses focus.
                   options.ChangeTextOnKeyPress = true;
               })
               .AddBootstrapProviders()
               .AddFontAwesomeIcons();

            builder.RootComponents.Add<App>("#app");

            // Relative paths such as "Profiles/" resolve against the app's own base address, and
            // the handler attaches the access token to requests sent under that address.
            builder.Services.AddHttpClient("TelnoTo.ServerAPI", client => client.BaseAddress = new Uri(builder.HostEnvironment.BaseAddress))
                .AddHttpMessageHandler<BaseAddressAuthorizationMessageHandler>();

            // Supply HttpClient instances that include access tokens when making requests to the server project
            builder.Services.AddScoped(sp => sp.GetRequiredService<IHttpClientFactory>().CreateClient("TelnoTo.ServerAPI").EnableIntercept(sp));

            builder.Services.AddHttpClientInterceptor();

            builder.Services.AddApiAuthorization();
            builder.Services.AddScoped<ProfileService>();
            builder.Services.AddScoped<RegexService>();

            builder.Services.AddLoadingBar(options =>
            {
                options.LoadingBarColor = "yellow";
            });

            // Register AutoMapper as a singleton
            MapperConfiguration mapperConfig = new(cfg =>
            {
                // ReverseMap makes each mapping work both ways, since the services map models to
                // shared types before sending and map the replies back into models.
                cfg.CreateMap<RegexModel, TelnoTo.Shared.Regex>().ReverseMap();
                cfg.CreateMap<RegexFieldModel, RegexField>().ReverseMap();
                cfg.CreateMap<RegexReplacementRuleModel, RegexReplacementRule>().ReverseMap();
                cfg.CreateMap<ProfileModel, TelnoTo.Shared.Profile>().ReverseMap();
            });
            builder.Services.AddSingleton(mapperConfig.CreateMapper());

            // Loading bar is hooked up on the builder before Build, so that the built host has it.
            builder.UseLoadingBar();

            WebAssemblyHost host = builder.Build();

            // These are enabled on the built host's service provider, which exists only after
            // Build.
            host.Services.UseBootstrapProviders()
                .UseFontAwesomeIcons();

            await host.RunAsync();
        }
    }
}
