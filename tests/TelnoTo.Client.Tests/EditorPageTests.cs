/*
 * Drives the pattern editor pages, CreateRegex and EditRegex, through their rendered markup, then
 * checks what the Regexes service returns afterwards. Each test types into inputs found by
 * placeholder and adds fields and rules in the highlighted row (tr.table-warning) that "New"
 * opens. It saves that row with its own Save button, then presses the page's Save. On creating a
 * pattern, clicking a field row first makes the next "New" add a rule to that field. The
 * assertions rely on seeded data, such as profile 2 showing "Bergen Utility" and pattern 1 having
 * the fields "Drawing" and "Revision".
 */
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using TelnoTo.Client.Models;
using TelnoTo.Client.Pages;
using Xunit;

namespace TelnoTo.Client.Tests
{
    public class EditorPageTests : PageTestContext
    {
        /// <summary>
        /// Longest time WaitForAssertion retries a check on a page that fills in only after its
        /// data loads; past it the test fails.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Read after Save to see where the page navigated; it stays at the start address when
        /// nothing was stored.
        /// </summary>
        private string Uri => Services.GetRequiredService<NavigationManager>().Uri;

        private IRenderedComponent<CreateRegex> RenderCreate()
        {
            // Waits for the profile name before any typing, so input goes into a page whose
            // profile has loaded.
            var page = Render<CreateRegex>(parameters => parameters.Add(p => p.ProfileId, 2));
            page.WaitForAssertion(() => Assert.Contains("Bergen Utility", page.Markup), Wait);
            return page;
        }

        /// <summary>
        /// Finds each input by its placeholder, so a changed placeholder makes Find throw instead
        /// of typing elsewhere.
        /// </summary>
        private static async Task FillPattern(IRenderedComponent<CreateRegex> page, string name, string expression, string sample)
        {
            await Type(page.Find("input[placeholder='Name of the regex...']"), name);
            await Type(page.Find("input[placeholder='Regular expression...']"), expression);
            await Type(page.Find("input[placeholder='Match sample...']"), sample);
        }

        /// <summary>
        /// The first two text inputs of the new row take the name and the capturing group, and the
        /// select takes the metadata field's option value. The Save button used here is scoped to
        /// that row, not the page's Save.
        /// </summary>
        private static async Task AddField(IRenderedComponent<CreateRegex> page, string name, string group, string metadataFieldId)
        {
            await Click(Button(page, "New"));
            await Type(page.FindAll("tr.table-warning input[type=text]")[0], name);
            await Type(page.FindAll("tr.table-warning input[type=text]")[1], group);
            await Choose(page.Find("tr.table-warning select"), metadataFieldId);
            await Click(Button(page, "Save", "tr.table-warning"));
        }

        [Fact]
        public async Task CreateRegex_Save_StoresThePatternWithItsFieldAndRule_AndOpensTheList()
        {
            var page = RenderCreate();
            // The expression is lower case where the sample is upper case and the reverse, so the
            // test expects a case-insensitive match: "BRG0012-Old_Town.pdf" gives $1 = "0012" and
            // $2 = "Old_Town", which the field row previews.
            await FillPattern(page, "Bergen maps", @"^brg(\d{4})-(.+)\.PDF$", "BRG0012-Old_Town.pdf");
            await AddField(page, "Sheet", "$2", "1");
            Assert.Equal("Old_Town", page.FindAll("tbody tr")[0].QuerySelectorAll("input[type=text]")[2].GetAttribute("value"));

            // Selecting the field row makes the following "New" open a rule row for that field;
            // the stored field is later expected to hold exactly this one rule.
            await Click(page.FindAll("tbody tr")[0]);
            await Click(Button(page, "New"));
            await Choose(page.Find("tr.table-warning input[type=checkbox]"), true);
            await Type(page.FindAll("tr.table-warning input[type=text]")[0], "_");
            await Type(page.FindAll("tr.table-warning input[type=text]")[1], " ");
            await Click(Button(page, "Save", "tr.table-warning"));
            await Click(Button(page, "Save"));

            Assert.Equal("http://localhost/RegexIndex/2", Uri);
            // GetAll only finds the new pattern's id; the fields and rules come from a second read
            // that includes them. Option value "1" is expected back as MetadataFieldId 1.
            var created = (await Regexes.GetAll(2)).Single(regex => regex.Name == "Bergen maps");
            var field = (await Regexes.GetWithRegexFieldsAndReplacementRules(created.Id)).RegexFields.Single();
            Assert.Equal(("Sheet", "$2", 1), (field.Name, field.CapturingGroup, field.MetadataFieldId));
            var rule = field.RegexReplacementRules.Single();
            Assert.Equal((true, "_", " "), (rule.IsActive, rule.OldValue, rule.NewValue));
        }

