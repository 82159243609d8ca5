/*
 * The EF Core context for the panel's seven tables, each exposed through Set<T>(). OnModelCreating
 * seeds one admin with id 1, written when the database is created. The tests sign in with that
 * seeded email and password and build reset keys for id 1.
 */
using Data_Access.Models.Admin;
using Microsoft.EntityFrameworkCore;

namespace Data_Access.DB_Context
{
    public class AppDbContext : DbContext
    {
        public AppDbContext(DbContextOptions<AppDbContext> options) : base(options)
        {
        }

        public DbSet<AdminUser> AdminUsers => Set<AdminUser>();
        public DbSet<Customers> Customers => Set<Customers>();
        public DbSet<Category> Categories => Set<Category>();
        public DbSet<Memberships> Memberships => Set<Memberships>();
        public DbSet<MediaManager> Media => Set<MediaManager>();
        public DbSet<MediaMembership> MediaMemberships => Set<MediaMembership>();
        public DbSet<CustomerLog> CustomerLogs => Set<CustomerLog>();

        /// <summary>
        /// HasData needs the key given explicitly, so the seed fixes AdminUserId at 1.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The first admin, so that a new install can log in.
            modelBuilder.Entity<AdminUser>().HasData(new AdminUser
            {
                AdminUserId = 1,
                AdminUserName = "admin",
                AdminUserEmail = "admin@example.com",
                AdminUserPassword = "admin",
                IsActive = true,
                CreatedDate = new DateTime(2026, 1, 1),
            });
        }
    }
}
