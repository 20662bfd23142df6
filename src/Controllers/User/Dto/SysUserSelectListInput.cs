/*
 * Filter for the user select list; Status is a numeric string that the controller parses.
 */
namespace Sysato.Module.Sys.Api.Controllers.User.Dto;

public class SysUserSelectListInput
{
    public string Status { get; set; }
}
