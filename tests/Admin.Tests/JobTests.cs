/*
 * Drives the panel over HTTP for each of its areas: admins, categories, clients, memberships,
 * media, logs, login and CORS preflight. All tests share one AdminApp and database, so each test
 * uses names of its own. Dashboard_counts therefore compares counts before and after rather than
 * totals, and xUnit runs the tests of one class one at a time, which keeps those counts steady.
 * Ids are found through the pages' own JSON lists.
 */
using System.Net;
using Data_Access.DB_Context;
using Data_Access.Helper;
using Data_Access.Models.Admin;
using Microsoft.Extensions.DependencyInjection;
using static Admin.Tests.AdminApp;

namespace Admin.Tests;

public class JobTests(AdminApp app) : IClassFixture<AdminApp>
{
    /// <summary>
    /// The answers are JSON-encoded strings, so the expected bodies keep their quotes.
    /// </summary>
    const string OK = "\"OK\"", Exists = "\"Already Exists!\"", NotAPicture = "\"Not a picture\"";

    /// <summary>
    /// Fetches a list, picks the one row whose property equals value, and returns its id as text
    /// ready to post back.
    /// </summary>
    static async Task<string> IdOf(HttpClient client, string list, string property, string value, string id) =>
        Find(await Json(client, list), property, value).GetProperty(id).ToString();

    static async Task<string> AddCategory(HttpClient client, string name)
    {
        Assert.Equal(OK, await Post(client, "/CategoryManager/Add", ("CategoryName", name)));
        // Add answers only "OK", so the new id is read back from the list.
        return await IdOf(client, "/CategoryManager/GetList", "categoryName", name, "categoryId");
    }

    static async Task<string> AddMembership(HttpClient client, string name)
    {
        Assert.Equal(OK, await Post(client, "/MembershipManager/Add", ("MembershipName", name)));
        return await IdOf(client, "/MembershipManager/GetList", "membershipName", name, "membershipId");
    }

    static async Task<string> AddMedia(HttpClient client, string name, string categoryId)
    {
        // Each media is added with a small file and the given category.
        Assert.Equal(OK, await PostFile(client, "/MediaManager/Add", name + ".png", "image/png", ("MediaName", name), ("MediaDescription", "about " + name), ("CategoryId", categoryId)));
        return await IdOf(client, "/MediaManager/GetList", "mediaName", name, "mediaId");
    }

    [Fact]
    public async Task Login_and_logout()
    {
        var client = await app.SignIn();
        // Signed in, the stats page answers 200 rather than a redirect.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/Welcome/GetStats", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync("/Home/Logout")).StatusCode);
        var afterLogout = await client.PostAsync("/Welcome/GetStats", null);
        // After logout the cookie no longer signs in, and the challenge redirects to the login
        // path. StartsWith allows for the ReturnUrl query added to that path.
        Assert.StartsWith("http://localhost/Home/Index", afterLogout.Headers.Location?.ToString());
    }

    [Fact]
    public async Task Login_tells_deleted_inactive_wrong_password_and_unknown_email_apart()
    {
        var admin = await app.SignIn();
        // One inactive admin, and one added as active and then deleted, so that each login answer
        // can be reached.
        await Post(admin, "/AdminManager/Add", ("AdminUserName", "idle"), ("AdminUserEmail", "idle@example.com"), ("IsActive", "false"));
        await Post(admin, "/AdminManager/Add", ("AdminUserName", "gone"), ("AdminUserEmail", "gone@example.com"), ("IsActive", "true"));
        await Post(admin, "/AdminManager/Delete", ("adminUserId", await IdOf(admin, "/AdminManager/GetList", "adminUserName", "gone", "adminUserId")));
        var client = app.Browser();
        Task<string> Login(string email, string password) =>
            Post(client, "/Home/VerifyAdminUserLogin", ("AdminUserEmail", email), ("AdminUserPassword", password));
        // With password "x", the deleted admin gets "1" and the inactive one "2". "3" is a wrong
        // password for a live admin, and "5" is an email that no row has.
        Assert.Equal("1", await Login("gone@example.com", "x"));
        Assert.Equal("2", await Login("idle@example.com", "x"));
        Assert.Equal("3", await Login("admin@example.com", "wrong"));
        Assert.Equal("5", await Login("nobody@example.com", "admin"));
    }

