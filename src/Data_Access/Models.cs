/*
 * Entity classes for the panel's tables, mapped by EF Core convention. Rows refer to each other
 * only through plain int ids with no navigation properties, so no relationships or foreign-key
 * constraints are set up. Checks such as whether a category is used by media are therefore done by
 * query. Most rows record creation as a date, a separate time of day and a creator id, plus soft
 * deletion through IsDeleted.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Data_Access.Models.Admin
{
    public class AdminUser
    {
        /// <summary>
        /// Convention takes AdminUserId as the key, being the class name plus Id, and generates int
        /// keys on insert.
        /// </summary>
        public int AdminUserId { get; set; }
        public string? AdminUserName { get; set; }
        public string? AdminUserEmail { get; set; }
        public string? AdminUserPassword { get; set; }
        public string? AdminProfileImage { get; set; }
        /// <summary>
        /// Null means no authenticator key yet; Reset2fa sets it back to null.
        /// </summary>
        public string? GoogleAuthKey { get; set; }
        public bool IsActive { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreatedDate { get; set; }
        public TimeSpan CreatedTime { get; set; }
        public int CreatedBy { get; set; }
    }

    public class Customers
    {
        /// <summary>
        /// [Key] is needed because convention would look for CustomersId.
        /// </summary>
        [Key]
        public int CustomerId { get; set; }
        public string? CustomerName { get; set; }
        public string? CustomerEmail { get; set; }
        public string? CustomerPhoneNumber { get; set; }
        public string? CustomerAddress { get; set; }
        public string? CustomerPassword { get; set; }
        public string? CustomerProfileImage { get; set; }
        /// <summary>
        /// Null when no membership is assigned, as UnAssignedMembership leaves it.
        /// </summary>
        public int? MembershipId { get; set; }
        public bool Enable2Fa { get; set; }
        public string? GoogleAuthKey { get; set; }
        public bool IsActive { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreatedDate { get; set; }
        public TimeSpan CreatedTime { get; set; }
        public int CreatedBy { get; set; }
    }

    public class Category
    {
        public int CategoryId { get; set; }
        public string? CategoryName { get; set; }
        public bool IsActive { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreatedDate { get; set; }
        public TimeSpan CreatedTime { get; set; }
        public int CreatedBy { get; set; }
    }

    public class Memberships
    {
        /// <summary>
        /// [Key] is needed because convention would look for MembershipsId.
        /// </summary>
        [Key]
        public int MembershipId { get; set; }
        public string? MembershipName { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreatedDate { get; set; }
        public TimeSpan CreatedTime { get; set; }
        public int CreatedBy { get; set; }
    }

    public class MediaManager
    {
        /// <summary>
        /// [Key] is needed because convention would look for MediaManagerId.
        /// </summary>
        [Key]
        public int MediaId { get; set; }
        public string? MediaName { get; set; }
        public string? MediaDescription { get; set; }
        public int CategoryId { get; set; }
        public string? MediaFileName { get; set; }
        public string? mediafileThumbnail { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreatedDate { get; set; }
        public TimeSpan CreatedTime { get; set; }
        public int CreatedBy { get; set; }
        /// <summary>
        /// These three are not stored with the media. They carry link data into MediaManagerDAL's
        /// AssignMembership and UpdateMediaMembership.
        /// </summary>
        [NotMapped]
        public int MembershipId { get; set; }
        [NotMapped]
        public int MediaMembershipId { get; set; }
        [NotMapped]
        public bool AllowMediaView { get; set; }
    }

    /// <summary>
    /// Each row links one media to one membership. Nothing in the model stops a pair from
    /// repeating; MediaManagerDAL checks for that.
    /// </summary>
    public class MediaMembership
    {
        public int MediaMembershipId { get; set; }
        public int MediaId { get; set; }
        public int MembershipId { get; set; }
        public bool AllowMediaView { get; set; }
        public DateTime CreatedDate { get; set; }
        public TimeSpan CreatedTime { get; set; }
        public int CreatedBy { get; set; }
    }

    // Written by the clients' own app; this panel only reads and clears it.
    public class CustomerLog
    {
        public int CustomerLogId { get; set; }
        public int CustomerId { get; set; }
        public string? LogText { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
