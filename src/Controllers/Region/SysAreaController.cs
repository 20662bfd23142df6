/*
 * Serves an anonymous select list of areas as id and name pairs. It can filter by the area's own
 * status and by the status of the city each area belongs to. The city filter is applied as an
 * inner join on CityId, so areas whose city lacks the requested status are dropped.
 */
using System.Collections.Generic;
using System.Linq;
using Sysato.AspNetCore;
using Sysato.Module.Sys.Domain;
using Sysato.SelectOptions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Moonlit.Data;

namespace Sysato.Module.Sys.Api.Controllers.Region;

[SysatoApi("sys-area")]
[Resource("sys-area")]
public class SysAreaController
{
    private readonly ISysAppRepository<SysCity> _iCityRepo;
    private readonly ISysAppRepository<SysProvince> _iProvinceRepo;
    private readonly ISysAppRepository<SysArea> _iAreaRepo;

    public SysAreaController(ISysAppRepository<SysCity> iCityRepo,ISysAppRepository<SysProvince> iProvinceRepo ,ISysAppRepository<SysArea> iAreaRepo)
    {
        _iCityRepo = iCityRepo;
        _iProvinceRepo = iProvinceRepo;
        _iAreaRepo = iAreaRepo;
    }

    [AllowAnonymous]
    [HttpPost("selectlist")]
    public List<SelectListDto> SelectList([FromBody] CitySelectListInput? input)
    {
        var areaQuery = _iAreaRepo.GetQuery();
        // A null body or a null Status leaves areas unfiltered by their own status.
        if (input?.Status is not null)
        {
            areaQuery = areaQuery.Where(x => x.Status == input.Status);
        }

        if (input?.CityStatus is not null)
        {
            var cityQuery = _iCityRepo.GetQuery();
            if (input?.CityStatus is not null)
            {
                cityQuery = cityQuery.Where(x => x.Status == input.CityStatus);
            }
            
            // The join keeps an area only when the filtered cities contain one whose Id equals its
            // CityId. The result selector returns the area itself, so the query still yields
            // areas.
            areaQuery = areaQuery.Join(
                cityQuery,
                x => x.CityId,
                city => city.Id,
                (x, city) => x
            );
        }

        // The query is materialized before projection, so the DTOs are built in memory.
        return areaQuery
            .ToList()
            .Select(p => new SelectListDto(p.Id, p.Name)).ToList();
    }
}
