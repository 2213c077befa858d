/*
 * Renders, entirely from C# render-tree code, a page with a grid of profiles, a grid of the
 * selected profile's regexes and a collapsible report of files sorted into four lists. On start
 * the profiles are fetched, and the one whose Id equals the route's ProfileId is assigned to
 * SelectedProfile. Each assignment to SelectedProfile, from start-up or from a row click, reloads
 * the regex list and resets the report state. The Add, Edit, Delete, Update and View Changes
 * buttons change no data and only show a read-only notice in the alert. The IsActive check box is
 * the one control that writes, through RegexService.Update.
 */
using TelnoTo.Client.Models;
using TelnoTo.Client.Services;
using TelnoTo.Shared;
using Blazorise;
using Blazorise.DataGrid;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.JSInterop;

namespace TelnoTo.Client.Pages
{
    /// <summary>
    /// The int constraint lets only integer segments match this route, and the segment's value
    /// binds to ProfileId.
    /// </summary>
    [Route("/RegexIndex/{ProfileId:int}")]

    public class ListRegex : ComponentBase
    {
        #region Private Properties

        /// <summary>
        /// Both lists start empty rather than null, so the grids can render their "No … found"
        /// templates before any data has arrived.
        /// </summary>
        private IEnumerable<ProfileModel> AllProfiles = new List<ProfileModel>();
        private IEnumerable<RegexModel> AllRegexes = new List<RegexModel>();

        #endregion

        /// <summary>
        /// Chooses which of two service addresses the alert's link points to.
        /// </summary>
        [Inject] private IWebAssemblyHostEnvironment Env { get; set; }

        #region Public Properties

        /// <summary>
        /// Read only in OnInitializedAsync, where it picks the profile that is selected first.
        /// </summary>
        [Parameter] public int ProfileId { get; set; }
        [Inject] public NavigationManager NavigationManager { get; set; }
        [Inject] public ProfileService ProfileService { get; set; }
        [Inject] public RegexService RegexService { get; set; }
        [Inject] public IJSRuntime Js { get; set; }

        /// <summary>
        /// Set by a row click in the regex grid and cleared on every profile reload; Edit and
        /// Delete stay disabled while it is null.
        /// </summary>
        public RegexModel SelectedRegex { get; set; }
        /// <summary>
        /// Holds the four file lists shown in the report accordion; ResetComponents replaces it
        /// with a new instance on every profile change, so the lists of an earlier profile do not
        /// stay on screen.
        /// </summary>
        private FileListDTO FileListDTO = new FileListDTO();

        /// <summary>
        /// Each flag opens one of the four report sections; its header button flips it, and
        /// ResetComponents closes all of them.
        /// </summary>
        private bool FirstCollapseVisible;
        private bool SecondCollapseVisible;
        private bool ThirdCollapseVisible;
        private bool FourthCollapseVisible;
        /// <summary>
        /// Gates the whole accordion in the metadata card; ResetComponents sets it back to false.
        /// </summary>
        private bool ShowAccordionColumns { get; set; }

        #endregion

        /// <summary>
        /// Backing field, read directly by OnProfileSelectionChanged to tell whether its reload has
        /// been overtaken by a later selection.
        /// </summary>
        private ProfileModel selectedProfile;

