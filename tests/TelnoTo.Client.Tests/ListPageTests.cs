/*
 * Tests the profile list, CustomerIndex, and the pattern list, ListRegex, through bUnit: sorting
 * and cell contents, row selection, navigation, and action buttons that only raise a read-only
 * notice. They also cover the active checkbox, whose change is read back through Regexes.
 * CustomerIndex's grid handlers and validators are called directly on the rendered instance, so
 * they run against its loaded profiles. Customer tests first wait for all 40 profile rows. Rows
 * are found by their text, and pattern list rows are clicked through ClickRow. One test swaps
 * HttpClient for a handler that fails every call and expects each page that loads data to navigate
 * to login.
 */
using Blazorise;
using Blazorise.DataGrid;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.DependencyInjection;
using TelnoTo.Client.Models;
using TelnoTo.Client.Pages;
using Xunit;

namespace TelnoTo.Client.Tests
{
    public class ListPageTests : PageTestContext
    {
        /// <summary>
        /// Longest time WaitForAssertion retries a check before the test fails.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Generic so that a subclass exposing a protected handler renders and waits the same way.
        /// The count of 40 is the number of seeded profiles the grid is expected to show.
        /// </summary>
        private IRenderedComponent<TPage> RenderCustomers<TPage>() where TPage : CustomerIndex
        {
            var page = Render<TPage>();
            page.WaitForAssertion(() => Assert.Equal(40, page.FindAll("tbody tr").Count), Wait);
            return page;
        }

        /// <summary>
        /// Takes the first row whose text contains the given text; the grid selector narrows the
        /// search to one table. First throws when no row matches.
        /// </summary>
        private static AngleSharp.Dom.IElement Row(IRenderedComponent<IComponent> page, string text, string grid = "")
            => page.FindAll($"{grid} tbody tr").First(row => row.TextContent.Contains(text));

        // A row's click handler is renewed on each render of its grid, and the pattern list renders
        // again once its load ends, so the row is found and clicked in one step on the renderer's
        // thread, where no such render can come in between.
        private static Task ClickRow(IRenderedComponent<IComponent> page, string text, string grid = "")
            => page.InvokeAsync(() => Click(Row(page, text, grid)));

        [Fact]
        public void Customers_ListsProfilesByName_WithDatabaseUploadServiceAndLogo()
        {
            var page = RenderCustomers<CustomerIndex>();

            // The second cell of each row holds the profile name; the list must equal a sorted
            // copy of itself.
            var names = page.FindAll("tbody tr td:nth-child(2)").Select(cell => cell.TextContent.Trim()).ToList();
            Assert.Equal(names.OrderBy(name => name), names);
            var aalborg = Row(page, "Aalborg Utility");
            Assert.Contains("StabiAalborg", aalborg.TextContent);
            // The row is expected to show the database name from the connection string, without
            // the connection string's key.
            Assert.DoesNotContain("Database=", aalborg.TextContent);
            Assert.Contains("aalborg-utility", aalborg.TextContent);
            // The logo address is the storage address plus "/logos/" and the supplier, followed by
            // a query string; a profile without a logo is expected to get an empty src.
            Assert.StartsWith("http://localhost/storage/logos/geodata?", aalborg.QuerySelector("img").GetAttribute("src"));
            Assert.Contains("StabiEsbjerg", Row(page, "Esbjerg Utility").TextContent);
            Assert.Equal("", Row(page, "Bergen Utility").QuerySelector("img").GetAttribute("src"));
        }

        /// <summary>Fails every request as the token handler does when no access token can be had.</summary>
        private class NoAccessToken(NavigationManager navigation) : HttpMessageHandler
        {
            /// <summary>
            /// The exception asks for a redirect to "authentication/login" with the current page as
            /// the return address, which the pages are expected to follow.
            /// </summary>
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
                => Task.FromException<HttpResponseMessage>(new AccessTokenNotAvailableException(navigation,
                    new AccessTokenResult(AccessTokenResultStatus.RequiresRedirect, null, "authentication/login",
                        new InteractiveRequestOptions { Interaction = InteractionType.GetToken, ReturnUrl = navigation.Uri }), null));
        }

