/*
 * Drives a customer profile grid page. On initialization it loads the known logo names, the
 * storage base address and all profiles from ProfileService, then gives each profile a logo URL
 * keyed by the supplier segment parsed from its viewer address. Grid save handlers trim the row
 * and send it to the service, then mirror the result into AllProfiles, which the validators also
 * read for name and path uniqueness. The Add, Edit, Delete and logo-upload actions raise the
 * read-only alert. OnNameChanged stores a service-normalized name in Name, which
 * GetUploadServiceName then proposes for the upload-service cell.
 */
using TelnoTo.Client.Models;
using TelnoTo.Client.Services;
using AutoMapper;
using Blazorise;
using Blazorise.DataGrid;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.JSInterop;
using System.Text.RegularExpressions;

namespace TelnoTo.Client.Pages
{
    [Authorize]
    [Route("/")]
    [Route("/Customers")]
    public partial class CustomerIndex : ComponentBase
    {
        private List<ProfileModel> AllProfiles = new List<ProfileModel>();
        private HashSet<string> LogosUri = new HashSet<string>();
        /// <summary>
        /// 1048576 is 1024 × 1024 bytes; files strictly larger are rejected, so a file of exactly
        /// 1048576 bytes passes.
        /// </summary>
        private const int LOGO_MAX_SIZE = 1048576;

        [Inject]
        public NavigationManager NavigationManager { get; set; }
        [Inject]
        private IWebAssemblyHostEnvironment Env { get; set; }
        [Inject]
        public ProfileService ProfileService { get; set; }
        [Inject]
        public IJSRuntime Js { get; set; }
        [Inject]
        public IMapper Mapper { get; set; }
        public ProfileModel SelectedProfile { get; set; }
        public DataGrid<ProfileModel> ProfileGrid { get; set; }
        public IBrowserFile SelectedLogoFile { get; set; }
        private string Name { get; set; }
        public bool EditBtnClicked { get; set; }
        private string CustomerStorageUri { get; set; }
        public Alert ErrorAlert { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Logos, the storage base address and the profiles are all fetched inside the try block,
        /// so a missing access token on any of them is turned into a login redirect.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                LogosUri = await ProfileService.GetAllLogos();
                CustomerStorageUri = await ProfileService.GetCustomerStorageUri();
                AllProfiles = await ProfileService.GetAll();

                foreach (var profile in AllProfiles)
                {
                    var supplier = GetSupplier(profile.ViewerAddress);
                    // TrimProfile is used by both the insert and update paths, so stored values
                    // never carry leading or trailing whitespace; null fields stay null and
                    // LogoUri is copied without trimming.
                    if (LogosUri.TryGetValue(supplier, out string logoPicUri))
                    {
                        profile.LogoUri = GetLogoUri(logoPicUri);
                    }
                    else
                    {
                        // A profile whose supplier has no stored logo, or whose address yields no
                        // supplier (empty string), gets an empty LogoUri.
                        profile.LogoUri = string.Empty;
                    }
                }
            }
            catch (AccessTokenNotAvailableException exception)
            {
                exception.Redirect();
            }
        }

        private static ProfileModel TrimProfile(ProfileModel savedProfile)
            => new()
            {
                Id = savedProfile.Id,
                Name = savedProfile.Name?.Trim(),
                UncNetworkPath = savedProfile.UncNetworkPath?.Trim(),
                ViewerAddress = savedProfile.ViewerAddress?.Trim(),
                UploadService = savedProfile.UploadService?.Trim(),
                StabibaseDb = savedProfile.StabibaseDb?.Trim(),
                Email = savedProfile.Email?.Trim(),
                ProjectLeader = savedProfile.ProjectLeader?.Trim(),
                Description = savedProfile.Description?.Trim(),
                LogoUri = savedProfile.LogoUri
            };

