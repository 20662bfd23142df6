/*
 * Login request; CaptchaName picks the verifier that checks CaptchaValue against CaptchaKey before
 * the password.
 */
namespace Sysato.Module.Sys.Api.Controllers.User;

public class LoginByUserNameInput
{
    public string CaptchaValue { get; set; }
    public string CaptchaKey { get; set; }
    public string CaptchaName { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
}
