/*
 * Exposes POST endpoints that create and edit email account records and send a test message
 * through one. Add and Edit copy a SysEmailAccountForm onto an entity and then commit through the
 * shared unit of work. SendTest loads the account and refuses it unless it is enabled. It then
 * sends a timestamped message and turns any failure into a validation error.
 */
using Sysato.AspNetCore;
using Sysato.AspNetCore.Authorization;
using Sysato.Module.Sys.Api.Components;
using Sysato.Module.Sys.Domain;
using Microsoft.AspNetCore.Mvc;
using Moonlit;
using Moonlit.Data;
using System.ComponentModel.DataAnnotations;
using System.Net.Mail;

namespace Sysato.Module.Sys.Api.Controllers.EmailAccount;

[Resource("sys-email-account")]
[SysatoApi("sys-email-account")]
[Display(Name = "电子邮箱")]
[ResourceAuthorize]
public class SysEmailAccountController : ControllerBase
{
    private ISysAppRepository<SysEmailAccount> _emailAccountRepo;
    private IUnitOfWork _uow;

    public SysEmailAccountController(ISysAppRepository<SysEmailAccount> emailAccountRepo, IUnitOfWork uow)
    {
        this._emailAccountRepo = emailAccountRepo;
        this._uow = uow;
    }

    /// <summary>
    /// 编辑
    /// </summary>
    [Route("Edit")]
    [Display(Name = "编辑")]
    [HttpPost]
    public async Task Edit(long id, [FromBody] SysEmailAccountForm req)
    {
        // A missing id raises a validation error, so the commit below is never reached.
        var model = this._emailAccountRepo.GetQuery().ById(id) ?? throw new MoonlitValidationException("数据不存在");
        // The loaded entity is changed in place, so the commit saves the edit without a separate
        // update call.
        req.CopyPropertiesTo(model);
        await this._uow.CommitAsync();
    }

    /// <summary>
    /// 创建
    /// </summary>
    [Route("Add")]
    [HttpPost]
    [Display(Name = "创建")]
    public async Task Add(SysEmailAccountForm req)
    {
        var model = new SysEmailAccount();
        req.CopyPropertiesTo(model);
        // Add only stages the new entity; nothing is stored until CommitAsync.
        this._emailAccountRepo.Add(model);
        await this._uow.CommitAsync();
    }

    /// <summary>
    /// 发送测试邮件
    /// </summary>
    [Route("SendTest")]
    [HttpPost]
    [Display(Name = "发送测试邮件")]
    public async Task SendTest(long id, [FromServices] EmailComponent emailComponent)
    {
        var emailAccount = this._emailAccountRepo.GetQuery().ById(id) ?? throw new MoonlitValidationException("数据不存在");
        // Only an account whose Status equals the enabled status id may send; any other value is
        // rejected before the mail server is contacted.
        if (emailAccount.Status != Sysato.Module.Sys.Enumerations.SysNormalStatus.Enabled.Id)
        {
            throw new MoonlitValidationException("邮箱已禁用");
        }
        // The test message is sent to the account's own EmailAddress as an HTML message.
        try
        {
            // 把“当前时间 + Ping 邮件”作为邮件内容 
            await emailComponent.Send(emailAccount, emailAccount.EmailAddress, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} Ping 邮件", true, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} Ping 邮件");
        }
        catch (SmtpException smtpException)
        {
            // The caller gets only the exception message as a validation error; the stack trace is
            // not passed on.
            throw new MoonlitValidationException(smtpException.Message);
        }
        catch (Exception e)
        {
            // Failures that are not SMTP exceptions are converted in the same way.
            throw new MoonlitValidationException(e.Message);
        }
    }
}
