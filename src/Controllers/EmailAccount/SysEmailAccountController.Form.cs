/*
 * Maps the email account form to SysEmailAccount. The fields hold the sender address and display
 * name, the SMTP server, port and SSL flag, the login name and password, and a status drawn from
 * the sys_normal_status dictionary. No field carries a Required attribute. CopyPropertiesTo merges
 * each field into an entity through InputUtility.GetInputValue, and CopyPropertiesFrom copies the
 * entity's values back; both return the form.
 */
using System.ComponentModel.DataAnnotations;

using Sysato.AspNetCore.DynamicForm;
using Sysato.AspNetCore.DynamicForm.Controls;
using Sysato.AspNetCore.Utility;
using Sysato.Module.Sys.Domain;
using Sysato.ObjectMapping;

namespace Sysato.Module.Sys.Api.Controllers.EmailAccount;

[DynamicForm(Name = "SysEmailAccountForm")]
[TypeMapping(TargetType = typeof(SysEmailAccount))]
public class SysEmailAccountForm
{
    [Display(Name = "地址", Description = "地址")]
    public string EmailAddress { get; set; }

    [Display(Name = "显示发件人", Description = "显示发件人")]
    public string DisplayName { get; set; }

    [Display(Name = "Smtp服务器地址", Description = "Smtp服务器地址")]
    public string SmtpServer { get; set; }

    /// <summary>
    /// Nullable, like SmtpSsl, so the form can leave the port unset and GetInputValue then receives
    /// null.
    /// </summary>
    [Display(Name = "Smtp服务端口", Description = "Smtp服务端口")]
    public int? SmtpPort { get; set; }

    [Display(Name = "Smtp使用SSL", Description = "Smtp使用SSL")]
    public bool? SmtpSsl { get; set; }

    [Display(Name = "登录名", Description = "登录名")]
    public string UserName { get; set; }

    [Display(Name = "状态", Description = "状态")]
    [RadioGroup("dict:sys_normal_status")]
    public int Status { get; set; }

    [Display(Name = "密码", Description = "密码")]
    [Passwordbox]
    public string Password { get; set; }


    public SysEmailAccountForm CopyPropertiesTo(SysEmailAccount target)
    {
        target.EmailAddress= InputUtility.GetInputValue(EmailAddress, target.EmailAddress);
        target.DisplayName= InputUtility.GetInputValue(DisplayName, target.DisplayName);
        target.SmtpServer= InputUtility.GetInputValue(SmtpServer, target.SmtpServer);
        target.SmtpPort = InputUtility.GetInputValue(SmtpPort, target.SmtpPort);
        target.SmtpSsl = InputUtility.GetInputValue(SmtpSsl, target.SmtpSsl);
        target.UserName= InputUtility.GetInputValue(UserName, target.UserName);
        target.Status = InputUtility.GetInputValue(Status, target.Status);
        target.Password = InputUtility.GetInputValue(Password, target.Password);

        return this;
    }

    public SysEmailAccountForm CopyPropertiesFrom(SysEmailAccount target)
    {
        EmailAddress= target.EmailAddress;
        DisplayName = target.DisplayName;
        SmtpServer= target.SmtpServer;
        SmtpPort = target.SmtpPort;
        SmtpSsl = target.SmtpSsl;
        UserName= target.UserName;
        Status = target.Status;
        Password= target.Password;
            
        return this;
    }

}