        /// <summary>
        /// The service result is added only when it is non-null, so a failed insert leaves the
        /// local list unchanged. Name is then cleared so the next new row does not inherit the
        /// previous upload-service name.
        /// </summary>
        public async Task InsertProfile(SavedRowItem<ProfileModel, Dictionary<string, object>> savedProfile)
        {
            var insertedProfile = await ProfileService.Insert(TrimProfile(savedProfile.Item));
            if (insertedProfile != default)
            {
                AllProfiles.Add(insertedProfile);
            }

            Name = string.Empty;
        }

        protected async Task UpdateProfile(SavedRowItem<ProfileModel, Dictionary<string, object>> savedProfile)
        {
            // The mapped profile is built from the edited cell values. Its Id is taken from the
            // original row item, which is what the local lookup and the service update use to find
            // the existing record.
            var updatedProfile = Mapper.Map<ProfileModel>(savedProfile.Values);
            updatedProfile.Id = savedProfile.Item.Id;
            var trimedProfile = TrimProfile(updatedProfile);
            if (await ProfileService.Update(trimedProfile))
            {
                // The trimmed copy replaces the list entry only when the service reports success.
                // SelectedProfile is set to the trimmed copy either way.
                AllProfiles[AllProfiles.FindIndex(ind => ind.Id == updatedProfile.Id)] = trimedProfile;
            }

            SelectedProfile = trimedProfile;
        }

        protected void OnAddBtnClicked()
        {
            ShowGoToCMMessage();
        }

        protected void OnEditBtnClicked()
        {
            ShowGoToCMMessage();
        }

        protected async Task UploadLogo(string selectedProfileSupplier)
        {
            ShowGoToCMMessage();
        }

        /// <summary>
        /// Checks the size before anything else, so an oversized file leaves SelectedLogoFile and
        /// every LogoUri untouched.
        /// </summary>
        protected async void OnInputFileChangeAsync(InputFileChangeEventArgs e)
        {
            if (e.File.Size > LOGO_MAX_SIZE)
            {
                await Js.InvokeVoidAsync("alert", "Logo size must be under 1 MB!");
                return;
            }

            SelectedLogoFile = e.File;
            var selectedProfileSupplier = GetSupplier(SelectedProfile.ViewerAddress);
            await UploadLogo(selectedProfileSupplier);

            // Every profile with the same supplier as the selected one gets the fresh URL.
            // GetLogoUri appends the current file time, so the URL changes even if the image path
            // is the same, and the browser fetches it again instead of showing a cached image.
            var newLogoUri = GetLogoUri(selectedProfileSupplier);
            foreach (var profile in AllProfiles)
            {
                if (GetSupplier(profile.ViewerAddress).Equals(selectedProfileSupplier))
                {
                    profile.LogoUri = newLogoUri;
                }
            }

            SelectedLogoFile = null;
            // InvokeAsync is used because this async void handler resumes after awaits, and the
            // grid must re-render to show the new logo URLs.
            await InvokeAsync(StateHasChanged);
        }

        protected async Task OnDeleteBtnClicked(int? id)
        {
            ShowGoToCMMessage();
        }

        public void ValidateName(ValidatorEventArgs validationArgs)
        {
            // A failed empty check returns right away. After that, each later failing check
            // overwrites ErrorText, so only the last failure is shown. For example, "a$" with a
            // duplicate name ends with the special-character message. With EditBtnClicked set, the
            // duplicate, character and length checks are all skipped.
            ValidationRule.IsNotEmpty(validationArgs);
            if (validationArgs.Status == ValidationStatus.Error)
            {
                validationArgs.ErrorText = "Name has to be provided";
                return;
            }

            if (AllProfiles.Any(w => string.Equals(w.Name, (string)validationArgs.Value, StringComparison.OrdinalIgnoreCase)) && !EditBtnClicked)
            {
                validationArgs.Status = ValidationStatus.Error;
                validationArgs.ErrorText = "This name already exist";
            }

            // Allows only ASCII letters, digits, underscore, space and hyphen.
            var nameRegexPattern = "^[a-zA-Z0-9_ -]*$";
            var regexNameRegex = new Regex(nameRegexPattern, RegexOptions.Compiled);
            if (!regexNameRegex.IsMatch(validationArgs.Value?.ToString()) && !EditBtnClicked)
            {
                validationArgs.Status = ValidationStatus.Error;
                validationArgs.ErrorText = "Name cannot contain any special characters";
            }

            // Enforces 1 to 64 characters of any kind, so a 65-character name fails here even if
            // it passed the character check.
            var nameLengthRegexPattern = "^.{1,64}$";
            var regexNameLengthRegex = new Regex(nameLengthRegexPattern, RegexOptions.Compiled);
            if (!regexNameLengthRegex.IsMatch(validationArgs.Value?.ToString()) && !EditBtnClicked)
            {
                validationArgs.Status = ValidationStatus.Error;
                validationArgs.ErrorText = "Name length should be between 1 and 64 characters";
            }
        }

