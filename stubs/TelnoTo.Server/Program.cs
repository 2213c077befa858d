// Stand-in for the TelnoTo server: it hosts the client, signs the user in (SignIn.cs) and answers the
// client's API (Api.cs) from an in-memory store loaded from the data file named in DataFile.
using TelnoTo.Server;

var builder = WebApplication.CreateBuilder(args);
// The client's files are served from their build folders, whatever the environment.
builder.WebHost.UseStaticWebAssets();
var app = builder.Build();

app.UseBlazorFrameworkFiles();
app.UseStaticFiles();

app.MapSignIn();
app.MapApi();

app.MapFallbackToFile("index.html");

app.Run();

public partial class Program { }
