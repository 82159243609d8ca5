/*
 * Serves the admin media actions. Add and Edit read multipart form fields by hand, store the
 * uploaded file (and, for a video, a client-sent thumbnail) under generated GUID names in
 * wwwroot/uploads/media, and only then call MediaManagerDAL. Delete reads the stored record first,
 * removes its files and then the row. Each JSON action builds a fresh DAL over the injected
 * context, so nothing is kept between calls. The membership actions link media to memberships and
 * refuse a write when the DAL's existence check returns a row.
 */
using Data_Access.Admin;
using Data_Access.DB_Context;
using Data_Access.Helper;
using Data_Access.Models.Admin;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Admin.Controllers
{
    /// <summary>
    /// Every action, including the view, requires a sign-in through the cookie scheme. The actions
    /// that stamp CreatedBy also need that principal to carry a UserId claim with an integer value.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies")]
    public class MediaManagerController : Controller
    {
        private AppDbContext _dbContext;
        private readonly IWebHostEnvironment _webHostEnvironment;
        private readonly HttpClient _httpClient;
        IConfiguration _configuration;
        public MediaManagerController(AppDbContext dbContext, IWebHostEnvironment webHostEnvironment, HttpClient httpClient, IConfiguration configuration)
        {
            _dbContext = dbContext;
            this._webHostEnvironment = webHostEnvironment;
            _httpClient = httpClient;
            _configuration = configuration;
        }
        public IActionResult Index()
        {
            return View();
        }

        [HttpPost]
        public async Task<JsonResult> GetList()
        {
            MediaManagerDAL dal = new MediaManagerDAL(_dbContext);
            return new JsonResult(await dal.GetMediaList());
        }

        /// <summary>
        /// Add needs MediaName, MediaDescription and an integer CategoryId in the form. An empty or
        /// non-numeric CategoryId makes Convert.ToInt32 throw a FormatException before any file is
        /// written.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> Add()
        {
            MediaManager media = new MediaManager
            {
                MediaName = this.Request.Form["MediaName"].ToString(),
                MediaDescription = this.Request.Form["MediaDescription"].ToString(),
                CategoryId = Convert.ToInt32(this.Request.Form["CategoryId"].ToString())
            };
            media.CreatedDate = DateTime.Now;
            media.CreatedTime = DateTime.Now.TimeOfDay;
            media.CreatedBy = Convert.ToInt32(User.FindFirst("UserId").Value);
            media.IsDeleted = false;
            MediaManagerDAL dal = new MediaManagerDAL(_dbContext);

            string contentRootPath = _webHostEnvironment.ContentRootPath;
            // ContentRootPath is absolute, so the later Path.Combine with
            // Directory.GetCurrentDirectory() returns this path unchanged. Files land under the
            // content root's wwwroot/uploads/media whatever the working directory is.
            string filePath = Path.Combine(contentRootPath, "wwwroot", "uploads/media/");

            // Only the first uploaded file is stored. With no file, MediaFileName becomes an empty
            // string and no thumbnail is read.
            if (this.Request.Form.Files.Count > 0)
            {
                IFormFile file = this.Request.Form.Files[0];
                // The kept extension is whatever follows the last dot of the client's file name.
                // "clip.final.mp4" yields "mp4" and a stored name like "<guid>.mp4", while a name
                // with no dot, such as "clip", yields "<guid>.clip".
                String[] realFileName = file.FileName.Split('.');
                Guid fileName = Guid.NewGuid();
                var folderName = Path.Combine(Directory.GetCurrentDirectory(), filePath);
                var fullPath = Path.Combine(folderName, fileName.ToString() + "." + realFileName.Last());
                // The using block closes the file before the DAL call, so the record is saved only
                // after the whole upload is on disk. If copying throws, no record is added.
                using (var stream = new FileStream(fullPath, FileMode.Create))
                {
                    await file.CopyToAsync(stream);
                }
                media.MediaFileName = fileName.ToString() + "." + realFileName.Last();
                // Any content type containing "video", such as "video/mp4", requires a
                // MediaFileThumbnail form field holding base64 data. If that field is missing or
                // malformed, Convert.FromBase64String throws after the video is already on disk.
                if (file.ContentType.Contains("video"))
                {
                    var str = this.Request.Form["MediaFileThumbnail"].ToString();
                    // The payload starts just after the first comma, so for "prefix,payload" only
                    // "payload" is decoded. With no comma, IndexOf gives -1, index becomes 0 and
                    // the whole string is decoded.
                    int index = str.IndexOf(",") + 1;
                    byte[] imageBytes = Convert.FromBase64String(str.Substring(index, str.Length - index));
                    Guid Newfilename = Guid.NewGuid();
                    var Folder = Path.Combine(Directory.GetCurrentDirectory(), filePath);
                    // The thumbnail always gets a .png name with its own GUID, unrelated to the
                    // video's name, so both names must be kept on the record for Delete to find
                    // them.
                    var path = Path.Combine(Folder, Newfilename.ToString() + ".png");
                    System.IO.File.WriteAllBytes(path, imageBytes);
                    media.mediafileThumbnail = Newfilename.ToString() + ".png";
                }
            }
            else
            {
                media.MediaFileName = "";
            }
            await dal.Add(media);
            return new JsonResult("OK");
        }

        [HttpPost]
        public async Task<JsonResult> GetById(int mediaId)
        {
            MediaManagerDAL dal = new MediaManagerDAL(_dbContext);
            return new JsonResult(await dal.GetById(mediaId));
        }

        /// <summary>
        /// Edit repeats Add's form parsing and file handling and also needs an integer MediaId. It
        /// sets no CreatedDate, CreatedTime, CreatedBy or IsDeleted on the object passed to
        /// dal.Edit.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> Edit()
        {
            MediaManager media = new MediaManager
            {
                MediaId = Convert.ToInt32(this.Request.Form["MediaId"].ToString()),
                MediaName = this.Request.Form["MediaName"].ToString(),
                MediaDescription = this.Request.Form["MediaDescription"].ToString(),
                CategoryId = Convert.ToInt32(this.Request.Form["CategoryId"].ToString())
            };
            MediaManagerDAL dal = new MediaManagerDAL(_dbContext);

            string contentRootPath = _webHostEnvironment.ContentRootPath;
            string filePath = Path.Combine(contentRootPath, "wwwroot", "uploads/media/");

            if (this.Request.Form.Files.Count > 0)
            {
                IFormFile file = this.Request.Form.Files[0];
                String[] realFileName = file.FileName.Split('.');
                Guid fileName = Guid.NewGuid();
                var folderName = Path.Combine(Directory.GetCurrentDirectory(), filePath);
                var fullPath = Path.Combine(folderName, fileName.ToString() + "." + realFileName.Last());
                using (var stream = new FileStream(fullPath, FileMode.Create))
                {
                    await file.CopyToAsync(stream);
                }
                media.MediaFileName = fileName.ToString() + "." + realFileName.Last();
                if (file.ContentType.Contains("video"))
                {
                    var str = this.Request.Form["MediaFileThumbnail"].ToString();
                    int index = str.IndexOf(",") + 1;
                    byte[] imageBytes = Convert.FromBase64String(str.Substring(index, str.Length - index));
                    Guid Newfilename = Guid.NewGuid();
                    var Folder = Path.Combine(Directory.GetCurrentDirectory(), filePath);
                    var path = Path.Combine(Folder, Newfilename.ToString() + ".png");
                    System.IO.File.WriteAllBytes(path, imageBytes);
                    media.mediafileThumbnail = Newfilename.ToString() + ".png";
                }
            }
            else
            {
                // With no new upload, MediaFileName goes to dal.Edit as an empty string and
                // mediafileThumbnail is not set.
                media.MediaFileName = "";
            }
            await dal.Edit(media);
            return new JsonResult("OK");
        }

        [HttpPost]
        public async Task<JsonResult> Delete(int mediaId)
        {
            MediaManagerDAL dal = new MediaManagerDAL(_dbContext);
            // The stored file names are known only from the record, so it is loaded first. The
            // files go before the row, and if deleting either file throws, its message is returned
            // as the JSON result and the row stays.
            var media = await dal.GetById(mediaId);
            string contentRootPath = _webHostEnvironment.ContentRootPath;
            string filePath = Path.Combine(contentRootPath, "wwwroot", "uploads/media/");
            var Folder = Path.Combine(Directory.GetCurrentDirectory(), filePath);
            if (!string.IsNullOrEmpty(media.MediaFileName))
            {
                var path = Path.Combine(Folder, media.MediaFileName);
                // A file already gone from disk is skipped without error, so the record can still
                // be deleted.
                if (System.IO.File.Exists(path))
                {
                    try
                    {
                        System.IO.File.Delete(path);
                    }
                    catch (Exception e)
                    {
                        return new JsonResult(e.Message);
                    }
                }
            }
            if (!string.IsNullOrEmpty(media.mediafileThumbnail))
            {
                var path = Path.Combine(Folder, media.mediafileThumbnail);
                if (System.IO.File.Exists(path))
                {
                    try
                    {
                        System.IO.File.Delete(path);
                    }
                    catch (Exception e)
                    {
                        return new JsonResult(e.Message);
                    }
                }
            }
            await dal.Delete(mediaId);
            return new JsonResult("OK");
        }

        [HttpPost]
        public async Task<JsonResult> AssignMembership(MediaManager mediaMembership)
        {
            // AllowMediaView and the audit fields are set here over whatever was bound. The
            // MembershipId and MediaId pair is checked before the insert, and a non-null result
            // returns "Already Exists!" with nothing written.
            mediaMembership.CreatedDate = DateTime.Now;
            mediaMembership.CreatedTime = DateTime.Now.TimeOfDay;
            mediaMembership.CreatedBy = Convert.ToInt32(User.FindFirst("UserId").Value);
            mediaMembership.AllowMediaView = true;
            MediaManagerDAL dal = new MediaManagerDAL(_dbContext);

            var existing = await dal.CheckExistingAddMediaMembershipById(mediaMembership.MembershipId, mediaMembership.MediaId);
            if (existing != null)
            {
                return new JsonResult("Already Exists!");
            }
            await dal.AssignMembership(mediaMembership);
            return new JsonResult("OK");
        }

        [HttpPost]
        public async Task<JsonResult> GetMediaMembershipById(int membershipId)
        {
            MediaManagerDAL dal = new MediaManagerDAL(_dbContext);
            return new JsonResult(await dal.GetMediaMembershipById(membershipId));
        }

        [HttpPost]
        public async Task<JsonResult> EditMediaMembership(MediaManager media)
        {
            MediaManagerDAL dal = new MediaManagerDAL(_dbContext);
            media.AllowMediaView = true;
            // The update check receives the link's own MediaMembershipId along with the pair. A
            // non-null result stops the update with "Already Exists!".
            var existing = await dal.CheckExistingUpdateMediaMembershipById(media.MembershipId, media.MediaId, media.MediaMembershipId);
            if (existing != null)
            {
                return new JsonResult("Already Exists!");
            }
            await dal.UpdateMediaMembership(media);
            return new JsonResult("OK");
        }

        [HttpPost]
        public async Task<JsonResult> GetMediaMembershipList(int mediaId)
        {
            MediaManagerDAL dal = new MediaManagerDAL(_dbContext);
            return new JsonResult(await dal.GetMediaMembershipList(mediaId));
        }

        [HttpPost]
        public async Task<JsonResult> DeleteMediaMembership(int mediaMembershipId)
        {
            MediaManagerDAL dal = new MediaManagerDAL(_dbContext);
            await dal.DeleteMembership(mediaMembershipId);
            return new JsonResult("OK");
        }

        [HttpPost]
        public async Task<JsonResult> GetCategoryList()
        {
            CategoryManagerDAL dal = new CategoryManagerDAL(_dbContext);
            return new JsonResult(await dal.BindList());
        }
    }
}
