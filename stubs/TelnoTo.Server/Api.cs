// Part of the stand-in for the TelnoTo server: the API that ProfileService and RegexService call,
// answered from the store. Logos are files of the logo folder beside the data file, served under
// the storage address.
using System.Text.Json;
using TelnoTo.Shared;
using Regex = TelnoTo.Shared.Regex;

namespace TelnoTo.Server
{
    public static class Api
    {
        public static void MapApi(this WebApplication app)
        {
            var dataFile = Path.Combine(app.Environment.ContentRootPath, app.Configuration["DataFile"]);
            var logoFolder = Path.Combine(Path.GetDirectoryName(dataFile), "logos");
            var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(dataFile), JsonSerializerOptions.Web);
            var gate = new object();

            app.MapGet("/Profiles/AllProfiles", () => { lock (gate) return store.Profiles.ToList(); });

            app.MapGet("/Profiles/{id:int}", (int id) =>
            {
                lock (gate) return store.Profiles.FirstOrDefault(p => p.Id == id) is { } profile ? Results.Ok(profile) : Results.NotFound();
            });

            app.MapPost("/Profiles/", (Profile profile) =>
            {
                lock (gate)
                {
                    profile.Id = 0;
                    Store.Save(store.Profiles, profile);
                }
                return profile;
            });

            app.MapPut("/Profiles/{id:int}", (int id, Profile profile) =>
            {
                lock (gate)
                {
                    if (!store.Profiles.Any(p => p.Id == id))
                        return Results.NotFound();
                    profile.Id = id;
                    Store.Save(store.Profiles, profile);
                }
                return Results.NoContent();
            });

            app.MapPost("/Profiles/GetNormalizedContainerName", (JsonElement name) =>
                System.Text.RegularExpressions.Regex.Replace(name.GetString().ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-'));

            app.MapGet("/Profiles/GetAllLogos", () =>
                Directory.Exists(logoFolder) ? Directory.GetFiles(logoFolder).Select(Path.GetFileNameWithoutExtension) : Enumerable.Empty<string>());

            app.MapGet("/Profiles/GetCustomerStorageUri", (HttpRequest request) => $"{SignIn.Origin(request)}/storage");

            app.MapGet("/storage/logos/{supplier}", (string supplier) =>
                Directory.Exists(logoFolder) && Directory.GetFiles(logoFolder, supplier + ".*").FirstOrDefault() is { } file
                    ? Results.File(file, "image/svg+xml")
                    : Results.NotFound());

            app.MapGet("/Regexes", (int profileId) => { lock (gate) return store.Regexes.Where(r => r.ProfileId == profileId).ToList(); });

            app.MapGet("/Regexes/{id:int}", (int id) =>
            {
                lock (gate) return store.Regexes.FirstOrDefault(r => r.Id == id) is { } regex ? Results.Ok(regex) : Results.NotFound();
            });

            app.MapPost("/Regexes", (Regex regex) =>
            {
                lock (gate)
                {
                    regex.Id = 0;
                    store.SaveRegex(regex);
                }
                return Results.Created($"/Regexes/{regex.Id}", regex);
            });

            app.MapPut("/Regexes/{id:int}", (int id, Regex regex) =>
            {
                lock (gate)
                {
                    if (!store.Regexes.Any(r => r.Id == id))
                        return Results.NotFound();
                    regex.Id = id;
                    store.SaveRegex(regex);
                }
                return Results.NoContent();
            });

            app.MapGet("/RegexFields", (int regexId) => { lock (gate) return store.RegexFields.Where(f => f.RegexId == regexId).ToList(); });

            app.MapGet("/RegexFields/MetadataFields", () => { lock (gate) return store.MetadataFields.ToList(); });

            app.MapDelete("/RegexFields/{id:int}", (int id) =>
            {
                lock (gate)
                {
                    store.RegexReplacementRules.RemoveAll(r => r.RegexFieldId == id);
                    return store.RegexFields.RemoveAll(f => f.Id == id) > 0 ? Results.NoContent() : Results.NotFound();
                }
            });

            app.MapGet("/RegexReplacementRules", (int regexFieldId) =>
            {
                lock (gate) return store.RegexReplacementRules.Where(r => r.RegexFieldId == regexFieldId).ToList();
            });

            app.MapDelete("/RegexReplacementRules/{id:int}", (int id) =>
            {
                lock (gate) return store.RegexReplacementRules.RemoveAll(r => r.Id == id) > 0 ? Results.NoContent() : Results.NotFound();
            });
        }
    }
}
