// Stand-in for the release server that the update client (QPMApiClient) asks: it cannot be had.
// It serves, from the sample releases in releases/, each product's releases, the newest release of
// a product on a branch, a release's download address, and the release's package: the folder
// releases/<product id>/<version>/ zipped with that folder at the root of the zip.
// releases/<product id>.json lists a product's releases.
// It listens on this machine only (http://127.0.0.1:5180 unless --urls says otherwise).
using System.IO.Compression;
using System.Text.Json;
using SnapdragonControlUtilities;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5180");
var app = builder.Build();

string releasesFolder = Path.Combine(AppContext.BaseDirectory, "releases");

List<Release> Releases(string productId)
{
    var list = Path.Combine(releasesFolder, productId + ".json");
    // Only the products the folder lists are served; any other id finds no file.
    if (Path.GetFileName(list) != productId + ".json" || !File.Exists(list))
    {
        return null;
    }
    return JsonSerializer.Deserialize<List<Release>>(File.ReadAllText(list));
}

app.MapGet("/api/products/{productId}/releases", (string productId, string branch) =>
{
    var releases = Releases(productId);
    return releases == null ? Results.NotFound() : Results.Json(releases.Where(r => branch == null || r.Branch == branch));
});

app.MapGet("/api/products/{productId}/releases/latest", (string productId, string branch) =>
{
    var latest = Releases(productId)?
        .Where(r => branch == null || r.Branch == branch)
        .OrderByDescending(r => r.Date, StringComparer.Ordinal)
        .FirstOrDefault();
    return latest == null ? Results.NotFound() : Results.Json(latest);
});

app.MapGet("/api/products/{productId}/releases/{version}/download", (HttpRequest request, string productId, string version) =>
{
    var release = Releases(productId)?.FirstOrDefault(r => r.Version == version);
    if (release == null)
    {
        return Results.NotFound();
    }
    var url = $"{request.Scheme}://{request.Host}/files/{Uri.EscapeDataString(productId)}/{Uri.EscapeDataString(version)}.zip";
    return Results.Json(new DownloadLink { Url = url });
});

app.MapGet("/files/{productId}/{version}.zip", (string productId, string version) =>
{
    var release = Releases(productId)?.FirstOrDefault(r => r.Version == version);
    var folder = Path.Combine(releasesFolder, productId, version);
    if (release == null || !Directory.Exists(folder))
    {
        return Results.NotFound();
    }
    var package = new MemoryStream();
    ZipFile.CreateFromDirectory(folder, package, CompressionLevel.Optimal, includeBaseDirectory: true);
    return Results.File(package.ToArray(), "application/zip", version + ".zip");
});

app.Run();
