/*
 * Renders the app and its login display against bUnit's test authorization to check where
 * anonymous and signed-in users are navigated.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.DependencyInjection;
using TelnoTo.Client.Shared;
using Xunit;

namespace TelnoTo.Client.Tests
{
    public class SignInTests : BunitContext
    {
        public SignInTests()
        {
            // Loose mode answers the components' JS calls with default values instead of failing
            // the test.
            JSInterop.Mode = JSRuntimeMode.Loose;
#pragma warning disable CS0618 // LoginDisplay still signs out through the obsolete manager.
            Services.AddScoped<SignOutSessionStateManager>();
#pragma warning restore CS0618
        }

        [Fact]
        public void AnonymousVisitor_IsSentToLogin()
        {
            AddAuthorization();
            // The stub keeps the authentication view from running, so only the redirect's target
            // address is checked.
            ComponentFactories.AddStub<RemoteAuthenticatorView>();

            Render<App>();

            // The return address is the encoded root, the page the visitor started on.
            Assert.Equal("http://localhost/authentication/login?returnUrl=http%3A%2F%2Flocalhost%2F",
                Services.GetRequiredService<NavigationManager>().Uri);
        }

        [Fact]
        public void SignedInUser_SeesName_AndLogsOutThroughTheLogoutPage()
        {
            AddAuthorization().SetAuthorized("Dana Demo");

            var display = Render<LoginDisplay>();
            Assert.Contains("Dana Demo", display.Markup);
            display.Find("button").Click();

            Assert.Equal("http://localhost/authentication/logout", Services.GetRequiredService<NavigationManager>().Uri);
        }
    }
}