        /// <summary>
        /// Going back to the root first means an earlier page's redirect cannot satisfy the check.
        /// No wait follows the render, so the navigation must happen while the page renders.
        /// </summary>
        private void AssertSentToLogin<TPage>() where TPage : IComponent
        {
            var navigation = Services.GetRequiredService<NavigationManager>();
            navigation.NavigateTo("http://localhost/");
            Render<TPage>();
            Assert.Equal("http://localhost/authentication/login", navigation.Uri);
        }

        [Fact]
        public void PagesThatLoadData_WithoutAnAccessToken_SendTheUserToLogin()
        {
            // The last registration of a service type is the one resolved, so every page in this
            // test gets the failing client.
            Services.AddSingleton(services => new HttpClient(new NoAccessToken(services.GetRequiredService<NavigationManager>())) { BaseAddress = new Uri("http://localhost/") });

            AssertSentToLogin<CustomerIndex>();
            AssertSentToLogin<ListRegex>();
            AssertSentToLogin<CreateRegex>();
            AssertSentToLogin<EditRegex>();
        }

        [Fact]
        public async Task Customers_ActionsShowTheReadOnlyNotice_EditOnlyOnceARowIsSelected()
        {
            var page = RenderCustomers<CustomerIndex>();
            Assert.True(Button(page, "Edit").HasAttribute("disabled"));

            // Adding a profile is not available; the notice links elsewhere, and its close button
            // must remove it.
            await Click(Button(page, "Add Profile"));
            Assert.Equal("https://customer.company.example/", page.Find(".alert a").GetAttribute("href"));
            await Click(page.Find(".alert .close"));
            Assert.Empty(page.FindAll(".alert"));

            // Selecting a row is what enables Edit, which then raises the read-only notice instead
            // of editing.
            await Click(Row(page, "Cork Utility"));
            Assert.False(Button(page, "Edit").HasAttribute("disabled"));
            await Click(Button(page, "Edit"));
            Assert.Contains("read-only version", page.Find(".alert a").TextContent);
        }

        [Fact]
        public async Task Customers_ArrowButton_OpensThePatternsOfItsProfile()
        {
            var page = RenderCustomers<CustomerIndex>();

            // The row's button is expected to open the pattern list of that row's profile, and
            // Cork Utility is profile 3.
            await Click(Row(page, "Cork Utility").QuerySelector("button"));

            Assert.Equal("http://localhost/RegexIndex/3", Services.GetRequiredService<NavigationManager>().Uri);
        }

        [Fact]
        public async Task PatternList_ShowsTheRouteProfilesPatterns_AndThoseOfTheProfileSelectedNext()
        {
            var page = Render<ListRegex>(parameters => parameters.Add(p => p.ProfileId, 1));
            page.WaitForAssertion(() => Assert.Contains("Drawing file name", page.Markup), Wait);

            Assert.Contains("Area folder", page.Markup);
            // The profile from the route is expected to be highlighted in the profile grid, and
            // the JS call that sets the grid index is verified as made.
            Assert.Contains("Aalborg Utility", page.Find(".profile-datagrid tr.table-active").TextContent);
            JSInterop.VerifyInvoke("SetProfileDataGridIndexOnListRegexView");

            // Choosing another profile swaps the listed patterns; Dresden Utility has none, so the
            // empty message is expected.
            await ClickRow(page, "Bergen Utility", ".profile-datagrid");
            page.WaitForAssertion(() => Assert.Contains("Bergen sheets", page.Markup), Wait);
            Assert.DoesNotContain("Drawing file name", page.Markup);

            await ClickRow(page, "Dresden Utility", ".profile-datagrid");
            page.WaitForAssertion(() => Assert.Contains("No regexes are found!", page.Markup), Wait);
        }