    [Fact]
    public async Task Dashboard_counts()
    {
        var client = await app.SignIn();
        // Counts are compared as differences, since other tests in the class add rows too.
        var before = await Json(client, "/Welcome/GetStats");
        var categoryId = await AddCategory(client, "Counted");
        await AddMembership(client, "Counted");
        await AddMedia(client, "Counted", categoryId);
        await Post(client, "/ClientManager/Add", ("CustomerName", "Counted"), ("CustomerEmail", "counted@example.com"), ("IsActive", "true"));
        var after = await Json(client, "/Welcome/GetStats");
        // Each add raises its own count by exactly one.
        foreach (var count in new[] { "customers", "media", "membership", "category" })
        {
            Assert.Equal(before.GetProperty(count).GetInt32() + 1, after.GetProperty(count).GetInt32());
        }
    }

    [Fact]
    public async Task Admin_users()
    {
        var client = await app.SignIn();
        Assert.Equal(OK, await PostFile(client, "/AdminManager/Add", "ann.png", "image/png", ("AdminUserName", "ann"), ("AdminUserEmail", "ann@example.com"), ("IsActive", "true")));
        // A taken name is enough for "Already Exists!", even with a new email.
        Assert.Equal(Exists, await Post(client, "/AdminManager/Add", ("AdminUserName", "ann"), ("AdminUserEmail", "other@example.com"), ("IsActive", "true")));
        // An HTML file is refused as a profile picture.
        Assert.Equal(NotAPicture, await PostFile(client, "/AdminManager/Add", "hal.html", "text/html", ("AdminUserName", "hal"), ("AdminUserEmail", "hal@example.com"), ("IsActive", "true")));
        var id = await IdOf(client, "/AdminManager/GetList", "adminUserEmail", "ann@example.com", "adminUserId");
        var picture = (await Json(client, "/AdminManager/GetById", ("adminUserId", id))).GetProperty("adminProfileImage").GetString()!;
        // The stored name is chosen by the server, so it is read back before the file is looked
        // for under uploads/profile.
        Assert.True(File.Exists(Path.Combine(app.Root, "wwwroot", "uploads", "profile", picture)));

        // Renaming to the seeded admin's name collides with another live row.
        Assert.Equal(Exists, await Post(client, "/AdminManager/Edit", ("AdminUserId", id), ("AdminUserName", "admin"), ("AdminUserEmail", "ann@example.com"), ("IsActive", "true")));
        Assert.Equal(NotAPicture, await PostFile(client, "/AdminManager/Edit", "anna.html", "text/html", ("AdminUserId", id), ("AdminUserName", "anna"), ("AdminUserEmail", "ann@example.com"), ("IsActive", "true")));
        // Sent without a file, the edit keeps the stored picture, as the next checks confirm.
        Assert.Equal(OK, await Post(client, "/AdminManager/Edit", ("AdminUserId", id), ("AdminUserName", "{anna}"), ("AdminUserEmail", "ann@example.com"), ("IsActive", "true")));
        var stored = await Json(client, "/AdminManager/GetById", ("adminUserId", id));
        Assert.Equal("{anna}", stored.GetProperty("adminUserName").GetString());
        Assert.Equal(picture, stored.GetProperty("adminProfileImage").GetString());

        // After its 2FA and password are reset, the admin signs in with the new password.
        Assert.Equal(OK, await Post(client, "/AdminManager/Reset2fa", ("adminUserId", id)));
        Assert.Equal(OK, await Post(client, "/AdminManager/ResetPassword", ("adminUserId", id), ("password", "secret")));
        Assert.Contains("{anna}", await (await app.SignIn("ann@example.com", "secret")).GetStringAsync("/Welcome")); // a name with braces signs in too

        Assert.Equal(OK, await Post(client, "/AdminManager/Delete", ("adminUserId", id)));
        // Deleted admins drop out of the list.
        Assert.DoesNotContain("ann@example.com", await Post(client, "/AdminManager/GetList"));
    }

    [Fact]
    public async Task Categories()
    {
        var client = await app.SignIn();
        var id = await AddCategory(client, "Films");
        await AddCategory(client, "Music");
        Assert.Equal(Exists, await Post(client, "/CategoryManager/Add", ("CategoryName", "Films")));
        // Renaming Films to the other category's name is refused.
        Assert.Equal(Exists, await Post(client, "/CategoryManager/Edit", ("CategoryId", id), ("CategoryName", "Music")));
        Assert.Equal(OK, await Post(client, "/CategoryManager/Edit", ("CategoryId", id), ("CategoryName", "Movies")));
        Assert.Equal("Movies", (await Json(client, "/CategoryManager/GetById", ("categoryId", id))).GetProperty("categoryName").GetString());
        // Find fails unless the category appears exactly once in BindList.
        Find(await Json(client, "/CategoryManager/BindList"), "categoryId", id);

        var mediaId = await AddMedia(client, "Film one", id);
        Find(await Json(client, "/CategoryManager/GetAssignedMediaList", ("categoryId", id)), "mediaId", mediaId);
        // While a live media uses the category, the category cannot be deleted. Once the media is
        // deleted, it no longer counts.
        Assert.Equal("\"Category associated with media\"", await Post(client, "/CategoryManager/Delete", ("categoryId", id)));
        await Post(client, "/MediaManager/Delete", ("mediaId", mediaId));
        Assert.Equal(OK, await Post(client, "/CategoryManager/Delete", ("categoryId", id)));
        Assert.DoesNotContain("Movies", await Post(client, "/CategoryManager/GetList"));
    }

