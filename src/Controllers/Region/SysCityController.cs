/*
 * Serves admin create and edit plus anonymous lookups for city records, and defines the form and
 * DTO types they exchange. Add checks the six-character code against the province and derives the
 * numeric Id from it. It then stages the entity, logs it and commits through the shared unit of
 * work. Edit loads a city by id and copies the form over it. SysCityForm carries the editable
 * fields both ways: CopyPropertiesTo writes everything except Code into an entity, and
 * CopyPropertiesFrom reads all six fields, Code included, back into the form.
 */
using System.ComponentModel.DataAnnotations;
using Sysato.AspNetCore;
using Sysato.AspNetCore.Authorization;
using Sysato.AspNetCore.DynamicForm;
using Sysato.AspNetCore.DynamicForm.Controls;
using Sysato.AspNetCore.Utility;
using Sysato.ObjectMapping;
using Sysato.SelectOptions;
using Moonlit;
using Moonlit.Boot.Swashbuckle;
using Moonlit.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Sysato.Module.Sys.Domain;
using Sysato.Module.Sys.Api.Resources;

namespace Sysato.Module.Sys.Api.Controllers.Region;

[SysatoApi("sys-city")]
[Resource("sys-city")]
[DefaultHttpPost]
[Display(Name = "城市")]
[ResourceAuthorize]
public class SysCityController
{
    private readonly ISysAppRepository<SysCity> _iCityRepo;
    private readonly SysAppLogger _sysAppLogger;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ISysAppRepository<SysProvince> _iProvinceRepo;
    private readonly ISysAppRepository<SysArea> _iAreaRepo;

    public SysCityController(
        ISysAppRepository<SysCity> iCityRepo
        , SysAppLogger sysAppLogger
        , IUnitOfWork unitOfWork
        , ISysAppRepository<SysProvince> iProvinceRepo
        , ISysAppRepository<SysArea> iAreaRepo
    )
    {
        _iCityRepo = iCityRepo;
        _sysAppLogger = sysAppLogger;
        _unitOfWork = unitOfWork;
        this._iProvinceRepo = iProvinceRepo;
        this._iAreaRepo = iAreaRepo;
    }

    [ApiScope("admin")]
    [Display(Name = "创建")]
    [Route("Add")]
    public async Task Add([FromBody] SysCityForm input)
    {
        // The code must be exactly six characters, for example "440300".
        if (input.Code.Length != 6)
        {
            throw new MoonlitValidationException("编码长度必须为6");
        }

        // The first two characters of the code must match the first two characters of the province
        // id's decimal form. Code "440300" with ProvinceId 440000 compares "44" to "44" and
        // passes, while ProvinceId 450000 fails. ProvinceId.Value assumes the required province
        // has been supplied.
        if (input.Code.Substring(0, 2) !=
            input.ProvinceId.Value.ToString().Substring(0, 2))
        {
            throw new MoonlitValidationException("城市编码前2位必须与省编码一至");
        }

        var target = new SysCity();
        input.CopyPropertiesTo(target);
        // The city's Id is the code parsed as a number, so "440300" becomes 440300 and "012345"
        // becomes 12345, with the leading zero kept only in Code. A six-character code that is not
        // all digits makes Convert.ToInt64 throw a FormatException rather than a validation error.
        // Code is set by hand because the form's copy skips it.
        target.Id = Convert.ToInt64(input.Code);
        target.Code = input.Code;
        // The new city is staged in the repository and only persisted when CommitAsync runs below.
        _iCityRepo.Add(target);
        _sysAppLogger.Log(target, "创建系统配置");
        await _unitOfWork.CommitAsync();
    }


    [ApiScope("admin")]
    [Route("Edit")]
    [Display(Name = "编辑")]
    public async Task Edit(long id, [FromBody] SysCityForm input)
    {
        // Edit never changes Code or Id, so a city keeps the identity it was created with.
        var target = _iCityRepo.GetQuery().ById(id) ?? throw new MoonlitValidationException("数据不存在");
        // Each field goes through GetInputValue with the entity's current value passed in, so that
        // helper decides per field what ends up stored.
        input.CopyPropertiesTo(target);
        _sysAppLogger.Log(target, "更新系统配置资料");

        await _unitOfWork.CommitAsync();
    }