        public static void ValidateStabi(ValidatorEventArgs validationArgs)
        {
            ValidationRule.IsNotEmpty(validationArgs);
            if (validationArgs.Status == ValidationStatus.Error)
            {
                validationArgs.ErrorText = "Stabibase database has to be provided.";
                return;
            }

            // Accepts the value if it contains at least one key=value; pair, such as "Server=x;",
            // where the value may end in ",digits". Otherwise it must contain something URL-like,
            // a host-like token with a dot and a 1–6 character suffix. The value fails only if it
            // matches neither.
            Regex stabiRegex = new Regex(@"(?<key>[^=;,]+)=(?<val>[^;,]+(,\d+)?);", RegexOptions.Compiled);
            Regex urlRegex = new Regex(@"([-a-zA-Z0-9@:%._\+~#=]{1,256}\.[a-zA-Z0-9()]{1,6}\b([-a-zA-Z0-9()@:%_\+.~#?&//=]*))", RegexOptions.Compiled);
            if (!stabiRegex.IsMatch(validationArgs.Value?.ToString()))
            {
                if (!urlRegex.IsMatch(validationArgs.Value?.ToString()))
                {
                    validationArgs.Status = ValidationStatus.Error;
                    validationArgs.ErrorText = "You have to provide Database Connection string or KeyVault URL.";
                }
            }
        }

        /// <summary>
        /// Returns true when either path lies inside the other. The shorter one gets a trailing
        /// backslash before the Contains test, so "\\srv\share" matches "\\srv\share\a" but not
        /// "\\srv\shareX". Contains matches anywhere in the string, not only at the start. Equality
        /// is case-insensitive.
        /// </summary>
        protected static bool CheckIfPathIsNotUnique(string path, string baseDirPath)
        {
            if (path.Equals(baseDirPath, StringComparison.OrdinalIgnoreCase))
                return true;

            if (path.Length > baseDirPath.Length)
            {
                if (!baseDirPath.EndsWith('\\'))
                    baseDirPath = $"{baseDirPath}\\";

                return path.Contains(baseDirPath, StringComparison.OrdinalIgnoreCase);
            }

            if (!path.EndsWith('\\'))
                path = $"{path}\\";

            return baseDirPath.Contains(path, StringComparison.OrdinalIgnoreCase);
        }