        [Fact]
        public async Task PatternList_ActiveBox_StoresTheChange_AndKeepsTheFields()
        {
            var page = Render<ListRegex>(parameters => parameters.Add(p => p.ProfileId, 1));
            page.WaitForAssertion(() => Assert.Contains("Drawing file name", page.Markup), Wait);

            // The row is selected before its box is cleared.
            await ClickRow(page, "Drawing file name", "table:not(.profile-datagrid)");
            await Choose(Row(page, "Drawing file name", "table:not(.profile-datagrid)").QuerySelector("input[type=checkbox]"), false);

            // Eventually is given the state the stored pattern should reach, as the change is
            // expected to reach the store after Choose returns.
            var stored = await Eventually(() => Regexes.GetWithRegexFieldsAndReplacementRules(1), regex => !regex.IsActive);
            Assert.False(stored.IsActive);
            // Changing the active flag must keep the pattern's fields and rules as they were.
            Assert.Equal(new[] { "Drawing", "Revision" }, stored.RegexFields.Select(field => field.Name));
            Assert.Equal("^0+", stored.RegexFields.First().RegexReplacementRules.Single().OldValue);

            // The box of a row other than the selected one changes that row's pattern.
            await Choose(Row(page, "Area folder", "table:not(.profile-datagrid)").QuerySelector("input[type=checkbox]"), true);
            // Pattern 2 is Area folder; pattern 1 must stay as it was just set.
            Assert.True((await Eventually(() => Regexes.Get(2), regex => regex.IsActive)).IsActive);
            Assert.False((await Regexes.Get(1)).IsActive);
        }

        [Fact]
        public async Task PatternList_ActionsShowTheReadOnlyNotice_EditAndDeleteOnlyOnceAPatternIsSelected()
        {
            var page = Render<ListRegex>(parameters => parameters.Add(p => p.ProfileId, 1));
            page.WaitForAssertion(() => Assert.Contains("Drawing file name", page.Markup), Wait);
            Assert.True(Button(page, "Edit").HasAttribute("disabled"));
            Assert.True(Button(page, "Delete").HasAttribute("disabled"));

            await Click(Button(page, "Add"));
            Assert.Contains("read-only version", page.Find(".alert a").TextContent);

            await ClickRow(page, "Drawing file name", "table:not(.profile-datagrid)");
            foreach (var action in new[] { "Edit", "Delete", "View Changes" })
            {
                // The notice is closed before each action, so the notice found afterwards was
                // raised by that action.
                await Click(page.Find(".alert .close"));
                Assert.Empty(page.FindAll(".alert"));
                await Click(Button(page, action));
                Assert.Contains("read-only version", page.Find(".alert a").TextContent);
            }
            // Update stays disabled even with a pattern selected.
            Assert.True(Button(page, "Update").HasAttribute("disabled"));
        }

        /// <summary>Reaches the protected handler that the grid's RowUpdated calls.</summary>
        private class EditableCustomerIndex : CustomerIndex
        {
            public Task Update(SavedRowItem<ProfileModel, Dictionary<string, object>> savedProfile) => UpdateProfile(savedProfile);
        }

        /// <summary>The edit row's values, as the grid hands them on: every column but Id.</summary>
        private static Dictionary<string, object> RowValues(ProfileModel profile)
            => typeof(ProfileModel).GetProperties().Where(p => p.Name != nameof(ProfileModel.Id)).ToDictionary(p => p.Name, p => p.GetValue(profile));

        [Fact]
        public async Task ProfileGridHandlers_NormaliseTheName_AndStoreInsertsAndUpdatesTrimmed()
        {
            var page = RenderCustomers<EditableCustomerIndex>();
            var customers = page.Instance;

            var values = RowValues(new ProfileModel { Name = "Nuuk Utility" });
            // "Nuuk Utility" is expected to become "nuuk-utility": lower case, each run of other
            // characters turned into "-". The result arrives asynchronously, hence the wait.
            await page.InvokeAsync(() => customers.OnNameChanged(new CellEditContext(values, nameof(ProfileModel.Name))));
            page.WaitForAssertion(() => Assert.Equal("nuuk-utility",
                customers.GetUploadServiceName(new CellEditContext(values, nameof(ProfileModel.UploadService)))), Wait);

            // The padded values are stored trimmed, which is why the exact name "Nuuk Utility"
            // finds the new profile.
            var nuuk = new ProfileModel { Name = " Nuuk Utility ", UncNetworkPath = @" \\fs01\customers\nuuk ", Email = " asbuilt@nuuk.example " };
            await page.InvokeAsync(() => customers.InsertProfile(new(nuuk, RowValues(nuuk))));
            var stored = (await Profiles.GetAll()).Single(p => p.Name == "Nuuk Utility");
            Assert.Equal((@"\\fs01\customers\nuuk", "asbuilt@nuuk.example"), (stored.UncNetworkPath, stored.Email));

            var cork = await Profiles.Get(3);
            var edited = RowValues(cork);
            // Only the leader and description change; both are stored trimmed and the name stays
            // as it was.
            edited[nameof(ProfileModel.ProjectLeader)] = " Leader Nuuk ";
            edited[nameof(ProfileModel.Description)] = " Harbour drawings ";
            await page.InvokeAsync(() => customers.Update(new(cork, edited)));
            var updated = await Profiles.Get(3);
            Assert.Equal(("Cork Utility", "Leader Nuuk", "Harbour drawings"), (updated.Name, updated.ProjectLeader, updated.Description));
        }

