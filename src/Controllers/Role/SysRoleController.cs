/*
 * Manages user roles. SelectList lists enabled roles as id and name pairs for any caller, Add
 * creates a role, and Edit updates one. Both write paths pass Name, Code, Permission and IsEnabled
 * through GetInputValue with the entity's current value, log the entity, and then commit through
 * the unit of work. After its commit, Edit also calls RemoveCache on the role query for that id.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Sysato.AspNetCore;
using Sysato.AspNetCore.Authorization;
using Sysato.AspNetCore.Utility;
using Sysato.Module.Sys.Domain;
using Sysato.Module.Sys.Query;
using Sysato.SelectOptions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Moonlit;
using Moonlit.Data;

namespace Sysato.Module.Sys.Api.Controllers.Role;

/// <summary>
/// 用户角色管理
/// </summary>
[SysatoApi("sys-role")]
[Resource("sys-role")]
[ResourceAuthorize]
[DefaultHttpPost]
[Display(Name = "用户角色")]
public class SysRoleController
{
    private readonly ISysAppRepository<SysRole> _iRoleRepo;
    private readonly SysAppLogger _sysAppLogger;
    private readonly IUnitOfWork _unitOfWork;
    private readonly SysRoleQuery _sysRoleQuery;

    public SysRoleController(ISysAppRepository<SysRole> iRoleRepo, SysAppLogger sysAppLogger,IUnitOfWork unitOfWork,SysRoleQuery sysRoleQuery)
    {
        _iRoleRepo = iRoleRepo;
        _sysAppLogger = sysAppLogger;
        _unitOfWork = unitOfWork;
        _sysRoleQuery = sysRoleQuery;
    }

    [AllowAnonymous]
    [Route("selectlist")]
    public List<SelectListDto> SelectList()
    {
        // Only roles with IsEnabled true appear. The filter runs in the query, and the DTO
        // projection runs in memory after ToList.
        return _iRoleRepo.GetQuery().Where(x=> x.IsEnabled).ToList().Select(x => new SelectListDto(x.Id,x.Name)).ToList();
    }

    /// <summary>
    /// 创建
    /// </summary>
    /// <returns></returns>
    [Route(nameof(Add))]
    [Display(Name = "创建")]
    public async Task Add([FromBody] SysRoleForm input)
    {
        // A new role starts with default field values, and those defaults are what GetInputValue
        // receives as the current values below.
        var target = new SysRole();
        target.Name = input.Name.GetInputValue(target.Name);
        target.Code = input.Code.GetInputValue(target.Code);
        target.Permission = input.Permission.GetInputValue(target.Permission);
        target.IsEnabled = input.IsEnabled.GetInputValue(target.IsEnabled);
        _iRoleRepo.Add(target);
        _sysAppLogger.Log(target, "创建角色");
        await _unitOfWork.CommitAsync();
    }

    /// <summary>
    /// 编辑
    /// </summary>
    /// <returns></returns>
    [Route(nameof(Edit))]
    [Display(Name = "编辑")]
    public async Task Edit(long id, [FromBody] SysRoleForm input)
    {
        // An unknown id turns into a validation error before any field is touched.
        var target = _iRoleRepo.GetQuery().ById(id) ?? throw new MoonlitValidationException("数据不存在");
        target.Name = input.Name.GetInputValue(target.Name);
        target.Code = input.Code.GetInputValue(target.Code);
        target.Permission = input.Permission.GetInputValue(target.Permission);
        target.IsEnabled = input.IsEnabled.GetInputValue(target.IsEnabled);
        _sysAppLogger.Log(target, "更新角色资料");
        await _unitOfWork.CommitAsync();
        // RemoveCache runs only after CommitAsync completes. If the commit throws, this line is
        // not reached and the cached entry for the role is left as it was.
        await _sysRoleQuery.RemoveCache(id);
    }
}
