/*
 * Deletes forms by id together with their form items and form groups, and lists all forms through
 * the form service. Delete and Reset share one sequence: stage the removals, commit the unit of
 * work, then clear the form service cache, so the cache is dropped only after the deletions are
 * saved. Reset then publishes a page-update notice.
 */
using System.ComponentModel.DataAnnotations;
using Sysato.AspNetCore;
using Sysato.AspNetCore.Authorization;
using Sysato.AspNetCore.Utility;
using Sysato.Module.Sys.Api.Services;
using Sysato.Module.Sys.Domain;
using Sysato.Module.Sys.Query;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Moonlit;
using Moonlit.Messaging;

namespace Sysato.Module.Sys.Api.Controllers.Form;

[SysatoApi("sys-form")]
[Resource("sys-form")]
[ResourceAuthorize]
[DefaultHttpPost]
[Display(Name  ="表单管理")]
public class SysFormController
{
  SysFormService _sysFormService;
  ISysAppRepository<SysForm> _iFormRepo;
  ISysAppRepository<SysFormItem> _iFormItemRepo;
  Moonlit.Data.IUnitOfWork _unitOfWork;
  ISysAppRepository<SysFormGroup> _iFormGroupRepo;

  /// <summary>
  /// Items and groups are matched by FormId and removed before the forms themselves, so no child
  /// row is left under a deleted form. Ids that match nothing are skipped, and an empty Ids list
  /// deletes nothing. The caller commits the unit of work afterwards.
  /// </summary>
  private async Task DeleteFormByIds(IdsInput<long> input)
  {
     // ToList loads the rows before any Delete call, so the query is not enumerated while rows are
     // being removed.
     var formItems =  _iFormItemRepo.GetQuery().Where(x=> input.Ids.Contains(x.FormId)).ToList();
     formItems.ForEach(x=> _iFormItemRepo.Delete(x));
     var formGroups =  _iFormGroupRepo.GetQuery().Where(x=> input.Ids.Contains(x.FormId)).ToList();
     formGroups.ForEach(x=> _iFormGroupRepo.Delete(x));
     var forms = _iFormRepo.GetQuery().Where(x=> input.Ids.Contains(x.Id)).ToList();
     forms.ForEach(x=> _iFormRepo.Delete(x));
  }

  [Route("Delete")]
  [Display(Name  ="删除")]
  public async Task Delete(IdsInput<long> input)
  {
    await DeleteFormByIds(input);
    await _unitOfWork.CommitAsync();
    // Clearing comes after the commit so the form service cache is not dropped before the
    // deletions are saved.
    await _sysFormService.ClearCache();
  }

  [Route("Reset")]
  [Display(Name  ="重置")]
  public async Task Reset(IdsInput<long> input,[FromServices]IMessageBus messageBus)
  {
    await DeleteFormByIds(input);
    await _unitOfWork.CommitAsync();
    await _sysFormService.ClearCache();
    // 表单重置之后，所有使用到该表单的页面都会重新更新
    await messageBus.PublishAsync<SysNoticeMessage>(new SysNoticeMessage()
              {
                NoticeType=SysatoNoticeType.PageUpdate
              });
  }

  public SysFormController(SysFormService sysFormService,ISysAppRepository<SysForm> iFormRepo ,ISysAppRepository<SysFormItem> iFormItemRepo,Moonlit.Data.IUnitOfWork unitOfWork,ISysAppRepository<SysFormGroup>iFormGroupRepo)
  {
    _sysFormService = sysFormService;
    _iFormRepo=iFormRepo;
    _iFormItemRepo = iFormItemRepo;
    _unitOfWork = unitOfWork;
    _iFormGroupRepo = iFormGroupRepo;
  }
  /// <summary>
  /// Marked AllowAnonymous, unlike Delete and Reset, so it can be reached without signing in.
  /// </summary>
  [Route("get-all")]
  [Display(Name = "获取所有表单")]
  [AllowAnonymous]
  public async Task<object> GetAll()
  {
    return await _sysFormService.GetAll();
  }

}