    [Fact]
    public async Task Clients()
    {
        var client = await app.SignIn();
        Assert.Equal(OK, await PostFile(client, "/ClientManager/Add", "bob.jpg", "image/jpeg", ("CustomerName", "Bob"), ("CustomerEmail", "bob@example.com"),
            ("CustomerPhoneNumber", "555"), ("CustomerAddress", "Here"), ("IsActive", "true")));
        // The same email under another name is a duplicate; names alone may repeat.
        Assert.Equal(Exists, await Post(client, "/ClientManager/Add", ("CustomerName", "Rob"), ("CustomerEmail", "bob@example.com"), ("IsActive", "true")));
        Assert.Equal(NotAPicture, await PostFile(client, "/ClientManager/Add", "rob.html", "text/html", ("CustomerName", "Rob"), ("CustomerEmail", "rob@example.com"), ("IsActive", "true")));
        var id = await IdOf(client, "/ClientManager/GetList", "customerEmail", "bob@example.com", "customerId");
        var picture = (await Json(client, "/ClientManager/GetById", ("customerId", id))).GetProperty("customerProfileImage").GetString();

        Assert.Equal(NotAPicture, await PostFile(client, "/ClientManager/Edit", "robert.html", "text/html", ("CustomerId", id), ("CustomerName", "Robert"), ("CustomerEmail", "bob@example.com"), ("IsActive", "true")));
        // No file is sent, so the picture from the first upload should remain.
        Assert.Equal(OK, await Post(client, "/ClientManager/Edit", ("CustomerId", id), ("CustomerName", "Robert"), ("CustomerEmail", "bob@example.com"),
            ("CustomerPhoneNumber", "556"), ("CustomerAddress", "There"), ("IsActive", "true")));
        Assert.Equal(OK, await Post(client, "/ClientManager/Reset2fa", ("customerId", id)));
        // Toggled once, Enable2Fa reads false below, so it was true just before this call.
        Assert.Equal(OK, await Post(client, "/ClientManager/EnableDisable2fa", ("customerId", id)));
        Assert.Equal(OK, await Post(client, "/ClientManager/ResetPassword", ("customerId", id), ("password", "pass")));
        var membershipId = await AddMembership(client, "Gold");
        Assert.Equal(OK, await Post(client, "/ClientManager/AssignMembership", ("customerId", id), ("membershipId", membershipId)));
        var stored = await Json(client, "/ClientManager/GetById", ("customerId", id));
        Assert.Equal("Robert", stored.GetProperty("customerName").GetString());
        Assert.Equal(picture, stored.GetProperty("customerProfileImage").GetString());
        Assert.False(stored.GetProperty("enable2Fa").GetBoolean());
        // GetById returns the password as stored, which shows the reset took effect.
        Assert.Equal("pass", stored.GetProperty("customerPassword").GetString());
        Assert.Equal(membershipId, stored.GetProperty("membershipId").ToString());

        Assert.Equal(OK, await Post(client, "/ClientManager/Delete", ("customerId", id)));
        Assert.DoesNotContain("bob@example.com", await Post(client, "/ClientManager/GetList"));
    }