        /// <summary>
        /// Error text is returned only for an error status, so a success pairs with null.
        /// </summary>
        private static (ValidationStatus, string) Check(Action<ValidatorEventArgs> validator, string value)
        {
            var args = new ValidatorEventArgs(value);
            validator(args);
            return (args.Status, args.Status == ValidationStatus.Error ? args.ErrorText : null);
        }

        [Fact]
        public void ValidateName_NeedsANewShortPlainName()
        {
            var page = RenderCustomers<CustomerIndex>().Instance;

            Assert.Equal((ValidationStatus.Error, "Name has to be provided"), Check(page.ValidateName, ""));
            // "aalborg utility" is rejected although its case differs from the stored name, so the
            // duplicate check ignores case.
            Assert.Equal((ValidationStatus.Error, "This name already exist"), Check(page.ValidateName, "aalborg utility"));
            Assert.Equal((ValidationStatus.Error, "Name cannot contain any special characters"), Check(page.ValidateName, "New/Customer"));
            Assert.Equal((ValidationStatus.Error, "Name length should be between 1 and 64 characters"), Check(page.ValidateName, new string('a', 65)));
            Assert.Equal((ValidationStatus.Success, null), Check(page.ValidateName, "New Customer_2"));
        }

        [Fact]
        public void ValidateUnc_NeedsADriveOrNetworkPathOutsideOtherProfiles()
        {
            var page = RenderCustomers<CustomerIndex>().Instance;

            Assert.Equal((ValidationStatus.Error, "UNC path should have local or network path format."), Check(page.ValidateUnc, "customers/new"));
            // A path inside an existing profile's folder is rejected. A sibling folder that only
            // shares a prefix with it, "aalborgnorth", is accepted.
            Assert.Equal((ValidationStatus.Error, "UNC path has to be unique and must not be part of an existing profile."), Check(page.ValidateUnc, @"\\fs01\customers\aalborg\north"));
            Assert.Equal((ValidationStatus.Success, null), Check(page.ValidateUnc, @"\\fs01\customers\aalborgnorth"));
            Assert.Equal((ValidationStatus.Success, null), Check(page.ValidateUnc, @"D:\customers\new"));
        }

        [Fact]
        public void ValidateStabiAndEmail_NeedAConnectionStringOrHost_AndAnAddress()
        {
            // Both validators are static and need no rendered page; either a connection string or
            // a vault URL is accepted.
            Assert.Equal((ValidationStatus.Success, null), Check(CustomerIndex.ValidateStabi, "Server=sql01;Database=StabiNew;User Id=reader;"));
            Assert.Equal((ValidationStatus.Success, null), Check(CustomerIndex.ValidateStabi, "https://kv-ab-customer.vault.example/secrets/StabiNew/1"));
            Assert.Equal((ValidationStatus.Error, "You have to provide Database Connection string or KeyVault URL."), Check(CustomerIndex.ValidateStabi, "no database"));
            Assert.Equal((ValidationStatus.Success, null), Check(CustomerIndex.ValidateEmail, "asbuilt@new.example"));
            Assert.Equal((ValidationStatus.Error, "Please insert a valid email."), Check(CustomerIndex.ValidateEmail, "asbuilt at new"));
        }
    }
}
