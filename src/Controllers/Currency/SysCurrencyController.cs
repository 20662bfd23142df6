/*
 * Exposes currency endpoints under sys-currency. Add and Edit write through the repository, log
 * the change with SysAppLogger, commit the unit of work and then clear the SysCurrencyQuery cache.
 * SelectList and GetAll read only from that cached query. The class carries ResourceAuthorize,
 * while the two read routes allow anonymous access.
 */
using System.ComponentModel.DataAnnotations;

using Sysato.AspNetCore;
using Sysato.AspNetCore.Authorization;
using Sysato.Module.Sys.Domain;
using Sysato.Module.Sys.Enumerations;
using Sysato.Module.Sys.Query;
using Sysato.SelectOptions;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Moonlit;
using Moonlit.Data;

namespace Sysato.Module.Sys.Api.Controllers.Currency;

[ResourceAuthorize]
[SysatoApi("sys-currency")]
[Resource("sys-currency")]
[Display(Name = "币种")]
[DefaultHttpPost]
public class SysCurrencyController(
    ISysAppRepository<SysCurrency> iCurrencyRepo,
    SysCurrencyQuery sysCurrencyQuery,
    IUnitOfWork unitOfWork,
    SysAppLogger sysAppLogger,
    ICurrentUserProvider currentUserProvider)
{
    public const string Tag = "sys-currency";

    [Route("Add")]
    [Display(Name = "创建")]
    public async Task Add([FromBody] SysCurrencyForm form)
    {
        var t = new SysCurrency();
        form.CopyPropertiesTo(t);
        iCurrencyRepo.Add(t);
        sysAppLogger.Log(t, "创建币种");
        // The commit runs before the cache is cleared, so the next read through SysCurrencyQuery
        // reloads the saved row instead of an earlier cached list.
        await unitOfWork.CommitAsync();
        await sysCurrencyQuery.ClearCache();
    }

    [Route("Edit")]
    [Display(Name = "编辑")]
    public async Task Edit(long id, [FromBody] SysCurrencyForm form)
    {
        // An unknown id raises a validation error rather than creating a new currency.
        var t = iCurrencyRepo.GetQuery().ById(id) ?? throw new MoonlitValidationException("数据不存在");
        form.CopyPropertiesTo(t);
        sysAppLogger.Log(t, "更新币种资料");

        await unitOfWork.CommitAsync();
        await sysCurrencyQuery.ClearCache();
    }

    [Route("SelectList")]
    [AllowAnonymous]
    public async Task<IList<SelectListDto>> SelectList([FromBody] SysCurrencySelectListInput input)
    {
        // Unlike GetAll, no status filter is applied here, so disabled currencies are listed too.
        // A null SortIndex becomes 0, so indexes null, 2, 1 are ordered as 0, 1, 2.
        var items = (await sysCurrencyQuery.GetAll()).ToList();
        return items.Select(x => new SelectListDto(x.Id, x.Name, new
            {
                // 增加一个组的属性，用于分组
                group = x.Code
            }) { SortIndex = x.SortIndex ?? 0 })
            .OrderBy(x => x.SortIndex).ToList();
    }

    [Route("GetAll")]
    [AllowAnonymous]
    public async Task<IList<SysCurrency>> GetAll()
    {
        var items = (await sysCurrencyQuery.GetAll()).Where(x => x.Status == (int)SysNormalStatus.Enabled).ToList();
        return items.OrderBy(x => x.SortIndex).ToList();
    }
}

public class SysCurrencySelectListInput
{
}
