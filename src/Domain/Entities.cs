/*
 * Declares the sys module's entities: users and roles, menus and permissions, settings,
 * dictionaries, mail accounts and send records, regions, pages, forms, banners, messages, files,
 * currencies, operation logs and domain descriptions. Each class derives from SysAggregateRoot, so
 * each carries a long Id and a creation time. All of them except SysProvince and SysCity also mark
 * IHiloId. Links between entities are plain id fields such as RoleId, ParentId, DictId and FormId,
 * not navigation properties. SysUser is the only class with behaviour: ChangePassword sets a fresh
 * salt before hashing, because the hash reads that salt.
 */
using System.Security.Cryptography;
using System.Text;
using Sysato.Domain;

namespace Sysato.Module.Sys.Domain
{
    public class SysUser : SysAggregateRoot, IHiloId
    {
        public string Name { get; set; }
        /// <summary>
        /// When set through ChangePassword, this holds the 64-character lower-case hex SHA-256
        /// hash, not the password itself.
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// Holds 16 lower-case hex characters, made from the 8 random bytes that ChangePassword
        /// draws.
        /// </summary>
        public string Salt { get; set; }
        public string RealName { get; set; }
        public string NickName { get; set; }
        public string Phone { get; set; }
        public string Avatar { get; set; }
        public int Status { get; set; }
        public string CityId { get; set; }
        /// <summary>
        /// Null means no role, and SysUserAuthQuery then returns no permissions for the user.
        /// </summary>
        public long? RoleId { get; set; }
        public string Remark { get; set; }

