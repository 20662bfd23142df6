/*
 * Exposes province records over HTTP. Add and Edit take a SysProvinceForm, copy its name and
 * status onto a SysProvince entity, log it, and then call CommitAsync on the shared unit of work.
 * SelectList returns id and name pairs for dropdowns. Add derives the entity Id from the
 * six-character Code, so a province's key equals its numeric code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Sysato.AspNetCore;
using Sysato.AspNetCore.Authorization;
using Sysato.Module.Sys.Api.Resources;
using Sysato.Module.Sys.Domain;
using Sysato.SelectOptions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Moonlit;
using Moonlit.Boot.Swashbuckle;
using Moonlit.Data;

namespace Sysato.Module.Sys.Api.Controllers.Province;

/// <summary>
/// 行政省管理
/// </summary>
[Route("sys-province")]
[Resource("sys-province")]
[Display(Name = "行政省管理")]
[ResourceAuthorize]
[DefaultHttpPost]
public class SysProvinceController
{
    private readonly ISysAppRepository<SysProvince> _iProvinceRepo;
    private readonly IUnitOfWork _unitOfWork;
    private readonly SysAppLogger _sysAppLogger;

    public SysProvinceController(ISysAppRepository<SysProvince> iProvinceRepo, IUnitOfWork unitOfWork,
        SysAppLogger sysAppLogger)
    {
        _iProvinceRepo = iProvinceRepo;
        _unitOfWork = unitOfWork;
        _sysAppLogger = sysAppLogger;
    }

    /// <summary>
    /// 创建
    /// </summary>
    /// <returns></returns>
    [ApiScope("admin")]
    [Display(Name = "创建")]
    [Route(nameof(Add))]
    public async Task Add([FromBody] SysProvinceForm input)
    {
        // Code has no Required attribute, so a missing Code gets the length message.
        if (input.Code?.Length != 6)
        {
            // A Code such as "110000" passes this check, while "1100" or a null Code fails before
            // any entity is built.
            throw new MoonlitValidationException("编码长度必须为6");
        }

        var target = new SysProvince();
        input.CopyPropertiesTo(target);
        // Convert.ToInt64 throws a FormatException for a non-digit code such as "11000A", because
        // only the length was checked. The code "110000" becomes Id 110000.
        target.Id = Convert.ToInt64(input.Code);
        // Code is set here because the form marks it IgnoreTo and its CopyPropertiesTo writes only
        // Name and Status.
        target.Code = input.Code;
        _iProvinceRepo.Add(target);
        _sysAppLogger.Log(target, "创建系统配置");
        await _unitOfWork.CommitAsync();
    }

    /// <summary>
    /// 编辑
    /// </summary>
    /// <returns></returns>
    [ApiScope("admin")]
    [Route(nameof(Edit))]
    [Display(Name = "编辑")]
    public async Task Edit(long id, [FromBody] SysProvinceForm input)
    {
        // An unknown id turns into a validation error. Code is never copied, so an edit cannot
        // change a province's code or Id.
        var target = _iProvinceRepo.GetQuery().ById(id) ?? throw new MoonlitValidationException("数据不存在");
        input.CopyPropertiesTo(target);
        _sysAppLogger.Log(target, "更新系统配置资料");
        await _unitOfWork.CommitAsync();
    }

    [AllowAnonymous]
    [Route("selectlist")]
    public List<SelectListDto> SelectList([FromBody] ProvinceSelectListInput? input)
    {
        var query = _iProvinceRepo.GetQuery();
        // A null body or a null Status leaves the query unfiltered.
        if (input?.Status is not null)
        {
            query = query.Where(x => x.Status == input.Status);
        }

        // ToList runs the query first, so the SelectListDto objects are built in memory.
        return query.ToList().Select(p => new SelectListDto(p.Id, p.Name)).ToList();
    }
}
