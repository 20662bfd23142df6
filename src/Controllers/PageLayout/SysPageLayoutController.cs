/*
 * Serves the page layout endpoints. The Layout text stored here is what the page controller's
 * GetDetail later parses into nodes. Add and Edit follow the same pattern as pages: they build or
 * load a SysPageLayout, log it, and commit once through the unit of work. SelectList supplies the
 * options for the LayoutId picker on the page form.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Sysato.AspNetCore;
using Sysato.AspNetCore.Authorization;
using Sysato.Module.Sys.Domain;
using Sysato.Module.Sys.Enumerations;
using Sysato.SelectOptions;
using Sysato.TreeOptions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Moonlit;
using Moonlit.Boot.Swashbuckle;
using Moonlit.Data;

namespace Sysato.Module.Sys.Api.Controllers.PageLayout;

/// <summary>
/// 页面布局
/// </summary>
[SysatoApi("sys-page-layout")]
[Display(Name = "页面布局")]
[Resource("sys-page-layout")]
[ResourceAuthorize]
public class SysPageLayoutController
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly ISysAppRepository<SysPageLayout> _iPageLayoutRepo;

    public SysPageLayoutController(IUnitOfWork unitOfWork, ISysAppRepository<SysPageLayout> iPageLayoutRepo)
    {
        _unitOfWork = unitOfWork;
        _iPageLayoutRepo = iPageLayoutRepo;
    }

    /// <summary>
    /// 创建
    /// </summary>
    /// <param name="input"></param>
    /// <param name="dictId"></param>
    /// <param name="sysAppLogger"></param>
    /// <returns></returns>
    [ApiScope("admin")]
    [Display(Name = "创建")]
    [HttpPost]
    [Route("Add")]
    public async Task Add([FromBody] SysPageLayoutForm input, long dictId,
        [FromServices] SysAppLogger sysAppLogger)
    {
        var entity = new SysPageLayout();
        entity.Label = input.Label;
        // Layout is stored as raw text with no JSON check. Text that is not a JSON array of
        // objects fails later, when GetDetail deserializes it.
        entity.Layout = input.Layout;
        // .Value throws InvalidOperationException when the request omits Status.
        entity.Status = input.Status.Value;
        _iPageLayoutRepo.Add(entity);
        sysAppLogger.Log(entity, "创建页面");
        await _unitOfWork.CommitAsync();
    }

    /// <summary>
    /// 修改
    /// </summary>
    /// <param name="id"></param>
    /// <param name="input"></param>
    /// <param name="sysAppLogger"></param>
    /// <returns></returns>
    [Display(Name = "编辑")]
    [HttpPost]
    [Route("Edit")]
    public async Task Edit(long id, [FromBody] SysPageLayoutForm input,
        [FromServices] SysAppLogger sysAppLogger)
    {
        // An unknown id throws MoonlitValidationException before anything is changed.
        var entity =
            _iPageLayoutRepo.GetQuery().ById(id) ?? throw new MoonlitValidationException("数据不存在");
        input.CopyPropertiesTo(entity);
        sysAppLogger.Log(entity, "更新数据字段资料");
        await _unitOfWork.CommitAsync();
    }

    /// <summary>
    /// 启用的页面布局列表
    /// </summary>
    /// <returns></returns>
    [Route("selectlist")]
    [HttpPost]
    [AllowAnonymous]
    public List<SelectListDto> SelectList()
    {
        // The first ToList runs the enabled-status filter in the store, and the projection then
        // runs in memory. The id becomes the option value as a string, for example 12 becomes
        // "12". Every option gets SortIndex 0, so their order is whatever the query returns.
        return _iPageLayoutRepo.GetQuery().Where(x => x.Status == SysNormalStatus.Enabled.Id).ToList()
            .Select(x => new SelectListDto(x.Id.ToString(), x.Label, null) { SortIndex = 0 })
            .ToList();
    }
}