        [Fact]
        public async Task CreateRegex_SaveWithErrors_ShowsThem_AndStoresNothing()
        {
            var page = RenderCreate();

            // With an empty form, two feedback texts are expected, in this order.
            await Click(Button(page, "Save"));
            Assert.Equal(new[] { "error", "The field MatchExpression is invalid." }, page.FindAll(".invalid-feedback").Select(e => e.TextContent));

            // "(unclosed" has an unbalanced parenthesis, so it is not a valid regular expression;
            // once the name is filled, only the expression message is expected.
            await FillPattern(page, "Bergen maps", "(unclosed", "BRG0012.pdf");
            await Click(Button(page, "Save"));
            Assert.Equal(new[] { "The field MatchExpression is invalid." }, page.FindAll(".invalid-feedback").Select(e => e.TextContent));

            // The expression is now valid, but the field is given metadata option "0". Save must
            // mark the field's select invalid and store nothing.
            await Type(page.Find("input[placeholder='Regular expression...']"), @"^BRG(\d{4})");
            await AddField(page, "Sheet", "$1", "0");
            await Click(Button(page, "Save"));
            Assert.Contains("is-invalid", page.Find("tbody select").ClassName);

            // The address being unchanged shows Save did not navigate, and profile 2 still holds
            // only its seeded pattern.
            Assert.Equal("http://localhost/", Uri);
            Assert.Equal(new[] { "Bergen sheets" }, (await Regexes.GetAll(2)).Select(regex => regex.Name));
        }

        [Fact]
        public async Task Preview_AppliesTheActiveRulesInOrder_ToACaseInsensitiveMatch()
        {
            // Worked through the preview: "FILE_north_0042.txt" matches "^file_(.+)\.TXT$" only
            // when case is ignored, giving $1 = "north_0042". The regex rule turns "_0+" into "
            // #", giving "north #42". The plain rule then turns "#" into "No. ", giving "north No.
            // 42". The inactive rule would have changed "north".
            await Regexes.Insert(new RegexModel
            {
                ProfileId = 3,
                Name = "Cork files",
                MatchExpression = @"^file_(.+)\.TXT$",
                MatchSample = "FILE_north_0042.txt",
                RegexFields = new List<RegexFieldModel>
                {
                    new()
                    {
                        Name = "Area",
                        CapturingGroup = "$1",
                        MetadataFieldId = 4,
                        RegexReplacementRules = new List<RegexReplacementRuleModel>
                        {
                            new() { IsActive = true, IsRegex = true, OldValue = "_0+", NewValue = " #" },
                            new() { IsActive = true, OldValue = "#", NewValue = "No. " },
                            new() { IsActive = false, OldValue = "north", NewValue = "south" },
                        },
                    },
                },
            });
            // Single assumes profile 3 had no pattern before this insert.
            var id = (await Regexes.GetAll(3)).Single().Id;

            var page = Render<EditRegex>(parameters => parameters.Add(p => p.RegexId, id));

            page.WaitForAssertion(() => Assert.Equal("north No. 42", page.Find("tbody input[disabled]").GetAttribute("value")), Wait);
        }

        [Fact]
        public async Task EditRegex_ShowsFieldsAndRules_AndDeletesAFieldOnlyAfterConfirm()
        {
            // The handle keeps the setup, and SetResult later changes what each later "confirm"
            // call answers.
            var confirm = JSInterop.Setup<bool>("confirm", _ => true);
            var page = Render<EditRegex>(parameters => parameters.Add(p => p.RegexId, 1));
            page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count), Wait);
            Assert.Equal("42", page.FindAll("tbody tr")[0].QuerySelector("input[disabled]").GetAttribute("value"));
            await Click(page.FindAll("tbody tr")[0]);
            // Clicking the first field row fills the second table with that field's rules, whose
            // first text input holds the old value.
            Assert.Equal("^0+", page.FindAll("table")[1].QuerySelectorAll("input[type=text]")[0].GetAttribute("value"));

            // A declined confirm must leave both fields stored.
            confirm.SetResult(false);
            await Click(page.FindAll("tbody tr")[1].QuerySelector("button"));
            Assert.Equal(2, (await Regexes.GetWithRegexFieldsAndReplacementRules(1)).RegexFields.Count);

            // An accepted confirm removes the second field, "Revision", both from the store and
            // from the table.
            confirm.SetResult(true);
            await Click(page.FindAll("tbody tr")[1].QuerySelector("button"));
            Assert.Equal(new[] { "Drawing" }, (await Regexes.GetWithRegexFieldsAndReplacementRules(1)).RegexFields.Select(field => field.Name));
            Assert.Single(page.FindAll("tbody tr"));
        }

        [Fact]
        public async Task EditRegex_Save_StoresTheEditedExpressionAndANewRule()
        {
            var page = Render<EditRegex>(parameters => parameters.Add(p => p.RegexId, 1));
            page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count), Wait);

            await Type(page.Find("input[placeholder='Regular expression...']"), @"^([A-Z]+)-(\d+)_rev(\w+)\.DWG$");
            // The new rule goes to the second field, "Revision", which already has a rule with old
            // value "B". The new one is expected to be stored after it, so the old values read
            // "B", "C".
            await Click(page.FindAll("tbody tr")[1]);
            await Click(Button(page, "New"));
            await Type(page.FindAll("tr.table-warning input[type=text]")[0], "C");
            await Type(page.FindAll("tr.table-warning input[type=text]")[1], "Rev C");
            await Click(Button(page, "Save", "tr.table-warning"));
            await Click(Button(page, "Save"));

            Assert.Equal("http://localhost/RegexIndex/1", Uri);
            var stored = await Regexes.GetWithRegexFieldsAndReplacementRules(1);
            Assert.Equal(@"^([A-Z]+)-(\d+)_rev(\w+)\.DWG$", stored.MatchExpression);
            Assert.Equal(new[] { "B", "C" }, stored.RegexFields.Single(field => field.Name == "Revision").RegexReplacementRules.Select(rule => rule.OldValue));
        }
    }
}
