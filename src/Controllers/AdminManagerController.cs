/*
 * Serves the admin-user management page and its JSON endpoints, all behind cookie authentication.
 * Each action builds a fresh AdminUserDAL over the injected context and returns either the
 * data-layer result or a status string such as "OK" or "Already Exists!" for the page script to
 * read. Add and Edit read their fields from the multipart form rather than from bound parameters.
 * They run a duplicate check before touching the disk. They then save an optional profile picture
 * under wwwroot/uploads/profile with a new GUID name before storing the record.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Data_Access;
using Data_Access.Admin;
using Data_Access.DB_Context;
using Data_Access.Models.Admin;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.Net.Http.Headers;

namespace Admin.Controllers
{
    /// <summary>
    /// Every action requires the "Cookies" scheme, so unauthenticated requests are challenged
    /// before any action runs.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies")]
    public class AdminManagerController : Controller
    {
        private AppDbContext _dbContext;
        private readonly IWebHostEnvironment _webHostEnvironment;
        // Pictures are served from the web root under their extension, so only picture types are taken.
        internal static readonly string[] PictureExtensions = { "jpg", "jpeg", "png", "gif", "bmp", "webp", "avif" };
        public AdminManagerController(AppDbContext dbContext, IWebHostEnvironment webHostEnvironment)
        {
            _dbContext = dbContext;
            _webHostEnvironment = webHostEnvironment;

        }
        public IActionResult Index()
        {
            return View();
        }

        [HttpPost]
        public async Task<JsonResult> GetList()
        {
            // A new DAL is created on every call over the request-scoped context, so nothing is
            // kept between requests.
            AdminUserDAL dal = new AdminUserDAL(_dbContext);
            var result = await dal.GetAdminList();
            return new JsonResult(result);
        }

        [HttpPost]
        public async Task<JsonResult> Add()
        {
            try
            {
                // Convert.ToBoolean throws on IsActive text other than true or false; the catch
                // below returns that exception message as JSON.
                AdminUser adminUser = new AdminUser()
                {
                    AdminUserName = Request.Form["AdminUserName"].ToString(),
                    AdminUserEmail = Request.Form["AdminUserEmail"].ToString(),
                    IsActive = Convert.ToBoolean(Request.Form["IsActive"])
                };
                adminUser.IsDeleted = false;
                adminUser.CreatedDate = DateTime.Now;
                adminUser.CreatedTime = DateTime.Now.TimeOfDay;
                // FindFirst gives null when the "UserId" claim is absent, so .Value throws and the
                // catch reports it.
                adminUser.CreatedBy = Convert.ToInt32(User.FindFirst("UserId").Value);
                // A fresh GUID string fills the password so the record is never stored without
                // one; ResetPassword is the action that sets a chosen password.
                adminUser.AdminUserPassword = Guid.NewGuid().ToString();
                AdminUserDAL dal = new AdminUserDAL(_dbContext);
                // The name-and-email duplicate check runs before any file is written, so a
                // rejected add leaves no picture on disk.
                var existing = await dal.ExistingCheckForAdd(adminUser.AdminUserName, adminUser.AdminUserEmail);
                if (existing != null) {
                    return new JsonResult("Already Exists!");
                }
                string contentRootPath = _webHostEnvironment.ContentRootPath;
                string folderPath = Path.Combine(contentRootPath, "wwwroot", "uploads/profile/");
                if (Request.Form.Files.Count > 0) {
                    var file = Request.Form.Files[0];
                    // The extension is the last dot-separated part. For "me.photo.JPG" it is
                    // "JPG", which is lowercased to "jpg" and accepted. A name with no dot is
                    // tested whole, so "photo" is rejected.
                    var realFileName = file.FileName.Split('.');
                    if (!PictureExtensions.Contains(realFileName.Last().ToLowerInvariant())) {
                        return new JsonResult("Not a picture");
                    }
                    // A new GUID replaces the client's file name, so uploads never collide. The
                    // stored name keeps the extension in its uploaded case.
                    Guid fileName = Guid.NewGuid();
                    FileStream fileStream;
                    // Get File Path with Folder
                    string path = Path.Combine(Directory.GetCurrentDirectory(), folderPath,fileName+"."+ realFileName.Last());
                    // FileMode.Create overwrites an existing file. If the folder does not exist,
                    // the constructor throws and the catch returns the message. The using block
                    // closes the file before the record is saved.
                    using (fileStream = new FileStream(path, FileMode.Create))
                    {
                        await file.CopyToAsync(fileStream);
                    }
                    // Only the file name is stored, not the folder, so the path is rebuilt
                    // wherever the picture is read.
                    adminUser.AdminProfileImage = fileName+"."+ realFileName.Last();
                }
                await dal.Add(adminUser);
                return new JsonResult("OK");
            }
            catch (Exception ex)
            {
                // Failures come back as a normal JSON string with the exception message, not as an
                // error status, so the client must compare the text against "OK".
                return new JsonResult(ex.Message);
            }
        }

        [HttpPost]
        public async Task<JsonResult> GetById(int adminUserId)
        {
            AdminUserDAL dal = new AdminUserDAL(_dbContext);
            var result = await dal.GetById(adminUserId);
            return new JsonResult(result);
        }

        [HttpPost]
        public async Task<JsonResult> Edit()
        {
            try {
                if (Request.Form == null)
                {
                    return new JsonResult("Form is null");
                }
                // Form.Count counts form fields only, so a post with a file but no fields ends at
                // "Form count not found".
                if (Request.Form.Count > 0)
                {
                    AdminUser adminUser = new AdminUser()
                    {
                        AdminUserId = Convert.ToInt32(Request.Form["AdminUserId"]),
                        AdminUserName = Request.Form["AdminUserName"].ToString(),
                        AdminUserEmail = Request.Form["AdminUserEmail"].ToString(),
                        IsActive = Convert.ToBoolean(Request.Form["IsActive"])
                    };
                    AdminUserDAL dal = new AdminUserDAL(_dbContext);
                    // Unlike the add check, this one also receives the user's own id along with
                    // the name and email.
                    var existing = await dal.ExistingCheckForEdit(adminUser.AdminUserName, adminUser.AdminUserId, adminUser.AdminUserEmail);
                    if (existing != null)
                    {
                        return new JsonResult("Already Exists!");
                    }
                    string contentRootPath = _webHostEnvironment.ContentRootPath;
                    string folderPath = Path.Combine(contentRootPath, "wwwroot", "uploads/profile/");
                    if (Request.Form.Files.Count > 0)
                    {
                        var file = Request.Form.Files[0];
                        var realFileName = file.FileName.Split('.');
                        if (!PictureExtensions.Contains(realFileName.Last().ToLowerInvariant()))
                        {
                            return new JsonResult("Not a picture");
                        }
                        Guid fileName = Guid.NewGuid();
                        FileStream fileStream;
                        // Get File Path with Folder
                        string path = Path.Combine(Directory.GetCurrentDirectory(), folderPath, fileName + "." + realFileName.Last());
                        using (fileStream = new FileStream(path, FileMode.Create))
                        {
                            await file.CopyToAsync(fileStream);
                        }
                        adminUser.AdminProfileImage = fileName + "." + realFileName.Last();
                    }
                    else {
                        // With no upload, the image is set to an empty string, not null. What
                        // dal.Edit does with that value is decided in the data layer.
                        adminUser.AdminProfileImage = "";
                    }
                    await dal.Edit(adminUser);
                    return new JsonResult("OK");
                }
                return new JsonResult("Form count not found");
            }
            catch (Exception ex)
            {
                return new JsonResult(ex.Message);
            }
        }

        /// <summary>
        /// There is no try/catch here, and the id is not checked before the call. "OK" is returned
        /// whenever the DAL call completes.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> Delete(int adminUserId)
        {
            AdminUserDAL dal = new AdminUserDAL(_dbContext);
            await dal.Delete(adminUserId);
            return new JsonResult("OK");
        }

        [HttpPost]
        public async Task<JsonResult> Reset2fa(int adminUserId)
        {
            AdminUserDAL dal = new AdminUserDAL(_dbContext);
            await dal.Reset2fa(adminUserId);
            return new JsonResult("OK");
        }

        [HttpPost]
        public async Task<JsonResult> ResetPassword(int adminUserId, string password)
        {
            AdminUserDAL dal = new AdminUserDAL(_dbContext);
            await dal.ResetPassword(adminUserId, password);
            return new JsonResult("OK");
        }
    }
}
