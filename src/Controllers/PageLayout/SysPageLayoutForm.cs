/*
 * Request body and dynamic form for page layouts. Layout is edited in a ten-row textarea and holds
 * the JSON array of node objects that the page detail endpoint parses. The CopyPropertiesTo and
 * CopyPropertiesFrom methods work like those on the page form.
 */
using System.ComponentModel.DataAnnotations;
using Sysato.AspNetCore.DynamicForm;
using Sysato.AspNetCore.DynamicForm.Controls;
using Sysato.AspNetCore.Utility;
using Sysato.Module.Sys.Api.Resources;
using Sysato.Module.Sys.Domain;
using Sysato.ObjectMapping;

namespace Sysato.Module.Sys.Api.Controllers.PageLayout;

[DynamicForm(Name = nameof(SysPageLayoutForm))]
[TypeMapping(TargetType = typeof(SysPageLayout))]
public class SysPageLayoutForm
{
    /// <summary>
    /// 名称
    /// </summary>
    [Display(Name = "名称", Description = "名称")]
    public string Label { get; set; }

    /// <summary>
    /// 页面布局
    /// </summary>
    [Display(Name = "布局内容", Description = "布局内容")]
    [Textarea(Rows = 10)]
    public string Layout { get; set; }

    /// <summary>
    /// 状态
    /// </summary>
    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationResource),
        ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    [Display(Name = "状态", Description = "状态")]
    [RadioGroup("sys-dict-item/selectlist", OptionsArg = "type: 'sys_normal_status'")]
    public int? Status { get; set; }

    /// <summary>
    /// Runs Label, Layout and Status through InputUtility.GetInputValue against the entity's
    /// current values, then writes the results onto the entity.
    /// </summary>
    public SysPageLayoutForm CopyPropertiesTo(SysPageLayout target)
    {
        target.Label = InputUtility.GetInputValue(Label, target.Label);
        target.Layout = InputUtility.GetInputValue(Layout, target.Layout);
        target.Status = InputUtility.GetInputValue(Status, target.Status);
        return this;
    }

    /// <summary>
    /// Fills the form with the entity's three values as they are.
    /// </summary>
    public SysPageLayoutForm CopyPropertiesFrom(SysPageLayout target)
    {
        Label = target.Label;
        Layout = target.Layout;
        Status = target.Status;
        return this;
    }
}