        public ProfileModel SelectedProfile
        {
            get { return selectedProfile; }
            set
            {
                selectedProfile = value;
                // Every assignment, including a row click in the profile grid, starts a reload of
                // the regex list. The reload is not awaited here; the grid refreshes through the
                // StateHasChanged call at the end of the reload. A null profile clears the list. A
                // failed reload is handed to the renderer as this component's error.
                OnProfileSelectionChanged(value?.Id).ContinueWith(reload => DispatchExceptionAsync(reload.Exception.GetBaseException()), TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        #region Alert Parameters

        /// <summary>
        /// Assigned by the component reference capture in RenderErrorAlert, so it exists only after
        /// the alert has been rendered once; ResetComponents and ShowGoToCMMessage call into it.
        /// </summary>
        public Alert ErrorAlert { get; set; }

        public AlertDescription AlertDescription { get; set; }
        /// <summary>
        /// Shown as the text of the link inside the alert.
        /// </summary>
        public string ErrorMessage { get; set; }

        #endregion

        /// <summary>
        /// SingleOrDefault yields null when no profile has the route's id, which leads to an empty
        /// regex list, and throws InvalidOperationException when more than one does.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                AllProfiles = await ProfileService.GetAll();
                // The assignment runs the setter, which starts the regex reload for the chosen
                // profile.
                SelectedProfile = AllProfiles.SingleOrDefault(p => p.Id == ProfileId);
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Thrown when no access token can be obtained for the service call; Redirect sends
                // the browser into the sign-in flow carried by the exception.
                exception.Redirect();
            }
        }

        #region Render On Page

        /// <summary>
        /// Counts completed renders of this component; OnAfterRenderAsync uses it to run the script
        /// call once.
        /// </summary>
        public int renderCounter = 0;

        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            renderCounter++;

            // The script call runs exactly once and is not awaited: with the counter at 1 nothing
            // happens, at 2 the call is made, and at 3 or more nothing happens again, so a page
            // that renders only once never makes it.
            if (renderCounter == 2)
                Js.InvokeAsync<object>("SetProfileDataGridIndexOnListRegexView");
            return base.OnAfterRenderAsync(firstRender);
        }

        #endregion

        #region CRUD

        /// <summary>
        /// Ignores the id; it shows the read-only notice and asks for a render through the
        /// renderer's dispatcher.
        /// </summary>
        public async Task GetRegexOutput(int id)
        {
            ShowGoToCMMessage();
            await InvokeAsync(StateHasChanged);
        }

        public async Task UpdateRegexesWithChanges(int id)
        {
            ShowGoToCMMessage();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Used by the Add, Edit and Delete buttons. It makes no render request of its own; the
        /// EventCallback that invokes it, created with this component as receiver, re-renders the
        /// component once the handler completes.
        /// </summary>
        public async Task DeleteRegex(int id)
        {
            ShowGoToCMMessage();
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// A null id clears the list without a service call; otherwise the regexes are fetched for
        /// that id. After either path, the report state is reset and the selected regex is cleared,
        /// unless the fetch was overtaken.
        /// </summary>
        private async Task OnProfileSelectionChanged(int? selectedProfileId)
        {
            if (!selectedProfileId.HasValue)
            {
                AllRegexes = new List<RegexModel>();
            }
            else
            {
                var regexes = await RegexService.GetAll(selectedProfileId.Value);
                // A reload that a later selection has overtaken is dropped, so that it cannot
                // replace the list of the profile selected now.
                if (selectedProfile?.Id != selectedProfileId)
                    return;
                AllRegexes = regexes;
            }

            // Reached only by a reload that is still current, so an overtaken reload leaves the
            // report state of the newer selection untouched.
            ResetComponents();
            SelectedRegex = null;
            // Goes through InvokeAsync so the render request runs on the renderer's dispatcher,
            // whatever context the code resumes on after the fetch.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Returns the report area to its closed, empty state: alert hidden, accordion hidden, all
        /// four sections collapsed and a new file list object.
        /// </summary>
        private void ResetComponents()
        {
            ErrorAlert.Hide();
            ShowAccordionColumns = false;
            FirstCollapseVisible = false;
            SecondCollapseVisible = false;
            ThirdCollapseVisible = false;
            FourthCollapseVisible = false;
            FileListDTO = new FileListDTO();
        }

        /// <summary>
        /// This writes the new flag to the regex of the row that holds the check box, and then
        /// persists it through RegexService.Update.
        /// </summary>
        public async void IsActiveChanged(RegexModel regex, bool value)
        {
            // The flag is set on the row object before the service call, so the grid shows the new
            // value without waiting for Update.
            regex.IsActive = value;
            await RegexService.Update(regex);
        }

        /// <summary>
        /// Turns HTML entities back into characters, for example "A&amp;amp;B" becomes "A&amp;B";
        /// used for the old and new metadata values in the report.
        /// </summary>
        public string Decode(string value)
        {
            return System.Web.HttpUtility.HtmlDecode(value);
        }

        /// <summary>
        /// The message is set before Show so that the alert renders with the new text.
        /// </summary>
        private void ShowGoToCMMessage()
        {
            ErrorMessage = "This is a read-only version only. Please see CustomerManagement service.";
            ErrorAlert.Show();
        }

        /// <summary>
        /// False for a null list and for an empty one, true as soon as one item exists; used to
        /// blank the grid captions when a list has nothing to show.
        /// </summary>
        private static bool HasAny(IEnumerable<RegexOutput> files)
        {
            return files != null && files.Any();
        }

        #endregion

        #region Layout

        /// <summary>
        /// Inline styles for the toolbar and metadata buttons; the card body style gives both grid
        /// cards a fixed height with scrolling.
        /// </summary>
        private const string ButtonStyle = "background-color: #1B60E5; color: #ffffff";
        private const string DeleteButtonStyle = "background-color: #BD1C1C; color: #ffffff";
        private const string CardBodyStyle = "height: 600px; overflow: auto";

        /// <summary>
        /// Puts the profiles card and the regexes card side by side in a card deck, with the
        /// metadata card below them. Each RenderFragment lambda gets its own builder, so sequence
        /// numbers restart at 0 inside it; the helpers that add directly to one builder use
        /// separate bases, 100, 200 and 300, so their frames never share a number.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Container>(0);
            builder.AddAttribute(1, "Fluid", true);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<CardDeck>(0);
                container.AddAttribute(1, "ChildContent", (RenderFragment)(deck =>
                {
                    RenderProfilesCard(deck);
                    RenderRegexesCard(deck);
                }));
                container.CloseComponent();

                RenderMetadataUpdateCard(container);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The grid's SelectedRow and SelectedRowChanged pair binds the row selection to
        /// SelectedProfile, so a click runs the setter and with it the regex reload.
        /// </summary>
        private void RenderProfilesCard(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Card>(100);
            builder.AddAttribute(101, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<CardHeader>(0);
                card.AddAttribute(1, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<CardTitle>(0);
                    header.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "AsBuilt Profiles")));
                    header.CloseComponent();

                    // The alert sits in the profiles card header, so the notice from any button
                    // shows there.
                    RenderErrorAlert(header);
                }));
                card.CloseComponent();

