/*
 * Handles password reset by key: Index checks the key and the user it names before showing the
 * form, and UpdateNewPassword sets the new password. Both go through IdOf, which rejects a used or
 * expired key. Any exception on either path becomes a BadRequest redirect or the string "Invalid".
 * UsedKeys is static, so the one-use record is shared by every request in the process.
 */
using Data_Access.DB_Context;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Data_Access.Helper;
using Data_Access.Admin;
using System.Net.Http;
using System.Collections.Concurrent;

namespace Admin.Controllers
{
    public class ResetPasswordController : Controller
    {
        // A reset key encrypts "id;issued" (issued in Unix minutes): it holds for an hour, and once.
        static readonly ConcurrentDictionary<string, bool> UsedKeys = new ConcurrentDictionary<string, bool>();
        AppDbContext _dbContext;
        IConfiguration _configuration;
        public ResetPasswordController(AppDbContext dbContext, IConfiguration configuration)
        {
            _dbContext = dbContext;
            _configuration = configuration;
        }
        public async Task<IActionResult> Index(string key)
        {
            try
            {
                if (string.IsNullOrEmpty(key))
                {
                    return RedirectToAction("Index", "BadRequest");
                }
                string id = IdOf(Encryption.DecryptQueryString(key));
                AdminUserDAL dal = new AdminUserDAL(_dbContext);
                var user = await dal.GetById(Convert.ToInt32(id));
                if (user == null)
                {
                    return RedirectToAction("Index", "BadRequest");
                }
                if (user.IsDeleted)
                {
                    return RedirectToAction("Index", "BadRequest");
                }
                if (!user.IsActive)
                {
                    return RedirectToAction("Index", "BadRequest");
                }
                return View();
            }
            catch (Exception ex)
            {
                return RedirectToAction("Index", "BadRequest");
            }

        }

        public async Task<string> UpdateNewPassword(string NewPassword, string key)
        {
            try
            {
                string decrypted = Encryption.DecryptQueryString(key + "==");
                string id = IdOf(decrypted);
                // The key is marked used only after IdOf accepts it, and TryAdd is atomic, so of
                // two requests with the same key only one gets past here. The key stays used even
                // if ResetPassword then throws.
                if (!UsedKeys.TryAdd(decrypted, true))
                {
                    return "Invalid";
                }
                AdminUserDAL dal = new AdminUserDAL(_dbContext);
                await dal.ResetPassword(Convert.ToInt32(id), NewPassword);
                return "OK";
            }
            catch (Exception e)
            {
                return "Invalid";
            }
        }

        /// <summary>
        /// The issue time is in whole Unix minutes. For example, 1,000,020 seconds gives 16667, so
        /// user 5 gets an encrypted "5;16667".
        /// </summary>
        internal static string KeyFor(int adminUserId) =>
            Encryption.EncryptQueryString(adminUserId + ";" + DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 60);

        static string IdOf(string decrypted)
        {
            string[] parts = decrypted.Split(';');
            // Expiry compares whole minutes, so a key issued at 16667 is accepted at minute 16727
            // (difference 60) and rejected at 16728. A string with no second part throws
            // IndexOutOfRangeException, which both callers catch.
            if (UsedKeys.ContainsKey(decrypted) || DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 60 - Convert.ToInt64(parts[1]) > 60)
            {
                throw new InvalidOperationException("Used or expired key");
            }
            return parts[0];
        }
    }
}
