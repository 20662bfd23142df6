/*
 * Serves the back-office menu: it builds the route tree a signed-in user may see, gives flat and
 * tree option lists of menus for pickers, and creates and edits menu records from SysMenuForm.
 * GetRouters filters enabled menus by type and permission, then BuildRouteEntry turns each root
 * menu into a RouteEntry and recurses into the children of directories. SelectTree and
 * BuildChildren build the same parent-child shape for the parent picker, where a ParentId of null
 * or 0 marks a root. Add and Edit copy form fields onto the entity, log it and commit.
 */
using System.ComponentModel.DataAnnotations;
using Sysato.AspNetCore;
using Sysato.AspNetCore.Authorization;
using Sysato.AspNetCore.DynamicForm;
using Sysato.AspNetCore.DynamicForm.Controls;
using Sysato.AspNetCore.Route;
using Sysato.AspNetCore.Utility;
using Sysato.Module.Sys.Api.Resources;
using Sysato.Module.Sys.Domain;
using Sysato.Module.Sys.Enumerations;
using Sysato.Module.Sys.Query;
using Sysato.SelectOptions;
using Sysato.TreeOptions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Moonlit;

namespace Sysato.Module.Sys.Api.Controllers.Menu;




[ApiController]
[ResourceAuthorize]
[SysatoApi("sys-menu")]
[Resource("sys-menu")]
[Display(Name  ="后台菜单")]
public class SysMenuController
{
    private ISysAppRepository<SysMenu> _menuRepo;
    private SysUserQuery _sysUserQuery;
    private SysAppLogger _sysAppLogger;
    private Moonlit.Data.IUnitOfWork _unitOfWork;
    private SysUserAuthQuery _authQuery;
    private ICurrentUserProvider _currentUserProvider;

    public SysMenuController(ISysAppRepository<SysMenu> iMenuRepo,SysUserQuery sysUserQuery,SysAppLogger sysAppLogger,Moonlit.Data.IUnitOfWork unitOfWork,SysUserAuthQuery authQuery ,ICurrentUserProvider currentUserProvider)
    {
        _menuRepo = iMenuRepo;
        _sysUserQuery = sysUserQuery;
        _sysAppLogger = sysAppLogger;
        _unitOfWork = unitOfWork;
        _authQuery = authQuery;
        _currentUserProvider = currentUserProvider;
    }

    /// <summary>
    /// Requires only a signed-in user; the result is trimmed to that user's permissions rather than
    /// refused.
    /// </summary>
    [Route("get-routers")]
    [HttpPost]
    [Authorize]
    public async Task<List<RouteEntry>> GetRouters()
    {
        var user = await this._sysUserQuery.GetSysUser(this._currentUserProvider.GetCurrentUser().Id);
        var permissions = await this._authQuery.GetPermissionsByUserId(user.Id);

        // The status filter runs in the query and the rest runs in memory. A menu is kept if it is
        // a directory, has blank Perms, or any of the user's permissions passes TestPermission
        // against its Perms. Directories skip the check, so a directory whose children are all
        // filtered out still appears, with an empty Children list.
        var menus = _menuRepo.GetQuery().Where(x=>x.Status==SysNormalStatus.Enabled.Id).ToList().Where(menu => menu.Type == SysMenuType.Directory.Id ||  string.IsNullOrWhiteSpace(menu.Perms)||
        permissions.Any(p => PermissionUtil.TestPermission(p, menu.Perms))).ToList();

        // Roots have ParentId null or 0 and are ordered by SortIndex, with null SortIndex values
        // sorting first. A menu whose parent was filtered out is dropped, because children are
        // reached only through their parent.
        var sysMenus = menus.Where(x => x.ParentId == null || x.ParentId == 0).OrderBy(x => x.SortIndex ).Select(c => BuildRouteEntry(c, menus)).ToList();

        return sysMenus;

    }

