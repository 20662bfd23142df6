/*
 * Request body for the permission Add and Edit endpoints, also published as a dynamic form.
 * ParentId options come from sys-permission/selectlist, which lists every permission, so any entry
 * can be chosen as a parent. A null or 0 ParentId puts an entry at the root of SelectTree. Name,
 * Title, Type, SortIndex and Status carry the Required check. IsHidden is a plain bool, so a body
 * without it binds as false.
 */
using System.ComponentModel.DataAnnotations;
using Sysato.AspNetCore.DynamicForm;
using Sysato.AspNetCore.DynamicForm.Controls;
using Sysato.Module.Sys.Api.Resources;

namespace Sysato.Module.Sys.Api.Controllers.Permission.Form;

/// <summary>
/// The controller reads only some of these fields. Add ignores Type and always stores
/// RouteType.Component, and Edit never changes ParentId.
/// </summary>
[DynamicForm(Name = nameof(SysPermissionForm), Label = "菜单保存表单")]
public class SysPermissionForm
{
    /// <summary>
    /// 父级
    /// </summary>
    [SelectList("sys-permission/selectlist")]
    [Display(Name = "目录", Description = "目录")]
    public long? ParentId { get; set; }

    /// <summary>
    /// 资源名称
    /// </summary>
    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationResource),
        ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    [Display(Name = "资源名", Description = "资源名")]
    public string Name { get; set; }

    /// <summary>
    /// 名称
    /// </summary>
    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationResource),
        ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    [Display(Name = "名称", Description = "名称")]
    public string Title { get; set; }

    /// <summary>
    /// 描述
    /// </summary>
    [Display(Name = "描述", Description = "描述")]
    public string Desc { get; set; }

    /// <summary>
    /// 类型
    /// </summary>
    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationResource),
        ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    [Display(Name = "类型 1目录，2权限", Description = "类型")]
    public int? Type { get; set; }

    /// <summary>
    /// 是否显示
    /// </summary>
    [Display(Name = "是否显示", Description = "是否显示")]
    public bool IsHidden { get; set; }

    /// <summary>
    /// 排序值
    /// </summary>
    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationResource),
        ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    [Display(Name = "排序", Description = "排序")]
    public int? SortIndex { get; set; }

    /// <summary>
    /// 路由地址
    /// </summary>
    [Display(Name = "路由地址", Description = "路由地址")]
    public string Path { get; set; }

    /// <summary>
    /// 状态 0正常 1停用
    /// </summary>
    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationResource),
        ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    [Display(Name = "状态", Description = "状态")]
    [RadioGroup("sys-dict-item/selectlist", OptionsArg = "type: 'sys_normal_status'")]
    public int? Status { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    [Display(Name = "备注", Description = "备注")]
    public string Remark { get; set; }
}
