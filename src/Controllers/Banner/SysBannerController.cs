/*
 * Manages banner records: Add and Edit copy a SysBannerForm onto a SysBanner entity, record it
 * through SysAppLogger and commit the unit of work, while SelectList returns every banner mapped
 * to SysBannerDto. Add and Edit fall under the class's resource authorization, and SelectList is
 * opened to anonymous callers.
 */
using Sysato.Module.Sys.Domain;
using Moonlit;
using Moonlit.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;
using Sysato.AspNetCore;
using Microsoft.Extensions.Logging;
using Sysato.AspNetCore.Authorization;

namespace Sysato.Module.Sys.Api.Controllers.Banner;

[ResourceAuthorize]
[SysatoApi("sys-banner")]
[Resource("sys-banner")]
[Display(Name = "广告位")]
[DefaultHttpPost]
public class SysBannerController
{
    private readonly ISysAppRepository<SysBanner> _iBannerRepo;
    private readonly IUnitOfWork _unitOfWork;
    private readonly SysAppLogger _sysAppLogger;
    private readonly ICurrentUserProvider _currentUserProvider;
    private readonly ILogger<SysBannerController> _logger;

    public SysBannerController(ISysAppRepository<SysBanner> iBannerRepo, IUnitOfWork unitOfWork, SysAppLogger sysAppLogger, ICurrentUserProvider currentUserProvider, ILogger<SysBannerController> logger)
    {
        this._iBannerRepo = iBannerRepo;
        this._unitOfWork = unitOfWork;
        this._sysAppLogger = sysAppLogger;
        this._currentUserProvider = currentUserProvider;
        this._logger = logger;
    }


    [Route("Add")]
    [Display(Name = "创建")]
    public async Task Add([FromBody] SysBannerForm form)
    {
        var banner = new SysBanner();
        form.CopyPropertiesTo(banner);
        _iBannerRepo.Add(banner);
        this._sysAppLogger.Log(banner, "创建用户");
        // CommitAsync comes last, after the repository add and the log call, so this method
        // commits nothing before both have run.
        await _unitOfWork.CommitAsync();
    }


    [Route("Edit")]
    [Display(Name = "编辑")]
    public async Task Edit(long id, [FromBody] SysBannerForm form)
    {
        // An unknown id raises MoonlitValidationException; a found entity is changed in place,
        // with no further repository call before the commit.
        var banner = _iBannerRepo.GetQuery().ById(id) ?? throw new MoonlitValidationException("数据不存在");
        form.CopyPropertiesTo(banner);
        this._sysAppLogger.Log(banner, "更新用户资料");
        await _unitOfWork.CommitAsync();
    }

    [Route("SelectList")]
    [AllowAnonymous]
    public List<SysBannerDto> SelectList([FromBody] SysBannerSelectListInput input)
    {
        // The whole banner query is loaded with ToList before each row is mapped into a new
        // SysBannerDto, so no filter or ordering is applied here.
        var banners = _iBannerRepo.GetQuery().ToList().Select(banner => new SysBannerDto().CopyPropertiesFrom(banner)).ToList();
        return banners;
    }
}
