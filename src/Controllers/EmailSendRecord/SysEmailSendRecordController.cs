/*
 * Declares the authorized API resource for email send records; the controller defines no actions
 * of its own.
 */
using Sysato.AspNetCore;
using Sysato.AspNetCore.Authorization;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;

namespace Sysato.Module.Sys.Api.Controllers.EmailSendRecord;

[Resource("sys-email-send-record")]
[SysatoApi("sys-email-send-record")]
[Display(Name = "电子邮件发送记录")]
[ResourceAuthorize]
public class SysEmailSendRecordController : ControllerBase
{
}
