/*
 * Lists every dictionary as a select option of Id and Label, open to anonymous callers.
 */
using Sysato.AspNetCore;
using Sysato.AspNetCore.Authorization;
using Sysato.Module.Sys.Domain;
using Sysato.SelectOptions;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Sysato.Module.Sys.Api.Controllers.Dict;

[SysatoApi("sys-dict")]
[Resource("sys-dict")]
[ResourceAuthorize]
public class SysDictController(
    ISysAppRepository<SysDict> iDictRepo
)
{
    [Route("selectlist")]
    [HttpPost]
    [AllowAnonymous]
    public List<SelectListDto> SelectList()
    {
        // The whole table is loaded with ToList before mapping, with no filter or ordering.
        return iDictRepo
            .GetQuery()
            .ToList()
            .Select(x => new SelectListDto(x.Id, x.Label))
            .ToList();
    }
}