    [AllowAnonymous]
    [Route("selectlist")]
    public List<SelectListDto> SelectList([FromBody] CitySelectListInput input)
    {
        var query = _iCityRepo.GetQuery();
        // The property pattern also tolerates a null input body, so with no input or no Status
        // every city is returned.
        if (input is { Status: not null })
        {
            query = query.Where(x => x.Status == input.Status);
        }

        return query.ToList().Select(p =>
        {
            return new SelectListDto(p.Id, p.Name);
        }).ToList();
    }

    [Route("query")]
    [AllowAnonymous]
    public List<SysCityDto> Query([FromBody] CityQueryInput input)
    {
        var query = _iCityRepo.GetQuery();
        // An empty or null Name returns all cities; otherwise only exact name matches are
        // returned, not substrings.
        if (!string.IsNullOrEmpty(input.Name))
        {
            query = query.Where(x => x.Name == input.Name);
        }

        return query.ToList().Select(entity => new SysCityDto()
        {
            Id = entity.Id,
            Code = entity.Code,
            PinYin = entity.PinYin,
            Name = entity.Name,
            Status = entity.Status,
            CreatedAt = entity.CreatedAt,
            ProvinceId = entity.ProvinceId,
        }).ToList();
    }
}

[DynamicForm(Name = "SysCityForm", Label = "城市")]
[TypeMapping(TargetType = typeof(SysCity))]
public class SysCityForm
{
    [Display(Name = "省", Description = "省")]
    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationResource), ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    [SelectList("sys-province/selectlist")]
    public long? ProvinceId { get; set; }

    /// <summary>
    /// Code is marked to be skipped by the type mapping, and the hand-written CopyPropertiesTo also
    /// omits it, so Add sets it explicitly and Edit leaves it unchanged.
    /// </summary>
    [Display(Name = "编码", Description = "编码")]
    [IgnoreTo]
    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationResource), ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    public string Code { get; set; }

    [Display(Name = "名称", Description = "名称")]
    public string Name { get; set; }

    [Display(Name = "拼音", Description = "拼音")]
    public string PinYin { get; set; }

    [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationResource), ErrorMessageResourceName = nameof(ValidationResource.RequiredInput))]
    [Display(Name = "状态", Description = ""), RadioGroup("dict:sys_normal_status")]
    public int? Status { get; set; }

    [Display(Name = "用途", Description = "用途"), CheckboxGroup("dict:sys_region_usage_scope")]
    public string UsageScope { get; set; }

    public SysCityForm CopyPropertiesTo(SysCity target)
    {
        target.ProvinceId = ProvinceId.GetInputValue(target.ProvinceId);
        target.Name = Name.GetInputValue(target.Name);
        target.PinYin = PinYin.GetInputValue(target.PinYin);
        target.Status = Status.GetInputValue(target.Status);
        target.UsageScope = UsageScope.GetInputValue(target.UsageScope);
        return this;
    }

    /// <summary>
    /// Fills the form from an entity, including Code, the one field CopyPropertiesTo does not write
    /// back.
    /// </summary>
    public SysCityForm CopyPropertiesFrom(SysCity target)
    {
        this.ProvinceId = target.ProvinceId;
        this.Code = target.Code;
        this.Name = target.Name;
        this.PinYin = target.PinYin;
        this.Status = target.Status;
        this.UsageScope = target.UsageScope;
        return this;
    }
}

public class SysCityDto
{
    public long Id { get; set; }
    public string Code { get; set; }
    public string PinYin { get; set; }
    public string Name { get; set; }
    public int Status { get; set; }
    public long ProvinceId { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class CityQueryInput
{
    public string Name { get; set; }
}

public class CitySelectListInput
{
    public int? Status { get; set; }
    public int? CityStatus { get; set; }
}
