// Stand-in for the outside Sysato.AspNetCore.Authorization namespace: the resource authorize attribute and permission matching.
using System.Text.RegularExpressions;

namespace Sysato.AspNetCore.Authorization
{
    /// <summary>Requires a signed-in user, as <c>Authorize</c> does; <c>AllowAnonymous</c> opts out.</summary>
    public class ResourceAuthorizeAttribute : Microsoft.AspNetCore.Authorization.AuthorizeAttribute
    {
    }

    public static class PermissionUtil
    {
        /// <summary>
        /// True where the user's permission, a glob ("*" matches any run of characters), matches one of
        /// the patterns of <paramref name="perms"/> joined by "|"; case-insensitive.
        /// </summary>
        public static bool TestPermission(string permission, string perms)
        {
            if (string.IsNullOrEmpty(permission) || string.IsNullOrEmpty(perms))
            {
                return false;
            }

            var regex = new Regex("^" + Regex.Escape(permission).Replace("\\*", ".*") + "$",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return perms.Split('|', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                .Any(regex.IsMatch);
        }
    }
}
