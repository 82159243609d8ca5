/*
 * Serves the admin membership actions, each creating a MembershipManagerDAL over the injected
 * context and returning its result or a status string. Add and Edit run the DAL's name check first
 * and answer "Already Exists!" instead of writing when it returns a row. Delete runs two
 * dependency lookups before removing anything, and the same lookups are also offered as separate
 * actions.
 */
using Data_Access.Admin;
using Data_Access.DB_Context;
using Data_Access.Models.Admin;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Admin.Controllers
{
    [Authorize(AuthenticationSchemes = "Cookies")]
    public class MembershipManagerController : Controller
    {
        AppDbContext _dbContext;
        public MembershipManagerController(AppDbContext dbContext)
        {
            _dbContext = dbContext;
        }
        public IActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Add sets IsDeleted and the audit fields over whatever was bound before checking the
        /// name. CreatedBy needs an integer UserId claim on the signed-in user.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> Add(Memberships member)
        {
            member.IsDeleted = false;
            member.CreatedDate = DateTime.Now;
            member.CreatedTime = DateTime.Now.TimeOfDay;
            member.CreatedBy = Convert.ToInt32(User.FindFirst("UserId").Value);
            MembershipManagerDAL dal = new MembershipManagerDAL(_dbContext);
            var existing = await dal.ExistingCheckForAdd(member.MembershipName);
            if (existing != null)
            {
                return new JsonResult("Already Exists!");
            }
            await dal.Add(member);
            return new JsonResult("OK");
        }

        [HttpPost]
        public async Task<JsonResult> GetById(int membershipId)
        {
            MembershipManagerDAL dal = new MembershipManagerDAL(_dbContext);
            return new JsonResult(await dal.GetById(membershipId));
        }

        [HttpPost]
        public async Task<JsonResult> BindList()
        {
            MembershipManagerDAL dal = new MembershipManagerDAL(_dbContext);
            return new JsonResult(await dal.BindList());
        }

        /// <summary>
        /// Edit's check receives the MembershipId as well as the name. Unlike Add, it sets no
        /// IsDeleted or audit fields before dal.Edit.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> Edit(Memberships member)
        {
            MembershipManagerDAL dal = new MembershipManagerDAL(_dbContext);
            var existing = await dal.ExistingCheckForEdit(member.MembershipName, member.MembershipId);
            if (existing != null)
            {
                return new JsonResult("Already Exists!");
            }
            await dal.Edit(member);
            return new JsonResult("OK");
        }

        [HttpPost]
        public async Task<JsonResult> GetList()
        {
            MembershipManagerDAL dal = new MembershipManagerDAL(_dbContext);
            return new JsonResult(await dal.GetList());
        }

        [HttpPost]
        public async Task<JsonResult> Delete(int membershipId)
        {
            MembershipManagerDAL dal = new MembershipManagerDAL(_dbContext);
            // Customers are checked before media, so a membership linked to both reports only
            // "Membership associated with customers". dal.Delete runs only when both lists are
            // empty.
            var customerList = await dal.GetAssignedCustomerList(membershipId);
            if (customerList.Any())
            {
                return new JsonResult("Membership associated with customers");
            }
            var mediaList = await dal.GetAssignedMediaList(membershipId);
            if (mediaList.Any())
            {
                return new JsonResult("Membership associated with media");
            }
            await dal.Delete(membershipId);
            return new JsonResult("OK");
        }

        [HttpPost]
        public async Task<JsonResult> GetAssignedMediaList(int membershipId)
        {
            MembershipManagerDAL dal = new MembershipManagerDAL(_dbContext);
            return new JsonResult(await dal.GetAssignedMediaList(membershipId));
        }

        [HttpPost]
        public async Task<JsonResult> GetAssignedCustomerList(int membershipId)
        {
            MembershipManagerDAL dal = new MembershipManagerDAL(_dbContext);
            return new JsonResult(await dal.GetAssignedCustomerList(membershipId));
        }

        /// <summary>
        /// The membership id goes straight to the DAL, and "OK" is returned once that call
        /// completes.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> UnAssignedMembership(int membershipId)
        {
            MembershipManagerDAL dal = new MembershipManagerDAL(_dbContext);
            await dal.UnAssignedMembership(membershipId);
            return new JsonResult("OK");
        }
    }
}
