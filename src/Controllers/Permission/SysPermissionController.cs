/*
 * Maintains the permission tree. Add creates non-system entries, and Edit updates an entry but
 * leaves the Name and Status of system entries unchanged. SelectTree returns the whole hierarchy,
 * using Name as each node's value. SelectList returns a flat list with Id as the value, which the
 * form uses as its parent picker. Both write endpoints log the entity and then commit once through
 * the unit of work.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Sysato.AspNetCore;
using Sysato.AspNetCore.Authorization;
using Sysato.AspNetCore.Route;
using Sysato.AspNetCore.Utility;
using Sysato.Module.Sys.Api.Controllers.Permission.Form;
using Sysato.Module.Sys.Domain;
using Sysato.Module.Sys.Enumerations;
using Sysato.SelectOptions;
using Sysato.TreeOptions; 
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Moonlit;
using Moonlit.Data;

namespace Sysato.Module.Sys.Api.Controllers.Permission;

/// <summary>
/// 权限策略
/// </summary>
[SysatoApi("sys-permission")]
[ApiController]
[Display(Name = "权限策略")]
[Resource("sys-permission")]
[ResourceAuthorize]
public class SysPermissionController
{
    private readonly ISysAppRepository<SysPermission> _iPermissionRepo;
    private readonly ISysAppRepository<SysRole> _iRoleRepo;
    private readonly ISysAppRepository<SysUser> _iUserRepo;
    private readonly SysAppLogger _sysAppLogger;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ICurrentUserProvider _currentUserProvider;

    public SysPermissionController(ISysAppRepository<SysPermission> iPermissionRepo,
        ISysAppRepository<SysRole> iRoleRepo, ISysAppRepository<SysUser> iUserRepo, SysAppLogger sysAppLogger,
        IUnitOfWork unitOfWork, ICurrentUserProvider currentUserProvider)
    {
        _iPermissionRepo = iPermissionRepo;
        _iRoleRepo = iRoleRepo;
        _iUserRepo = iUserRepo;
        _sysAppLogger = sysAppLogger;
        _unitOfWork = unitOfWork;
        _currentUserProvider = currentUserProvider;
    }

    /// <summary>
    /// 创建
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [Display(Name = "创建")]
    [HttpPost]
    [Route("Add")]
    public async Task Add([FromBody] SysPermissionForm input)
    {
        var permission = new SysPermission();
        // New entries are never system entries, so Edit can later change their Name and Status.
        permission.IsSystem = false;
        permission.IsHidden = input.IsHidden;
        // Type is fixed to the Component route type whatever input.Type holds.
        permission.Type = RouteType.Component.Id;
        permission.Name = input.Name;
        permission.Title = input.Title;
        // .Value throws InvalidOperationException when SortIndex is missing from the body.
        permission.SortIndex = input.SortIndex.Value;
        permission.ParentId = input.ParentId;
        // When no status is supplied, SysNormalStatus.Enabled.Id is passed to
        // InputUtility.GetInputValue as the alternative value.
        permission.Status = InputUtility.GetInputValue(input.Status, SysNormalStatus.Enabled.Id);
        _iPermissionRepo.Add(permission);
        _sysAppLogger.Log(permission, "创建图标");
        await _unitOfWork.CommitAsync();
    }

    /// <summary>
    /// 权限树选择
    /// </summary>
    /// <returns></returns>
    [HttpPost("selectTree")]
    [AllowAnonymous]
    public IEnumerable<TreeDataOptionDto> SelectTree()
    {
        // Loads every permission once into memory, so the recursive tree building runs over this
        // list and needs no query per level.
        var all = _iPermissionRepo.GetQuery().ToList();
        // An entry is a root when ParentId is null or 0. For example, rows {1, parent null}, {2,
        // parent 1} and {3, parent 2} give one root 1 with child 2, which in turn has child 3.
        return all.Where(x => x.ParentId == null || x.ParentId == 0)
            .Select(r => new TreeDataOptionDto
            {
                Value = r.Name,
                Text = r.Title,
                Children = BuildChildren(r, all)
            }).ToList();
    }

    /// <summary>
    /// Builds the children of one node recursively from the in-memory list. A leaf gets an empty
    /// list. An entry whose parent id matches no row and is not 0 never appears in the tree. A
    /// ParentId chain that loops back to itself recurses without end.
    /// </summary>
    private List<TreeDataOptionDto> BuildChildren(SysPermission parent, List<SysPermission> all)
    {
        return
            all.Where(x => x.ParentId == parent.Id)
                ?.Select(r => new TreeDataOptionDto
                {
                    Value = r.Name,
                    Text = r.Title,
                    Children = BuildChildren(r, all)
                }).ToList()
            ?? new List<TreeDataOptionDto>();
    }


    /// <summary>
    /// 权限列表
    /// </summary>
    /// <returns></returns>
    [Route("selectlist")]
    [HttpPost]
    [AllowAnonymous]
    public List<SelectListDto> SelectList()
    {
        // Lists every permission with no status filter. The numeric Id is passed directly as the
        // option value.
        return _iPermissionRepo.GetQuery().ToList()
            .Select(permission => new SelectListDto(permission.Id, permission.Title, null))
            .ToList();
    }

    /// <summary>
    /// 编辑
    /// </summary>
    /// <param name="id"></param>
    /// <param name="input"></param>
    /// <returns></returns>
    [Display(Name = "编辑")]
    [HttpPost]
    [Route("Edit")]
    public async Task Edit(long id, [FromBody] SysPermissionForm input)
    {
        // An unknown id throws MoonlitValidationException before anything is changed.
        var permission = _iPermissionRepo.GetQuery().ById(id) ?? throw new MoonlitValidationException("数据不存在");
        // For system entries, Name and Status keep their stored values.
        if (!permission.IsSystem)
        {
            permission.Name = input.Name;
            permission.Status = InputUtility.GetInputValue(input.Status, SysNormalStatus.Enabled.Id);
        }

        // Title, SortIndex, Remark and IsHidden are overwritten for every entry, system or not.
        permission.Title = input.Title;
        // .Value throws InvalidOperationException when SortIndex is missing.
        permission.SortIndex = input.SortIndex.Value;
        permission.Remark = input.Remark;
        permission.IsHidden = input.IsHidden;
        _sysAppLogger.Log(permission, "更新权限");
        await _unitOfWork.CommitAsync();
    }
}
