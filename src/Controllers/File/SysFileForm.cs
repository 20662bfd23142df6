/*
 * Edit form for a stored file, mapped to SysFile. Only the name and group can be changed through
 * it; URL, bucket, type and extension keep the values set at upload.
 */
using Sysato.AspNetCore.DynamicForm;
using Sysato.AspNetCore.DynamicForm.Controls;
using Sysato.AspNetCore.Utility;
using Sysato.Module.Sys.Api.Resources;
using Sysato.Module.Sys.Domain;
using Sysato.ObjectMapping;
using System.ComponentModel.DataAnnotations;

namespace Sysato.Module.Sys.Api.Controllers.File;

[DynamicForm(nameof(SysFileForm), Label = "文件")]
[TypeMapping(TargetType = typeof(SysFile))]
public class SysFileForm {
    //非必填
    [Display(Name = "文件名", Description = "文件名")]
    public string? Name { get; set; }

    /// <summary>
    /// A group must be chosen; the options come from the file-group select-list endpoint.
    /// </summary>
    [Required(
    AllowEmptyStrings = false,
    ErrorMessageResourceType = typeof(ValidationResource),
    ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    [Display(Name = "文件组", Description = "文件组")]
    [SelectList("sys-file-group/selectlist")]
    public long? FileGroupId { get; set; }
    /// <summary>
    /// Both values pass through GetInputValue together with the entity's current value.
    /// </summary>
    public SysFileForm CopyPropertiesTo(SysFile target)
    {
        target.Name = this.Name.GetInputValue(target.Name);
        target.FileGroupId = this.FileGroupId.GetInputValue(target.FileGroupId);
        return this;
    }
    public SysFileForm CopyPropertiesFrom(SysFile target)
    {
        this.Name = target.Name;
        this.FileGroupId = target.FileGroupId;
        return this;
    }

}
