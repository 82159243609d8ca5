/*
 * Membership rows, soft-deleted through IsDeleted, and the lookups that tie them to media and
 * customers. GetAssignedMediaList and GetAssignedCustomerList report what still uses a membership,
 * and UnAssignedMembership removes those uses.
 */
using Data_Access.DB_Context;
using Data_Access.Models.Admin;
using Microsoft.EntityFrameworkCore;

namespace Data_Access.Admin
{
    public class MembershipManagerDAL
    {
        private readonly AppDbContext _dbContext;

        public MembershipManagerDAL(AppDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        private IQueryable<Memberships> Live => _dbContext.Memberships.Where(m => !m.IsDeleted);

        public async Task Add(Memberships membership)
        {
            _dbContext.Memberships.Add(membership);
            await _dbContext.SaveChangesAsync();
        }

        public async Task<Memberships?> GetById(int id) => await _dbContext.Memberships.FindAsync(id);

        /// <summary>
        /// Memberships have no IsActive flag, so this only hides deleted rows and sorts by name.
        /// </summary>
        public Task<List<Memberships>> BindList() => Live.OrderBy(m => m.MembershipName).ToListAsync();

        public Task Edit(Memberships membership) =>
            _dbContext.Memberships.Where(m => m.MembershipId == membership.MembershipId)
                .ExecuteUpdateAsync(s => s.SetProperty(m => m.MembershipName, membership.MembershipName));

        public Task<List<Memberships>> GetList() => Live.ToListAsync();

        public Task Delete(int id) =>
            _dbContext.Memberships.Where(m => m.MembershipId == id).ExecuteUpdateAsync(s => s.SetProperty(m => m.IsDeleted, true));

        public Task<Memberships?> ExistingCheckForAdd(string? name) => Live.FirstOrDefaultAsync(m => m.MembershipName == name);

        public Task<Memberships?> ExistingCheckForEdit(string? name, int id) =>
            Live.FirstOrDefaultAsync(m => m.MembershipName == name && m.MembershipId != id);

        /// <summary>
        /// Uses an EXISTS subquery, so a media linked more than once to the same membership appears
        /// once. Deleted media are left out.
        /// </summary>
        public Task<List<MediaManager>> GetAssignedMediaList(int membershipId) =>
            _dbContext.Media.Where(m => !m.IsDeleted
                && _dbContext.MediaMemberships.Any(mm => mm.MediaId == m.MediaId && mm.MembershipId == membershipId)).ToListAsync();

        /// <summary>
        /// Deleted customers are left out here, though UnAssignedMembership clears them too.
        /// </summary>
        public Task<List<Customers>> GetAssignedCustomerList(int membershipId) =>
            _dbContext.Customers.Where(c => !c.IsDeleted && c.MembershipId == membershipId).ToListAsync();

        // Takes the membership off every customer and every media, so that it can be deleted.
        public async Task UnAssignedMembership(int membershipId)
        {
            // The cast picks the value overload of SetProperty for null. Customers in every state
            // lose the membership, deleted ones included.
            await _dbContext.Customers.Where(c => c.MembershipId == membershipId)
                .ExecuteUpdateAsync(s => s.SetProperty(c => c.MembershipId, (int?)null));
            // The links are deleted, not flagged. The two statements take effect one after the
            // other.
            await _dbContext.MediaMemberships.Where(mm => mm.MembershipId == membershipId).ExecuteDeleteAsync();
        }
    }
}
