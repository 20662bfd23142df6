/*
 * Holds the module name used by the sys module's registration messages.
 */
namespace Sysato.Module.Sys.Api
{
    public class Constants
    {
        public const string ModuleName = "sys";
    }
}
