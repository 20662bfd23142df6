/*
 * Returns a page of operation log entries: the authorized POST to app-log takes the repository's
 * SysOperationLog query and hands it, with the caller's query input, to LoggingUtil.GetAppLog,
 * which builds the Paged<AppLogDto> result.
 */
using Sysato.AspNetCore;
using Sysato.AspNetCore.Controllers;
using Sysato.AspNetCore.Logging;
using Sysato.Module.Sys.Domain;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Sysato.Module.Sys.Api.Controllers.AppLog;

[ApiController]
[SysatoApi("sysato")]
public class AppLogController : ControllerBase
{
    private readonly ISysAppRepository<SysOperationLog> _iOperationLogRepo;

    public AppLogController(ISysAppRepository<SysOperationLog> iOperationLogRepo)
    {
        this._iOperationLogRepo = iOperationLogRepo;
    }

    [HttpPost("app-log")]
    [Authorize]
    public async Task<Paged<AppLogDto>> GetAppLog(AppLogQueryInput input)
    {
        var query = _iOperationLogRepo.GetQuery();
        return LoggingUtil.GetAppLog(input, query);
    }
}
