/*
 * Defines the create and edit user form as a dynamic form, giving each field its label, validation
 * and input control, and maps it onto the SysUser entity. SysUserController.Add and Edit call
 * CopyPropertiesTo on a new or loaded entity and then handle Password separately through
 * ChangePassword. CopyPropertiesFrom fills the form from an entity and leaves Password empty.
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


[TypeMapping(TargetType = typeof(SysUser))]
[DynamicForm(Name = "SysUserForm", Label = "系统用户")]
public class SysUserForm
{
    [Display(Name = "登录名", Description = "用户登录用的用户名")]
    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationResource), ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    public string Name { get; set; }

    /// <summary>
    /// The plain password is marked IgnoreFrom and IgnoreTo, and neither copy method below touches
    /// it; the controller hashes it through ChangePassword.
    /// </summary>
    [Display(Name = "密码", Description = "密码")]
    [Passwordbox]
    [IgnoreFrom, IgnoreTo]
    public string Password { get; set; }

    [Display(Name = "姓名", Description = "用户的真实姓名")]
    public string RealName { get; set; }

    [Display(Name = "头像", Description = "用户的头像，显示用")]
    [Image("${oss-bucket}", "/sys-user", Max = 1)]
    public string Avatar { get; set; }

    [Display(Name = "手机号", Description = "用户手机号")]
    public string Phone { get; set; }

    [Display(Name = "状态", Description = "用户状态")]
    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationResource), ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    [RadioGroup("sys-dict-item/selectlist", OptionsArg = "type: 'sys_normal_status'")]
    public int? Status { get; set; }

    [Display(Name = "城市", Description = "城市")]
    [SelectList("sys-city/selectlist", OptionsArg = "status: '0'", Multiple = true)]
    public string CityId { get; set; }

    [Display(Name = "角色", Description = "用户角色")]
    [SelectList("sys-role/selectlist")]
    public long? RoleId { get; set; }

    /// <summary>
    /// Does not touch Id, NickName or Remark, so editing through this form leaves those entity
    /// values as they are.
    /// </summary>
    public SysUserForm CopyPropertiesTo(SysUser target)
    {
        target.Name = InputUtility.GetInputValue(Name, target.Name);
        target.RealName = InputUtility.GetInputValue(RealName, target.RealName);
        target.Avatar = InputUtility.GetInputValue(Avatar, target.Avatar);
        target.Phone = InputUtility.GetInputValue(Phone, target.Phone);
        target.Status = InputUtility.GetInputValue<int>(Status, target.Status);
        target.CityId = InputUtility.GetInputValue(CityId, target.CityId);
        target.RoleId = InputUtility.GetInputValue<long>(RoleId, target.RoleId);

        return this;
    }

    public SysUserForm CopyPropertiesFrom(SysUser target)
    {
        this.Name = target.Name;
        this.RealName = target.RealName;
        this.Avatar = target.Avatar;
        this.Phone = target.Phone;
        this.Status = target.Status;
        this.CityId = target.CityId;
        this.RoleId = target.RoleId;
        return this;
    }
}
