/*
 * Creates, edits and lists file groups. Add and Edit copy a SysFileGroupForm onto an entity, write
 * an audit entry and commit. SelectList feeds the group dropdown of the file form and needs no
 * authorization.
 */
using Sysato.AspNetCore;
using Sysato.AspNetCore.Authorization;
using Sysato.Module.Sys.Domain;
using Sysato.SelectOptions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Moonlit;
using Moonlit.Data;
using System.ComponentModel.DataAnnotations;

namespace Sysato.Module.Sys.Api.Controllers.FileGroup;

[Resource("sys-file-group")]
[SysatoApi("sys-file-group")]
[Display(Name = "文件管理")]
[DefaultHttpPost]
[ResourceAuthorize]
public class SysFileGroupController : ControllerBase
{
    private ISysAppRepository<SysFileGroup> _iFileGroupRepo;
    private IUnitOfWork _unitOfWork;
    private SysAppLogger _sysAppLogger;

    public SysFileGroupController(
       ISysAppRepository<SysFileGroup> iFileGroupRepo,
       IUnitOfWork unitOfWork,
       SysAppLogger sysAppLogger)
    {
        this._iFileGroupRepo = iFileGroupRepo;
        this._unitOfWork = unitOfWork;
        this._sysAppLogger = sysAppLogger;
    }

    [Route("Add")]
    [Display(Name = "创建")]
    public async Task Add([FromBody] SysFileGroupForm form)
    {
        var model = new SysFileGroup();
        form.CopyPropertiesTo(model);
        this._iFileGroupRepo.Add(model);
        this._sysAppLogger.Log(model, "创建文件组");
        await this._unitOfWork.CommitAsync();
    }

    [Route("Edit")]
    [Display(Name = "编辑")]
    public async Task Edit(long id, [FromBody] SysFileGroupForm form)
    {
        // A missing id raises a validation error before any change is made.
        var model = this._iFileGroupRepo.GetQuery().ById(id) ?? throw new MoonlitValidationException("数据不存在");
        form.CopyPropertiesTo(model);
        // The audit entry is logged before the commit so it is saved along with the edit.
        this._sysAppLogger.Log(model, "更新文件组");
        await this._unitOfWork.CommitAsync();
    }
    [Route("selectlist")]
    [AllowAnonymous]
    public List<SelectListDto> SelectList()
    {
        // ToList runs the query first, so every group is loaded and sorted by SortIndex in memory.
        // Each option uses the group id as a string for its value and the name as its label.
        return this._iFileGroupRepo.GetQuery().ToList().OrderBy(x => x.SortIndex).Select(x => new SelectListDto(x.Id.ToString(), x.Name)).ToList();
    }
}
