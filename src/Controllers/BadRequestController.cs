/*
 * Renders the bad-request view. It has no Authorize attribute, so unauthenticated users can reach
 * it.
 */
using System;
using Data_Access.DB_Context;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;

namespace Admin.Controllers
{
    public class BadRequestController : Controller
    {
        public IActionResult Index()
        {
            return View();
        }
    }
}