        public void ValidateUnc(ValidatorEventArgs validationArgs)
        {
            ValidationRule.IsNotEmpty(validationArgs);
            if (validationArgs.Status == ValidationStatus.Error)
            {
                validationArgs.ErrorText = "UNC path has to be provided.";
                return;
            }

            string inputUncPath = validationArgs.Value.ToString().Trim();

            // The drive form matches text such as "C:\". The network form matches any double
            // backslash anywhere in the input, not only at the start.
            Regex uncDriveRegex = new Regex(@"[a-zA-Z0-9]+:\\");
            Regex uncNetRegex = new Regex(@"\\\\");

            if (!uncDriveRegex.IsMatch(inputUncPath) && !uncNetRegex.IsMatch(inputUncPath))
            {
                validationArgs.Status = ValidationStatus.Error;
                validationArgs.ErrorText = "UNC path should have local or network path format.";
                return;
            }

            // In add mode any overlap with an existing profile fails. In edit mode the profile
            // with SelectedProfile's Id is excluded, so a profile keeping its own path still
            // validates.
            bool pathAlreadyExist = AllProfiles.Any(p => CheckIfPathIsNotUnique(inputUncPath, p.UncNetworkPath)) && !EditBtnClicked;
            bool exPathAlreadyExist = AllProfiles.Any(p => CheckIfPathIsNotUnique(inputUncPath, p.UncNetworkPath) && p.Id != SelectedProfile?.Id) && EditBtnClicked;

            if (pathAlreadyExist || exPathAlreadyExist)
            {
                validationArgs.Status = ValidationStatus.Error;
                validationArgs.ErrorText = "UNC path has to be unique and must not be part of an existing profile.";
            }
        }

        public static void ValidateViewer(ValidatorEventArgs validationArgs)
        {
            ValidationRule.IsNotEmpty(validationArgs);
            if (validationArgs.Status == ValidationStatus.Error)
            {
                validationArgs.ErrorText = "ViewerAddress path has to be provided.";
            }
        }

        public static void ValidateEmail(ValidatorEventArgs validationArgs)
        {
            ValidationRule.IsEmail(validationArgs);
            if (validationArgs.Status == ValidationStatus.Error)
            {
                validationArgs.ErrorText = "Please insert a valid email.";
            }
        }
        /// <summary>
        /// Keeps the cell value when it equals the selected profile's stored upload service.
        /// Otherwise it proposes Name, the normalized name from OnNameChanged. For example, cell
        /// "abc" with SelectedProfile.UploadService "xyz" and Name "abc" returns "abc". The same
        /// cell with Name "def" returns "def". An empty cell always returns Name.
        /// </summary>
        public string GetUploadServiceName(CellEditContext cellEditContext)
        {
            if (!string.IsNullOrEmpty((string)cellEditContext.CellValue))
            {
                if (SelectedProfile?.UploadService == (string)cellEditContext.CellValue)
                    return (string)cellEditContext.CellValue;
            }
            if (string.IsNullOrEmpty((string)cellEditContext.CellValue) || (string)cellEditContext.CellValue != Name)
            {
                return Name;
            }
            return (string)cellEditContext.CellValue;
        }

        /// <summary>
        /// Name is filled from the service's normalization of the typed value, and StateHasChanged
        /// re-renders so GetUploadServiceName can offer it. An empty cell clears Name without a
        /// round-trip.
        /// </summary>
        public async void OnNameChanged(CellEditContext cellEditContext)
        {
            if (!string.IsNullOrEmpty((string)cellEditContext.CellValue))
            {
                Name = await ProfileService.GetNormalizedContainerName((string)cellEditContext.CellValue);
                await InvokeAsync(StateHasChanged);
            }
            else
            {
                Name = string.Empty;
            }
        }

        private string GetSupplier(string viewerAddress)
        {
            try
            {
                var foundSupplier = string.Empty;
                if (Uri.TryCreate(viewerAddress, UriKind.Absolute, out var viewerUri) && viewerUri.Segments.Length > 2)
                {
                    foundSupplier = viewerUri.Segments[2].TrimEnd('/');
                }

                return foundSupplier;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The result depends on CustomerStorageUri, which is loaded during initialization, and on
        /// the current time, so two calls give different query strings.
        /// </summary>
        private string GetLogoUri(string supplier)
        {
            return $"{CustomerStorageUri}/logos/{supplier}?{DateTime.Now.ToFileTime()}";
        }

        /// <summary>
        /// Add, Edit, Delete and UploadLogo all end up here. ErrorAlert must already be assigned
        /// before this runs.
        /// </summary>
        void ShowGoToCMMessage()
        {
            ErrorMessage = "This is a read-only version only. Please see CustomerManagement service.";
            ErrorAlert.Show();
        }
    }
}