        /// <summary>SHA-256 of the user's salt followed by the password, as lower-case hex.</summary>
        public string HashPassword(string password)
        {
            // A null Salt or null password counts as empty in the concatenation. Example: salt
            // "ab12" with password "pw" hashes the UTF-8 bytes of "ab12pw". So a login check
            // hashes the attempt with the stored salt and compares the result with Password.
            return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(Salt + password)));
        }

        /// <summary>Takes a new salt and stores the new password's hash.</summary>
        public void ChangePassword(string password)
        {
            // A fresh salt on every change means the same password gives a different hash each
            // time it is set.
            Salt = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(8));
            // This line must come after the salt line, because HashPassword reads Salt.
            Password = HashPassword(password);
        }
    }

    public class SysRole : SysAggregateRoot, IHiloId
    {
        public string Name { get; set; }
        public string Code { get; set; }
        /// <summary>The role's permissions, comma-separated.</summary>
        public string Permission { get; set; }
        public bool IsEnabled { get; set; }
    }

    public class SysMenu : SysAggregateRoot, IHiloId
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Icon { get; set; }
        public int? SortIndex { get; set; }
        public bool IsFrame { get; set; }
        public string Component { get; set; }
        public string Perms { get; set; }
        public int Status { get; set; }
        public string Query { get; set; }
        public string Remark { get; set; }
        public int Type { get; set; }
        public string Path { get; set; }
        public string ParentName { get; set; }
        public long? ParentId { get; set; }
        public bool IsSystem { get; set; }
        public string Module { get; set; }
        public bool IsHidden { get; set; }
    }

    public class SysPermission : SysAggregateRoot, IHiloId
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public int Type { get; set; }
        public bool IsHidden { get; set; }
        public bool IsSystem { get; set; }
        public string Module { get; set; }
        public int Status { get; set; }
        public long? ParentId { get; set; }
        public int SortIndex { get; set; }
        public string Remark { get; set; }
    }

    public class SysSetting : SysAggregateRoot, IHiloId
    {
        /// <summary>
        /// SysSettingQuery skips rows with a null Key and matches keys ignoring case. Where two
        /// rows share a key in any case, such as "Title" and "title", only the first row loaded
        /// counts.
        /// </summary>
        public string Key { get; set; }
        public string Value { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public bool IsFront { get; set; }
    }

    public class SysSvgIcon : SysAggregateRoot, IHiloId
    {
        public string Name { get; set; }
        public string Remark { get; set; }
        public string Data { get; set; }
    }

    public class SysShippingCompany : SysAggregateRoot, IHiloId
    {
        public string Name { get; set; }
        public bool IsEnabled { get; set; }
    }

    public class SysDict : SysAggregateRoot, IHiloId
    {
        public string Label { get; set; }
        public string Code { get; set; }
        public string Module { get; set; }
        public bool IsSystem { get; set; }
    }

    public class SysDictItem : SysAggregateRoot, IHiloId
    {
        public long DictId { get; set; }
        /// <summary>
        /// SysDictQuery caches every item of every dictionary under one key, and drops that entry
        /// together with the dictionaries.
        /// </summary>
        public string DictCode { get; set; }
        public string Module { get; set; }
        public string Value { get; set; }
        public string Label { get; set; }
        public string Image { get; set; }
        public string TagStyle { get; set; }
        public int? SortIndex { get; set; }
        public int Status { get; set; }
        public bool IsUserChanged { get; set; }
    }

    public class SysEmailAccount : SysAggregateRoot, IHiloId
    {
        /// <summary>
        /// EmailComponent builds the sender MailAddress from this field and DisplayName, so a badly
        /// formed address makes sending throw.
        /// </summary>
        public string EmailAddress { get; set; }
        public string DisplayName { get; set; }
        public string SmtpServer { get; set; }
        /// <summary>
        /// Null makes EmailComponent use port 25.
        /// </summary>
        public int? SmtpPort { get; set; }
        /// <summary>
        /// Null means the mail is sent without SSL.
        /// </summary>
        public bool? SmtpSsl { get; set; }
        /// <summary>
        /// A null or empty name makes EmailComponent send without logging in.
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// Handed to NetworkCredential exactly as stored, unlike SysUser's hashed password.
        /// </summary>
        public string Password { get; set; }
        public int Status { get; set; }
    }

    public class SysEmailSendRecord : SysAggregateRoot, IHiloId
    {
        public long? EmailAccountId { get; set; }
        public string From { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool? IsHtml { get; set; }
        public string To { get; set; }
        public string Cc { get; set; }
        public string Bcc { get; set; }
        public string ReplyTo { get; set; }
        public int? Status { get; set; }
        public string Error { get; set; }
    }

    /// <summary>Its id is the number of its code, so it takes no generated id.</summary>
    public class SysProvince : SysAggregateRoot
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public int Status { get; set; }
    }

    /// <summary>Its id is the number of its code, so it takes no generated id.</summary>
    public class SysCity : SysAggregateRoot
    {
        public long ProvinceId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string PinYin { get; set; }
        public int Status { get; set; }
        public string UsageScope { get; set; }
    }

    public class SysArea : SysAggregateRoot, IHiloId
    {
        public long CityId { get; set; }
        public string Name { get; set; }
        public int Status { get; set; }
    }

    public class SysPage : SysAggregateRoot, IHiloId
    {
        public string Label { get; set; }
        public string Code { get; set; }
        public string Setting { get; set; }
        public long? LayoutId { get; set; }
        public int Status { get; set; }
    }

    public class SysPageLayout : SysAggregateRoot, IHiloId
    {
        public string Label { get; set; }
        /// <summary>The layout's nodes as a JSON array.</summary>
        public string Layout { get; set; }
        public int Status { get; set; }
    }

    public class SysPageWidget : SysAggregateRoot, IHiloId
    {
        public long SysPageId { get; set; }
        public int Status { get; set; }
    }

    public class SysForm : SysAggregateRoot, IHiloId
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Module { get; set; }
        public bool IsReadonly { get; set; }
        public bool IsUserChanged { get; set; }
    }

    public class SysFormGroup : SysAggregateRoot, IHiloId
    {
        public long FormId { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        /// <summary>
        /// SysFormService lists a form's groups by ascending SortIndex, and equal values keep the
        /// order in which the rows were loaded.
        /// </summary>
        public int SortIndex { get; set; }
        public bool IsUserChanged { get; set; }
    }

    public class SysFormItem : SysAggregateRoot, IHiloId
    {
        public long FormId { get; set; }
        /// <summary>
        /// SysFormService ties items to forms by FormId alone, so this field is the only link from
        /// an item to its group.
        /// </summary>
        public long FormGroupId { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        public string ControlType { get; set; }
        public string ControlParams { get; set; }
        public string ValidationRules { get; set; }
        public bool Required { get; set; }
        public bool IsCustom { get; set; }
        public bool Editable { get; set; }
        public int Span { get; set; }
        public int SortIndex { get; set; }
        public bool IsUserChanged { get; set; }
    }

    public class SysBanner : SysAggregateRoot, IHiloId
    {
        public string Label { get; set; }
        public string ImageUrl { get; set; }
        public string Desc { get; set; }
        /// <summary>
        /// This is text, unlike the other SortIndex fields, so any ordering on it goes by
        /// characters: "10" comes before "9".
        /// </summary>
        public string SortIndex { get; set; }
        public int BannerScope { get; set; }
        public string Href { get; set; }
        public int? HrefType { get; set; }
        public int Status { get; set; }
    }

    public class SysUserMessage : SysAggregateRoot, IHiloId
    {
        public long ToUserId { get; set; }
        public long FromUserId { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public bool IsRead { get; set; }
        public DateTime? ReadAt { get; set; }
    }

    public class SysFile : SysAggregateRoot, IHiloId
    {
        public long FileGroupId { get; set; }
        public int Type { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public string Bucket { get; set; }
        public string Ext { get; set; }
    }

    public class SysFileGroup : SysAggregateRoot, IHiloId
    {
        public string Name { get; set; }
        public long SortIndex { get; set; }
    }

    public class SysCurrency : SysAggregateRoot, IHiloId
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public int? SortIndex { get; set; }
        public int Status { get; set; }
    }

    public class SysOperationLog : SysAggregateRoot, IHiloId
    {
        public long? UserId { get; set; }
        /// <summary>
        /// LoggingUtil copies this into AppLogDto along with Content and CreatedAt; it leaves out
        /// the row's user id and role.
        /// </summary>
        public string UserName { get; set; }
        public string UserRole { get; set; }
        /// <summary>
        /// Not nullable; LoggingUtil filters on it only when the query gives a TargetId.
        /// </summary>
        public long TargetId { get; set; }
        public string TargetSn { get; set; }
        /// <summary>
        /// LoggingUtil.GetAppLog matches this by exact equality. GetEntityTargetType supplies the
        /// bare class name, for example "SysUser".
        /// </summary>
        public string TargetType { get; set; }
        public string Content { get; set; }
    }

    public class SysDomain : SysAggregateRoot, IHiloId
    {
        public string Name { get; set; }
        public string Module { get; set; }
    }

    public class SysDomainField : SysAggregateRoot, IHiloId
    {
        public long DomainId { get; set; }
        public string Domain { get; set; }
        public string Name { get; set; }
        public string Module { get; set; }
    }

    /// <summary>
    /// Adds nothing to the inherited Id and CreatedAt.
    /// </summary>
    public class SysAction : SysAggregateRoot, IHiloId
    {
    }
}