    [Fact]
    public async Task Memberships()
    {
        var client = await app.SignIn();
        var id = await AddMembership(client, "Silver");
        Assert.Equal(Exists, await Post(client, "/MembershipManager/Add", ("MembershipName", "Silver")));
        Assert.Equal(OK, await Post(client, "/MembershipManager/Edit", ("MembershipId", id), ("MembershipName", "Platinum")));
        Assert.Equal("Platinum", (await Json(client, "/MembershipManager/GetById", ("membershipId", id))).GetProperty("membershipName").GetString());
        Find(await Json(client, "/MembershipManager/BindList"), "membershipId", id);

        var mediaId = await AddMedia(client, "Members only", await AddCategory(client, "Members"));
        // Links the media, so the membership is now in use.
        await Post(client, "/MediaManager/AssignMembership", ("MediaId", mediaId), ("MembershipId", id));
        Find(await Json(client, "/MembershipManager/GetAssignedMediaList", ("membershipId", id)), "mediaId", mediaId);
        // With only the media link in place, the answer names media.
        Assert.Equal("\"Membership associated with media\"", await Post(client, "/MembershipManager/Delete", ("membershipId", id)));
        await Post(client, "/ClientManager/Add", ("CustomerName", "Cy"), ("CustomerEmail", "cy@example.com"), ("IsActive", "true"));
        var customerId = await IdOf(client, "/ClientManager/GetList", "customerEmail", "cy@example.com", "customerId");
        await Post(client, "/ClientManager/AssignMembership", ("customerId", customerId), ("membershipId", id));
        Find(await Json(client, "/MembershipManager/GetAssignedCustomerList", ("membershipId", id)), "customerId", customerId);
        // With both a customer and the media link in place, the answer names customers, so
        // customers are checked first.
        Assert.Equal("\"Membership associated with customers\"", await Post(client, "/MembershipManager/Delete", ("membershipId", id)));

        // This takes the membership off the customer and deletes the media link, after which
        // Delete succeeds.
        Assert.Equal(OK, await Post(client, "/MembershipManager/UnAssignedMembership", ("membershipId", id)));
        Assert.Equal("[]", await Post(client, "/MembershipManager/GetAssignedCustomerList", ("membershipId", id)));
        Assert.Equal("[]", await Post(client, "/MediaManager/GetMediaMembershipList", ("mediaId", mediaId)));
        Assert.Equal(OK, await Post(client, "/MembershipManager/Delete", ("membershipId", id)));
        Assert.DoesNotContain("Platinum", await Post(client, "/MembershipManager/GetList"));
    }

    [Fact]
    public async Task Media()
    {
        var client = await app.SignIn();
        var categoryId = await AddCategory(client, "Videos");
        // The new category shows in the media page's category list.
        Find(await Json(client, "/MediaManager/GetCategoryList"), "categoryId", categoryId);
        // The thumbnail goes as a base64 data URL. The server writes its decoded bytes to a file
        // in the media folder, which is checked below.
        Assert.Equal(OK, await PostFile(client, "/MediaManager/Add", "clip.mp4", "video/mp4", ("MediaName", "Clip"), ("MediaDescription", "A clip"),
            ("CategoryId", categoryId), ("MediaFileThumbnail", "data:image/png;base64," + Convert.ToBase64String([9, 9, 9]))));
        var listed = Find(await Json(client, "/MediaManager/GetList"), "mediaName", "Clip");
        Assert.Equal("Videos", listed.GetProperty("categoryName").GetString());
        var id = listed.GetProperty("mediaId").ToString();
        var folder = Path.Combine(app.Root, "wwwroot", "uploads", "media");
        var file = Path.Combine(folder, listed.GetProperty("mediaFileName").GetString()!);
        var thumbnail = Path.Combine(folder, listed.GetProperty("mediafileThumbnail").GetString()!);
        Assert.Equal(new byte[] { 9, 9, 9 }, File.ReadAllBytes(thumbnail));

        // An edit without a file keeps both stored file names.
        Assert.Equal(OK, await Post(client, "/MediaManager/Edit", ("MediaId", id), ("MediaName", "Clip 2"), ("MediaDescription", "Longer"), ("CategoryId", categoryId)));
        var stored = await Json(client, "/MediaManager/GetById", ("mediaId", id));
        Assert.Equal("Clip 2", stored.GetProperty("mediaName").GetString());
        Assert.Equal(Path.GetFileName(file), stored.GetProperty("mediaFileName").GetString());
        Assert.Equal(Path.GetFileName(thumbnail), stored.GetProperty("mediafileThumbnail").GetString());

        var gold = await AddMembership(client, "Media gold");
        var silver = await AddMembership(client, "Media silver");
        Assert.Equal(OK, await Post(client, "/MediaManager/AssignMembership", ("MediaId", id), ("MembershipId", gold)));
        // Adding the same media and membership pair again is refused.
        Assert.Equal(Exists, await Post(client, "/MediaManager/AssignMembership", ("MediaId", id), ("MembershipId", gold)));
        var rowId = Find(await Json(client, "/MediaManager/GetMediaMembershipList", ("mediaId", id)), "membershipName", "Media gold").GetProperty("mediaMembershipId").ToString();
        // The link row's id goes in the field named membershipId.
        Assert.Equal(gold, (await Json(client, "/MediaManager/GetMediaMembershipById", ("membershipId", rowId))).GetProperty("membershipId").ToString());
        // Moves the link to the silver membership; the list then shows it under that name.
        Assert.Equal(OK, await Post(client, "/MediaManager/EditMediaMembership", ("MediaMembershipId", rowId), ("MediaId", id), ("MembershipId", silver)));
        Find(await Json(client, "/MediaManager/GetMediaMembershipList", ("mediaId", id)), "membershipName", "Media silver");
        // The link row is deleted, leaving the media with no memberships.
        Assert.Equal(OK, await Post(client, "/MediaManager/DeleteMediaMembership", ("mediaMembershipId", rowId)));
        Assert.Equal("[]", await Post(client, "/MediaManager/GetMediaMembershipList", ("mediaId", id)));

        Assert.Equal(OK, await Post(client, "/MediaManager/Delete", ("mediaId", id)));
        // Deleting the media also removes its file and thumbnail from disk.
        Assert.False(File.Exists(file) || File.Exists(thumbnail));
        Assert.DoesNotContain("Clip 2", await Post(client, "/MediaManager/GetList"));
    }