    /// <summary>
    /// Picks the RouteEntry shape by menu Type. Directories recurse into their children, pages use
    /// their own Component, and layout pages all use one fixed renderer component. Any other type
    /// throws, which fails the whole GetRouters call. Only directories look for children, so menus
    /// placed under a page are never emitted.
    /// </summary>
    private RouteEntry BuildRouteEntry(SysMenu sysMenu, List<SysMenu> all)
    {
        RouteEntry? entry = null;
        if (sysMenu.Type == SysMenuType.Directory.Id)
        {
            entry = new RouteEntry()
            {
                AlwaysShow = true,
                Hidden = sysMenu.IsHidden,
                Name = sysMenu.Name,
                Path = sysMenu.Path,
                Meta = new RouteMeta()
                {
                    Title = sysMenu.Title,
                    NoCache = false,
                    Link = null,
                    Icon = sysMenu.Icon,
                },
                Query = sysMenu.Query,
                Redirect = "noRedirect",
                Type = RouteType.Directory.Id,
            };
            // For a root directory the Component is Layout and the path is made absolute, e.g.
            // "system" becomes "/system". A nested directory gets ParentView and loses a leading
            // slash, e.g. "/tools" becomes "tools".
            if (sysMenu.ParentId == null || sysMenu.ParentId == 0)
            { // 一级目录
                entry.Component = "Layout";//默认是 Layout
                if (!entry.Path.StartsWith("/"))
                {
                    entry.Path = "/" + entry.Path;
                }
            }
            else
            {
                entry.Component = "ParentView"; // 子系统菜单

                if (entry.Path.StartsWith("/"))
                {
                    entry.Path = entry.Path[1..];
                }
            } 
            // Recursing over the already filtered list applies the permission filter at every
            // level. Children are ordered by SortIndex as well.
            entry.Children = all.Where(x => x.ParentId == sysMenu.Id).OrderBy(x => x.SortIndex).Select(c => BuildRouteEntry(c, all)).ToList();
        }
        else if (sysMenu.Type == SysMenuType.Page.Id)
        {
            entry = new RouteEntry()
            {
                AlwaysShow = null,
                Hidden = sysMenu.IsHidden,
                Name = sysMenu.Name,
                Path = sysMenu.Path,
                Query = sysMenu.Query,
                Component = sysMenu.Component,
                Type = RouteType.Component.Id,
                Meta = new RouteMeta()
                {
                    Title = sysMenu.Title,
                    NoCache = false,
                    Link = null,
                    Icon = sysMenu.Icon,
                },
            };
        }
        else if (sysMenu.Type == SysMenuType.LayoutPage.Id)
        {
            // The menu's own Component is ignored here; every layout page is routed to
            // "sys/sys-page/render".
            entry = new RouteEntry()
            {
                AlwaysShow = null,
                Hidden = sysMenu.IsHidden,
                Name = sysMenu.Name,
                Path = sysMenu.Path,
                Query = sysMenu.Query,
                Component = "sys/sys-page/render",
                Type = RouteType.Component.Id,
                Meta = new RouteMeta()
                {
                    Title = sysMenu.Title,
                    NoCache = false,
                    Link = null,
                    Icon = sysMenu.Icon,
                },
            };
        }

        // Reached only when Type matched none of the three branches above.
        if (entry == null)
        {
            throw new MoonlitValidationException($"菜单{sysMenu.Name}类型{sysMenu.Type}不支持");
        }

        return entry;
    }


    /// <summary>
    /// New menus always have IsSystem false, so Edit may later change their Path and Type. Status
    /// falls back to the Enabled id when none is given.
    /// </summary>
    [Route("Add")]
    [HttpPost]
    [Display(Name = "创建")]
    public async Task Add([FromBody] SysMenuForm input)
    {
        SysMenu sysMenu = new SysMenu();
        sysMenu.Name = input.Name;
        sysMenu.IsSystem = false;
        sysMenu.IsFrame = false;
        sysMenu.Path = input.Path;
        sysMenu.Type = RouteType.Component.Id;
        sysMenu.Icon = input.Icon;

        sysMenu.Title = input.Title;
        sysMenu.ParentId = input.ParentId;
        // Reads Type.Value, so it depends on Type being present, which the form's Required
        // attribute demands.
        sysMenu.Type = input.Type.Value;
        sysMenu.SortIndex = input.SortIndex;
        sysMenu.Remark = input.Remark;
        sysMenu.Status = InputUtility.GetInputValue(input.Status, SysNormalStatus.Enabled.Id);
        _menuRepo.Add(sysMenu);
        _sysAppLogger.Log(sysMenu, "创建图标");
        await _unitOfWork.CommitAsync();
    }

    /// <summary>
    /// Returns every menu as an id and title pair, whatever its status, without requiring sign-in.
    /// </summary>
    [Route("selectlist")]
    [HttpPost]
    [AllowAnonymous]
    public List<SelectListDto> SelectList()
    {

        var dtos = _menuRepo.GetQuery().ToList().Select(menu => new SelectListDto(menu.Id, menu.Title)).ToList();

        return dtos;
    }

    /// <summary>
    /// Loads every menu once and builds the tree in memory. SysMenuForm's ParentId picker calls
    /// this route.
    /// </summary>
    [Route("selecttree")]
    [HttpPost]
    [AllowAnonymous]
    public List<TreeDataOptionDto> SelectTree()
    {
        var all = _menuRepo.GetQuery().ToList();
        
        var dtos = all.Where(x => x.ParentId == null || x.ParentId == 0).Select(r => new TreeDataOptionDto()
        {
            Value = r.Id,
            Text = r.Title,
            Children = BuildChildren(r, all),

        }).ToList();
        return dtos;
    }

