/*
 * Request body for adding and editing pages, also described to the dynamic form builder through
 * its attributes. LayoutId options come from the sys-page-layout selectlist endpoint. Status
 * options come from dictionary items of type sys_normal_status. CopyPropertiesTo merges the form
 * into an existing SysPage for Edit, and CopyPropertiesFrom fills the form from one. Both methods
 * return the form itself.
 */
using System.ComponentModel.DataAnnotations;
using Sysato.AspNetCore.DynamicForm;
using Sysato.AspNetCore.DynamicForm.Controls;
using Sysato.AspNetCore.Utility;
using Sysato.Module.Sys.Api.Resources;
using Sysato.Module.Sys.Domain;
using Sysato.ObjectMapping;

namespace Sysato.Module.Sys.Api.Controllers.Page;

[DynamicForm(Name = nameof(SysPageForm))]
[TypeMapping(TargetType = typeof(SysPage))]
public class SysPageForm
{
    /// <summary>
    /// 名称
    /// </summary>
    [Display(Name = "名称", Description = "名称")]
    public string Label { get; set; }

    /// <summary>
    /// 唯一值
    /// </summary>
    [Display(Name = "页面标识", Description = "页面标识")]
    public string Code { get; set; }

    /// <summary>
    /// 页面设置
    /// </summary>
    [Display(Name = "页面设置", Description = "页面设置")]
    public string Setting { get; set; }

    /// <summary>
    /// 页面布局
    /// </summary>
    [Display(Name = "页面布局", Description = "页面布局")]
    [SelectList("sys-page-layout/selectlist")]
    public long? LayoutId { get; set; }
    
    /// <summary>
    /// 状态
    /// </summary>
    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationResource),
        ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    [Display(Name = "状态", Description = "状态")]
    [RadioGroup("sys-dict-item/selectlist", OptionsArg = "type: 'sys_normal_status'")]
    public int? Status { get; set; }

    /// <summary>
    /// Passes each of the five form values to InputUtility.GetInputValue, with the entity's current
    /// value as the second argument, and writes the result back onto the same entity.
    /// </summary>
    public SysPageForm CopyPropertiesTo(SysPage target)
    {
        target.Label = InputUtility.GetInputValue(Label, target.Label);
        target.Code = InputUtility.GetInputValue(Code, target.Code);
        target.Setting = InputUtility.GetInputValue(Setting, target.Setting);
        target.LayoutId = InputUtility.GetInputValue(LayoutId, target.LayoutId);
        target.Status = InputUtility.GetInputValue(Status, target.Status);
        return this;
    }

    /// <summary>
    /// Copies all five fields straight from the entity with no fallback, so a null entity value
    /// becomes null on the form.
    /// </summary>
    public SysPageForm CopyPropertiesFrom(SysPage target)
    {
        Label = target.Label;
        Code = target.Code;
        Setting = target.Setting;
        LayoutId = target.LayoutId;
        Status = target.Status;
        return this;
    }
}
