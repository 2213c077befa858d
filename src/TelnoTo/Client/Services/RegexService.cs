/*
 * Wraps the server's Regexes, RegexFields and RegexReplacementRules endpoints, mapping RegexModel
 * to and from the shared Regex type with the injected mapper. Most methods send a single request.
 * Loading a regex with its fields and rules builds the whole tree by fetching the regex, then its
 * fields, then each field's rules one after another. Insert, Update and the metadata update ignore
 * the reply, deletes report success as a bool, and a failed run throws with the server's error
 * message.
 */
using AutoMapper;
using TelnoTo.Client.Models;
using System.Net.Http.Json;
using System.Text.Json;
using TelnoTo.Shared;
using Regex = TelnoTo.Shared.Regex;

namespace TelnoTo.Client.Services
{
    public class RegexService : BaseService
    {
        public RegexService(HttpClient httpClient, IMapper mapper) : base(httpClient, mapper)
        {

        }

        internal async Task UpdateMetadataFieldsForProfile(int id)
        {
            // The POST has no body, so the profile id in the path is all the server gets, and the
            // response is not examined.
            await Http.PostAsync($"Regexes/updatemetadata/{id}", null);
        }

        internal async Task<FileListDTO> GetRegexOutputByProfileId(int id)
        {
            var response = await Http.GetAsync($"Regexes/run/{id}");
            var responseString = await response.Content.ReadAsStringAsync();

            // The body is read before the status check because both branches parse it; a failed
            // run's ErrorDto Message becomes the ApplicationException text, or an empty text when
            // Message is null.
            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException(JsonSerializer.Deserialize<ErrorDto>(responseString, new JsonSerializerOptions { PropertyNameCaseInsensitive = true }).Message ?? "");
            }

            return JsonSerializer.Deserialize<FileListDTO>(responseString, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }

        internal async Task Insert(RegexModel regexModel)
        {
            await Http.PostAsJsonAsync("Regexes", Mapper.Map<Regex>(regexModel));
        }

        internal async Task<RegexModel> Get(int id)
        {
            var regex = await Http.GetFromJsonAsync<Regex>($"Regexes/{id}");
            return Mapper.Map<RegexModel>(regex);
        }

        internal async Task<RegexModel> GetWithRegexFieldsAndReplacementRules(int id)
        {
            var regex = await Http.GetFromJsonAsync<Regex>($"Regexes/{id}");
            // Fields are fetched by the regex's id, and the loop then awaits one rules request per
            // field in turn, so a regex with three fields costs five requests in all.
            regex.RegexFields = await Http.GetFromJsonAsync<List<RegexField>>($"RegexFields?regexId={regex.Id}");

            foreach (var regexField in regex.RegexFields)
            {
                regexField.RegexReplacementRules = await Http.GetFromJsonAsync<List<RegexReplacementRule>>($"RegexReplacementRules?regexFieldId={regexField.Id}");
            }

            return Mapper.Map<RegexModel>(regex);
        }

        internal async Task Update(RegexModel regexModel)
        {
            await Http.PutAsJsonAsync($"Regexes/{regexModel.Id}", Mapper.Map<Regex>(regexModel));
        }

        internal async Task<bool> DeleteRegexField(int id)
        {
            var responseMessage = await Http.DeleteAsync($"RegexFields/{id}");

            return responseMessage.IsSuccessStatusCode;
        }

        internal async Task<bool> DeleteRegexReplacementRule(int id)
        {
            var responseMessage = await Http.DeleteAsync($"RegexReplacementRules/{id}");

            return responseMessage.IsSuccessStatusCode;
        }

        internal async Task<bool> Delete(int id)
        {
            var responseMessage = await Http.DeleteAsync($"Regexes/{id}");

            return responseMessage.IsSuccessStatusCode;
        }

        internal async Task<List<RegexModel>> GetAll(int profileId)
        {
            // Deserialized straight into RegexModel with no mapping, unlike Get.
            return await Http.GetFromJsonAsync<List<RegexModel>>($"Regexes?profileId={profileId}");
        }

        internal async Task<List<MetadataField>> GetAllMetadataFields()
        {
            return await Http.GetFromJsonAsync<List<MetadataField>>("RegexFields/MetadataFields");
        }
    }
}
