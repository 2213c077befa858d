/*
 * Code-behind for a page that creates a regex for the profile named in the route. On start it
 * loads that profile and the metadata fields, and prepares an empty regex model tied to the
 * profile. While the user edits, GetPreview runs the match expression on the sample text and
 * applies each field's active replacement rules, so the extracted value can be shown. InsertRegex
 * checks the validators, saves the model and returns to the profile's regex list.
 */
using TelnoTo.Client.Models;
using TelnoTo.Client.Services;
using TelnoTo.Shared;
using Blazorise;
using Blazorise.DataGrid;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using System.Text.RegularExpressions;
using Regex = System.Text.RegularExpressions.Regex;

namespace TelnoTo.Client.Pages
{
    [Route("/CreateRegex/{ProfileId:int}")]
    public partial class CreateRegex : ComponentBase
    {
        private ProfileModel Profile = new();

        private RegexModel regexModel = new();

        private List<MetadataField> MetadataFields = new();

        private Validations? validations;

        [Parameter]
        public int ProfileId { get; set; }

        [Inject]
        public NavigationManager NavigationManager { get; set; } = default!;

        [Inject]
        public RegexService RegexService { get; set; } = default!;

        [Inject]
        public ProfileService ProfileService { get; set; } = default!;

        public RegexFieldModel? SelectedRegexField { get; set; }

        protected async override Task OnInitializedAsync()
        {
            try
            {
                Profile = await ProfileService.Get(ProfileId);

                // The field list is created here so fields can be added, and the route's ProfileId
                // is copied so the saved regex belongs to that profile.
                regexModel.RegexFields = new List<RegexFieldModel>();
                regexModel.ProfileId = ProfileId;

                MetadataFields = await RegexService.GetAllMetadataFields();
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // With no access token, Redirect sends the user to sign in, and the loads after
                // the failing call are skipped.
                exception.Redirect();
            }
        }

        private string? GetPreview(RegexFieldModel regexField)
        {
            try
            {
                // A group written as "$2" is trimmed to "2" and parsed as 2. A non-numeric value
                // or an invalid pattern throws, and the catch below turns that into an empty
                // preview.
                int capturingGroupNumber = int.Parse(regexField.CapturingGroup.Trim('$'));
                // IgnoreCase is used unless CaseSensitive is set.
                string? preview = Regex.Match(regexModel.MatchSample, regexModel.MatchExpression, regexModel.CaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase).Groups[capturingGroupNumber].Value;
                // Rules run in list order, each on the previous result.
                foreach (RegexReplacementRuleModel regexReplacementRule in regexField.RegexReplacementRules.Where(rr => rr.IsActive))
                {
                    // IsRegex selects a pattern replacement, otherwise a literal text replacement.
                    if (regexReplacementRule.IsRegex)
                    {
                        preview = Regex.Replace(preview, regexReplacementRule.OldValue, regexReplacementRule.NewValue);
                    }
                    else
                    {
                        preview = preview?.Replace(regexReplacementRule.OldValue, regexReplacementRule.NewValue);
                    }
                }
                return preview;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private async Task InsertRegex()
        {
            // Nothing is saved while any validator fails.
            if (!validations.ValidateAll())
            {
                return;
            }

            await RegexService.Insert(regexModel);
            // Navigation happens only after the insert has completed.
            NavigationManager.NavigateTo($"RegexIndex/{ProfileId}");
        }
    }
}
