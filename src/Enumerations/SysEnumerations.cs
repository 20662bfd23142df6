/*
 * Three closed sets of Enumeration values; the private constructors mean that only the static
 * fields listed here exist. The ids start at different values: SysMenuType begins at 1,
 * SysNormalStatus has Enabled as 0 and Disabled as 1, and SysEmailSendStatus defines only Created,
 * as 0.
 */
using Sysato.Domain;

namespace Sysato.Module.Sys.Enumerations
{
    /// <summary>Menu types; RouteType uses the same ids.</summary>
    public class SysMenuType : Enumeration
    {
        public static readonly SysMenuType Directory = new(1, nameof(Directory));
        public static readonly SysMenuType Page = new(2, nameof(Page));
        public static readonly SysMenuType LayoutPage = new(3, nameof(LayoutPage));

        private SysMenuType(int id, string name) : base(id, name)
        {
        }
    }

    public class SysNormalStatus : Enumeration
    {
        public static readonly SysNormalStatus Enabled = new(0, nameof(Enabled));
        public static readonly SysNormalStatus Disabled = new(1, nameof(Disabled));

        private SysNormalStatus(int id, string name) : base(id, name)
        {
        }
    }

    public class SysEmailSendStatus : Enumeration
    {
        public static readonly SysEmailSendStatus Created = new(0, nameof(Created));

        private SysEmailSendStatus(int id, string name) : base(id, name)
        {
        }
    }
}
