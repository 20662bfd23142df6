using Sysato.AspNetCore.DynamicForm;
using Sysato.AspNetCore.DynamicForm.Controls;





namespace Sysato.Module.Sys.Api.Controllers.FormItem.Forms;

[DynamicForm(Label="字段编辑")]
public class SysFormItemForm
{
  public long FormGroupId { get; set; }

  public string Label { get; set; }

  public bool Required { get; set; }

  /// <summary>
  /// Sent as a string and converted by the controller, with 0 used when it is missing.
  /// </summary>
  public string? SortIndex { get; set; }
}
