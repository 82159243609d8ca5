/*
 * Boots the real program in memory for tests, pointed by settings at a temp folder with its own
 * SQLite file, upload folders and mail pickup folder. xUnit creates one per test class and shares
 * it among that class's tests, so they see one another's rows. The static helpers post forms and
 * parse JSON answers.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Admin.Tests;

// The real program on a fresh SQLite file and content root of its own, one for each test class.
public class AdminApp : WebApplicationFactory<Program>
{
    /// <summary>
    /// Created along with the factory, so each instance has its own folder and database.
    /// </summary>
    public readonly string Root = Directory.CreateTempSubdirectory("admin-tests").FullName;

    protected virtual bool EnableGA => false;

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        Directory.CreateDirectory(Path.Combine(Root, "wwwroot", "uploads", "profile"));
        Directory.CreateDirectory(Path.Combine(Root, "wwwroot", "uploads", "media"));
        builder.UseContentRoot(Root);
        // Settings given here override the app's own configuration. With PickupFolder set, mail is
        // written as files under Root instead of being sent.
        builder.UseSetting("ConnectionStrings:DefaultConnection", $"Data Source={Path.Combine(Root, "admin.db")}");
        builder.UseSetting("AdminPanelSettings:EnableGA", EnableGA.ToString());
        builder.UseSetting("MailSettings:From", "admin@example.com");
        builder.UseSetting("MailSettings:PickupFolder", "mail");
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (Directory.Exists(Root)) Directory.Delete(Root, true); // called by both Dispose and DisposeAsync
    }

    /// <summary>
    /// Redirects are not followed, so tests can read the 302 and its Location. Each client keeps
    /// its own cookies.
    /// </summary>
    public HttpClient Browser() => CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

    public async Task<HttpClient> SignIn(string email = "admin@example.com", string password = "admin")
    {
        var client = Browser();
        // "0" is the answer to a good login; the returned client then carries the sign-in cookie.
        Assert.Equal("0", await Post(client, "/Home/VerifyAdminUserLogin", ("AdminUserEmail", email), ("AdminUserPassword", password)));
        return client;
    }

    public static async Task<string> Post(HttpClient client, string url, params (string Name, string Value)[] fields)
    {
        var response = await client.PostAsync(url, new FormUrlEncodedContent(fields.Select(f => KeyValuePair.Create(f.Name, f.Value))));
        return await response.Content.ReadAsStringAsync();
    }

    // Multipart form data with one file, as the pages send it.
    public static async Task<string> PostFile(HttpClient client, string url, string fileName, string contentType, params (string Name, string Value)[] fields)
    {
        var form = new MultipartFormDataContent();
        foreach (var (name, value) in fields) form.Add(new StringContent(value), name);
        // An empty file name sends the fields alone. Otherwise three bytes go in a part named
        // file, with the given content type.
        if (fileName != "")
        {
            var file = new ByteArrayContent([1, 2, 3]);
            file.Headers.ContentType = new MediaTypeHeaderValue(contentType);
            form.Add(file, "file", fileName);
        }
        var response = await client.PostAsync(url, form);
        return await response.Content.ReadAsStringAsync();
    }

    public static async Task<JsonElement> Json(HttpClient client, string url, params (string Name, string Value)[] fields) =>
        JsonDocument.Parse(await Post(client, url, fields)).RootElement;

    /// <summary>
    /// Single throws when no element or more than one matches, so each lookup doubles as an
    /// assertion. ToString gives a number's raw text, such as "5".
    /// </summary>
    public static JsonElement Find(JsonElement list, string property, string value) =>
        list.EnumerateArray().Single(e => e.GetProperty(property).ToString() == value);
}
