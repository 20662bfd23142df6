/*
 * Describes one dynamic query filter by field, operator, value, value type and parameter name, and
 * strips characters from field and name before they are put into SQL text.
 */
using System.Text.RegularExpressions;
using Sysato.EntityFramework;

namespace Sysato.Module.Sys.Api
{
    using Moonlit.EntityFrameworkCore;

    public class DynamicFetchFilterEntry
    {
        public string Name { get; set; }

        public string Field { get; set; }

        public string Op { get; set; }

        public string Value { get; set; }

        public string Type { get; set; }

        public string GetField()
        {
            // Keeps only letters, underscores and dots, so "user.name1" becomes "user.name";
            // digits are dropped here, though GetName keeps them.
            return Regex.Replace(Field, @"[^a-zA-Z_\.]", string.Empty, RegexOptions.Compiled);
        }

        public string GetName()
        {
            return Regex.Replace(Name, @"[^a-zA-Z0-9_\.]", string.Empty, RegexOptions.Compiled);
        }
    }
}
