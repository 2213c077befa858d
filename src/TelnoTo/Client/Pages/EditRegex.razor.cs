/*
 * Renders a page, built by hand on a render tree rather than from markup, that loads one regex by
 * the route's RegexId. The user can edit its match expression and sample, then edit its capture
 * fields and each field's replacement rules in two inline grids. OnInitializedAsync fills
 * regexModel, MetadataFields and Profile, and each render reads them; GetPreview runs the
 * expression against the sample for every field row, so the Preview column follows unsaved edits.
 * The row picked in the fields grid is kept in SelectedRegexField, which decides whether the rules
 * card is drawn. UpdateRegex needs the Validations instance captured during rendering before it
 * validates, saves the model and returns to the profile's regex list.
 */
using TelnoTo.Client.Models;
using TelnoTo.Client.Services;
using TelnoTo.Shared;
using Blazorise;
using Blazorise.DataGrid;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Regex = System.Text.RegularExpressions.Regex;

namespace TelnoTo.Client.Pages
{
    using Validation = Blazorise.Validation;

    /// <summary>
    /// The int constraint means only integer ids route here; Blazor sets RegexId before
    /// OnInitializedAsync runs, which uses it for the first load.
    /// </summary>
    [Route("/EditRegex/{RegexId:int}")]
    public class EditRegex : ComponentBase
    {
        /// <summary>
        /// Assigned by the component reference capture in BuildCardBody once the form has rendered.
        /// UpdateRegex calls ValidateAll on it, so it stays null until that render has happened.
        /// </summary>
        private Validations validations;

        [Parameter]
        public int RegexId { get; set; }

        [Inject]
        public NavigationManager NavigationManager { get; set; }
        
        [Inject]
        public RegexService RegexService { get; set; }
        
        [Inject]
        public ProfileService ProfileService { get; set; }
        
        /// <summary>
        /// These start as empty instances so the render Blazor does while OnInitializedAsync is
        /// still awaiting can read Profile.Name, regexModel members and MetadataFields without null
        /// checks. Each is replaced when its service call returns.
        /// </summary>
        ProfileModel Profile = new ProfileModel();
        RegexModel regexModel = new RegexModel();
        IEnumerable<MetadataField> MetadataFields = new List<MetadataField>();

        /// <summary>
        /// The fields-grid row last selected, written by the grid's SelectedRowChanged callback.
        /// BuildRegexForm draws the replacement-rules card only while this is non-null and has a
        /// non-null rule list, and DeleteRegexField resets it to null.
        /// </summary>
        public RegexFieldModel SelectedRegexField { get; set; }

