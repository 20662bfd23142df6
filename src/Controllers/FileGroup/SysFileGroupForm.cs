/*
 * Form for a file group's name and sort index, mapped to SysFileGroup, with copy methods in both
 * directions.
 */
using Sysato.AspNetCore.DynamicForm;
using Sysato.AspNetCore.Utility;
using Sysato.Module.Sys.Api.Resources;
using Sysato.Module.Sys.Domain;
using Sysato.ObjectMapping;
using System.ComponentModel.DataAnnotations;

namespace Sysato.Module.Sys.Api.Controllers.FileGroup;

[DynamicForm(nameof(SysFileGroupForm), Label = "文件组")]
[TypeMapping(TargetType = typeof(SysFileGroup))]
public class SysFileGroupForm {

    //非必填
    [Display(Name = "名称", Description = "名称")]
    public string? Name { get; set; }

    /// <summary>
    /// SortIndex must be supplied; SelectList orders the groups by it.
    /// </summary>
    [Required(
    AllowEmptyStrings = false,
    ErrorMessageResourceType = typeof(ValidationResource),
    ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    [Display(Name = "排序", Description = "排序")]
    public long? SortIndex { get; set; }
    /// <summary>
    /// Both values pass through GetInputValue together with the entity's current value.
    /// </summary>
    public SysFileGroupForm CopyPropertiesTo(SysFileGroup target)
    {
        target.Name = this.Name.GetInputValue(target.Name);
        target.SortIndex = this.SortIndex.GetInputValue(target.SortIndex);
        return this;
    }
    /// <summary>
    /// Copies both fields unconditionally, nulls included.
    /// </summary>
    public SysFileGroupForm CopyPropertiesFrom(SysFileGroup target)
    {
        this.Name = target.Name;
        this.SortIndex = target.SortIndex;
        return this;
    }

}
