/*
 * Carries the fields a client submits to create or edit a role, which SysRoleController copies
 * onto SysRole through GetInputValue. Name is required. Permission is edited through a
 * multi-select tree fed by "sys-permission/selectTree" and held as one string. IsEnabled is
 * nullable, so a client can leave it unset.
 */
using System.ComponentModel.DataAnnotations;
using Sysato.AspNetCore.DynamicForm;
using Sysato.AspNetCore.DynamicForm.Controls;
using Sysato.AspNetCore.Utility;
using Sysato.Module.Sys.Api.Resources;
using Sysato.Module.Sys.Domain;
using Sysato.ObjectMapping;

namespace Sysato.Module.Sys.Api.Controllers.Role;

[DynamicForm(Name = nameof(SysRoleForm),Label = "系统角色")]
public class SysRoleForm 
{
    /// <summary>
    /// 名称
    /// </summary>
    [Display(Name = "角色名",Description = "角色名")]
    [Required(AllowEmptyStrings = false, ErrorMessageResourceName = nameof(ValidationResource.RequiredInput), ErrorMessageResourceType = typeof(ValidationResource))]
    public string Name { get; set; } = null!;

    /// <summary>
    /// 代码
    /// </summary>
    [Display(Name = "角色编码",Description = "角色编码")]
    public string Code { get; set; } = null!;

    /// <summary>
    /// 权限
    /// </summary>
    [Display(Name = "权限",Description = "权限")]
    [Tree("sys-permission/selectTree",Multiple = true)]
    public string Permission { get; set; } = null!;

    /// <summary>
    /// 是否启用
    /// </summary>
    [Display(Name = "是否启用",Description = "是否启用")]
    public bool? IsEnabled { get; set; }
}
