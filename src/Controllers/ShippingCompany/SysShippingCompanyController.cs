/*
 * Exposes shipping-company records through routes under sys-shipping-company. Two read endpoints
 * return either id/name options for enabled companies or full entities filtered by the request
 * body. Add and Edit write through the repository. Writes go through
 * SysShippingCompanyForm.CopyPropertiesTo, which moves Name and IsEnabled onto an entity, and each
 * write ends with a single unit-of-work commit. The admin controller takes the same repository and
 * unit of work types, plus a logger, but only stores them.
 */
using System.ComponentModel.DataAnnotations;
using Sysato.AspNetCore;
using Sysato.AspNetCore.Authorization;
using Sysato.AspNetCore.DynamicForm;
using Sysato.AspNetCore.Utility;
using Sysato.ObjectMapping;
using Sysato.Module.Sys.Domain;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Moonlit;
using Moonlit.Boot.Swashbuckle;
using Moonlit.Data;
using SelectListItem = Sysato.SelectOptions.SelectListDto;

namespace Sysato.Module.Sys.Api.Controllers.ShippingCompany;

/// <summary>
/// Takes the repository, unit of work and logger from its constructor and keeps them in read-only
/// fields; it declares no actions of its own.
/// </summary>
[SysatoApi("sys-shipping-company")]
[Resource("sys-shipping-company")]
[ResourceAuthorize]
public class SysShippingCompanyAdminController
{
    private readonly ISysAppRepository<SysShippingCompany> _iShippingCompanyRepo;
    private readonly IUnitOfWork _unitOfWork;
    private readonly SysAppLogger _sysAppLogger;

    public SysShippingCompanyAdminController(ISysAppRepository<SysShippingCompany> iShippingCompanyRepo,
        IUnitOfWork unitOfWork, SysAppLogger sysAppLogger)
    {
        _iShippingCompanyRepo = iShippingCompanyRepo;
        _unitOfWork = unitOfWork;
        _sysAppLogger = sysAppLogger;
    }
}

[Route("sys-shipping-company")]
[Resource("sys-shipping-company")]
[ResourceAuthorize]
[DefaultHttpPost]
[Display(Name = "快递公司")]
public class SysShippingCompanyController
{
    private readonly ISysAppRepository<SysShippingCompany> _iShippingCompanyRepo;
    private readonly IUnitOfWork _unitOfWork;

    public SysShippingCompanyController(ISysAppRepository<SysShippingCompany> iShippingCompanyRepo,
        IUnitOfWork unitOfWork)
    {
        _iShippingCompanyRepo = iShippingCompanyRepo;
        _unitOfWork = unitOfWork;
    }

    [AllowAnonymous]
    [Route("selectList")]
    public List<SelectListItem> SelectList()
    {
        // Filters on IsEnabled in the query and then materializes, so the SelectListItem
        // construction runs in memory over the enabled rows only; the id is the option value and
        // Name the label.
        return _iShippingCompanyRepo.GetQuery().Where(x => x.IsEnabled).ToList().Select(x =>
        {
            return new SelectListItem(x.Id, x.Name);
        }).ToList();
    }

    [ApiScope("admin")]
    [AllowAnonymous]
    [Route("selectShippingCompany")]
    public List<SysShippingCompany> SelectShippingCompany([FromBody] SelectShippingCompanyInput input)
    {
        // Filters stack as AND conditions, and each applies only when its input field is set, so
        // an empty input returns every company.
        var query = _iShippingCompanyRepo.GetQuery();
        // A non-null but empty Id list matches no rows, since Contains on an empty list is false
        // for every id.
        if (input.Id != null) query = query.Where(x => input.Id.Contains(x.Id));

        if (input.Name != null) query = query.Where(x => x.Name.Contains(input.Name));

        // Only true narrows the result to enabled companies; false or null leave disabled ones in,
        // so a disabled-only result cannot be requested.
        if (input.IsOnlyEnabled == true) query = query.Where(x => x.IsEnabled == input.IsOnlyEnabled);
        return query.ToList();
    }


    [ApiScope("admin")]
    [Display(Name = "创建")]
    [Route("Add")]
    public async Task Add([FromBody] SysShippingCompanyForm input)
    {
        var sysShippingCompany = new SysShippingCompany();
        // The new entity gets Name and IsEnabled from the form; nothing is persisted until
        // CommitAsync.
        input.CopyPropertiesTo(sysShippingCompany);
        _iShippingCompanyRepo.Add(sysShippingCompany);
        await _unitOfWork.CommitAsync();
    }

    [Display(Name = "编辑")]
    [Route("Edit")]
    public async Task Edit(long id, [FromBody] SysShippingCompanyForm input)
    {
        // An unknown id throws a validation exception before anything changes; otherwise the
        // loaded entity is changed in place and committed, with no further repository call.
        var shippingCompany = _iShippingCompanyRepo.GetQuery().ById(id) ?? throw new MoonlitValidationException("数据不存在");
        input.CopyPropertiesTo(shippingCompany);
        await _unitOfWork.CommitAsync();
    }
}

public class SelectShippingCompanyInput
{
    public List<long>? Id { get; set; }

    public bool? IsOnlyEnabled { get; set; }

    public string? Name { get; set; }
}

[TypeMapping(TargetType = typeof(SysShippingCompany))]
[DynamicForm(Name = nameof(SysShippingCompanyForm), Label = "快递公司维护")]
public class SysShippingCompanyForm
{
    [Display(Name = "公司名称", Description = "公司名称")]
    public string? Name { get; set; }

    /// <summary>
    /// Required rejects a null bool?, so every submitted form must state IsEnabled, on Edit as well
    /// as Add; AllowEmptyStrings has no effect on a bool.
    /// </summary>
    [Required(AllowEmptyStrings = false,
        ErrorMessageResourceType = typeof(Resources.ValidationResource),
        ErrorMessageResourceName = nameof(Resources.ValidationResource.RequiredInput))]
    [Display(Name = "是否启用", Description = "是否启用")]
    public bool? IsEnabled { get; set; }

    /// <summary>
    /// Passes each form value together with the entity's current value to
    /// InputUtility.GetInputValue, which decides what is stored; returns the form for chaining.
    /// </summary>
    public SysShippingCompanyForm CopyPropertiesTo(SysShippingCompany target)
    {
        target.Name = InputUtility.GetInputValue(Name, target.Name);
        target.IsEnabled = InputUtility.GetInputValue<bool>(IsEnabled, target.IsEnabled);
        return this;
    }

    /// <summary>
    /// Works in the reverse direction: fills the form from an entity, overwriting both properties
    /// unconditionally.
    /// </summary>
    public SysShippingCompanyForm CopyPropertiesFrom(SysShippingCompany target)
    {
        Name = target.Name;
        IsEnabled = target.IsEnabled;
        return this;
    }
}
