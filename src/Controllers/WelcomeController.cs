/*
 * Returns item counts for four admin areas. GetStats loads the customer, media, membership and
 * category lists through their DALs, awaiting each in turn on the one shared context, and returns
 * just the count of each as a JSON object.
 */
using Data_Access.Admin;
using Data_Access.DB_Context;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Admin.Controllers
{
    [Authorize(AuthenticationSchemes = "Cookies")]
    public class WelcomeController : Controller
    {
        AppDbContext _dbContext;
        public WelcomeController(AppDbContext dbContext)
        {
            _dbContext = dbContext;
        }
        public IActionResult Index()
        {
            return View();
        }

        [HttpPost]
        public async Task<JsonResult> GetStats()
        {
            CustomerManagerDAL customerdal = new CustomerManagerDAL(_dbContext);
            var customers = await customerdal.GetCustomerList();
            MediaManagerDAL mediadal = new MediaManagerDAL(_dbContext);
            var media = await mediadal.GetMediaList();
            MembershipManagerDAL membershipdal = new MembershipManagerDAL(_dbContext);
            var membership = await membershipdal.GetList();
            CategoryManagerDAL categorydal = new CategoryManagerDAL(_dbContext);
            var category = await categorydal.GetList();
            // Each total is the number of items the matching list method returned, counted here
            // with LINQ Count().
            return new JsonResult(new
            {
                customers = customers.Count(),
                media = media.Count(),
                membership = membership.Count(),
                category = category.Count()
            });
        }
    }
}
