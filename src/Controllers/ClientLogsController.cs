/*
 * Shows the client log page and offers two JSON actions that call static LogManagerDAL methods
 * with the request's context. One returns the log list. The other deletes every entry with no
 * filter and no server-side confirmation, then answers "OK".
 */
using System;
using System.Threading.Tasks;
using Data_Access.Admin;
using Data_Access.Customer;
using Data_Access.DB_Context;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;

namespace Admin.Controllers
{
    [Authorize(AuthenticationSchemes = "Cookies")]
    public class ClientLogsController : Controller
    {
        private AppDbContext _dbContext;

        public ClientLogsController(AppDbContext dbContext)
        {
            _dbContext = dbContext;
        }
        public IActionResult Index()
        {
            return View();
        }

        [HttpPost]
        public async Task<JsonResult> GetList()
        {
            var result = await LogManagerDAL.GetLogList(_dbContext);
            return new JsonResult(result);
        }

        [HttpPost]
        public async Task<JsonResult> Delete()
        {
            await LogManagerDAL.DeleteAll(_dbContext);
            return new JsonResult("OK");
        }

    }
}
