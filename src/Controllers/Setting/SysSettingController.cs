/*
 * Maintains key and value system settings. Add and Edit change one setting from a SysSettingForm,
 * BatchUpdate upserts many by key, and GetAll and GetSettings return front-facing settings to
 * anonymous callers as a key-to-value map. Every write path commits through the unit of work first
 * and then calls ClearCache on the settings service.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Sysato.AspNetCore;
using Sysato.AspNetCore.Authorization;
using Sysato.Module.Sys.Api.Services;
using Sysato.Module.Sys.Domain;
using Sysato.Module.Sys.Query;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Moonlit.Boot.Swashbuckle;
using Moonlit;
using Moonlit.Data;
using Moonlit.Utility;

namespace Sysato.Module.Sys.Api.Controllers.Setting;

/// <summary>
///  系统参数
/// </summary>
[Route("sys-setting")]
[Resource("sys-setting")]
[Display(Name = "系统参数设置")]
[ResourceAuthorize]
[DefaultHttpPost]
public class SysSettingController
{
    private readonly ISysAppRepository<SysSetting> _iSysSettingRepo;
    private readonly IUnitOfWork _unitOfWork;
    private readonly SysSettingService _sysSettingService;
    private readonly SysAppLogger _sysAppLogger;
    private readonly SysSettingQuery _sysSettingQuery;

    public SysSettingController(ISysAppRepository<SysSetting> sysSettingRepo, IUnitOfWork unitOfWork, SysSettingService sysSettingService, SysAppLogger sysAppLogger, SysSettingQuery sysSettingQuery)
    {
        _iSysSettingRepo = sysSettingRepo;
        _unitOfWork = unitOfWork;
        _sysSettingService = sysSettingService;
        _sysAppLogger = sysAppLogger;
        _sysSettingQuery = sysSettingQuery;
    }

    /// <summary>
    /// 创建
    /// </summary>
    /// <returns></returns>
    [ApiScope("admin")]
    [Display(Name = "创建")]
    [Route(nameof(Add))]
    public async Task Add([FromBody] SysSettingForm input)
    {
        var target = new SysSetting();
        input.CopyPropertiesTo(target);
        _iSysSettingRepo.Add(target);
        _sysAppLogger.Log(target,"创建系统配置");
        await _unitOfWork.CommitAsync();
        // ClearCache runs after the commit, and if CommitAsync throws it is skipped.
        await _sysSettingService.ClearCache();
    }

    /// <summary>
    /// 编辑
    /// </summary>
    /// <returns></returns>
    [ApiScope("admin")]
    [Route(nameof(Edit))]
    [Display(Name = "编辑")]
    public async Task Edit(long id, [FromBody] SysSettingForm input)
    {
        // An unknown id turns into a validation error.
        var target = _iSysSettingRepo.GetQuery().ById(id) ?? throw new MoonlitValidationException("数据不存在");
        // Key can change on edit too, because CopyPropertiesTo writes Key.
        input.CopyPropertiesTo(target);
        _sysAppLogger.Log(target,"更新系统配置资料");
        await _unitOfWork.CommitAsync();
        await _sysSettingService.ClearCache();
    }

    /// <summary>
    /// 批量更新
    /// </summary>
    /// <returns></returns>
    [ApiScope("admin")]
    [Route("batch-update")]
    [Display(Name = "编辑")]
    public async Task BatchUpdate([FromBody] List<SysSetting> settings)
    {
        // A null body becomes an empty list. Entries whose key is null, empty or whitespace are
        // dropped, so an entry with Key "  " is ignored.
        settings = (settings?.Where(x=> !string.IsNullOrWhiteSpace(x.Key)).ToList()) ?? new List<SysSetting>();

        // All stored settings are loaded once and matched in memory, so each incoming key costs a
        // list scan rather than a query.
        var entities = _iSysSettingRepo.GetQuery().ToList();

        foreach (var setting in settings)
        {
            // Keys match ignoring case, so a stored "SiteName" is updated by an incoming
            // "sitename". New entities are never added to this list, so two incoming entries that
            // share a key not yet stored both miss and are both added.
            var entity = entities.FirstOrDefault(x => x.Key.EqualsIgnoreCase(setting.Key));

            if (entity == null)
            {
                // A new setting takes these five fields from the incoming entry, and nothing else
                // of the posted object is used.
                entity = new SysSetting
                {
                    IsFront = setting.IsFront,
                    Value = setting.Value,
                    Key = setting.Key,
                    Label = setting.Label,
                    Description = setting.Description,
                };

                _iSysSettingRepo.Add(entity);
            }
            else
            {
                // Key is not overwritten, so a stored setting keeps its key's original casing.
                entity.Value = setting.Value;
                entity.IsFront = setting.IsFront;
                entity.Label = setting.Label;
                entity.Description = setting.Description;
            }
        }

        // A single commit saves every add and update from the loop together.
        await _unitOfWork.CommitAsync();
        await _sysSettingService.ClearCache();
    }

    /// <summary>
    /// 用于前端获取所有的设置
    /// </summary>
    /// <returns></returns>
    [Route("get-all")]
    [AllowAnonymous]
    public async Task<IDictionary<string,string>> GetAll()
    {
        // Rows whose IsFront is not true are left out.
        var settings = _iSysSettingRepo.GetQuery().Where(x => x.IsFront == true).ToList();

        // ToDictionary compares keys case-sensitively. It throws if two front settings share the
        // same key or if one has a null key.
        return settings.ToDictionary(x => x.Key, x => x.Value);
    }
    
    [Route("GetSettings")]
    [AllowAnonymous]
    public async Task<IDictionary<string,string>> GetSettings()
    {
        // This method builds the same query and map as GetAll under a second route.
        var settings = _iSysSettingRepo.GetQuery().Where(x => x.IsFront == true).ToList();

        return settings.ToDictionary(x => x.Key, x => x.Value);
    }
}
