/*
 * Integration tests for two-factor login and password reset, run against one shared test host with
 * EnableGA on. Each test drives an HTTP client through login or reset forms and checks the
 * response text. Codes are computed from the GoogleAuthKey stored in the database, so a test can
 * answer the authenticator step the way a phone app would.
 */
using System.Net;
using System.Text.RegularExpressions;
using Data_Access.DB_Context;
using Data_Access.Helper;
using Data_Access.Models.Admin;
using Microsoft.Extensions.DependencyInjection;
using OtpNet;
using static Admin.Tests.AdminApp;

namespace Admin.Tests;

public class TwoFactorApp : AdminApp
{
    protected override bool EnableGA => true;
}

/// <summary>
/// The class fixture builds one TwoFactorApp and shares it across both tests, so they share its
/// database.
/// </summary>
public class TwoFactorTests(TwoFactorApp app) : IClassFixture<TwoFactorApp>
{
    /// <summary>
    /// Each call opens a new scope and context, so FindAsync reads from the database rather than
    /// from entities a previous context has cached.
    /// </summary>
    AppDbContext Db() => app.Services.CreateScope().ServiceProvider.GetRequiredService<AppDbContext>();

    async Task<string> Code(int adminUserId, int offset = 0)
    {
        var key = (await Db().AdminUsers.FindAsync(adminUserId))!.GoogleAuthKey!;
        // Adds offset to the current code and wraps to six digits, so a nonzero offset gives a
        // code other than the current one; for example 999999 plus 1 becomes "000000".
        return ((int.Parse(new Totp(Base32Encoding.ToBytes(key)).ComputeTotp()) + offset) % 1000000).ToString("D6");
    }

    static async Task<string> KeyShown(HttpClient client) =>
        Regex.Match(await client.GetStringAsync("/GoogleAuthenticator"), "<code id=\"key\">(\\w+)</code>").Groups[1].Value;

    [Fact]
    public async Task Two_factor_login()
    {
        var client = app.Browser();
        // Before any login the page answers with a redirect.
        Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync("/GoogleAuthenticator")).StatusCode);
        Assert.Equal("6", await Post(client, "/Home/VerifyAdminUserLogin", ("AdminUserEmail", "admin@example.com"), ("AdminUserPassword", "admin")));
        var key = await KeyShown(client);
        Assert.Equal((await Db().AdminUsers.FindAsync(1))!.GoogleAuthKey, key);
        // A code one above the current one must be rejected before the correct one is accepted.
        Assert.Equal("Invalid Code", await Post(client, "/GoogleAuthenticator/Verify", ("code", await Code(1, 1))));
        Assert.Equal("OK", await Post(client, "/GoogleAuthenticator/Verify", ("code", await Code(1))));
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/Welcome/GetStats", null)).StatusCode);

        // Reset 2FA: the next login shows a new key.
        Assert.Equal("\"OK\"", await Post(client, "/AdminManager/Reset2fa", ("adminUserId", "1")));
        Assert.Equal("6", await Post(client, "/Home/VerifyAdminUserLogin", ("AdminUserEmail", "admin@example.com"), ("AdminUserPassword", "admin")));
        Assert.NotEqual(key, await KeyShown(client));
    }

    [Fact]
    public async Task Forgot_password_mails_a_reset_link_that_resets_it()
    {
        var db = Db();
        var admin = new AdminUser { AdminUserName = "rita", AdminUserEmail = "rita@example.com", AdminUserPassword = "old", IsActive = true };
        db.AdminUsers.Add(admin);
        await db.SaveChangesAsync();
        var client = app.Browser();
        Assert.Equal("OK", await Post(client, "/ForgotPassword/SendForgotPasswordLink", ("email", "rita@example.com")));
        // The page is visited before verifying, as in the login test; the key it shows is not
        // used.
        await KeyShown(client);
        Assert.Equal("Mail Sent", await Post(client, "/GoogleAuthenticator/Verify", ("code", await Code(admin.AdminUserId))));

        // Single requires exactly one saved .eml message that mentions this address.
        var mail = Directory.GetFiles(Path.Combine(app.Root, "mail"), "*.eml").Select(File.ReadAllText).Single(m => m.Contains("rita@example.com"));
        var link = Regex.Match(mail, @"http://localhost(/ResetPassword\?key=\S+)").Groups[1].Value;
        Assert.Contains("NewPassword", await client.GetStringAsync(link));
        var key = Uri.UnescapeDataString(link.Split("key=")[1]);
        // The form posts the unescaped key without its last two characters.
        Assert.Equal("OK", await Post(client, "/ResetPassword/UpdateNewPassword", ("NewPassword", "new"), ("key", key[..^2])));
        // After the reset the old password answers "3" and the new one "6".
        Assert.Equal("3", await Post(client, "/Home/VerifyAdminUserLogin", ("AdminUserEmail", "rita@example.com"), ("AdminUserPassword", "old")));
        Assert.Equal("6", await Post(client, "/Home/VerifyAdminUserLogin", ("AdminUserEmail", "rita@example.com"), ("AdminUserPassword", "new")));
        // The link holds once, and for an hour.
        Assert.EndsWith("/BadRequest", (await client.GetAsync(link)).Headers.Location?.ToString());
        Assert.Equal("Invalid", await Post(client, "/ResetPassword/UpdateNewPassword", ("NewPassword", "again"), ("key", key[..^2])));
        // Builds a key from the user id and a minute count 61 minutes in the past, just past the
        // hour.
        var old = Encryption.EncryptQueryString(admin.AdminUserId + ";" + (DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 60 - 61));
        Assert.EndsWith("/BadRequest", (await client.GetAsync("/ResetPassword?key=" + Uri.EscapeDataString(old))).Headers.Location?.ToString());
        Assert.Equal("Invalid", await Post(client, "/ResetPassword/UpdateNewPassword", ("NewPassword", "again"), ("key", old[..^2])));

        // A key that is not in the expected form is refused both on the page and on the form post.
        Assert.EndsWith("/BadRequest", (await client.GetAsync("/ResetPassword?key=bad")).Headers.Location?.ToString());
        Assert.Equal("Invalid", await Post(client, "/ResetPassword/UpdateNewPassword", ("NewPassword", "x"), ("key", "bad")));
    }
}
