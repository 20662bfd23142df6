/*
 * Serves the application's display metadata: a POST to app-info passes straight to
 * SysSettingService.GetAppInfo and returns its AppInfoDto, which holds nullable title, version,
 * runtime version and favicon strings.
 */
using Sysato.AspNetCore;
using Sysato.Module.Sys.Api.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;

namespace Sysato.Module.Sys.Api.Controllers.AppInfo;

[ApiController]
[SysatoApi("sysato")]
public class AppInfoController : ControllerBase
{
    
    private SysSettingService _sysSettingService;

    public AppInfoController(SysSettingService sysSettingService)
    {
        _sysSettingService = sysSettingService;
        
    }

    /// <summary>
    /// The action carries no Authorize attribute and returns the service's task without awaiting
    /// it, so any exception surfaces when that task completes.
    /// </summary>
    [HttpPost("app-info")]
    public Task<AppInfoDto> GetAppInfo()
    {
        return _sysSettingService.GetAppInfo();
    }
}

public class AppInfoDto
{
    /// <summary>
    /// 标题
    /// </summary>
    public string? Title { get; set; }

    /// <summary>
    /// 应用版本
    /// </summary>
    public string? Version { get; set; }
    
    /// <summary>
    /// 运行时版本
    /// </summary>
    public string? RuntimeVersion { get; set; }

    /// <summary>
    /// 网站图标
    /// </summary>
    public string? Favicon { get; set; }
}
