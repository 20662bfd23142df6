/*
 * Describes the editable banner fields and maps them to and from SysBanner. Attributes declare
 * each field's control: dictionary-backed select lists and a radio group, an image field, and
 * required checks on HrefType, BannerScope and Status. CopyPropertiesTo writes the form onto an
 * entity, as the banner controller does for both Add and Edit, while CopyPropertiesFrom fills the
 * form from an entity. Both return the form so calls can be chained.
 */
using System.ComponentModel.DataAnnotations;
using Sysato.Module.Sys.Domain;
using Sysato.Module.Sys.Api.Resources;
using Sysato.ObjectMapping;
using Sysato.AspNetCore.DynamicForm;
using Sysato.AspNetCore.DynamicForm.Controls;
using Sysato.AspNetCore.Utility;

namespace Sysato.Module.Sys.Api.Controllers.Banner;

[TypeMapping(TargetType = typeof(SysBanner))]
[DynamicForm(Name = "SysBannerForm", Label = "系统用户")]
public class SysBannerForm
{
    [Display(Name = "标签", Description = "标签")]
    public string? Label { get; set; }

    [Display(Name = "图片", Description = "图片")]
    [Image("${oss-bucket}", "/sys-banner", Max = 1)]
    public string? ImageUrl { get; set; }

    [Display(Name = "跳转链接", Description = "跳转链接")]
    public string? Href { get; set; }

    /// <summary>
    /// HrefType is nullable so Required can reject a missing value; AllowEmptyStrings applies only
    /// to strings and has no effect on this int.
    /// </summary>
    [SelectList("dict:sys_href_type")]
    [Required(AllowEmptyStrings = false, ErrorMessageResourceName = nameof(ValidationResource.RequiredInput), ErrorMessageResourceType = typeof(ValidationResource))]
    [Display(Name = "跳转方式", Description = "跳转方式")]
    public int? HrefType { get; set; }

    [Display(Name = "描述", Description = "描述")]
    public string? Desc { get; set; }

    [SelectList("dict:sys_banner_scope")]
    [Required(AllowEmptyStrings = false, ErrorMessageResourceName = nameof(ValidationResource.RequiredInput), ErrorMessageResourceType = typeof(ValidationResource))]
    [Display(Name = "标签适用范围", Description = "标签适用范围")]
    public int? BannerScope { get; set; }

    [Display(Name = "排序", Description = "排序")]
    public string? SortIndex { get; set; }

    [RadioGroup("dict:sys_normal_status")]
    [Required(AllowEmptyStrings = false, ErrorMessageResourceName = nameof(ValidationResource.RequiredInput), ErrorMessageResourceType = typeof(ValidationResource))]
    [Display(Name = "状态", Description = "")]
    public int? Status { get; set; }

    /// <summary>
    /// Each entity property is overwritten with GetInputValue's result, which receives both the
    /// posted value and the entity's current value, so the choice between the two is made there
    /// rather than here.
    /// </summary>
    public SysBannerForm CopyPropertiesTo(SysBanner target)
    {
        target.Label = this.Label.GetInputValue(target.Label);
        target.ImageUrl = this.ImageUrl.GetInputValue(target.ImageUrl);
        target.Href = this.Href.GetInputValue(target.Href);
        target.HrefType = this.HrefType.GetInputValue(target.HrefType);
        target.Desc = this.Desc.GetInputValue(target.Desc);
        target.BannerScope = this.BannerScope.GetInputValue(target.BannerScope);
        target.SortIndex = this.SortIndex.GetInputValue(target.SortIndex);
        target.Status = this.Status.GetInputValue(target.Status);
        return this;
    }

    /// <summary>
    /// Copies every field as it stands, nulls included, without going through GetInputValue as
    /// CopyPropertiesTo does.
    /// </summary>
    public SysBannerForm CopyPropertiesFrom(SysBanner target)
    {
        this.Label = target.Label;
        this.ImageUrl = target.ImageUrl;
        this.Href = target.Href;
        this.HrefType = target.HrefType;
        this.Desc = target.Desc;
        this.BannerScope = target.BannerScope;
        this.SortIndex = target.SortIndex;
        this.Status = target.Status;
        return this;
    }
}