    /// <summary>
    /// Unlike BuildRouteEntry, this keeps no ordering and recurses into menus of every type.
    /// </summary>
    List<TreeDataOptionDto> BuildChildren(SysMenu sysMenu, List<SysMenu> all)
    {
        var dtos = all.Where(x => x.ParentId == sysMenu.Id).Select(r => new TreeDataOptionDto()
        {
            Value = r.Id,
            Text = r.Title,
            Children = BuildChildren(r, all),

        }).ToList();
        return dtos;
    }


    /// <summary>
    /// System menus keep their Path and Type. All other fields are overwritten from the input, so
    /// an omitted ParentId becomes null and turns the menu into a root.
    /// </summary>
    [Route("Edit")]
    [HttpPost]
    [Display(Name = "编辑")]
    public async Task Edit(long id, [FromBody] SysMenuForm input)
    {
        SysMenu? sysMenu = _menuRepo.GetQuery().ById(id) ?? throw new MoonlitValidationException("数据不存在");
        if (!sysMenu.IsSystem)
        {
            sysMenu.Path = input.Path;
            sysMenu.Type = input.Type.Value;
        }

        sysMenu.Icon = input.Icon;
        sysMenu.Title = input.Title;
        sysMenu.SortIndex = input.SortIndex;
        sysMenu.Remark = input.Remark;
        sysMenu.IsHidden = input.IsHidden;
        sysMenu.ParentId = input.ParentId;
        sysMenu.Status = InputUtility.GetInputValue(input.Status, SysNormalStatus.Enabled.Id);
        _sysAppLogger.Log(sysMenu, "更新图标资料");
        await _unitOfWork.CommitAsync();
    }
}

/// <summary>
/// These attributes drive both validation and the generated form. Type and Status are nullable, so
/// a missing value fails the Required check instead of quietly becoming 0.
/// </summary>
[DynamicForm(Name = "SysMenuForm", Label = "菜单")]
public class SysMenuForm
{
    [Display(Name = "菜单名称" ,Description="菜单名称")]
    [DynamicFormField(Span = 12)]
    [Required(AllowEmptyStrings = false,ErrorMessageResourceType= typeof(ValidationResource),ErrorMessageResourceName =nameof(ValidationResource.RequiredInput))]

    public string Name { get; set; }

    [Display(Name = "菜单标题", Description = "菜单标题")]
    [DynamicFormField(Span = 12)]
    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationResource), ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    public string Title { get; set; }

    /// <summary>
    /// Options come from the sys_menu_type dictionary. The chosen value is what BuildRouteEntry
    /// branches on.
    /// </summary>
    [Display(Name = "类型", Description = "类型")]
    [RadioGroup("dict:sys_menu_type")]
    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationResource), ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    [DynamicFormField(Span = 12)]
    public int? Type { get; set; }

    [Display(Name = "路由地址", Description = "路由地址")]
    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationResource), ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    [DynamicFormField(Span = 12)]
    public string Path { get; set; }

    [Display(Name = "隐藏", Description = "是否隐藏")]
    [DynamicFormField(Span = 12)]
    public bool IsHidden { get; set; }

    [Display(Name = "菜单图标", Description = "菜单图标")]
    [SelectList("sys-svg-icon/selectlist")] //唯一URL,返回 {value:string,text:string}[]
    [DynamicFormField(Span = 12)]
    public string? Icon { get; set; }

    /// <summary>
    /// Not required. A null value is stored as null and sorts before every number when routes are
    /// ordered.
    /// </summary>
    [Display(Name = "显示顺序", Description = "显示顺序")]
    [DynamicFormField(Span = 12)]
    public int? SortIndex { get; set; }

    [Display(Name = "备注", Description = "备注")]
    [DynamicFormField(Span = 24)]
    [Textarea]
    public string? Remark { get; set; }

    /// <summary>
    /// Picked from this controller's selecttree route. Leaving it empty makes the menu a root.
    /// </summary>
    [Display(Name = "父菜单ID", Description = "父菜单ID")]
    [DynamicFormField(Span = 24)]
    [Tree("sys-menu/selecttree", CheckStrictly = true)]
    public long? ParentId { get; set; }

    /// <summary>
    /// Add and Edit both use the Enabled id as the fallback value when Status is passed to
    /// InputUtility.GetInputValue.
    /// </summary>
    [Display(Name = "状态", Description = "状态")]
    [RadioGroup("dict:sys_normal_status")]
    [DynamicFormField(Span = 12)]
    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationResource), ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    public int? Status { get; set; }
}
