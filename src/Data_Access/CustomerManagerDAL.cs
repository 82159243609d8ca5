/*
 * Customer rows through one AppDbContext, soft-deleted through IsDeleted. Add and Edit use tracked
 * entities and SaveChangesAsync. The other writes each send one UPDATE by id that touches no
 * tracked entity and changes nothing when the id is unknown.
 */
using Data_Access.DB_Context;
using Data_Access.Models.Admin;
using Microsoft.EntityFrameworkCore;

namespace Data_Access.Admin
{
    public class CustomerManagerDAL
    {
        private readonly AppDbContext _dbContext;

        public CustomerManagerDAL(AppDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        private IQueryable<Customers> Live => _dbContext.Customers.Where(c => !c.IsDeleted);

        private IQueryable<Customers> ById(int id) => _dbContext.Customers.Where(c => c.CustomerId == id);

        public Task<List<Customers>> GetCustomerList() => Live.ToListAsync();

        public async Task<Customers?> GetById(int id) => await _dbContext.Customers.FindAsync(id);

        public async Task Add(Customers customer)
        {
            _dbContext.Customers.Add(customer);
            await _dbContext.SaveChangesAsync();
        }

        public async Task Edit(Customers customer)
        {
            // The password, 2FA fields and membership are not copied, and an empty image keeps the
            // stored one.
            var stored = await _dbContext.Customers.FindAsync(customer.CustomerId) ?? throw new KeyNotFoundException("Customer not found");
            stored.CustomerName = customer.CustomerName;
            stored.CustomerEmail = customer.CustomerEmail;
            stored.CustomerPhoneNumber = customer.CustomerPhoneNumber;
            stored.CustomerAddress = customer.CustomerAddress;
            stored.IsActive = customer.IsActive;
            if (!string.IsNullOrEmpty(customer.CustomerProfileImage))
            {
                stored.CustomerProfileImage = customer.CustomerProfileImage;
            }
            await _dbContext.SaveChangesAsync();
        }

        public Task Delete(int id) => ById(id).ExecuteUpdateAsync(s => s.SetProperty(c => c.IsDeleted, true));

        /// <summary>
        /// Only the email must be unique among live customers; names may repeat.
        /// </summary>
        public Task<Customers?> ExistingCheckForAdd(string? email) => Live.FirstOrDefaultAsync(c => c.CustomerEmail == email);

        public Task<Customers?> ExistingCheckForEdit(string? email, int id) =>
            Live.FirstOrDefaultAsync(c => c.CustomerEmail == email && c.CustomerId != id);

        /// <summary>
        /// The cast picks the SetProperty overload that takes a value, since a bare null would fit
        /// the expression overload as well.
        /// </summary>
        public Task Reset2fa(int id) => ById(id).ExecuteUpdateAsync(s => s.SetProperty(c => c.GoogleAuthKey, (string?)null));

        /// <summary>
        /// Negates the stored value inside the UPDATE, so two calls restore it and no read is
        /// needed.
        /// </summary>
        public Task EnableDisable2fa(int id) => ById(id).ExecuteUpdateAsync(s => s.SetProperty(c => c.Enable2Fa, c => !c.Enable2Fa));

        public Task ResetPassword(int id, string password) => ById(id).ExecuteUpdateAsync(s => s.SetProperty(c => c.CustomerPassword, password));

        /// <summary>
        /// A customer holds one membership at a time; this overwrites the previous one.
        /// </summary>
        public Task AssignMembership(int customerId, int membershipId) =>
            ById(customerId).ExecuteUpdateAsync(s => s.SetProperty(c => c.MembershipId, membershipId));
    }
}
