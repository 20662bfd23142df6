/*
 * Describes the dynamic form used to set a new password for a user chosen by id in
 * SysUserController.ChangePassword. Both fields are required, reject empty strings, and render as
 * password boxes.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using Sysato.Module.Sys.Domain;
using Moonlit.Data;
using Sysato.Module.Sys.Api.Resources;
using Sysato.AspNetCore;
using Sysato.AspNetCore.Authorization;
using Sysato.AspNetCore.DynamicForm;
using Sysato.AspNetCore.DynamicForm.Controls;
using Sysato.AspNetCore.Utility;
using Sysato.ObjectMapping;

namespace Sysato.Module.Sys.Api.Controllers.User.Forms;

[DynamicForm(Name = "SysUserChangePasswordForm", Label = "系统修改密码表单")]
public class SysUserChangePasswordForm
{
    [Display(Name = "新密码", Description = "新密码")]
    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationResource), ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    [Passwordbox]
    public string PasswordNew { get; set; }

    /// <summary>
    /// The attributes do not compare the two fields; SysUserController.ChangePassword rejects the
    /// request when they differ.
    /// </summary>
    [Display(Name = "确认新密码", Description = "请输入和新密码一样的密码")]
    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationResource), ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    [Passwordbox]
    public string PasswordNewConfirm { get; set; }
}
