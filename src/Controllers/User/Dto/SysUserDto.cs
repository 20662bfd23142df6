/*
 * Carries a system user's basic fields between the API and the SysUser domain entity in both
 * directions. CopyPropertiesTo writes each DTO field into an existing entity through
 * InputUtility.GetInputValue, passing the entity's current value as the second argument.
 * CopyPropertiesFrom copies the same fields straight back from the entity. Both methods return the
 * DTO itself, which lets the controller build and return a result in one expression.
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
namespace Sysato.Module.Sys.Api.Controllers.User.Dto;

[TypeMapping(TargetType = typeof(SysUser))]
public class SysUserDto
{
    public long Id { get; set; }
    /// <summary>
    /// 登录名
    /// </summary>
    public string Name { get; set; }
    /// <summary>
    /// 昵称
    /// </summary>
    public string NickName { get; set; }
    /// <summary>
    /// 备注信息
    /// </summary>
    public string Remark { get; set; }
    /// <summary>
    /// 角色
    /// </summary>
    public long? RoleId { get; set; }
    /// <summary>
    /// 头像
    /// </summary>
    public string Avatar { get; set; }
    /// <summary>
    /// 真实姓名
    /// </summary>
    public string RealName { get; set; }
    /// <summary>
    /// 手机号
    /// </summary>
    public string Phone { get; set; }
    /// <summary>
    /// 状态
    /// </summary>
    public int Status { get; set; }

    /// <summary>
    /// Unlike SysUserForm.CopyPropertiesTo, this also passes Id, NickName and Remark into the
    /// entity, so a call on a loaded entity can reach its key as well as its profile fields.
    /// </summary>
    public SysUserDto CopyPropertiesTo(SysUser target)
    {
        target.Id = InputUtility.GetInputValue<long>(Id, target.Id);
        target.Name = InputUtility.GetInputValue(Name, target.Name);
        target.NickName = InputUtility.GetInputValue(NickName, target.NickName);
        target.Remark = InputUtility.GetInputValue(Remark, target.Remark);
        target.RoleId = InputUtility.GetInputValue<long>(RoleId, target.RoleId);
        target.Avatar = InputUtility.GetInputValue(Avatar, target.Avatar);
        target.RealName = InputUtility.GetInputValue(RealName, target.RealName);
        target.Phone = InputUtility.GetInputValue(Phone, target.Phone);
        target.Status = InputUtility.GetInputValue<int>(Status, target.Status);

        return this;
    }

    /// <summary>
    /// Values are assigned without conversion, so null strings and a null RoleId on the entity come
    /// across as null.
    /// </summary>
    public SysUserDto CopyPropertiesFrom(SysUser target)
    {
        this.Id = target.Id;
        this.Name = target.Name;
        this.NickName = target.NickName;
        this.Remark = target.Remark;
        this.RoleId = target.RoleId;
        this.Avatar = target.Avatar;
        this.RealName = target.RealName;
        this.Phone = target.Phone;
        this.Status = target.Status;
        return this;
    }
}
