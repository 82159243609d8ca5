/*
 * Category rows through one AppDbContext, soft-deleted through IsDeleted and filtered by Live for
 * lists and name checks. Edit and Delete each send a single UPDATE without loading the row.
 */
using Data_Access.DB_Context;
using Data_Access.Models.Admin;
using Microsoft.EntityFrameworkCore;

namespace Data_Access.Admin
{
    public class CategoryManagerDAL
    {
        private readonly AppDbContext _dbContext;

        public CategoryManagerDAL(AppDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        private IQueryable<Category> Live => _dbContext.Categories.Where(c => !c.IsDeleted);

        public async Task Add(Category category)
        {
            _dbContext.Categories.Add(category);
            await _dbContext.SaveChangesAsync();
        }

        public async Task<Category?> GetById(int id) => await _dbContext.Categories.FindAsync(id);

        /// <summary>
        /// Only active, undeleted categories, sorted by name; GetList also shows inactive ones.
        /// </summary>
        public Task<List<Category>> BindList() => Live.Where(c => c.IsActive).OrderBy(c => c.CategoryName).ToListAsync();

        /// <summary>
        /// Only the name changes; IsActive stays as stored.
        /// </summary>
        public Task Edit(Category category) =>
            _dbContext.Categories.Where(c => c.CategoryId == category.CategoryId)
                .ExecuteUpdateAsync(s => s.SetProperty(c => c.CategoryName, category.CategoryName));

        public Task<List<Category>> GetList() => Live.ToListAsync();

        public Task Delete(int id) =>
            _dbContext.Categories.Where(c => c.CategoryId == id).ExecuteUpdateAsync(s => s.SetProperty(c => c.IsDeleted, true));

        public Task<Category?> ExistingCheckForAdd(string? name) => Live.FirstOrDefaultAsync(c => c.CategoryName == name);

        /// <summary>
        /// Leaving out the row's own id lets an unchanged name pass.
        /// </summary>
        public Task<Category?> ExistingCheckForEdit(string? name, int id) =>
            Live.FirstOrDefaultAsync(c => c.CategoryName == name && c.CategoryId != id);

        /// <summary>
        /// Deleted media are not counted, so a category can be deleted once its media are, as the
        /// Categories test shows.
        /// </summary>
        public Task<List<MediaManager>> GetAssignedMediaList(int categoryId) =>
            _dbContext.Media.Where(m => !m.IsDeleted && m.CategoryId == categoryId).ToListAsync();
    }
}
