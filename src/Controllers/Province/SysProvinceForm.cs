/*
 * Carries province input for Add and Edit and maps it onto SysProvince in both directions.
 * CopyPropertiesTo writes only Name and Status, each through GetInputValue with the entity's
 * current value passed in. Code is left to the controller, which also derives the Id from it.
 * CopyPropertiesFrom fills all three fields from an existing entity, Code included.
 */
using System.ComponentModel.DataAnnotations;
using Sysato.AspNetCore.DynamicForm;
using Sysato.AspNetCore.DynamicForm.Controls;
using Sysato.AspNetCore.Utility;
using Sysato.Module.Sys.Api.Resources;
using Sysato.Module.Sys.Domain;
using Sysato.ObjectMapping;

namespace Sysato.Module.Sys.Api.Controllers.Province;

[DynamicForm(Name = nameof(SysProvinceForm))]
[TypeMapping(TargetType = typeof(SysProvince))]
public class SysProvinceForm 
{
    /// <summary>
    /// 编码
    /// </summary>
    [Display(Name = "编码",Description = "编码")]
    [IgnoreTo]
    public string Code { get; set; }

    /// <summary>
    /// 名称
    /// </summary>
    [Display(Name = "名称",Description = "名称")]
    public string Name { get; set; }

    /// <summary>
    /// 状态
    /// </summary>
    [Required(AllowEmptyStrings = false, ErrorMessageResourceName = nameof(ValidationResource.RequiredInput), ErrorMessageResourceType = typeof(ValidationResource))]
    [Display(Name = "状态",Description = "")]
    [RadioGroup("dict:sys_normal_status")]
    public int? Status { get; set; }

    public SysProvinceForm CopyPropertiesTo(SysProvince target)
    {
        // On Add the entity is new, so its default Name and Status are the values passed to
        // GetInputValue.
        target.Name = Name.GetInputValue(target.Name);
        target.Status = Status.GetInputValue(target.Status);
        return this;
    }

    public SysProvinceForm CopyPropertiesFrom(SysProvince target)
    {
        Code = target.Code;
        Name = target.Name;
        Status = target.Status;
        return this;
    }
}
