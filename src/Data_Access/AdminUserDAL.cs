/*
 * Reads and writes admin rows through one AppDbContext, with soft delete through IsDeleted. Lists
 * and duplicate checks use Live, which hides deleted rows but keeps inactive ones, while GetById
 * does not filter. Add and Edit go through tracked entities and SaveChangesAsync. The
 * ExecuteUpdateAsync methods instead send one UPDATE straight to the database, so entities already
 * tracked keep their old values.
 */
using Data_Access.DB_Context;
using Data_Access.Models.Admin;
using Microsoft.EntityFrameworkCore;

namespace Data_Access.Admin
{
    public class AdminUserDAL
    {
        private readonly AppDbContext _dbContext;

        public AdminUserDAL(AppDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        private IQueryable<AdminUser> Live => _dbContext.AdminUsers.Where(a => !a.IsDeleted);

        private IQueryable<AdminUser> ById(int id) => _dbContext.AdminUsers.Where(a => a.AdminUserId == id);

        public Task<List<AdminUser>> GetAdminList() => Live.ToListAsync();

        public async Task<AdminUser?> GetById(int id) => await _dbContext.AdminUsers.FindAsync(id);

        public async Task Add(AdminUser adminUser)
        {
            _dbContext.AdminUsers.Add(adminUser);
            await _dbContext.SaveChangesAsync();
        }

        public async Task Edit(AdminUser adminUser)
        {
            // Only the name, email and active flag are copied; the password and authenticator key
            // stay as they are. An empty image keeps the stored one.
            var stored = await _dbContext.AdminUsers.FindAsync(adminUser.AdminUserId) ?? throw new KeyNotFoundException("Admin user not found");
            stored.AdminUserName = adminUser.AdminUserName;
            stored.AdminUserEmail = adminUser.AdminUserEmail;
            stored.IsActive = adminUser.IsActive;
            if (!string.IsNullOrEmpty(adminUser.AdminProfileImage))
            {
                stored.AdminProfileImage = adminUser.AdminProfileImage;
            }
            await _dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// An unknown id updates no rows and raises nothing.
        /// </summary>
        public Task Delete(int id) => ById(id).ExecuteUpdateAsync(s => s.SetProperty(a => a.IsDeleted, true));

        public Task<AdminUser?> ExistingCheckForAdd(string? name, string? email) =>
            Live.FirstOrDefaultAsync(a => a.AdminUserName == name || a.AdminUserEmail == email);

        public Task<AdminUser?> ExistingCheckForEdit(string? name, int id, string? email) =>
            Live.FirstOrDefaultAsync(a => a.AdminUserId != id && (a.AdminUserName == name || a.AdminUserEmail == email));

        /// <summary>
        /// With the key null, the next GoogleAuthenticator Index creates a new one.
        /// </summary>
        public Task Reset2fa(int id) => UpdateGoogleAuthKey(id, null);

        public Task UpdateGoogleAuthKey(int id, string? key) => ById(id).ExecuteUpdateAsync(s => s.SetProperty(a => a.GoogleAuthKey, key));

        public Task ResetPassword(int id, string password) => ById(id).ExecuteUpdateAsync(s => s.SetProperty(a => a.AdminUserPassword, password));

        // Deleted and inactive admins are returned too (a live one first): the callers tell them apart.
        public Task<AdminUser?> VerifyAdminUserLogin(AdminUser user) =>
            _dbContext.AdminUsers.OrderBy(a => a.IsDeleted).FirstOrDefaultAsync(a => a.AdminUserEmail == user.AdminUserEmail);
    }
}
