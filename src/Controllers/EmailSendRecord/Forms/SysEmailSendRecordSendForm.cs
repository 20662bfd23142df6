/*
 * Narrower form for composing an email to send, mapped onto SysEmailSendRecord. It has no From,
 * ReplyTo, Status or Error fields, so CopyPropertiesTo leaves those entity fields as they were.
 * Validation attributes make IsHtml and To mandatory, while the other fields may be omitted.
 */
using Sysato.AspNetCore.DynamicForm;
using Sysato.AspNetCore.Utility;
using Sysato.Module.Sys.Api.Resources;
using Sysato.Module.Sys.Domain;
using Sysato.ObjectMapping;
using System.ComponentModel.DataAnnotations;

namespace Sysato.Module.Sys.Api.Controllers.EmailSendRecord.Forms;

[DynamicForm(nameof(SysEmailSendRecordSendForm))]
[TypeMapping(TargetType = typeof(SysEmailSendRecord))]
public class SysEmailSendRecordSendForm
{

    //非必填
    [Display(Name = "发件箱id", Description = "发件箱id")]
    public long? EmailAccountId { get; set; }

    //非必填
    [Display(Name = "标题", Description = "标题")]
    public string? Subject { get; set; }

    /// <summary>
    /// IsHtml is nullable yet Required, so model validation rejects a request that omits it instead
    /// of treating it as false.
    /// </summary>
    [Required(
        ErrorMessageResourceType = typeof(ValidationResource),
        ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    [Display(Name = "是否html", Description = "是否html")]
    public bool? IsHtml { get; set; }

    /// <summary>
    /// To is the only recipient field validation requires; Cc and Bcc may be left out.
    /// </summary>
    [Display(Name = "收件人", Description = "收件人")]
    [Required(
    ErrorMessageResourceType = typeof(ValidationResource),
    ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    public string To { get; set; }

    [Display(Name = "抄送", Description = "抄送")]
    public string Cc { get; set; }

    [Display(Name = "暗送", Description = "暗送")]
    public string Bcc { get; set; }

    [Display(Name = "正文")]
    public string? Body { get; set; }
    /// <summary>
    /// Writes only the seven fields this form holds. Each goes through GetInputValue with the
    /// entity's current value as the other argument.
    /// </summary>
    public SysEmailSendRecordSendForm CopyPropertiesTo(SysEmailSendRecord target)
    {
        target.EmailAccountId = this.EmailAccountId.GetInputValue(target.EmailAccountId);
        target.Subject = this.Subject.GetInputValue(target.Subject);
        target.IsHtml = this.IsHtml.GetInputValue(target.IsHtml);
        target.To = this.To.GetInputValue(target.To);
        target.Cc = this.Cc.GetInputValue(target.Cc);
        target.Bcc = this.Bcc.GetInputValue(target.Bcc);
        target.Body = this.Body.GetInputValue(target.Body);
        return this;
    }
    /// <summary>
    /// Reads back only the fields this form has; other record fields are ignored.
    /// </summary>
    public SysEmailSendRecordSendForm CopyPropertiesFrom(SysEmailSendRecord target)
    {
        this.EmailAccountId = target.EmailAccountId;
        this.Subject = target.Subject;
        this.IsHtml = target.IsHtml;
        this.To = target.To;
        this.Cc = target.Cc;
        this.Bcc = target.Bcc;
        this.Body = target.Body;
        return this;
    }
}