    [Fact]
    public async Task Client_logs()
    {
        var client = await app.SignIn();
        await Post(client, "/ClientManager/Add", ("CustomerName", "Eve"), ("CustomerEmail", "eve@example.com"), ("IsActive", "true"));
        var customerId = int.Parse(await IdOf(client, "/ClientManager/GetList", "customerEmail", "eve@example.com", "customerId"));
        // Logs are written straight into the database through a scope of their own, since the
        // panel has no page that adds them. The scope ends before the requests are made.
        using (var scope = app.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            db.CustomerLogs.AddRange(
                new CustomerLog { CustomerId = customerId, LogText = "older", CreatedDate = DateTime.Now.AddHours(-1) },
                new CustomerLog { CustomerId = customerId, LogText = "newer", CreatedDate = DateTime.Now });
            await db.SaveChangesAsync();
        }
        var logs = await Json(client, "/ClientLogs/GetList");
        // Newest first, even though the older row was inserted first.
        Assert.Equal(["newer", "older"], logs.EnumerateArray().Select(l => l.GetProperty("logText").GetString()));
        // The name is filled in from the customer row.
        Assert.Equal("Eve", logs[0].GetProperty("customerName").GetString());
        Assert.Equal(OK, await Post(client, "/ClientLogs/Delete"));
        Assert.Equal("[]", await Post(client, "/ClientLogs/GetList"));
    }

    [Fact]
    public async Task Every_page_opens()
    {
        var visitor = app.Browser();
        // A reset key for admin 1, built from the current Unix time in whole minutes and encrypted
        // with Encryption.EncryptQueryString.
        var resetLink = "/ResetPassword?key=" + Uri.EscapeDataString(Encryption.EncryptQueryString("1;" + DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 60));
        // These pages open to anyone, and each is checked for a marker in its HTML.
        foreach (var (url, content) in new[] { ("/", "AdminUserPassword"), ("/ForgotPassword", "SendForgotPasswordLink"), (resetLink, "NewPassword"), ("/BadRequest", "not valid") })
        {
            Assert.Contains(content, await visitor.GetStringAsync(url));
        }
        var admin = await app.SignIn();
        foreach (var (page, content) in new[] { ("Welcome", "GetStats"), ("AdminManager", "AdminUserName"), ("ClientManager", "CustomerName"),
            ("CategoryManager", "CategoryName"), ("MembershipManager", "MembershipName"), ("MediaManager", "MediaFileThumbnail"), ("ClientLogs", "Delete all") })
        {
            Assert.Contains(content, await admin.GetStringAsync("/" + page));
            // Without sign-in, each of these pages redirects to the login path.
            Assert.StartsWith("http://localhost/Home/Index", (await visitor.GetAsync("/" + page)).Headers.Location?.ToString());
        }
    }

    [Fact]
    public async Task Cors_preflight_is_answered()
    {
        var request = new HttpRequestMessage(HttpMethod.Options, "/MediaManager/GetList");
        request.Headers.Add("Origin", "http://example.com");
        // No sign-in is done; the preflight is answered before authentication runs.
        var response = await app.Browser().SendAsync(request);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The request's Origin comes back as the allowed origin.
        Assert.Equal("http://example.com", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
        Assert.Equal("true", response.Headers.GetValues("Access-Control-Allow-Credentials").Single());
    }
}
