/*
 * Lists customer log rows newest first with each customer's name, and clears them all with one
 * DELETE. The context comes in with each call.
 */
using Data_Access.DB_Context;
using Microsoft.EntityFrameworkCore;

namespace Data_Access.Customer
{
    public static class LogManagerDAL
    {
        /// <summary>
        /// The name comes from a correlated subquery and is null when no customer row matches.
        /// Deleted customers still give their name.
        /// </summary>
        public static async Task<IEnumerable<object>> GetLogList(AppDbContext dbContext) =>
            await dbContext.CustomerLogs
                .OrderByDescending(l => l.CreatedDate)
                .Select(l => new
                {
                    l.CustomerLogId,
                    l.CustomerId,
                    CustomerName = dbContext.Customers.Where(c => c.CustomerId == l.CustomerId).Select(c => c.CustomerName).FirstOrDefault(),
                    l.LogText,
                    l.CreatedDate,
                })
                .ToListAsync();

        public static Task DeleteAll(AppDbContext dbContext) => dbContext.CustomerLogs.ExecuteDeleteAsync();
    }
}