                card.OpenElement(2, "div");
                card.OpenComponent<CardBody>(3);
                card.AddAttribute(4, "Style", CardBodyStyle);
                card.AddAttribute(5, "ChildContent", (RenderFragment)(body =>
                {
                    body.OpenComponent<DataGrid<ProfileModel>>(0);
                    body.AddAttribute(1, "class", "profile-datagrid");
                    body.AddAttribute(2, "Data", AllProfiles);
                    body.AddAttribute(3, "Editable", true);
                    body.AddAttribute(4, "EditMode", DataGridEditMode.Inline);
                    // With int.MaxValue as page size, all profiles fit on a single page.
                    body.AddAttribute(5, "PageSize", int.MaxValue);
                    body.AddAttribute(6, "Narrow", true);
                    body.AddAttribute(7, "SelectedRow", SelectedProfile);
                    body.AddAttribute(8, "SelectedRowChanged", EventCallback.Factory.Create<ProfileModel>(this, value => SelectedProfile = value));
                    body.AddAttribute(9, "DataGridColumns", (RenderFragment)(columns =>
                    {
                        AddProfileColumn(columns, 0, "Name", "Profile");
                        AddProfileColumn(columns, 10, "UncNetworkPath", "UNC Path");
                        AddProfileColumn(columns, 20, "ViewerAddress", "AsBuilt");
                        // The display template shows the name that ProfileService extracts from
                        // the profile instead of the raw field value; the curried lambda turns
                        // each row's profile into a cell fragment.
                        AddProfileColumn(columns, 30, "StabibaseDb", "StabiBASE DB",
                            context => cell => cell.AddContent(0, ProfileService.ExtractDatabaseName(context)));
                        AddProfileColumn(columns, 40, "UploadService", "UploadService",
                            context => cell => cell.AddContent(0, ProfileService.ExtractUploadServiceName(context)));
                        AddProfileColumn(columns, 50, "Email", "Default Email");
                        AddProfileColumn(columns, 60, "ProjectLeader", "ProjectLeader");
                        AddProfileColumn(columns, 70, "Description", "Description");
                    }));
                    // Shown whenever AllProfiles is empty, which includes the moment before the
                    // profiles have loaded.
                    body.AddAttribute(10, "EmptyTemplate", (RenderFragment)(empty =>
                        empty.AddMarkupContent(0, "<div class=\"box\">No profiles are found!</div>")));
                    body.CloseComponent();
                }));
                card.CloseComponent();
                card.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the danger alert whose body is a link carrying ErrorMessage, plus a close button.
        /// The reference capture stores the rendered Alert in ErrorAlert so that code can show or
        /// hide it.
        /// </summary>
        private void RenderErrorAlert(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Alert>(10);
            builder.AddAttribute(11, "Color", Color.Danger);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(alert =>
            {
                // Development builds link to one address and every other environment to the other.
                var serviceAddress = Env.IsDevelopment()
                    ? "https://dev.crm.example/"
                    : "https://crm.example/";

                alert.OpenComponent<AlertMessage>(0);
                alert.AddAttribute(1, "ChildContent", (RenderFragment)(message =>
                {
                    message.OpenElement(0, "a");
                    message.AddAttribute(1, "href", serviceAddress);
                    message.AddContent(2, ErrorMessage);
                    message.CloseElement();
                }));
                alert.CloseComponent();

                alert.OpenComponent<CloseButton>(2);
                // Hiding goes through the captured reference, the same one ShowGoToCMMessage uses
                // to show the alert.
                alert.AddAttribute(3, "Clicked", EventCallback.Factory.Create(this, () => ErrorAlert.Hide()));
                alert.CloseComponent();
            }));
            // Added after all of the alert's attributes, since the builder requires attributes to
            // come before the reference capture.
            builder.AddComponentReferenceCapture(13, value => ErrorAlert = (Alert)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Uses up to five sequence numbers from the given base, so callers space their bases ten
        /// apart. For base 30: 30 opens the column, 31 is Field, 32 Editable, 33 Caption and 34 the
        /// optional DisplayTemplate. That number stays reserved even when no template is passed,
        /// which keeps the diff stable.
        /// </summary>
        private static void AddProfileColumn(RenderTreeBuilder builder, int sequence, string field, string caption,
            RenderFragment<ProfileModel> displayTemplate = null)
        {
            builder.OpenComponent<DataGridColumn<ProfileModel>>(sequence);
            builder.AddAttribute(sequence + 1, "Field", field);
            builder.AddAttribute(sequence + 2, "Editable", true);
            builder.AddAttribute(sequence + 3, "Caption", caption);
            if (displayTemplate != null)
                builder.AddAttribute(sequence + 4, "DisplayTemplate", displayTemplate);
            builder.CloseComponent();
        }

        /// <summary>
        /// Holds the toolbar and a read-only grid of the selected profile's regexes, with a name
        /// column and an active check box column.
        /// </summary>
        private void RenderRegexesCard(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Card>(200);
            builder.AddAttribute(201, "Style", "flex:initial");
            builder.AddAttribute(202, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<CardHeader>(0);
                card.AddAttribute(1, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<CardTitle>(0);
                    header.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Profile Regexes")));
                    header.CloseComponent();

                    header.OpenComponent<Buttons>(2);
                    header.AddAttribute(3, "Role", ButtonsRole.Toolbar);
                    header.AddAttribute(4, "Float", Float.Right);
                    header.AddAttribute(5, "ChildContent", (RenderFragment)(buttons =>
                    {
                        // All three buttons end in DeleteRegex, which only shows the read-only
                        // notice. The disabled flags keep the Edit and Delete lambdas from reading
                        // SelectedRegex.Id while it is null.
                        AddToolbarButton(buttons, 0, "Add", ButtonStyle, () => DeleteRegex(0), SelectedProfile == null);
                        AddToolbarButton(buttons, 10, "Edit", ButtonStyle, () => DeleteRegex(SelectedRegex.Id), SelectedRegex == null);
                        AddToolbarButton(buttons, 20, "Delete", DeleteButtonStyle, () => DeleteRegex(SelectedRegex.Id), SelectedRegex == null);
                    }));
                    header.CloseComponent();
                }));
                card.CloseComponent();

                card.OpenComponent<CardBody>(2);
                card.AddAttribute(3, "Style", CardBodyStyle);
                card.AddAttribute(4, "ChildContent", (RenderFragment)(body =>
                {
                    body.OpenComponent<DataGrid<RegexModel>>(0);
                    body.AddAttribute(1, "Data", AllRegexes);
                    body.AddAttribute(2, "PageSize", int.MaxValue);
                    body.AddAttribute(3, "Narrow", true);
                    body.AddAttribute(4, "SelectedRow", SelectedRegex);
                    // A row click stores the regex in SelectedRegex, which enables Edit and Delete
                    // on the next render.
                    body.AddAttribute(5, "SelectedRowChanged", EventCallback.Factory.Create<RegexModel>(this, value => SelectedRegex = value));
                    body.AddAttribute(6, "DataGridColumns", (RenderFragment)(columns =>
                    {
                        columns.OpenComponent<DataGridColumn<RegexModel>>(0);
                        columns.AddAttribute(1, "Field", "Name");
                        columns.AddAttribute(2, "Caption", "Name");
                        columns.CloseComponent();

                        columns.OpenComponent<DataGridCheckColumn<RegexModel>>(3);
                        columns.AddAttribute(4, "Field", "IsActive");
                        columns.AddAttribute(5, "Caption", "Active");
                        columns.AddAttribute(6, "TextAlignment", TextAlignment.Center);
                        // The custom display template replaces the column's own check rendering
                        // with a Check component that is bound to the row.
                        columns.AddAttribute(7, "DisplayTemplate", (RenderFragment<RegexModel>)(context => cell =>
                        {
                            cell.OpenComponent<Check<bool>>(0);
                            cell.AddAttribute(1, "Checked", context.IsActive);
                            // The callback receives only the new checked value, so the row's regex
                            // is handed to IsActiveChanged with it.
                            cell.AddAttribute(2, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => IsActiveChanged(context, value)));
                            cell.CloseComponent();
                        }));
                        columns.CloseComponent();
                    }));
                    body.AddAttribute(7, "EmptyTemplate", (RenderFragment)(empty =>
                        empty.AddMarkupContent(0, "<div class=\"box\">No regexes are found!</div>")));
                    body.CloseComponent();
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Uses six sequence numbers from the base, so a base of 20 takes 20 to 25; the callers'
        /// bases, ten apart, leave room. Because the callback is created with this component as
        /// receiver, the page re-renders after every click.
        /// </summary>
        private void AddToolbarButton(RenderTreeBuilder builder, int sequence, string text, string style,
            Func<Task> clicked, bool disabled)
        {
            builder.OpenComponent<Button>(sequence);
            builder.AddAttribute(sequence + 1, "Margin", Margin.Is1.OnX);
            builder.AddAttribute(sequence + 2, "Style", style);
            builder.AddAttribute(sequence + 3, "Clicked", EventCallback.Factory.Create(this, clicked));
            builder.AddAttribute(sequence + 4, "Disabled", disabled);
            builder.AddAttribute(sequence + 5, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Update is enabled only while the file list of affected files has items, and View Changes
        /// only while a profile is selected; both show the read-only notice.
        /// </summary>
        private void RenderMetadataUpdateCard(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Card>(300);
            builder.AddAttribute(301, "Margin", Margin.Is1.FromTop);
            builder.AddAttribute(302, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<CardHeader>(0);
                card.AddAttribute(1, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<CardTitle>(0);
                    header.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
                    {
                        title.AddContent(0, "AsBuilt Metadata Update");

                        title.OpenComponent<Button>(1);
                        title.AddAttribute(2, "Style", ButtonStyle);
                        title.AddAttribute(3, "Margin", Margin.Is1.OnX);
                        title.AddAttribute(4, "class", "float-right");
                        title.AddAttribute(5, "Clicked", EventCallback.Factory.Create(this, () => UpdateRegexesWithChanges(SelectedProfile.Id)));
                        title.AddAttribute(6, "Disabled", !FileListDTO.FilesAffectedByRegexes.Any());
                        title.AddAttribute(7, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Update")));
                        title.CloseComponent();

                        title.OpenComponent<Button>(8);
                        title.AddAttribute(9, "Style", ButtonStyle);
                        title.AddAttribute(10, "class", "float-right");
                        title.AddAttribute(11, "Clicked", EventCallback.Factory.Create(this, () => GetRegexOutput(SelectedProfile.Id)));
                        title.AddAttribute(12, "Disabled", SelectedProfile == null);
                        title.AddAttribute(13, "ChildContent", (RenderFragment)(content => content.AddContent(0, "View Changes")));
                        title.CloseComponent();
                    }));
                    header.CloseComponent();
                }));
                card.CloseComponent();

                card.OpenComponent<CardBody>(2);
                card.AddAttribute(3, "ChildContent", (RenderFragment)(body =>
                {
                    // While the flag is false the card body stays empty, which is the state
                    // ResetComponents leaves it in.
                    if (ShowAccordionColumns)
                    {
                        body.OpenComponent<Accordion>(0);
                        // The method group is cast to RenderFragment so that the four sections
                        // render inside the accordion's own builder.
                        body.AddAttribute(1, "ChildContent", (RenderFragment)RenderFileSections);
                        body.CloseComponent();
                    }
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Adds four collapsible sections at bases 0, 10, 20 and 30, each bound to its own
        /// visibility flag and file list. The sections differ only in title, page size, columns and
        /// empty text.
        /// </summary>
        private void RenderFileSections(RenderTreeBuilder builder)
        {
            RenderFilesCollapse(builder, 0, FirstCollapseVisible, () => FirstCollapseVisible = !FirstCollapseVisible,
                "Files affected by Regexes", FileListDTO.FilesAffectedByRegexes, Color.Info, 5, "white-space: pre-line",
                columns =>
                {
                    columns.OpenComponent<DataGridColumn<RegexOutput>>(0);
                    columns.AddAttribute(1, "Field", "FileName");
                    // The caption is blanked when the list is empty or null, so an empty grid
                    // shows no header text.
                    columns.AddAttribute(2, "Caption", HasAny(FileListDTO?.FilesAffectedByRegexes) ? "File Name" : string.Empty);
                    columns.CloseComponent();

                    columns.OpenComponent<DataGridColumn<RegexOutput>>(3);
                    columns.AddAttribute(4, "Field", "MetadataFieldsOutput");
                    columns.AddAttribute(5, "Caption", HasAny(FileListDTO?.FilesAffectedByRegexes) ? "Metadata" : string.Empty);
                    columns.AddAttribute(6, "DisplayTemplate", (RenderFragment<RegexOutput>)(context => cell =>
                    {
                        // Writes one line per metadata field, ending in a carriage return and line
                        // feed, which the pre-line style passed above turns into visible line
                        // breaks. For a field Title with old value "A&amp;B" and new value "C",
                        // the line reads "Title : A&B —> C".
                        foreach (MetadataFieldOutput field in context.MetadataFieldsOutput)
                        {
                            cell.AddContent(0, $"{field.MetadataField.Name} : {Decode(field.OldValue)} —> {Decode(field.NewValue)}" + "\r\n");
                        }
                    }));
                    columns.CloseComponent();
                },
                "No files are found!");

            // These sections page at ten rows, while the first section pages at five because its
            // rows hold several lines each.
            RenderFilesCollapse(builder, 10, SecondCollapseVisible, () => SecondCollapseVisible = !SecondCollapseVisible,
                "Files not affected by Regexes", FileListDTO.FilesNotAffectedByRegexes, Color.Info, 10, null,
                columns => AddFileNameColumn(columns, FileListDTO?.FilesNotAffectedByRegexes),
                "No files are found!");

            RenderFilesCollapse(builder, 20, ThirdCollapseVisible, () => ThirdCollapseVisible = !ThirdCollapseVisible,
                "Files up to date", FileListDTO.FilesUpToDate, Color.Info, 10, null,
                columns => AddFileNameColumn(columns, FileListDTO?.FilesUpToDate),
                "No file up to date are found!");

            // The section's button turns to the danger color as soon as one file has an error, and
            // stays in the info color otherwise.
            var withErrors = FileListDTO.FilesWithErrors;
            RenderFilesCollapse(builder, 30, FourthCollapseVisible, () => FourthCollapseVisible = !FourthCollapseVisible,
                "Files with errors", withErrors, withErrors.Any() ? Color.Danger : Color.Info, 10, null,
                columns =>
                {
                    AddFileNameColumn(columns, FileListDTO?.FilesWithErrors);

                    // Starts at 3 because AddFileNameColumn has already used 0 to 2 in the same
                    // builder.
                    columns.OpenComponent<DataGridColumn<RegexOutput>>(3);
                    columns.AddAttribute(4, "Field", "ErrorMessage");
                    columns.AddAttribute(5, "Caption", HasAny(FileListDTO?.FilesWithErrors) ? "Error" : string.Empty);
                    columns.CloseComponent();
                },
                "No errors are found!");
        }

        /// <summary>
        /// Takes the fixed sequences 0, 1 and 2, so a caller that adds more columns to the same
        /// builder continues at 3.
        /// </summary>
        private static void AddFileNameColumn(RenderTreeBuilder builder, IEnumerable<RegexOutput> files)
        {
            builder.OpenComponent<DataGridColumn<RegexOutput>>(0);
            builder.AddAttribute(1, "Field", "FileName");
            builder.AddAttribute(2, "Caption", HasAny(files) ? "File Name" : string.Empty);
            builder.CloseComponent();
        }

        /// <summary>
        /// Uses sequences base to base+2 in the caller's builder. The header button flips the
        /// caller's flag through toggle, and the re-render that follows passes the new value to
        /// Visible.
        /// </summary>
        private void RenderFilesCollapse(RenderTreeBuilder builder, int sequence, bool visible, Action toggle,
            string title, List<RegexOutput> files, Color buttonColor, int pageSize, string gridStyle,
            RenderFragment columns, string emptyText)
        {
            builder.OpenComponent<Collapse>(sequence);
            builder.AddAttribute(sequence + 1, "Visible", visible);
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(collapse =>
            {
                collapse.OpenComponent<CollapseHeader>(0);
                collapse.AddAttribute(1, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<Heading>(0);
                    header.AddAttribute(1, "Size", HeadingSize.Is5);
                    header.AddAttribute(2, "ChildContent", (RenderFragment)(heading =>
                    {
                        heading.OpenComponent<Button>(0);
                        heading.AddAttribute(1, "Color", buttonColor);
                        heading.AddAttribute(2, "Clicked", EventCallback.Factory.Create(this, toggle));
                        heading.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
                            content.AddContent(0, $"{title} ({files?.Count()})")));
                        heading.CloseComponent();
                    }));
                    header.CloseComponent();
                }));
                collapse.CloseComponent();

                collapse.OpenComponent<CollapseBody>(2);
                collapse.AddAttribute(3, "ChildContent", (RenderFragment)(body =>
                {
                    body.OpenComponent<DataGrid<RegexOutput>>(0);
                    body.AddAttribute(1, "Data", files);
                    body.AddAttribute(2, "PageSize", pageSize);
                    body.AddAttribute(3, "ShowPager", true);
                    body.AddAttribute(4, "Responsive", true);
                    // Style is set only when one is given, but sequence 5 stays reserved so the
                    // frames after it keep their numbers.
                    if (gridStyle != null)
                        body.AddAttribute(5, "Style", gridStyle);
                    body.AddAttribute(6, "Narrow", true);
                    body.AddAttribute(7, "DataGridColumns", columns);
                    // The empty text is inserted as markup into the box div that the grid shows
                    // when the list has no rows.
                    body.AddAttribute(8, "EmptyTemplate", (RenderFragment)(empty =>
                        empty.AddMarkupContent(0, $"<div class=\"box\">{emptyText}</div>")));
                    body.CloseComponent();
                }));
                collapse.CloseComponent();
            }));
            builder.CloseComponent();
        }

        #endregion
    }
}
