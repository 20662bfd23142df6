using Sysato.AspNetCore.DynamicForm;
using Sysato.AspNetCore.DynamicForm.Controls;
using Sysato.Module.Sys.Api.Resources;
using System.ComponentModel.DataAnnotations;





namespace Sysato.Module.Sys.Api.Controllers.FormItem.Forms;

/// <summary>
/// Field definition form; every field shares the same half-row span of 12, so the fields lay out
/// two per row.
/// </summary>
[DynamicForm("SysFormItemForm", Label ="字段编辑")]
public class SysFormItemForm
{

  [Display(Name = "名称", Description = "名称")]
  [DynamicFormField(Span = 12)]
  public string? Name { get; set; }

  [Display(Name = "表单组ID", Description = "表单组ID")]
  [DynamicFormField(Span = 12)]
  public long FormGroupId { get; set; }

  [Display(Name = "标签", Description = "标签")]
  [DynamicFormField(Span = 12)]
  public string Label { get; set; }

  [Display(Name = "必填", Description = "必填")]
  [DynamicFormField(Span = 12)]
  public bool Required { get; set; }

  /// <summary>
  /// Sent as a string and converted by the controller, with 0 used when it is missing.
  /// SortIndex is the only required field here; Name, Label and FormGroupId may all be left
  /// empty.
  /// </summary>
  [Required(
      AllowEmptyStrings = false,
      ErrorMessageResourceType = typeof(ValidationResource),
      ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
  [Display(Name = "显示顺序", Description = "显示顺序")]
  [DynamicFormField(Span = 12)]
  public string? SortIndex { get; set; }
}