        [Inject]
        public IJSRuntime Js { get; set; }

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // The regex must load first because its ProfileId is the key for the profile
                // lookup below. The metadata fields only feed the select options in the fields
                // grid.
                regexModel = await RegexService.GetWithRegexFieldsAndReplacementRules(RegexId);
                MetadataFields = await RegexService.GetAllMetadataFields();
                Profile = await ProfileService.Get(regexModel.ProfileId);
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Thrown when no access token can be obtained; Redirect sends the browser to sign
                // in. Fields not yet assigned keep their empty defaults, and other exception types
                // are not caught here.
                exception.Redirect();
            }
        }

        /// <summary>
        /// Works out what a field would extract from the sample. The field's CapturingGroup is
        /// parsed as a group number, MatchExpression is run against MatchSample, and that group's
        /// text is passed through the field's active rules in list order. Example: sample "Tel
        /// 020-555", expression "(\d+)-(\d+)" and group "$2" give "555", and an active literal rule
        /// "5" to "7" then yields "777". The Preview column calls this on every render.
        /// </summary>
        private string GetPreview(RegexFieldModel regexField)
        {
            try
            {
                // Trim strips '$' only at the ends, so "$2" and "2" both parse to 2. A null, empty
                // or non-numeric value throws here, and the catch below turns that into an empty
                // preview.
                int capturingGroup = int.Parse(regexField.CapturingGroup.Trim('$'));
                // IgnoreCase is used unless CaseSensitive is set. If nothing matches, or the
                // pattern has no group with that number, Groups returns an unsuccessful group
                // whose Value is an empty string rather than throwing.
                string result = Regex.Match(regexModel.MatchSample, regexModel.MatchExpression, regexModel.CaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase).Groups[capturingGroup].Value;

                // Only active rules run, and each one works on the output of the one before, so
                // the order of RegexReplacementRules can change the result. With no active rules,
                // the raw group text is returned.
                foreach (var rule in regexField.RegexReplacementRules.Where(rr => rr.IsActive))
                {
                    if (rule.IsRegex)
                    {
                        // Regex.Replace is called with no options, so a regex rule is
                        // case-sensitive whatever the regex's CaseSensitive flag is, and NewValue
                        // may use substitutions such as $1.
                        result = Regex.Replace(result, rule.OldValue, rule.NewValue);
                        // Skips the literal replace so each rule is applied exactly once.
                        continue;
                    }

                    // Literal rules use ordinal string.Replace. An empty or null OldValue makes
                    // Replace throw, which ends in the empty-string result below.
                    result = result?.Replace(rule.OldValue, rule.NewValue);
                }

                return result;
            }
            catch (Exception)
            {
                // A bad group number, an invalid pattern, a null sample or a failing rule all show
                // as a blank preview instead of breaking the grid's render.
                return string.Empty;
            }
        }

        private async Task UpdateRegex()
        {
            // Runs every validator registered under the captured Validations component, and
            // returns without saving if any of them fails.
            if (!validations.ValidateAll()) return;

            // Sends the whole regexModel. Its RegexFields items are the objects the grid cells
            // write into, so field and rule edits travel with it.
            await RegexService.Update(regexModel);

            // Runs only after Update completes; if Update throws, the page stays open with the
            // user's edits. The path is relative and resolves against the app's base URI.
            NavigationManager.NavigateTo($"RegexIndex/{regexModel.ProfileId}");
        }

        private async Task DeleteRegexField(CommandContext<RegexFieldModel> context)
        {
            // The browser's confirm dialog is reached through JS interop and returns true only
            // when the user accepts. On cancel nothing changes on the server or in the grid.
            if (await Js.InvokeAsync<bool>("confirm", "This regex will permanently deleted. Do you want to continue?"))
            {
                // The server delete comes first, and Clicked then lets the grid remove the row
                // from its data. If the service call throws, the row stays visible.
                await RegexService.DeleteRegexField(context.Item.Id);
                await context.Clicked.InvokeAsync();
                // Clearing the selection hides the replacement-rules card, which would otherwise
                // keep showing rules of a field that no longer exists. It is cleared whichever row
                // was deleted.
                SelectedRegexField = null;
            }
        }

        private async Task DeleteRegexReplacementRule(CommandContext<RegexReplacementRuleModel> context)
        {
            // Follows the same confirm, delete and Clicked order as DeleteRegexField. The selected
            // field is left as it is, so the rules card stays open with one row fewer.
            if (await Js.InvokeAsync<bool>("confirm", "This replacement rule will permanently deleted. Do you want to continue?"))
            {
                await RegexService.DeleteRegexReplacementRule(context.Item.Id);
                await context.Clicked.InvokeAsync();
            }
        }

        /// <summary>
        /// Builds the page shell: a fluid Container holding a Card whose header names the profile,
        /// whose body comes from BuildCardBody and whose footer links back to the list. Each nested
        /// RenderFragment gets its own builder. The integer given with each frame is a Blazor
        /// sequence number that the diff uses to match frames between renders, so these stay fixed
        /// literals.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Container>(0);
            builder.AddAttribute(1, "Fluid", true);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(containerBuilder =>
            {
                containerBuilder.OpenComponent<Card>(3);
                containerBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(cardBuilder =>
                {
                    cardBuilder.OpenComponent<CardHeader>(5);
                    cardBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(headerBuilder =>
                    {
                        headerBuilder.OpenComponent<CardTitle>(7);
                        headerBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(titleBuilder =>
                        {
                            titleBuilder.AddMarkupContent(9, "Edit Regex - ");
                            titleBuilder.OpenElement(10, "label");
                            titleBuilder.AddContent(11, "Profile name: ");
                            // Shows nothing useful until OnInitializedAsync has loaded the profile
                            // and the component re-renders.
                            titleBuilder.AddContent(12, Profile.Name);
                            titleBuilder.CloseElement();
                        }));
                        headerBuilder.CloseComponent();
                    }));
                    cardBuilder.CloseComponent();

                    cardBuilder.OpenComponent<CardBody>(13);
                    cardBuilder.AddAttribute(14, "ChildContent", (RenderFragment)BuildCardBody);
                    cardBuilder.CloseComponent();

                    cardBuilder.OpenComponent<CardFooter>(15);
                    cardBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(footerBuilder =>
                    {
                        footerBuilder.OpenComponent<CardLink>(17);
                        // Uses the ProfileId of the loaded regex. Before loading finishes, it is
                        // whatever the empty initial RegexModel holds.
                        footerBuilder.AddAttribute(18, "Source", "/RegexIndex/" + regexModel.ProfileId.ToString());
                        footerBuilder.AddAttribute(19, "ChildContent", (RenderFragment)(linkBuilder => linkBuilder.AddContent(20, "Back to List")));
                        footerBuilder.CloseComponent();
                    }));
                    cardBuilder.CloseComponent();
                }));
                containerBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildCardBody(RenderTreeBuilder builder)
        {
            // Validations is bound to regexModel, and the regex form is its child content. The
            // Save button below sits outside it and reaches it only through the captured
            // validations field.
            builder.OpenComponent<Validations>(0);
            builder.AddAttribute(1, "Model", regexModel);
            // Auto mode checks each input as its value changes.
            builder.AddAttribute(2, "Mode", ValidationMode.Auto);
            // With ValidateOnLoad off, the form shows no error marks until the user edits an input
            // or presses Save.
            builder.AddAttribute(3, "ValidateOnLoad", false);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildRegexForm);
            // Stores the rendered Validations instance for UpdateRegex. Without this capture,
            // ValidateAll would be called on null.
            builder.AddComponentReferenceCapture(5, component => validations = (Validations)component);
            builder.CloseComponent();

            builder.AddMarkupContent(6, "<br>");

            builder.OpenComponent<Field>(7);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(fieldBuilder =>
            {
                fieldBuilder.OpenComponent<FieldBody>(9);
                // A width of 10 with an offset of 2 lines the button up with the input columns,
                // which sit to the right of the 2-column labels on desktop.
                fieldBuilder.AddAttribute(10, "ColumnSize", ColumnSize.Is10.Is2.WithOffset);
                fieldBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(bodyBuilder =>
                {
                    bodyBuilder.OpenComponent<Button>(12);
                    bodyBuilder.AddAttribute(13, "Color", Color.Success);
                    // Because the callback is created with this component as receiver, Blazor
                    // re-renders the page after UpdateRegex's task finishes.
                    bodyBuilder.AddAttribute(14, "Clicked", EventCallback.Factory.Create(this, UpdateRegex));
                    bodyBuilder.AddAttribute(15, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(16, "Save")));
                    bodyBuilder.CloseComponent();
                }));
                fieldBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildRegexForm(RenderTreeBuilder builder)
        {
            // Lays out the regex's own properties, then the fields card, then the rules card for
            // the selected field. Each input gets its value, a change callback that writes back
            // into regexModel, and an Expression naming the bound property, the same three
            // attributes @bind would generate. The Expression is what lets Blazorise validation
            // find the property on the Validations model.
            builder.OpenComponent<Field>(0);
            builder.AddAttribute(1, "Horizontal", true);
            builder.AddAttribute(2, "JustifyContent", JustifyContent.Center);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(fieldBuilder =>
            {
                fieldBuilder.OpenComponent<FieldBody>(4);
                fieldBuilder.AddAttribute(5, "ColumnSize", ColumnSize.IsFull.OnTablet.IsFull.OnDesktop);
                fieldBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(bodyBuilder =>
                {
                    bodyBuilder.OpenComponent<Check<bool>>(7);
                    // Disabled makes the Active box display-only on this page; its change callback
                    // is wired, but the user cannot toggle it here.
                    bodyBuilder.AddAttribute(8, "Disabled", true);
                    bodyBuilder.AddAttribute(9, "Checked", regexModel.IsActive);
                    bodyBuilder.AddAttribute(10, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => regexModel.IsActive = value));
                    bodyBuilder.AddAttribute(11, "CheckedExpression", (Expression<Func<bool>>)(() => regexModel.IsActive));
                    bodyBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(checkBuilder => checkBuilder.AddContent(13, "Active")));
                    bodyBuilder.CloseComponent();
                }));
                fieldBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<Field>(14);
            builder.AddAttribute(15, "Horizontal", true);
            builder.AddAttribute(16, "JustifyContent", JustifyContent.Center);
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(fieldBuilder =>
            {
                fieldBuilder.OpenComponent<FieldBody>(18);
                fieldBuilder.AddAttribute(19, "ColumnSize", ColumnSize.IsFull.OnTablet.IsFull.OnDesktop);
                fieldBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(bodyBuilder =>
                {
                    bodyBuilder.OpenComponent<Check<bool>>(21);
                    // Disabled like Active.
                    bodyBuilder.AddAttribute(22, "Disabled", true);
                    // CaseSensitive chooses between RegexOptions.None and IgnoreCase in
                    // GetPreview, so its loaded value shapes every Preview cell.
                    bodyBuilder.AddAttribute(23, "Checked", regexModel.CaseSensitive);
                    bodyBuilder.AddAttribute(24, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => regexModel.CaseSensitive = value));
                    bodyBuilder.AddAttribute(25, "CheckedExpression", (Expression<Func<bool>>)(() => regexModel.CaseSensitive));
                    bodyBuilder.AddAttribute(26, "ChildContent", (RenderFragment)(checkBuilder => checkBuilder.AddContent(27, "Case sensitive")));
                    bodyBuilder.CloseComponent();
                }));
                fieldBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            // The Validation wrapper registers this input with the enclosing Validations, so
            // ValidateAll checks Name even though the box is disabled and only holds the loaded
            // value.
            builder.OpenComponent<Validation>(28);
            builder.AddAttribute(29, "ChildContent", (RenderFragment)(validationBuilder =>
            {
                validationBuilder.OpenComponent<Field>(30);
                validationBuilder.AddAttribute(31, "Horizontal", true);
                validationBuilder.AddAttribute(32, "ChildContent", (RenderFragment)(fieldBuilder =>
                {
                    fieldBuilder.OpenComponent<FieldLabel>(33);
                    fieldBuilder.AddAttribute(34, "ColumnSize", ColumnSize.IsFull.OnTablet.Is2.OnDesktop);
                    fieldBuilder.AddAttribute(35, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(36, "Name:")));
                    fieldBuilder.CloseComponent();

                    fieldBuilder.OpenComponent<FieldBody>(37);
                    fieldBuilder.AddAttribute(38, "ColumnSize", ColumnSize.IsFull.OnTablet.Is10.OnDesktop);
                    fieldBuilder.AddAttribute(39, "ChildContent", (RenderFragment)(bodyBuilder =>
                    {
                        bodyBuilder.OpenComponent<TextEdit>(40);
                        bodyBuilder.AddAttribute(41, "Disabled", true);
                        bodyBuilder.AddAttribute(42, "Placeholder", "Name of the regex...");
                        bodyBuilder.AddAttribute(43, "Text", regexModel.Name);
                        bodyBuilder.AddAttribute(44, "TextChanged", EventCallback.Factory.Create<string>(this, value => regexModel.Name = value));
                        bodyBuilder.AddAttribute(45, "TextExpression", (Expression<Func<string>>)(() => regexModel.Name));
                        bodyBuilder.AddAttribute(46, "Feedback", (RenderFragment)(feedbackBuilder =>
                        {
                            feedbackBuilder.OpenComponent<ValidationError>(47);
                            // Shows this fixed text as the Name error, in place of the validator's
                            // own message.
                            feedbackBuilder.AddAttribute(48, "ChildContent", (RenderFragment)(errorBuilder => errorBuilder.AddContent(49, "error")));
                            feedbackBuilder.CloseComponent();
                        }));
                        bodyBuilder.CloseComponent();
                    }));
                    fieldBuilder.CloseComponent();
                }));
                validationBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            // Wraps Match Expression so ValidateAll checks it as well.
            builder.OpenComponent<Validation>(50);
            builder.AddAttribute(51, "ChildContent", (RenderFragment)(validationBuilder =>
            {
                validationBuilder.OpenComponent<Field>(52);
                validationBuilder.AddAttribute(53, "Horizontal", true);
                validationBuilder.AddAttribute(54, "ChildContent", (RenderFragment)(fieldBuilder =>
                {
                    fieldBuilder.OpenComponent<FieldLabel>(55);
                    fieldBuilder.AddAttribute(56, "ColumnSize", ColumnSize.IsFull.OnTablet.Is2.OnDesktop);
                    fieldBuilder.AddAttribute(57, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(58, "Match Expression:")));
                    fieldBuilder.CloseComponent();

                    fieldBuilder.OpenComponent<FieldBody>(59);
                    fieldBuilder.AddAttribute(60, "ColumnSize", ColumnSize.IsFull.OnTablet.Is10.OnDesktop);
                    fieldBuilder.AddAttribute(61, "ChildContent", (RenderFragment)(bodyBuilder =>
                    {
                        bodyBuilder.OpenComponent<TextEdit>(62);
                        bodyBuilder.AddAttribute(63, "Placeholder", "Regular expression...");
                        bodyBuilder.AddAttribute(64, "Text", regexModel.MatchExpression);
                        // Every change to MatchExpression triggers a re-render, and that render
                        // recomputes every Preview cell from the new expression.
                        bodyBuilder.AddAttribute(65, "TextChanged", EventCallback.Factory.Create<string>(this, value => regexModel.MatchExpression = value));
                        bodyBuilder.AddAttribute(66, "TextExpression", (Expression<Func<string>>)(() => regexModel.MatchExpression));
                        bodyBuilder.AddAttribute(67, "Feedback", (RenderFragment)(feedbackBuilder =>
                        {
                            // With no child content, ValidationError shows the message the
                            // validator produces for MatchExpression.
                            feedbackBuilder.OpenComponent<ValidationError>(68);
                            feedbackBuilder.CloseComponent();
                        }));
                        bodyBuilder.CloseComponent();
                    }));
                    fieldBuilder.CloseComponent();
                }));
                validationBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            // Match Sample has no Validation wrapper, so ValidateAll never checks it. GetPreview
            // still needs it non-null, because a null sample makes Regex.Match throw and the
            // preview comes out blank.
            builder.OpenComponent<Field>(69);
            builder.AddAttribute(70, "Horizontal", true);
            builder.AddAttribute(71, "ChildContent", (RenderFragment)(fieldBuilder =>
            {
                fieldBuilder.OpenComponent<FieldLabel>(72);
                fieldBuilder.AddAttribute(73, "ColumnSize", ColumnSize.IsFull.OnTablet.Is2.OnDesktop);
                fieldBuilder.AddAttribute(74, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(75, "Match Sample:")));
                fieldBuilder.CloseComponent();

                fieldBuilder.OpenComponent<FieldBody>(76);
                fieldBuilder.AddAttribute(77, "ColumnSize", ColumnSize.IsFull.OnTablet.Is10.OnDesktop);
                fieldBuilder.AddAttribute(78, "ChildContent", (RenderFragment)(bodyBuilder =>
                {
                    bodyBuilder.OpenComponent<TextEdit>(79);
                    bodyBuilder.AddAttribute(80, "Placeholder", "Match sample...");
                    bodyBuilder.AddAttribute(81, "Text", regexModel.MatchSample);
                    bodyBuilder.AddAttribute(82, "TextChanged", EventCallback.Factory.Create<string>(this, value => regexModel.MatchSample = value));
                    bodyBuilder.AddAttribute(83, "TextExpression", (Expression<Func<string>>)(() => regexModel.MatchSample));
                    bodyBuilder.CloseComponent();
                }));
                fieldBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<Divider>(84);
            builder.CloseComponent();

            // The fields card is skipped while RegexFields is null, so the grid never gets a null
            // Data source.
            if (regexModel?.RegexFields != null)
            {
                builder.OpenComponent<Card>(85);
                builder.AddAttribute(86, "ChildContent", (RenderFragment)(cardBuilder =>
                {
                    cardBuilder.OpenComponent<CardHeader>(87);
                    cardBuilder.AddAttribute(88, "ChildContent", (RenderFragment)(headerBuilder =>
                    {
                        headerBuilder.OpenComponent<CardTitle>(89);
                        // Tells the user that selecting a row here is what opens the
                        // replacement-rules card further down.
                        headerBuilder.AddAttribute(90, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(91, "Regex Fields (Select to add Replacement Rule)")));
                        headerBuilder.CloseComponent();
                    }));
                    cardBuilder.CloseComponent();

                    cardBuilder.OpenComponent<CardBody>(92);
                    cardBuilder.AddAttribute(93, "ChildContent", (RenderFragment)BuildRegexFieldGrid);
                    cardBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }

            // Drawn only while a field is selected and its rule list exists.
            // BuildReplacementRuleGrid reads SelectedRegexField with no null check and relies on
            // this guard.
            if (SelectedRegexField?.RegexReplacementRules != null)
            {
                builder.OpenComponent<Divider>(94);
                builder.CloseComponent();

                builder.OpenComponent<Card>(95);
                builder.AddAttribute(96, "ChildContent", (RenderFragment)(cardBuilder =>
                {
                    cardBuilder.OpenComponent<CardHeader>(97);
                    cardBuilder.AddAttribute(98, "ChildContent", (RenderFragment)(headerBuilder =>
                    {
                        headerBuilder.OpenComponent<CardTitle>(99);
                        headerBuilder.AddAttribute(100, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(101, "Replacement rules")));
                        headerBuilder.CloseComponent();
                    }));
                    cardBuilder.CloseComponent();

                    cardBuilder.OpenComponent<CardBody>(102);
                    cardBuilder.AddAttribute(103, "ChildContent", (RenderFragment)BuildReplacementRuleGrid);
                    cardBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Shows regexModel.RegexFields in a DataGrid. Each DisplayTemplate renders a live input
        /// instead of text, so edits write straight into the row objects without the grid entering
        /// edit mode. The empty EditCommandTemplate hides the Edit button, and PageSize
        /// int.MaxValue keeps all fields on one page. New, Save and Cancel forward to the grid's
        /// own command callbacks, while Delete goes through DeleteRegexField.
        /// </summary>
        private void BuildRegexFieldGrid(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataGrid<RegexFieldModel>>(0);
            builder.AddAttribute(1, "Data", regexModel.RegexFields);
            builder.AddAttribute(2, "Editable", true);
            builder.AddAttribute(3, "EditMode", DataGridEditMode.Inline);
            builder.AddAttribute(4, "PageSize", int.MaxValue);
            // Makes the selected row a two-way binding. A row click arrives through
            // SelectedRowChanged, is stored in SelectedRegexField, and the re-render then draws
            // that field's rules card.
            builder.AddAttribute(5, "SelectedRow", SelectedRegexField);
            builder.AddAttribute(6, "SelectedRowChanged", EventCallback.Factory.Create<RegexFieldModel>(this, value => SelectedRegexField = value));
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.OpenComponent<DataGridCheckColumn<RegexFieldModel>>(8);
                gridBuilder.AddAttribute(9, "Editable", true);
                gridBuilder.AddAttribute(10, "Field", "IsActive");
                gridBuilder.AddAttribute(11, "Caption", "Active");
                gridBuilder.AddAttribute(12, "DisplayTemplate", (RenderFragment<RegexFieldModel>)(context => cellBuilder =>
                {
                    cellBuilder.OpenComponent<Check<bool>>(13);
                    // Writes to the row object itself, so unticking a field only changes the
                    // model, and that change is sent on the next UpdateRegex.
                    cellBuilder.AddAttribute(14, "Checked", context.IsActive);
                    cellBuilder.AddAttribute(15, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => context.IsActive = value));
                    cellBuilder.AddAttribute(16, "CheckedExpression", (Expression<Func<bool>>)(() => context.IsActive));
                    cellBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<DataGridColumn<RegexFieldModel>>(17);
                gridBuilder.AddAttribute(18, "Field", "Name");
                gridBuilder.AddAttribute(19, "Caption", "Name");
                gridBuilder.AddAttribute(20, "DisplayTemplate", (RenderFragment<RegexFieldModel>)(context => cellBuilder =>
                {
                    cellBuilder.OpenComponent<Validation>(21);
                    cellBuilder.AddAttribute(22, "ChildContent", (RenderFragment)(validationBuilder =>
                    {
                        validationBuilder.OpenComponent<TextEdit>(23);
                        // Name is edited in the display cell through its own Validation wrapper,
                        // placed inside the form's Validations tree.
                        validationBuilder.AddAttribute(24, "Text", context.Name);
                        validationBuilder.AddAttribute(25, "TextChanged", EventCallback.Factory.Create<string>(this, value => context.Name = value));
                        validationBuilder.AddAttribute(26, "TextExpression", (Expression<Func<string>>)(() => context.Name));
                        validationBuilder.CloseComponent();
                    }));
                    cellBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<DataGridColumn<RegexFieldModel>>(27);
                gridBuilder.AddAttribute(28, "Field", "CapturingGroup");
                gridBuilder.AddAttribute(29, "Caption", "Capturing Group");
                gridBuilder.AddAttribute(30, "DisplayTemplate", (RenderFragment<RegexFieldModel>)(context => cellBuilder =>
                {
                    cellBuilder.OpenComponent<TextEdit>(31);
                    // Free text that GetPreview reads after trimming '$', so "1" and "$1" name the
                    // same group. Anything non-numeric gives a blank preview.
                    cellBuilder.AddAttribute(32, "Text", context.CapturingGroup);
                    cellBuilder.AddAttribute(33, "TextChanged", EventCallback.Factory.Create<string>(this, value => context.CapturingGroup = value));
                    cellBuilder.AddAttribute(34, "TextExpression", (Expression<Func<string>>)(() => context.CapturingGroup));
                    cellBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<DataGridSelectColumn<RegexFieldModel>>(35);
                gridBuilder.AddAttribute(36, "Field", "MetadataFieldId");
                gridBuilder.AddAttribute(37, "Caption", "Metadata field");
                gridBuilder.AddAttribute(38, "DisplayTemplate", (RenderFragment<RegexFieldModel>)(context => cellBuilder =>
                {
                    cellBuilder.OpenComponent<Validation>(39);
                    cellBuilder.AddAttribute(40, "ChildContent", (RenderFragment)(validationBuilder =>
                    {
                        validationBuilder.OpenComponent<Select<int>>(41);
                        // Binds the row's MetadataFieldId as an int, so the selected option's
                        // Value is written straight into the row.
                        validationBuilder.AddAttribute(42, "SelectedValue", context.MetadataFieldId);
                        validationBuilder.AddAttribute(43, "SelectedValueChanged", EventCallback.Factory.Create<int>(this, value => context.MetadataFieldId = value));
                        validationBuilder.AddAttribute(44, "SelectedValueExpression", (Expression<Func<int>>)(() => context.MetadataFieldId));
                        validationBuilder.AddAttribute(45, "ChildContent", (RenderFragment)(selectBuilder =>
                        {
                            selectBuilder.OpenComponent<SelectItem<int>>(46);
                            // Value 0 is the "Select field..." entry, which shows for rows that
                            // have no metadata field chosen.
                            selectBuilder.AddAttribute(47, "Value", 0);
                            selectBuilder.AddAttribute(48, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(49, "Select field...")));
                            selectBuilder.CloseComponent();

                            // MetadataFields is empty until OnInitializedAsync loads it, so only
                            // the placeholder option appears before then. Every pass of the loop
                            // reuses the same sequence numbers, which Blazor accepts for frames
                            // emitted in a loop.
                            foreach (var metadataField in MetadataFields)
                            {
                                selectBuilder.OpenComponent<SelectItem<int>>(50);
                                selectBuilder.AddAttribute(51, "Value", metadataField.Id);
                                selectBuilder.AddAttribute(52, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(53, metadataField.Name)));
                                selectBuilder.CloseComponent();
                            }
                        }));
                        validationBuilder.CloseComponent();
                    }));
                    cellBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<DataGridColumn<RegexFieldModel>>(54);
                gridBuilder.AddAttribute(55, "Editable", false);
                // The column is neither editable nor read-only-editable in the grid's editor,
                // because its value is computed from the row rather than stored.
                gridBuilder.AddAttribute(56, "Readonly", true);
                // Field points at Id only so the column is bound to a property; the cell content
                // ignores Id.
                gridBuilder.AddAttribute(57, "Field", "Id");
                gridBuilder.AddAttribute(58, "Caption", "Preview");
                gridBuilder.AddAttribute(59, "DisplayTemplate", (RenderFragment<RegexFieldModel>)(context => cellBuilder =>
                {
                    cellBuilder.OpenComponent<TextEdit>(60);
                    // GetPreview runs again on every render of the grid, so editing the
                    // expression, the sample, the group or any rule of this field updates this
                    // box.
                    cellBuilder.AddAttribute(61, "Text", GetPreview(context));
                    cellBuilder.AddAttribute(62, "ReadOnly", true);
                    cellBuilder.AddAttribute(63, "Disabled", true);
                    cellBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<DataGridCommandColumn<RegexFieldModel>>(64);
                // The empty template removes the Edit button; rows are edited through the
                // display-template inputs instead.
                gridBuilder.AddAttribute(65, "EditCommandTemplate", (RenderFragment<CommandContext<RegexFieldModel>>)(context => commandBuilder => { }));
                gridBuilder.AddAttribute(66, "DeleteCommandTemplate", (RenderFragment<CommandContext<RegexFieldModel>>)(context => commandBuilder =>
                {
                    commandBuilder.OpenComponent<Button>(67);
                    commandBuilder.AddAttribute(68, "Color", Color.Danger);
                    // Passes the grid's command context into DeleteRegexField, so the grid removes
                    // the row only after the user confirms and the server delete has finished.
                    commandBuilder.AddAttribute(69, "Clicked", EventCallback.Factory.Create(this, () => DeleteRegexField(context)));
                    commandBuilder.AddAttribute(70, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(71, "Delete")));
                    commandBuilder.CloseComponent();
                }));
                gridBuilder.AddAttribute(72, "NewCommandTemplate", (RenderFragment<CommandContext>)(context => commandBuilder =>
                {
                    commandBuilder.OpenComponent<Button>(73);
                    commandBuilder.AddAttribute(74, "Color", Color.Success);
                    // Hands the click to the grid's own new-item command, which opens the inline
                    // editor for a new field.
                    commandBuilder.AddAttribute(75, "Clicked", EventCallback.Factory.Create(this, context.Clicked));
                    commandBuilder.AddAttribute(76, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(77, "New")));
                    commandBuilder.CloseComponent();
                }));
                gridBuilder.AddAttribute(78, "CancelCommandTemplate", (RenderFragment<CommandContext<RegexFieldModel>>)(context => commandBuilder =>
                {
                    commandBuilder.OpenComponent<Button>(79);
                    commandBuilder.AddAttribute(80, "Color", Color.Danger);
                    // Cancel passes straight through to the grid, which drops the inline editor's
                    // pending values.
                    commandBuilder.AddAttribute(81, "Clicked", EventCallback.Factory.Create(this, context.Clicked));
                    commandBuilder.AddAttribute(82, "Margin", Margin.Is1.FromLeft);
                    commandBuilder.AddAttribute(83, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(84, "Cancel")));
                    commandBuilder.CloseComponent();
                }));
                gridBuilder.AddAttribute(85, "SaveCommandTemplate", (RenderFragment<CommandContext<RegexFieldModel>>)(context => commandBuilder =>
                {
                    commandBuilder.OpenComponent<Button>(86);
                    commandBuilder.AddAttribute(87, "Color", Color.Success);
                    // Save passes straight through to the grid. This page attaches no row-inserted
                    // or row-updated handler, so nothing is sent to the service at this point.
                    commandBuilder.AddAttribute(88, "Clicked", EventCallback.Factory.Create(this, context.Clicked));
                    commandBuilder.AddAttribute(89, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(90, "Save")));
                    commandBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Grid of the selected field's replacement rules; inline editing like the fields grid,
        /// with changes held in memory until Save.
        /// </summary>
        private void BuildReplacementRuleGrid(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataGrid<RegexReplacementRuleModel>>(0);
            // Bound to the selected field's own rule list, so edits here change the same objects
            // GetPreview reads for that field's Preview cell.
            builder.AddAttribute(1, "Data", SelectedRegexField.RegexReplacementRules);
            builder.AddAttribute(2, "Editable", true);
            builder.AddAttribute(3, "EditMode", DataGridEditMode.Inline);
            builder.AddAttribute(4, "PageSize", int.MaxValue);
            // Shown in place of rows when the selected field has no rules.
            builder.AddAttribute(5, "EmptyTemplate", (RenderFragment)(emptyBuilder => emptyBuilder.AddMarkupContent(6, "Empty")));
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.OpenComponent<DataGridCheckColumn<RegexReplacementRuleModel>>(8);
                gridBuilder.AddAttribute(9, "Editable", true);
                // Inactive rules stay listed, but GetPreview skips them.
                gridBuilder.AddAttribute(10, "Field", "IsActive");
                gridBuilder.AddAttribute(11, "Caption", "Active");
                gridBuilder.AddAttribute(12, "DisplayTemplate", (RenderFragment<RegexReplacementRuleModel>)(context => cellBuilder =>
                {
                    cellBuilder.OpenComponent<Check<bool>>(13);
                    cellBuilder.AddAttribute(14, "Checked", context.IsActive);
                    cellBuilder.AddAttribute(15, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => context.IsActive = value));
                    cellBuilder.AddAttribute(16, "CheckedExpression", (Expression<Func<bool>>)(() => context.IsActive));
                    cellBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<DataGridCheckColumn<RegexReplacementRuleModel>>(17);
                gridBuilder.AddAttribute(18, "Editable", true);
                // Switches GetPreview between Regex.Replace, with OldValue as the pattern, and a
                // literal string.Replace.
                gridBuilder.AddAttribute(19, "Field", "IsRegex");
                gridBuilder.AddAttribute(20, "Caption", "Regex");
                gridBuilder.AddAttribute(21, "DisplayTemplate", (RenderFragment<RegexReplacementRuleModel>)(context => cellBuilder =>
                {
                    cellBuilder.OpenComponent<Check<bool>>(22);
                    cellBuilder.AddAttribute(23, "Checked", context.IsRegex);
                    cellBuilder.AddAttribute(24, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => context.IsRegex = value));
                    cellBuilder.AddAttribute(25, "CheckedExpression", (Expression<Func<bool>>)(() => context.IsRegex));
                    cellBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<DataGridColumn<RegexReplacementRuleModel>>(26);
                gridBuilder.AddAttribute(27, "Editable", true);
                // The pattern or literal text to find. An empty or invalid value blanks the
                // preview of the field that owns this rule.
                gridBuilder.AddAttribute(28, "Field", "OldValue");
                gridBuilder.AddAttribute(29, "Caption", "Old Value");
                gridBuilder.AddAttribute(30, "DisplayTemplate", (RenderFragment<RegexReplacementRuleModel>)(context => cellBuilder =>
                {
                    cellBuilder.OpenComponent<TextEdit>(31);
                    cellBuilder.AddAttribute(32, "Text", context.OldValue);
                    cellBuilder.AddAttribute(33, "TextChanged", EventCallback.Factory.Create<string>(this, value => context.OldValue = value));
                    cellBuilder.AddAttribute(34, "TextExpression", (Expression<Func<string>>)(() => context.OldValue));
                    cellBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<DataGridColumn<RegexReplacementRuleModel>>(35);
                gridBuilder.AddAttribute(36, "Editable", true);
                // Inserted as written for literal rules. For regex rules, Regex.Replace reads $
                // substitutions in it, so "$1" inserts the rule pattern's first group.
                gridBuilder.AddAttribute(37, "Field", "NewValue");
                gridBuilder.AddAttribute(38, "Caption", "New Value");
                gridBuilder.AddAttribute(39, "DisplayTemplate", (RenderFragment<RegexReplacementRuleModel>)(context => cellBuilder =>
                {
                    cellBuilder.OpenComponent<TextEdit>(40);
                    cellBuilder.AddAttribute(41, "Text", context.NewValue);
                    cellBuilder.AddAttribute(42, "TextChanged", EventCallback.Factory.Create<string>(this, value => context.NewValue = value));
                    cellBuilder.AddAttribute(43, "TextExpression", (Expression<Func<string>>)(() => context.NewValue));
                    cellBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<DataGridCommandColumn<RegexReplacementRuleModel>>(44);
                // As in the fields grid, the empty template hides Edit because the cells are
                // always editable.
                gridBuilder.AddAttribute(45, "EditCommandTemplate", (RenderFragment<CommandContext<RegexReplacementRuleModel>>)(context => commandBuilder => { }));
                gridBuilder.AddAttribute(46, "DeleteCommandTemplate", (RenderFragment<CommandContext<RegexReplacementRuleModel>>)(context => commandBuilder =>
                {
                    commandBuilder.OpenComponent<Button>(47);
                    commandBuilder.AddAttribute(48, "Color", Color.Danger);
                    // Routes through DeleteRegexReplacementRule, so the row disappears only after
                    // the user confirms and the server delete has returned.
                    commandBuilder.AddAttribute(49, "Clicked", EventCallback.Factory.Create(this, () => DeleteRegexReplacementRule(context)));
                    commandBuilder.AddAttribute(50, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(51, "Delete")));
                    commandBuilder.CloseComponent();
                }));
                gridBuilder.AddAttribute(52, "NewCommandTemplate", (RenderFragment<CommandContext>)(context => commandBuilder =>
                {
                    commandBuilder.OpenComponent<Button>(53);
                    commandBuilder.AddAttribute(54, "Color", Color.Success);
                    // Starts the grid's inline editor for a new rule on the selected field.
                    commandBuilder.AddAttribute(55, "Clicked", EventCallback.Factory.Create(this, context.Clicked));
                    commandBuilder.AddAttribute(56, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(57, "New")));
                    commandBuilder.CloseComponent();
                }));
                gridBuilder.AddAttribute(58, "CancelCommandTemplate", (RenderFragment<CommandContext<RegexReplacementRuleModel>>)(context => commandBuilder =>
                {
                    commandBuilder.OpenComponent<Button>(59);
                    commandBuilder.AddAttribute(60, "Color", Color.Danger);
                    // Cancel passes straight through to the grid and discards the pending values
                    // of the inline editor.
                    commandBuilder.AddAttribute(61, "Clicked", EventCallback.Factory.Create(this, context.Clicked));
                    commandBuilder.AddAttribute(62, "Margin", Margin.Is1.FromLeft);
                    commandBuilder.AddAttribute(63, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(64, "Cancel")));
                    commandBuilder.CloseComponent();
                }));
                gridBuilder.AddAttribute(65, "SaveCommandTemplate", (RenderFragment<CommandContext<RegexReplacementRuleModel>>)(context => commandBuilder =>
                {
                    commandBuilder.OpenComponent<Button>(66);
                    commandBuilder.AddAttribute(67, "Color", Color.Success);
                    // Save passes straight through to the grid, with no service call made by this
                    // page at this point.
                    commandBuilder.AddAttribute(68, "Clicked", EventCallback.Factory.Create(this, context.Clicked));
                    commandBuilder.AddAttribute(69, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(70, "Save")));
                    commandBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
