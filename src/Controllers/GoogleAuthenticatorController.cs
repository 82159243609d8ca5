/*
 * Runs the one-time-code step for sign-in and for password reset, keyed by the GAData cookie.
 * Index creates and stores an authenticator key for an admin who has none and passes it to the
 * view. Verify checks a posted code against that key, deletes the cookie, and then either signs
 * the admin in or mails a reset link. Both actions go through GetCookieAdmin first, so they stop
 * on a missing or unusable cookie.
 */
using System.Net.Mail;
using Data_Access.Admin;
using Data_Access.DB_Context;
using Data_Access.Models.Admin;
using Microsoft.AspNetCore.Mvc;
using OtpNet;

namespace Admin.Controllers
{
    // The two-factor step that the GAData cookie ("id" from the login, "id;email" from Forgot password) leads to.
    public class GoogleAuthenticatorController : Controller
    {
        private AppDbContext _dbContext;
        private readonly IConfiguration _configuration;
        private readonly IWebHostEnvironment _webHostEnvironment;

        public GoogleAuthenticatorController(AppDbContext dbContext, IConfiguration configuration, IWebHostEnvironment webHostEnvironment)
        {
            _dbContext = dbContext;
            _configuration = configuration;
            _webHostEnvironment = webHostEnvironment;
        }

        private async Task<AdminUser?> GetCookieAdmin()
        {
            // Only the part before the first ';' is read, so "7" and "7;…" both give admin 7. With
            // no cookie the id is null and TryParse fails.
            var id = Request.Cookies["GAData"]?.Split(';')[0];
            var admin = int.TryParse(id, out var adminUserId) ? await new AdminUserDAL(_dbContext).GetById(adminUserId) : null;
            // GetById also returns deleted rows, hence these checks.
            return admin == null || admin.IsDeleted || !admin.IsActive ? null : admin;
        }

        public async Task<IActionResult> Index()
        {
            var admin = await GetCookieAdmin();
            if (admin == null)
            {
                return RedirectToAction("Index", "BadRequest");
            }
            if (string.IsNullOrEmpty(admin.GoogleAuthKey))
            {
                // A new key is shown once, to be added to an authenticator app.
                admin.GoogleAuthKey = Base32Encoding.ToString(KeyGeneration.GenerateRandomKey(20));
                // 20 random bytes give a 32-character Base32 key. Storing it at once means a
                // reload finds a key, and the view then gets neither ViewBag.Key nor ViewBag.Uri.
                await new AdminUserDAL(_dbContext).UpdateGoogleAuthKey(admin.AdminUserId, admin.GoogleAuthKey);
                ViewBag.Key = admin.GoogleAuthKey;
                // The label and issuer are escaped because they hold a space, a colon and the
                // email; the Base32 secret needs no escaping.
                ViewBag.Uri = $"otpauth://totp/{Uri.EscapeDataString("Admin panel:" + admin.AdminUserEmail)}?secret={admin.GoogleAuthKey}&issuer={Uri.EscapeDataString("Admin panel")}";
            }
            return View();
        }

        [HttpPost]
        public async Task<string> Verify(string code)
        {
            var admin = await GetCookieAdmin();
            // A null code becomes "", which fails. The window also accepts the code of the time
            // step just before and just after the current one.
            if (admin == null || string.IsNullOrEmpty(admin.GoogleAuthKey)
                || !new Totp(Base32Encoding.ToBytes(admin.GoogleAuthKey)).VerifyTotp(code ?? "", out _, VerificationWindow.RfcSpecifiedNetworkDelay))
            {
                return "Invalid Code";
            }
            // "id;email" (Forgot password) mails the reset link to that admin's email; "id" signs in.
            var forgotPassword = Request.Cookies["GAData"]!.Contains(';');
            // Only the ';' decides the branch; the cookie's email part is not read. With the
            // cookie gone, a repeated Verify from the same browser gets "Invalid Code".
            Response.Cookies.Delete("GAData");
            if (!forgotPassword)
            {
                // Given this ControllerContext, the HomeController works on the current request
                // and response.
                await new HomeController(_dbContext, _configuration) { ControllerContext = ControllerContext }.CreateAuthenticationTicket(admin);
                return "OK";
            }
            // The key is escaped because it goes into a query string. The link takes the scheme
            // and host of the request that posted the code.
            var link = $"{Request.Scheme}://{Request.Host}/ResetPassword?key={Uri.EscapeDataString(ResetPasswordController.KeyFor(admin.AdminUserId))}";
            await SendMail(admin.AdminUserEmail!, "Reset your password", "Open this link to set a new password:\r\n" + link);
            return "Mail Sent";
        }

        // Through the host, or, when a pickup folder is set, as an .eml file written there.
        private async Task SendMail(string to, string subject, string body)
        {
            var settings = _configuration.GetSection("MailSettings");
            using var client = new SmtpClient(settings["Host"], Convert.ToInt32(settings["Port"]));
            if (!string.IsNullOrEmpty(settings["PickupFolder"]))
            {
                client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                // The folder sits under the content root and is created if missing. FullName gives
                // the absolute path that SmtpClient needs for a pickup directory.
                client.PickupDirectoryLocation = Directory.CreateDirectory(Path.Combine(_webHostEnvironment.ContentRootPath, settings["PickupFolder"]!)).FullName;
            }
            // Plain 7-bit text, so that the link stands whole in the mail.
            await client.SendMailAsync(new MailMessage(settings["From"]!, to, subject, body) { BodyTransferEncoding = System.Net.Mime.TransferEncoding.SevenBit });
        }
    }
}
