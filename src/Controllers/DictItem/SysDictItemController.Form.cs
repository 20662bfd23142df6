/*
 * Defines the dictionary item form: label, value, sort order and status are required, while image
 * upload and tag style are optional. CopyPropertiesTo merges every field except Value into a
 * SysDictItem, because Value is marked IgnoreTo and SysDictItemController decides for itself when
 * to write it. CopyPropertiesFrom copies all six fields back, Value included.
 */
using System.ComponentModel.DataAnnotations;

using Sysato.AspNetCore.DynamicForm;
using Sysato.AspNetCore.DynamicForm.Controls;
using Sysato.AspNetCore.Utility;
using Sysato.Module.Sys.Api.Resources;
using Sysato.Module.Sys.Domain;
using Sysato.ObjectMapping;

namespace Sysato.Module.Sys.Api.Controllers.DictItem;

[TypeMapping(TargetType = typeof(SysDictItem))]
[DynamicForm(Name = "SysDictItemForm")]
public class SysDictItemForm
{
    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationResource),
        ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    [Display(Name = "标签", Description = "标签")]
    public string Label { get; set; }

    [Display(Name = "图片", Description = "图片")]
    [Image("${oss-bucket}", "/dict", Max = 1)]
    public string Image { get; set; }

    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationResource),
        ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    [Display(Name = "值", Description = "")]
    [IgnoreTo]
    public string Value { get; set; }

    [Display(Name = "样式", Description = "样式")]
    [RadioGroup("/sys-dict-item/tagStyleList", OptionsArg = "type: 'sys_normal_status'")]
    public string TagStyle { get; set; }

    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationResource),
        ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    [Display(Name = "排序", Description = "")]
    public int? SortIndex { get; set; }

    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationResource),
        ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    [Display(Name = "状态", Description = "状态")]
    [RadioGroup("sys-dict-item/selectlist", OptionsArg = "type: 'sys_normal_status'")]
    public int? Status { get; set; }

    /// <summary>
    /// Value is left out here; Add always copies it from the form, and Edit does so only when the
    /// dictionary is not a system one.
    /// </summary>
    public SysDictItemForm CopyPropertiesTo(SysDictItem target)
    {
        target.Label = InputUtility.GetInputValue(Label, target.Label);
        target.Image = InputUtility.GetInputValue(Image, target.Image);
        target.TagStyle = InputUtility.GetInputValue(TagStyle, target.TagStyle);
        target.SortIndex = InputUtility.GetInputValue(SortIndex, target.SortIndex);
        target.Status = InputUtility.GetInputValue(Status, target.Status);

        return this;
    }

    public SysDictItemForm CopyPropertiesFrom(SysDictItem target)
    {
        Label = target.Label;
        Image = target.Image;
        Value = target.Value;
        TagStyle = target.TagStyle;
        SortIndex = target.SortIndex;
        Status = target.Status;

        return this;
    }
}
