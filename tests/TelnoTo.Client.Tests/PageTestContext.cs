using AngleSharp.Dom;
using AutoMapper;
using Blazorise;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using TelnoTo.Client.Models;
using TelnoTo.Client.Services;
using TelnoTo.Shared;

namespace TelnoTo.Client.Tests
{
    /// <summary>
    /// Renders pages with the client's services, as Program registers them, on an HttpClient of a
    /// fresh server stand-in.
    /// </summary>
    public abstract class PageTestContext : BunitContext
    {
        private readonly WebApplicationFactory<global::Program> server = new();

        protected PageTestContext()
        {
            Services.AddBlazorise(options => options.ChangeTextOnKeyPress = true);
            Services.AddSingleton(server.CreateClient());
            Services.AddSingleton(new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<RegexModel, TelnoTo.Shared.Regex>().ReverseMap();
                cfg.CreateMap<RegexFieldModel, RegexField>().ReverseMap();
                cfg.CreateMap<RegexReplacementRuleModel, RegexReplacementRule>().ReverseMap();
                cfg.CreateMap<ProfileModel, TelnoTo.Shared.Profile>().ReverseMap();
            }).CreateMapper());
            Services.AddScoped<ProfileService>();
            Services.AddScoped<RegexService>();
            Services.AddSingleton<IWebAssemblyHostEnvironment>(new HostEnvironment());
            JSInterop.Mode = JSRuntimeMode.Loose;
        }

        protected ProfileService Profiles => Services.GetRequiredService<ProfileService>();
        protected RegexService Regexes => Services.GetRequiredService<RegexService>();

        protected static IElement Button(IRenderedComponent<IComponent> page, string text, string scope = "")
            => page.FindAll($"{scope} button").Last(button => button.TextContent == text);

        // Events are awaited through the renderer, so that a render still running from a page's
        // load is finished before the event is handled.
        protected static Task Click(IElement element) => element.ClickAsync(new MouseEventArgs());
        protected static Task Type(IElement element, string text) => element.InputAsync(new ChangeEventArgs { Value = text });
        protected static Task Choose(IElement element, object value) => element.ChangeAsync(new ChangeEventArgs { Value = value });

        /// <summary>
        /// Reads until the answer is as expected or five seconds have passed, for writes that the
        /// page does not await.
        /// </summary>
        protected static async Task<T> Eventually<T>(Func<Task<T>> read, Func<T, bool> done)
        {
            for (var attempt = 0; attempt < 50; attempt++)
            {
                var value = await read();
                if (done(value))
                    return value;
                await Task.Delay(100);
            }
            return await read();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            server.Dispose();
        }

        private class HostEnvironment : IWebAssemblyHostEnvironment
        {
            public string Environment => "Production";
            public string BaseAddress => "http://localhost/";
        }
    }
}
