/*
 * Wraps the server's Profiles endpoints for the client: each method sends or fetches shared
 * Profile data over the injected HttpClient and maps it to and from ProfileModel with AutoMapper.
 * Insert, Update, Delete and Upload report an error status as a null model or false instead of
 * throwing, while the GetFromJson reads and GetAllLogos throw on one. Two helpers pull display
 * names out of a profile's settings without making any request.
 */
using AutoMapper;
using TelnoTo.Client.Models;
using TelnoTo.Shared;
using Microsoft.AspNetCore.Components.Forms;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using Profile = TelnoTo.Shared.Profile;
using Regex = System.Text.RegularExpressions.Regex;

namespace TelnoTo.Client.Services
{
    public class ProfileService : BaseService
    {
        public ProfileService(HttpClient httpClient, IMapper mapper) : base(httpClient, mapper)
        {

        }

        public async Task<ProfileModel> Insert(ProfileModel profileModel)
        {
            var responseMessage = await Http.PostAsJsonAsync("Profiles/", Mapper.Map<Profile>(profileModel));
            ProfileModel newProfile = null;
            if (responseMessage.IsSuccessStatusCode)
            {
                var response = await responseMessage.Content.ReadAsStringAsync();

                // Case-insensitive parsing lets the reply's property names fill the Profile
                // properties whatever their casing.
                newProfile = Mapper.Map<ProfileModel>(JsonSerializer.Deserialize<Profile>(response, new JsonSerializerOptions { PropertyNameCaseInsensitive = true }));
            }

            return newProfile;
        }

        internal async Task<ProfileModel> Get(int id)
        {
            var profile = await Http.GetFromJsonAsync<Profile>($"Profiles/{id}");
            return Mapper.Map<ProfileModel>(profile);
        }

        internal async Task<List<ProfileModel>> GetAll()
        {
            var profiles = await Http.GetFromJsonAsync<List<Profile>>("Profiles/AllProfiles");
            // Ordered by Name before mapping, so callers receive the list already sorted.
            return Mapper.Map<List<ProfileModel>>(profiles.OrderBy(profile => profile.Name));
        }

        internal async Task<bool> Update(ProfileModel profileModel)
        {
            var profile = Mapper.Map<Profile>(profileModel);
            var responseMessage = await Http.PutAsJsonAsync($"Profiles/{profile.Id}", profile);

            return responseMessage.IsSuccessStatusCode;
        }

        internal async Task<bool> Delete(int id)
        {
            var responseMessage = await Http.DeleteAsync($"Profiles/{id}");

            return responseMessage.IsSuccessStatusCode;
        }

        internal string ExtractDatabaseName(ProfileModel profileModel)
        {
            string? databaseName = null;
            // Matches key=value pairs that each end in a semicolon, e.g.
            // "Server=x;Database=db1;User Id=u;", where a value may carry a trailing ",digits"
            // part; it only decides which branch runs.
            var genericConnectionStringRgx = new Regex("(?<key>[^=;,]+)=(?<val>[^;,]+(,\\d+)?);", RegexOptions.Compiled);
            // The greedy groups make group 5 the text between "secrets/" and the last slash after
            // it, so ".../ab-customer.../secrets/name/1" gives "name".
            var keyVaultConnectionStringRgx = new Regex("(.*)(ab-customer)(.*)(secrets\\/)(.*)(\\/)(.*)", RegexOptions.Compiled);

            try
            {
                // Try generic connection string.
                if (genericConnectionStringRgx.IsMatch(profileModel.StabibaseDb))
                {
                    // Captures the shortest text between "Database=" and the next ";User", so the
                    // example above gives "db1"; if there is no such text the group is empty and
                    // the fallback below applies.
                    databaseName = Regex.Match(profileModel.StabibaseDb, "Database=(.+?);User").Groups[1].Value;
                }
                else if (keyVaultConnectionStringRgx.IsMatch(profileModel.StabibaseDb))
                {
                    databaseName = keyVaultConnectionStringRgx.Match(profileModel.StabibaseDb).Groups[5].Value;
                }
                else
                {
                    databaseName = "Not SelreFen KeyVault";
                }
            }
            catch
            {
            }

            // Empty results and anything thrown, such as a null StabibaseDb failing IsMatch, fall
            // back to the raw StabibaseDb value.
            if (string.IsNullOrWhiteSpace(databaseName))
            {
                databaseName = profileModel.StabibaseDb;
            }

            return databaseName;
        }

        internal string? ExtractUploadServiceName(ProfileModel profileModel)
        {
            // Takes the text after the last slash, e.g. "a/b/svc" gives "svc"; a value with no
            // slash comes back whole.
            return profileModel.UploadService.Split("/")?.Last();
        }

        internal async Task<string> GetNormalizedContainerName(string name)
        {
            string result = string.Empty;

            try
            {
                // A non-success status throws from EnsureSuccessStatusCode, and any failure ends
                // with the exception's message returned in place of the name.
                using var responseMessage = await Http.PostAsJsonAsync("Profiles/GetNormalizedContainerName", name);
                responseMessage.EnsureSuccessStatusCode();
                if (responseMessage.Content is not null)
                {
                    result = await responseMessage.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }

            return result;
        }

        internal async Task<bool> Upload(IBrowserFile logoFile, String supplier)
        {
            // Reading past 512000 bytes makes the stream throw, so a larger logo is never sent.
            await using var stream = logoFile.OpenReadStream(maxAllowedSize: 512000);

            // The supplier value is sent as the file name of the part named "file".
            using var content = new MultipartFormDataContent
                    {
                        { new StreamContent(stream), "file", supplier }
                    };

            var responseMessage = await Http.PostAsync("Profiles/UploadLogo", content);

            return responseMessage.IsSuccessStatusCode;
        }

        internal async Task<HashSet<string>> GetAllLogos()
        {
            // An error status throws, and a failed request hands on its own exception (a missing
            // access token among them), so only a successful answer is parsed as JSON.
            string result = string.Empty;

            using var responseMessage = await Http.GetAsync("Profiles/GetAllLogos");
            responseMessage.EnsureSuccessStatusCode();

            if (responseMessage.Content is not null)
            {
                result = await responseMessage.Content.ReadAsStringAsync();
            }

            return JsonSerializer.Deserialize<HashSet<string>>(result);
        }

        internal async Task<string> GetCustomerStorageUri()
        {
            string result = string.Empty;

            try
            {
                // The status code is not checked here, so the body of any reply is returned as
                // text; only a thrown exception swaps in its message.
                using var responseMessage = await Http.GetAsync("Profiles/GetCustomerStorageUri");

                if (responseMessage.Content is not null)
                {
                    result = await responseMessage.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }

            return result;
        }
    }
}
