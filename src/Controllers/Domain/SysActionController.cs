/*
 * Lists every SysAction record through a POST to get-all, loading the repository's full query with
 * ToList and returning the domain entities directly rather than a DTO.
 */
using Sysato.AspNetCore;
using Sysato.Module.Sys.Domain;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Sysato.Module.Sys.Api.Controllers.Domain;

[SysatoApi("sys-action")]
[Resource("sys-action")]
public class SysActionController
{
    private readonly ISysAppRepository<SysAction> _iActionRepo;

    public SysActionController(ISysAppRepository<SysAction> iActionRepo)
    {
        this._iActionRepo = iActionRepo;
    }

    [HttpPost]
    [Route("get-all")]
    public List<SysAction> GetAll()
    {
        return _iActionRepo.GetQuery().ToList();
    }
}
