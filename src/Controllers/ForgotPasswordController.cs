/*
 * Checks an email for the forgot-password page, without authentication. It looks up the admin user
 * through VerifyAdminUserLogin, with only the email filled in, and answers with a plain status
 * string. For an active, undeleted account it sets a cookie and returns "OK". This action sends no
 * message itself.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Data_Access.Admin;
using Data_Access.DB_Context;
using Data_Access.Models.Admin;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Admin.Controllers
{
    public class ForgotPasswordController : Controller
    {
        private AppDbContext _dbContext;
        public ForgotPasswordController(AppDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public IActionResult Index()
        {
            return View();
        }

        public async Task<string> SendForgotPasswordLink(string email)
        {
            AdminUserDAL dal = new AdminUserDAL(_dbContext);
            AdminUser adminUser = new AdminUser()
            {
                AdminUserEmail = email
            };
            var result = await dal.VerifyAdminUserLogin(adminUser);
            if (result == null)
            {
                return "Invalid Email Address";
            }
            else
            {
                // Deletion is tested before activity, so an account that is both deleted and
                // inactive reports "Deleted Account".
                if (result.IsDeleted)
                {
                    return "Deleted Account";
                }
                else if (!result.IsActive)
                {
                    return "Inactive User";
                }
                else
                {
                    // The cookie value joins the id and the email with ';'; for id 7 it is "7;"
                    // followed by the email. It has no expiry, so it lasts for the browser
                    // session, and HttpOnly keeps page scripts from reading it.
                    Response.Cookies.Append("GAData", result.AdminUserId + ";" + email, new CookieOptions() { Path = "/", HttpOnly = true,SameSite = SameSiteMode.Strict });
                    return "OK";
                }
            }
            
        }
    }
}
