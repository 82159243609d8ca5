/*
 * Handles media rows and the MediaMembership rows that link media to memberships. MediaManager's
 * NotMapped MembershipId, MediaMembershipId and AllowMediaView carry the link data into
 * AssignMembership and UpdateMediaMembership. The CheckExisting methods are the duplicate test for
 * those writes. Media are soft-deleted, while links are deleted outright.
 */
using Data_Access.DB_Context;
using Data_Access.Models.Admin;
using Microsoft.EntityFrameworkCore;

namespace Data_Access.Admin
{
    public class MediaManagerDAL
    {
        private readonly AppDbContext _dbContext;

        public MediaManagerDAL(AppDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// This is an inner join: media whose CategoryId matches no category row are left out,
        /// while deleted categories still join. Property names come out camel-cased in JSON, so
        /// mediafileThumbnail keeps its lower-case m.
        /// </summary>
        public async Task<IEnumerable<object>> GetMediaList() =>
            await (from m in _dbContext.Media
                   where !m.IsDeleted
                   join c in _dbContext.Categories on m.CategoryId equals c.CategoryId
                   select new { m.MediaId, m.MediaName, m.MediaDescription, m.CategoryId, c.CategoryName, m.MediaFileName, m.mediafileThumbnail })
                  .ToListAsync();

        public async Task<MediaManager?> GetById(int id) => await _dbContext.Media.FindAsync(id);

        public async Task Add(MediaManager media)
        {
            _dbContext.Media.Add(media);
            await _dbContext.SaveChangesAsync();
        }

        public async Task Edit(MediaManager media)
        {
            // The file name and thumbnail are replaced together, and only when a new file name
            // comes in. An edit without a file keeps both.
            var stored = await _dbContext.Media.FindAsync(media.MediaId) ?? throw new KeyNotFoundException("Media not found");
            stored.MediaName = media.MediaName;
            stored.MediaDescription = media.MediaDescription;
            stored.CategoryId = media.CategoryId;
            if (!string.IsNullOrEmpty(media.MediaFileName))
            {
                stored.MediaFileName = media.MediaFileName;
                stored.mediafileThumbnail = media.mediafileThumbnail;
            }
            await _dbContext.SaveChangesAsync();
        }

        public Task Delete(int id) =>
            _dbContext.Media.Where(m => m.MediaId == id).ExecuteUpdateAsync(s => s.SetProperty(m => m.IsDeleted, true));

        public async Task AssignMembership(MediaManager media)
        {
            // Adds a row whatever already exists; the pair check is
            // CheckExistingAddMediaMembershipById.
            _dbContext.MediaMemberships.Add(new MediaMembership
            {
                MediaId = media.MediaId,
                MembershipId = media.MembershipId,
                AllowMediaView = media.AllowMediaView,
                CreatedDate = media.CreatedDate,
                CreatedTime = media.CreatedTime,
                CreatedBy = media.CreatedBy,
            });
            await _dbContext.SaveChangesAsync();
        }

        public Task<MediaMembership?> CheckExistingAddMediaMembershipById(int membershipId, int mediaId) =>
            CheckExistingUpdateMediaMembershipById(membershipId, mediaId, 0);

        /// <summary>
        /// Finds another row with the same media and membership. Example: row 4 links media 2 to
        /// membership 3. Editing row 4 to membership 3 again finds nothing, but a row 5 with the
        /// same pair is returned.
        /// </summary>
        public Task<MediaMembership?> CheckExistingUpdateMediaMembershipById(int membershipId, int mediaId, int mediaMembershipId) =>
            _dbContext.MediaMemberships.FirstOrDefaultAsync(mm =>
                mm.MembershipId == membershipId && mm.MediaId == mediaId && mm.MediaMembershipId != mediaMembershipId);

        public async Task<MediaMembership?> GetMediaMembershipById(int mediaMembershipId) =>
            await _dbContext.MediaMemberships.FindAsync(mediaMembershipId);

        /// <summary>
        /// Only MembershipId changes; MediaId and AllowMediaView on the passed object are ignored.
        /// </summary>
        public Task UpdateMediaMembership(MediaManager media) =>
            _dbContext.MediaMemberships.Where(mm => mm.MediaMembershipId == media.MediaMembershipId)
                .ExecuteUpdateAsync(s => s.SetProperty(mm => mm.MembershipId, media.MembershipId));

        /// <summary>
        /// An inner join on Memberships adds the membership name to each link row.
        /// </summary>
        public async Task<IEnumerable<object>> GetMediaMembershipList(int mediaId) =>
            await (from mm in _dbContext.MediaMemberships
                   where mm.MediaId == mediaId
                   join m in _dbContext.Memberships on mm.MembershipId equals m.MembershipId
                   select new { mm.MediaMembershipId, mm.MediaId, mm.MembershipId, m.MembershipName, mm.AllowMediaView })
                  .ToListAsync();

        /// <summary>
        /// A hard delete, unlike the soft delete of media.
        /// </summary>
        public Task DeleteMembership(int mediaMembershipId) =>
            _dbContext.MediaMemberships.Where(mm => mm.MediaMembershipId == mediaMembershipId).ExecuteDeleteAsync();
    }
}
