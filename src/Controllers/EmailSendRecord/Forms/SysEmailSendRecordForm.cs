/*
 * Form model for an email send record, mapped to SysEmailSendRecord. CopyPropertiesTo writes each
 * form value onto an entity. It passes the entity's current value into GetInputValue alongside it.
 * CopyPropertiesFrom fills the form back from an entity. Both methods return the form itself so
 * calls can be chained.
 */
using Sysato.AspNetCore.DynamicForm;
using Sysato.AspNetCore.Utility;
using Sysato.Module.Sys.Api.Resources;
using Sysato.Module.Sys.Domain;
using Sysato.ObjectMapping;
using System.ComponentModel.DataAnnotations;

namespace Sysato.Module.Sys.Api.Controllers.EmailSendRecord.Forms;

[DynamicForm(nameof(SysEmailSendRecordForm))]
[TypeMapping(TargetType = typeof(SysEmailSendRecord))]
public class SysEmailSendRecordForm
{

    //非必填
    [Display(Name = "发件箱id", Description = "发件箱id")]
    public long? EmailAccountId { get; set; }

    //非必填
    [Display(Name = "发件人", Description = "发件人")]
    public string? From { get; set; }

    //非必填
    [Display(Name = "名称", Description = "名称")]
    public string? Subject { get; set; }

    //非必填
    [Display(Name = "正文", Description = "正文")]
    public string? Body { get; set; }

    //非必填
    [Display(Name = "是否html", Description = "是否html")]
    public bool? IsHtml { get; set; }

    /// <summary>
    /// To, Cc, Bcc and ReplyTo are non-nullable strings, but unlike the fields marked optional
    /// above they carry no Required attribute.
    /// </summary>
    [Display(Name = "收件人", Description = "收件人")]
    public string To { get; set; }

    [Display(Name = "抄送", Description = "抄送")]
    public string Cc { get; set; }

    [Display(Name = "暗抄送", Description = "暗抄送")]
    public string Bcc { get; set; }

    [Display(Name = "暗送", Description = "暗送")]
    public string ReplyTo { get; set; }

    //非必填
    [Display(Name = "状态", Description = "状态")]
    public int? Status { get; set; }

    //非必填
    [Display(Name = "错误", Description = "错误")]
    public string? Error { get; set; }

    /// <summary>
    /// Each assignment hands GetInputValue the target's existing value together with the form
    /// value. That helper decides the result, so an edit that leaves a field unset depends on its
    /// rule.
    /// </summary>
    public SysEmailSendRecordForm CopyPropertiesTo(SysEmailSendRecord target)
    {
        target.EmailAccountId = this.EmailAccountId.GetInputValue(target.EmailAccountId);
        target.From = this.From.GetInputValue(target.From);
        target.Subject = this.Subject.GetInputValue(target.Subject);
        target.Body = this.Body.GetInputValue(target.Body);
        target.IsHtml = this.IsHtml.GetInputValue(target.IsHtml);
        target.To = this.To.GetInputValue(target.To);
        target.Cc = this.Cc.GetInputValue(target.Cc);
        target.Bcc = this.Bcc.GetInputValue(target.Bcc);
        target.ReplyTo = this.ReplyTo.GetInputValue(target.ReplyTo);
        // This form also writes Status and Error, so a caller can set a record's state and error
        // text directly.
        target.Status = this.Status.GetInputValue(target.Status);
        target.Error = this.Error.GetInputValue(target.Error);
        return this;
    }

    /// <summary>
    /// Copies every field unconditionally, nulls included, so the form mirrors the entity exactly.
    /// </summary>
    public SysEmailSendRecordForm CopyPropertiesFrom(SysEmailSendRecord target)
    {
        this.EmailAccountId = target.EmailAccountId;
        this.From = target.From;
        this.Subject = target.Subject;
        this.Body = target.Body;
        this.IsHtml = target.IsHtml;
        this.To = target.To;
        this.Cc = target.Cc;
        this.Bcc = target.Bcc;
        this.ReplyTo = target.ReplyTo;
        this.Status = target.Status;
        this.Error = target.Error;
        return this;
    }
}
