/*
 * Serves the admin login page, checks posted credentials and signs admins in and out under the
 * "Cookies" authentication scheme. Index sends an already authenticated user to the Welcome
 * controller and otherwise shows the login view. VerifyAdminUserLogin looks the user up through
 * AdminUserDAL and returns a numeric status for the first check that fails. When every check
 * passes, it either sets a GAData cookie or signs the user in through CreateAuthenticationTicket.
 * Logout ends that cookie session and returns to Index.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authentication;
using Data_Access.DB_Context;
using Data_Access.Admin;
using Data_Access.Models.Admin;

namespace Admin.Controllers
{
    public class HomeController : Controller
    {
        private AppDbContext _dbContext;
        private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration = null!;

        public HomeController(AppDbContext dbContext, Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            _dbContext = dbContext;
            _configuration = configuration;
        }

        public IActionResult Index(CancellationToken token)
        {

            if (this.User.Identity != null && this.User.Identity.IsAuthenticated)
            {
                return RedirectToAction("Index", "Welcome");
            }
            else
            {
                return View();
            }
        }

        [HttpPost]
        public async Task<int> VerifyAdminUserLogin(AdminUser user)
        {
            AdminUserDAL adminUserDAL = new AdminUserDAL(_dbContext);
            AdminUser? verifyAdminUser = await adminUserDAL.VerifyAdminUserLogin(user);

            if (verifyAdminUser == null)
            {
                return 5;
            }

            if (verifyAdminUser.IsDeleted)
            {
                return 1;
            }

            if (!verifyAdminUser.IsActive)
            {
                return 2;
            }

            if (verifyAdminUser.AdminUserPassword != user.AdminUserPassword)
            {
                return 3;
            }

            // The AdminPanelSettings:EnableGA value must be present and read as "True" or "False",
            // or the conversion throws.
            var isEnable = Convert.ToBoolean(_configuration.GetSection("AdminPanelSettings")["EnableGA"].ToString());
            if (isEnable)
            {
                // On this path only the user id cookie is written and no sign-in ticket is issued,
                // so the caller receives 6 without being authenticated.
                Response.Cookies.Append("GAData", verifyAdminUser.AdminUserId.ToString(), new CookieOptions
                {
                    Path = "/",
                    HttpOnly = true,
                    SameSite = SameSiteMode.Strict,
                });
                return 6;
            }

            await CreateAuthenticationTicket(verifyAdminUser);
            return 0;
        }

        public async Task<IActionResult> Logout(CancellationToken token)
        {
            await HttpContext.SignOutAsync("Cookies");

            return RedirectToAction("Index", "Home");
        }

        internal async Task CreateAuthenticationTicket(AdminUser verifyAdminUser)
        {
            try
            {
                // Null names and null profile images become empty strings, because a Claim cannot
                // hold a null value.
                var claims = new[] {
                            new Claim("UserId", verifyAdminUser.AdminUserId.ToString()),
                            new Claim(ClaimTypes.Name, verifyAdminUser.AdminUserName ?? ""),
                            new Claim("UserProfilePicture", verifyAdminUser.AdminProfileImage==null?"":verifyAdminUser.AdminProfileImage)
                    };

                // Giving the identity a non-empty authentication type makes IsAuthenticated true,
                // which is what Index checks.
                var identity = new ClaimsIdentity(claims, "Cookies");

                var authProperties = new AuthenticationProperties
                {
                    AllowRefresh = true,
                    // Refreshing the authentication session should be allowed.

                    IsPersistent = true,
                    // Whether the authentication session is persisted across 
                    // multiple requests. When used with cookies, controls
                    // whether the cookie's lifetime is absolute (matching the
                    // lifetime of the authentication ticket) or session-based.
                };

                // The scheme name must match the one used by SignOutAsync in Logout so that
                // logging out removes this ticket.
                await HttpContext.SignInAsync("Cookies", new ClaimsPrincipal(identity), authProperties);
            }
            catch (Exception)
            {
            }

        }
    }
}
