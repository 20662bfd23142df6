/*
 * Manages dictionary items under sys-dict-item. Add and Edit are limited to the admin scope. Each
 * loads the parent SysDict, copies the form into the item, stamps the item with the dictionary's
 * code and module, marks it as user changed, logs it, commits and clears the SysDictQuery cache.
 * The select-list routes are anonymous: one returns fixed tag styles, one lists a dictionary's
 * items by its code, and get-all returns every cached item grouped by dictionary code.
 */
using System.ComponentModel.DataAnnotations;

using Sysato.AspNetCore;
using Sysato.AspNetCore.Authorization;
using Sysato.Module.Sys.Domain;
using Sysato.Module.Sys.Query;
using Sysato.SelectOptions;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Moonlit;
using Moonlit.Boot.Swashbuckle;
using Moonlit.Data;

namespace Sysato.Module.Sys.Api.Controllers.DictItem;

[SysatoApi("sys-dict-item")]
[Resource("sys-dict-item")]
[Display(Name = "字典")]
[ResourceAuthorize]
public class SysDictItemController(
    IUnitOfWork unitOfWork,
    SysDictQuery sysDictQuery,
    ISysAppRepository<SysDictItem> iDictItemRepo,
    ISysAppRepository<SysDict> iDictRepo,
    SysAppLogger sysAppLogger
)
{
    [Route("Add")]
    [ApiScope("admin")]
    [HttpPost]
    [Display(Name = "创建")]
    public async Task Add([FromBody] SysDictItemForm input, long dictId)
    {
        var dict = iDictRepo.GetQuery().ById(dictId);
        // Items cannot be added to a system dictionary. A missing dictionary passes this check and
        // fails on the cached lookup below instead.
        if (dict?.IsSystem == true)
        {
            throw new MoonlitValidationException("系统级别设置不允许新建");
        }

        // The cached dictionary supplies the Code and Module that are copied onto the new item.
        var sysDict = (await sysDictQuery.GetSysDicts()).FirstOrDefault(x => x.Id == dictId) ??
                      throw new MoonlitValidationException("系统设置不存在");

        var t = new SysDictItem();
        input.CopyPropertiesTo(t);
        t.DictId = dictId;
        // Value is set by hand because the form's CopyPropertiesTo skips it.
        t.Value = input.Value;
        t.IsUserChanged = true;
        t.DictCode = sysDict.Code;
        t.Module = sysDict.Module;

        iDictItemRepo.Add(t);

        sysAppLogger.Log(t, "创建数据字段");

        await unitOfWork.CommitAsync();
        await sysDictQuery.ClearCache();
    }

    [Route("Edit")]
    [HttpPost]
    [ApiScope("admin")]
    [Display(Name = "编辑")]
    public async Task Edit(long id, [FromBody] SysDictItemForm input)
    {
        var t = iDictItemRepo.GetQuery().ById(id) ?? throw new MoonlitValidationException("数据不存在");

        input.CopyPropertiesTo(t);

        // 系统字典项目 ，不允许修改值
        var sysDict = iDictRepo.GetQuery().ById(t.DictId);
        // For a system dictionary the stored Value is kept, and only the other form fields change.
        if (!sysDict.IsSystem)
        {
            t.Value = input.Value;
        }

        t.DictCode = sysDict.Code;
        t.Module = sysDict.Module;
        t.IsUserChanged = true;

        sysAppLogger.Log(t, "更新数据字段资料");

        await unitOfWork.CommitAsync();
        await sysDictQuery.ClearCache();
    }

    [Route("tagStyleList")]
    [HttpPost]
    [AllowAnonymous]
    public List<SelectListDto> SelectList()
    {
        return new SelectListDto[]
        {
            new("default", "default"),
            new("info", "Info"),
            new("error", "Error"),
            new("warn", "Warn"),
            new("success", "Success")
        }.ToList();
    }

    [Route("selectlist")]
    [HttpPost]
    [AllowAnonymous]
    public List<SelectListDto> SelectList([FromBody] DictItemSelectListInput input)
    {
        var dict = iDictRepo.GetQuery().FirstOrDefault(x => x.Code == input.Type) ??
                   throw new MoonlitValidationException($"字典类型{input.Type}不存在");

        // Items are returned in storage order; SortIndex, with null treated as 0, is only passed
        // along inside each option. The option value is the item's Value string, not its Id.
        return iDictItemRepo.GetQuery().Where(x => x.DictId == dict.Id).ToList()
            .Select(x => new SelectListDto(x.Value, x.Label)
            {
                SortIndex = x.SortIndex ?? 0
            })
            .ToList();
    }

    [Route("get-all")]
    [HttpPost]
    [AllowAnonymous]
    public async Task<List<DictItemDto>> GetAll()
    {
        var dictItems = await sysDictQuery.GetDictItems();
        // OrderBy on the nullable SortIndex puts nulls first, so indexes 3, null, 1 come back as
        // null, 1, 3.
        return dictItems.OrderBy(x => x.SortIndex)
            .Select(x => new DictItemDto
            {
                Label = x.Label,
                Value = x.Value,
                Image = x.Image,
                TagStyle = x.TagStyle,
                GroupName = x.DictCode
            }).ToList();
    }

    public class DictItemDto
    {
        public string Value { get; set; }
        public string Label { get; set; }

        public string GroupName { get; set; }

        public string Image { get; set; }

        public string? TagStyle { get; set; }
    }

    public class DictItemSelectListInput
    {
        public string Type { get; set; }
    }
}
