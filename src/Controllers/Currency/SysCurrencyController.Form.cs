/*
 * Describes the currency create and edit form. Its attributes mark name, code and status as
 * required, taking messages from ValidationResource, and bind status to the sys_normal_status
 * dictionary as a radio group. CopyPropertiesTo merges the four fields into a SysCurrency through
 * InputUtility.GetInputValue, and CopyPropertiesFrom fills the form from an entity.
 * SysCurrencyController calls CopyPropertiesTo in both Add and Edit.
 */
using System.ComponentModel.DataAnnotations;

using Sysato.AspNetCore.DynamicForm;
using Sysato.AspNetCore.DynamicForm.Controls;
using Sysato.AspNetCore.Utility;
using Sysato.Module.Sys.Api.Resources;
using Sysato.Module.Sys.Domain;
using Sysato.ObjectMapping;

namespace Sysato.Module.Sys.Api.Controllers.Currency;

[TypeMapping(TargetType = typeof(SysCurrency))]
[DynamicForm(Name = "SysCurrencyForm", Label = "系统用户")]
public class SysCurrencyForm
{
    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationResource),
        ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    [Display(Name = "币种名称", Description = "币种名称")]
    public string? Name { get; set; }

    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationResource),
        ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    [Display(Name = "编码", Description = "编码")]
    public string? Code { get; set; }

    /// <summary>
    /// SortIndex is the only optional field; the currency select list later treats a null value as
    /// 0 when ordering.
    /// </summary>
    [Display(Name = "排序", Description = "排序")]
    public int? SortIndex { get; set; }

    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationResource),
        ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    [Display(Name = "状态", Description = "")]
    [RadioGroup("dict:sys_normal_status")]
    public int? Status { get; set; }


    /// <summary>
    /// Returns the form, not the entity, so the caller keeps using the target reference it passed
    /// in.
    /// </summary>
    public SysCurrencyForm CopyPropertiesTo(SysCurrency target)
    {
        target.Name = InputUtility.GetInputValue(Name, target.Name);
        target.Code = InputUtility.GetInputValue(Code, target.Code);
        target.SortIndex = InputUtility.GetInputValue(SortIndex, target.SortIndex);
        target.Status = InputUtility.GetInputValue(Status, target.Status);
        return this;
    }

    public SysCurrencyForm CopyPropertiesFrom(SysCurrency target)
    {
        Name = target.Name;
        Code = target.Code;
        SortIndex = target.SortIndex;
        Status = target.Status;

        return this;
    }
}
