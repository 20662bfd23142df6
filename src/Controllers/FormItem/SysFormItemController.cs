/*
 * Updates one form field's group, label, required flag and sort order from a SysFormItemForm,
 * marks it as changed by a user, logs it and commits. An unknown id is rejected before anything is
 * changed.
 */
using System.ComponentModel.DataAnnotations;
using Sysato.AspNetCore;
using Sysato.AspNetCore.Authorization;
using Sysato.AspNetCore.DynamicForm;
using Sysato.AspNetCore.DynamicForm.Controls;
using Sysato.AspNetCore.Utility;
using Sysato.Module.Sys.Api.Controllers.FormItem.Forms;
using Sysato.Module.Sys.Api.Resources;
using Sysato.Module.Sys.Domain;
using Microsoft.AspNetCore.Mvc;
using Moonlit;
using Moonlit.Data;

namespace Sysato.Module.Sys.Api.Controllers.FormItem;




[ApiController]
[ResourceAuthorize]
[SysatoApi("sys-form-item")]
[Resource("sys-form-item")]
[Display(Name  ="表单字段")]
public class SysFormItemController
{
    ISysAppRepository<SysFormItem> _iFormItemRepo;
    SysAppLogger _sysAppLogger;
    IUnitOfWork _unitOfWork;

    public SysFormItemController(ISysAppRepository<SysFormItem> iFormItemRepo,SysAppLogger sysAppLogger,IUnitOfWork unitOfWork)
    {
        _iFormItemRepo = iFormItemRepo;
        _sysAppLogger = sysAppLogger;
        _unitOfWork = unitOfWork;
    }

 

    [Route("Edit")]
    [HttpPost]
    [Display(Name  ="字段编辑")]
    public async Task Edit(long id, [FromBody] SysFormItemForm input)
    {
        // A null from ById means no row has this id, and it becomes the "数据不存在" validation error.
        SysFormItem? formItem = _iFormItemRepo.GetQuery().ById(id) ?? throw new MoonlitValidationException("数据不存在");
        formItem.FormGroupId=input.FormGroupId;
      formItem.Label = input.Label;
      formItem.Required = input.Required;
      
      formItem.SortIndex = InputUtility.GetInputValue(input.SortIndex, 0);
      // Set on every edit, even when the submitted values equal the stored ones.
      formItem.IsUserChanged = true;
      _sysAppLogger.Log(formItem, "更新图标资料");
      // The new values are only assigned to the loaded entity; there is no explicit update call,
      // and this commit is what saves them.
      await _unitOfWork.CommitAsync();
    }
}
