/*
 * Carries the four editable setting fields for Add and Edit and maps them to and from SysSetting.
 * CopyPropertiesTo passes each form value, Key included, together with the entity's current value
 * to GetInputValue and writes the result back. It never touches IsFront, so a setting created
 * through this form keeps the entity's default for it. CopyPropertiesFrom copies the same four
 * fields straight back without GetInputValue.
 */
using System.ComponentModel.DataAnnotations;
using Sysato.AspNetCore.DynamicForm;
using Sysato.AspNetCore.Utility;
using Sysato.Module.Sys.Domain;
using Sysato.ObjectMapping;

namespace Sysato.Module.Sys.Api.Controllers.Setting;

[DynamicForm(Name = nameof(SysSettingForm),Label = "系统设置")]
[TypeMapping(TargetType = typeof(SysSetting))]
public class SysSettingForm 
{

    /// <summary>
    /// 关键字
    /// </summary>
    [Display(Name = "关键字",Description = "关键字")]
    public string? Key { get; set; }

    /// <summary>
    /// 值
    /// </summary>
    [Display(Name = "值",Description = "值")]
    public string? Value { get; set; }

    /// <summary>
    /// 标签
    /// </summary>
    [Display(Name = "标签",Description = "标签")]
    public string? Label { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    [Display(Name = "备注",Description = "备注")]
    public string? Description { get; set; }

    public SysSettingForm CopyPropertiesTo(SysSetting target)
    {
        target.Key = Key.GetInputValue(target.Key);
        target.Value = Value.GetInputValue(target.Value);
        target.Label = Label.GetInputValue(target.Label);
        target.Description = Description.GetInputValue(target.Description);
        return this;
    }

    public SysSettingForm CopyPropertiesFrom(SysSetting target)
    {
        Key = target.Key;
        Value = target.Value;
        Label = target.Label;
        Description = target.Description;
        return this;
    }
    

}
