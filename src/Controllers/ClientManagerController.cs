/*
 * Manages customer accounts for the admin site behind cookie authentication. Add and Edit read
 * their fields from the multipart form and reject a duplicate email. They then optionally store
 * one profile picture under wwwroot/uploads/profile with a GUID name, using
 * AdminManagerController's extension list, before calling CustomerManagerDAL. The remaining
 * actions pass ids straight to the data layer and answer "OK". No action here has a try/catch, so
 * a parse error, a missing claim or a file failure propagates to the pipeline instead of becoming
 * a JSON message as it does in the admin controller.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Data_Access;
using Data_Access.Admin;
using Data_Access.Customer;
using Data_Access.DB_Context;
using Data_Access.Models.Admin;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Net.Http.Headers;

namespace Admin.Controllers
{
    [Authorize(AuthenticationSchemes = "Cookies")]
    public class ClientManagerController : Controller
    {
        private AppDbContext _dbContext;
        private readonly IWebHostEnvironment _webHostEnvironment;
        public ClientManagerController(AppDbContext dbContext, IWebHostEnvironment webHostEnvironment)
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
            CustomerManagerDAL dal = new CustomerManagerDAL(_dbContext);
            var result = await dal.GetCustomerList();
            return new JsonResult(result);
        }

        [HttpPost]
        public async Task<JsonResult> Add()
        {
            // Every new customer starts with Enable2Fa set to true, whatever the form holds.
            // IsActive comes from the posted text.
            Customers customer = new Customers()
            {
                CustomerName = Request.Form["CustomerName"].ToString(),
                CustomerEmail = Request.Form["CustomerEmail"].ToString(),
                CustomerPhoneNumber = Request.Form["CustomerPhoneNumber"].ToString(),
                CustomerAddress = Request.Form["CustomerAddress"].ToString(),
                IsActive = Convert.ToBoolean(Request.Form["IsActive"]),
                Enable2Fa = true
            };
            customer.IsDeleted = false;
            customer.CreatedDate = DateTime.Now;
            customer.CreatedTime = DateTime.Now.TimeOfDay;
            // The creator is taken from the "UserId" claim; if the claim is absent, FindFirst
            // returns null and .Value throws.
            customer.CreatedBy = Convert.ToInt32(User.FindFirst("UserId").Value);
            // A random GUID string fills the password so the record is stored with one; a chosen
            // password is set later through ResetPassword.
            customer.CustomerPassword = Guid.NewGuid().ToString();
            CustomerManagerDAL dal = new CustomerManagerDAL(_dbContext);
            // The duplicate check uses the email only, unlike the admin add, which also checks the
            // name.
            var existing = await dal.ExistingCheckForAdd(customer.CustomerEmail);
            if (existing != null)
            {
                return new JsonResult("Already Exists!");
            }
            string contentRootPath = _webHostEnvironment.ContentRootPath;
            string folderPath = Path.Combine(contentRootPath, "wwwroot", "uploads/profile/");
            if (Request.Form.Files.Count > 0)
            {
                var file = Request.Form.Files[0];
                // The extension is the last dot-separated part, compared in lower case.
                // "avatar.WebP" passes as "webp", and a name without a dot is tested whole.
                var realFileName = file.FileName.Split('.');
                if (!AdminManagerController.PictureExtensions.Contains(realFileName.Last().ToLowerInvariant()))
                {
                    return new JsonResult("Not a picture");
                }
                Guid fileName = Guid.NewGuid();
                FileStream fileStream;
                // Get File Path with Folder
                string path = Path.Combine(Directory.GetCurrentDirectory(), folderPath, fileName + "." + realFileName.Last());
                // An existing file of the same name is overwritten. A missing upload folder makes
                // the constructor throw.
                using (fileStream = new FileStream(path, FileMode.Create))
                {
                    await file.CopyToAsync(fileStream);
                }
                // Only the GUID file name with its extension is kept on the customer, not the
                // folder path.
                customer.CustomerProfileImage = fileName + "." + realFileName.Last();
            }
            await dal.Add(customer);
            return new JsonResult("OK");
        }

        [HttpPost]
        public async Task<JsonResult> GetById(int customerId)
        {
            CustomerManagerDAL dal = new CustomerManagerDAL(_dbContext);
            var result = await dal.GetById(customerId);
            return new JsonResult(result);
        }

        [HttpPost]
        public async Task<JsonResult> Edit()
        {
            Customers customer = new Customers()
            {
                CustomerId = Convert.ToInt32(Request.Form["CustomerId"].ToString()),
                CustomerName = Request.Form["CustomerName"].ToString(),
                CustomerEmail = Request.Form["CustomerEmail"].ToString(),
                CustomerPhoneNumber = Request.Form["CustomerPhoneNumber"].ToString(),
                CustomerAddress = Request.Form["CustomerAddress"].ToString(),
                IsActive = Convert.ToBoolean(Request.Form["IsActive"])
            };
            CustomerManagerDAL dal = new CustomerManagerDAL(_dbContext);
            // The customer's own id is passed with the email, unlike the add check, which takes
            // the email alone.
            var existing = await dal.ExistingCheckForEdit(customer.CustomerEmail, customer.CustomerId);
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
                if (!AdminManagerController.PictureExtensions.Contains(realFileName.Last().ToLowerInvariant()))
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
                customer.CustomerProfileImage = fileName + "." + realFileName.Last();
            }
            else
            {
                // Without an upload, the image is sent to dal.Edit as an empty string; how that
                // affects a stored picture is decided in the data layer.
                customer.CustomerProfileImage = "";
            }
            await dal.Edit(customer);
            return new JsonResult("OK");
        }

        [HttpPost]
        public async Task<JsonResult> Delete(int customerId)
        {
            CustomerManagerDAL dal = new CustomerManagerDAL(_dbContext);
            await dal.Delete(customerId);
            return new JsonResult("OK");
        }

        [HttpPost]
        public async Task<JsonResult> Reset2fa(int customerId)
        {
            CustomerManagerDAL dal = new CustomerManagerDAL(_dbContext);
            await dal.Reset2fa(customerId);
            return new JsonResult("OK");
        }

        [HttpPost]
        public async Task<JsonResult> EnableDisable2fa(int customerId)
        {
            CustomerManagerDAL dal = new CustomerManagerDAL(_dbContext);
            // Only the id is sent and no target state, so the resulting 2FA setting is chosen
            // inside the data layer.
            await dal.EnableDisable2fa(customerId );
            return new JsonResult("OK");
        }

        [HttpPost]
        public async Task<JsonResult> ResetPassword(int customerId, string password)
        {
            CustomerManagerDAL dal = new CustomerManagerDAL(_dbContext);
            await dal.ResetPassword(customerId, password);
            return new JsonResult("OK");
        }

        [HttpPost]
        public async Task<JsonResult> AssignMembership(int customerId, int membershipId)
        {
            CustomerManagerDAL dal = new CustomerManagerDAL(_dbContext);
            await dal.AssignMembership(customerId, membershipId);
            return new JsonResult("OK");
        }
    }

}
