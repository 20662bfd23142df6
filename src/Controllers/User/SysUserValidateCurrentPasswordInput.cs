/*
 * Request body for ValidateCurrentPassword, checked against the signed-in user's stored hash.
 */
namespace Sysato.Module.Sys.Api.Controllers.User;

public class SysUserValidateCurrentPasswordInput
{
    public string Password { get; set; }
}
