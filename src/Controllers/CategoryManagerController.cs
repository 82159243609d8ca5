/*
 * Serves the category page and its JSON endpoints behind cookie authentication, with each action
 * creating a CategoryManagerDAL over the injected context. Unlike the user controllers, Add and
 * Edit take a model-bound Category and handle no files. Delete first asks for the media assigned
 * to the category, using the same lookup that GetAssignedMediaList exposes, and refuses while any
 * exist. Name clashes come back as "Already Exists!", and success comes back as "OK".
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Data_Access.Admin;
using Data_Access.DB_Context;
using Data_Access.Models.Admin;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;

namespace Admin.Controllers
{
    [Authorize(AuthenticationSchemes = "Cookies")]
    public class CategoryManagerController : Controller
    {
        private AppDbContext _dbContext;

        public CategoryManagerController(AppDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public IActionResult Index()
        {
            return View();
        }

        [HttpPost]
        public async Task<JsonResult> Add(Category category)
        {
            // Whatever the client posted, a new category is forced active and not deleted. It is
            // then stamped with the current date, the time of day and the creator's "UserId"
            // claim, which throws if that claim is absent.
            category.IsActive = true;
            category.IsDeleted = false;
            category.CreatedDate = DateTime.Now;
            category.CreatedTime = DateTime.Now.TimeOfDay;
            category.CreatedBy = Convert.ToInt32(User.FindFirst("UserId").Value);
            CategoryManagerDAL dal = new CategoryManagerDAL(_dbContext);
            // The duplicate check uses the name only, and it runs after the stamping but before
            // anything is written.
            var existing = await dal.ExistingCheckForAdd(category.CategoryName);
            if (existing != null) {
                return new JsonResult("Already Exists!");
            }
            await dal.Add(category);
            return new JsonResult("OK");
        }

        [HttpPost]
        public async Task<JsonResult> GetById(int categoryId)
        {
            CategoryManagerDAL dal = new CategoryManagerDAL(_dbContext);
            var result = await dal.GetById(categoryId);
            return new JsonResult(result);
        }

        [HttpPost]
        public async Task<JsonResult> BindList()
        {
            CategoryManagerDAL dal = new CategoryManagerDAL(_dbContext);
            var result = await dal.BindList();
            return new JsonResult(result);
        }

        [HttpPost]
        public async Task<JsonResult> Edit(Category category)
        {
            CategoryManagerDAL dal = new CategoryManagerDAL(_dbContext);
            // Edit always forces IsActive to true; the other audit fields arrive as bound from the
            // post.
            category.IsActive = true;
            // The category's own id is passed so that editing a category without renaming it is
            // judged by the data layer and not treated here as a clash.
            var existing = await dal.ExistingCheckForEdit(category.CategoryName, category.CategoryId);
            if (existing != null)
            {
                return new JsonResult("Already Exists!");
            }
            await dal.Edit(category);
            return new JsonResult("OK");
        }

        [HttpPost]
        public async Task<JsonResult> GetList()
        {
            CategoryManagerDAL dal = new CategoryManagerDAL(_dbContext);
            var result = await dal.GetList();
            return new JsonResult(result);
        }

        [HttpPost]
        public async Task<JsonResult> Delete(int categoryId)
        {
            CategoryManagerDAL dal = new CategoryManagerDAL(_dbContext);
            var existing = await dal.GetAssignedMediaList(categoryId);
            // One assigned media row is enough to block deletion; the client gets the text message
            // instead of "OK".
            if (existing.Any())
            {
                return new JsonResult("Category associated with media");
            }
            await dal.Delete(categoryId);
            return new JsonResult("OK");
        }

        [HttpPost]
        public async Task<JsonResult> GetAssignedMediaList(int categoryId)
        {
            CategoryManagerDAL dal = new CategoryManagerDAL(_dbContext);
            var result = await dal.GetAssignedMediaList(categoryId);
            return new JsonResult(result);
        }

    }

}
