/*
 * Exposes read-only lookups over the province, city and area tables for pickers, filters and tree
 * selectors. The three levels link by id: a city's ProvinceId points to a province, and an area's
 * CityId points to a city. The filter endpoints build a query step by step, adding a condition
 * only for each input field that is set, then materialize it. The tree endpoints load whole tables
 * into memory and nest them there.
 */
using Sysato.AspNetCore;
using Sysato.Module.Sys.Domain;
using Sysato.SelectOptions;
using Sysato.TreeOptions;
using Microsoft.AspNetCore.Mvc;

namespace Sysato.Module.Sys.Api.Controllers.Region;

[SysatoApi("sys-region")]
[Resource("sys-region")]
public class SysRegionController
{
    private readonly ISysAppRepository<SysCity> _iCityRepo;
    private readonly ISysAppRepository<SysProvince> _iProvinceRepo;
    private readonly ISysAppRepository<SysArea> _iAreaRepo;

    public SysRegionController(
        ISysAppRepository<SysCity> iCityRepo
        , ISysAppRepository<SysProvince> iProvinceRepo
        , ISysAppRepository<SysArea> iAreaRepo
    )
    {
        _iCityRepo = iCityRepo;
        _iProvinceRepo = iProvinceRepo;
        _iAreaRepo = iAreaRepo;
    }


    [HttpPost("select-province")]
    public List<SysProvince> SelectProvince([FromBody] SelectProvinceInput input)
    {
        // A null Status list skips the filter, but an empty list matches no province because
        // Contains is false for every value. Name is a substring match.
        var query = _iProvinceRepo.GetQuery();
        if (input.Status != null)
        {
            query = query.Where(x => input.Status.Contains(x.Status));
        }

        if (input.Name != null)
        {
            query = query.Where(x => x.Name.Contains(input.Name));
        }

        return query.ToList();
    }


    [HttpPost("select-city")]
    public List<SysCity> SelectCity([FromBody] SelectCityInput input)
    {
        var query = _iCityRepo.GetQuery();
        if (input.Status != null)
        {
            query = query.Where(x => input.Status.Contains(x.Status));
        }

        if (input.Name != null)
        {
            query = query.Where(x => x.Name.Contains(input.Name));
        }

        // Cities are narrowed to one province only when ProvinceId is given, and all set filters
        // combine with AND.
        if (input.ProvinceId.HasValue)
        {
            query = query.Where(x => x.ProvinceId == input.ProvinceId);
        }

        return query.ToList();
    }

    [HttpPost("get-city-by-id")]
    public SysCity GetCityById(long id)
    {
        // Returns null when no city has that id.
        return _iCityRepo.GetQuery().Where(x => x.Id == id)
            .FirstOrDefault();
    }

    [HttpPost("get-area-by-id")]
    public SysArea GetAreaById(long id)
    {
        return _iAreaRepo.GetQuery().Where(x => x.Id == id)
            .FirstOrDefault();
    }

    [HttpPost("select-area")]
    public List<SysArea> SelectArea([FromBody] SelectAreaInput input)
    {
        var query = _iAreaRepo.GetQuery();
        if (input.Status != null)
        {
            query = query.Where(x => input.Status.Contains(x.Status));
        }

        if (input.Name != null)
        {
            query = query.Where(x => x.Name.Contains(input.Name));
        }

        if (input.ProvinceId.HasValue)
        {
            // Areas carry no province of their own, so this keeps an area only when some city with
            // its CityId belongs to the requested province.
            query = query.Where(x => _iCityRepo.GetQuery().Any(c => c.Id == x.CityId && c.ProvinceId == input.ProvinceId));
        }

        return query.ToList();
    }

    [HttpPost("selectPicker")]
    public List<PickerItemDto>[] SelectPicker(string args)
    {
        // Returns three flat lists in the fixed order province, city, area. Items carry only id
        // and name, with no parent link between levels.
        var provinceList = _iProvinceRepo.GetQuery().ToList().Select(x =>
        {
            return new PickerItemDto(x.Id, x.Name);
        }).ToList();
        var cityList = _iCityRepo.GetQuery().ToList().Select(x =>
        {
            return new PickerItemDto(x.Id, x.Name);
        }).ToList();
        var areaList = _iAreaRepo.GetQuery().ToList().Select(x =>
        {
            return new PickerItemDto(x.Id, x.Name);
        }).ToList();
        return [provinceList, cityList, areaList];
    }

    [HttpPost("selecttree/pca")]
    public List<TreeDataOptionDto> TreeProvinceCityArea()
    {
        // All three tables are read in full, then nested in memory by scanning the city list for
        // each province and the area list for each city. A city whose ProvinceId matches no
        // province, or an area whose CityId matches no city, does not appear in the tree. For
        // example, province 440000 with cities 440100 and 440300 yields one root with two
        // children, each holding the areas whose CityId equals it.
        var provinceList = _iProvinceRepo.GetQuery().ToList();
        var cityList = _iCityRepo.GetQuery().ToList();
        var areaList = _iAreaRepo.GetQuery().ToList();
        var result = provinceList.Select(p =>
        {
            var cityTreeNode = cityList
                .Where(c => c.ProvinceId == p.Id)
                .Select(c =>
                {
                    var areaTreeNode = areaList
                        .Where(a => a.CityId == c.Id)
                        .Select(a =>
                        {
                            return new TreeDataOptionDto(a.Id, a.Name);
                        }).ToList();
                    return new TreeDataOptionDto(c.Id, c.Name).AddChildren(areaTreeNode);
                }).ToList();
            return new TreeDataOptionDto(p.Id, p.Name).AddChildren(cityTreeNode);
        }).ToList();

        return result;
    }


    [HttpPost("selecttree/ca")]
    public List<TreeDataOptionDto> TreeCityArea([FromBody] TreeCityAreaInput input)
    {
        // A null status means no filter on that level. Filtering cities also drops their areas
        // from the result, because areas are only attached under cities that were loaded.
        var cityList = _iCityRepo.GetQuery()
            .Where(x => input.CityStatus == null || input.CityStatus == x.Status)
            .ToList();
        var areaList = _iAreaRepo.GetQuery()
            .Where(x => input.AreaStatus == null || input.AreaStatus == x.Status)
            .ToList();
        var result = cityList.Select(c =>
        {
            var areaTreeNode = areaList
                .Where(a => a.CityId == c.Id)
                .Select(a =>
                {
                    return new TreeDataOptionDto(a.Id, a.Name);
                }).ToList();
            // A city with no matching areas is still returned, with an empty list passed to
            // AddChildren.
            return new TreeDataOptionDto(c.Id, c.Name).AddChildren(areaTreeNode);
        }).ToList();
        return result;
    }

    [HttpPost("selectlist-city")]
    public List<SelectListDto> SelectListCity(string args)
    {
        // Lists every city as an id and name pair with no status filter, unlike the city
        // controller's selectlist.
        var cityList = _iCityRepo.GetQuery().ToList().Select(p =>
        {
            return new SelectListDto(p.Id, p.Name);
        }).ToList();
        return cityList;
    }
}

public class SelectProvinceInput
{
    public List<int> Status { get; set; }
    public string Name { get; set; }
}

public class SelectCityInput
{
    public List<int> Status { get; set; }
    public string Name { get; set; }
    public long? ProvinceId { get; set; }
}

public class TreeCityAreaInput
{
    public int? CityStatus { get; set; }
    public int? AreaStatus { get; set; }
}
