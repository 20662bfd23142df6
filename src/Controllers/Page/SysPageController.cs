/*
 * Serves the page endpoints. Add builds a new SysPage from the form. Edit loads a page by id and
 * merges the form into it through SysPageForm.CopyPropertiesTo. GetDetail finds a page by its Code
 * and returns its enabled widgets together with its layout's JSON, parsed into node dictionaries.
 * Each write adds or changes the entity through a repository, logs it with SysAppLogger, and then
 * persists it with a single IUnitOfWork.CommitAsync call.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Sysato.AspNetCore;
using Sysato.AspNetCore.Authorization;
using Sysato.Module.Sys.Domain;
using Sysato.Module.Sys.Enumerations;
using Sysato.ObjectMapping;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Moonlit;
using Moonlit.Boot.Swashbuckle;
using Moonlit.Data;

namespace Sysato.Module.Sys.Api.Controllers.Page;

/// <summary>
/// 页面
/// </summary>
[SysatoApi("sys-page")]
[Display(Name = "页面")]
[Resource("sys-page")]
[ResourceAuthorize]
public class SysPageController
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly ISysAppRepository<SysPage> _iPageRepo;
    private readonly ISysAppRepository<SysPageLayout> _iPageLayoutRepo;
    private readonly ISysAppRepository<SysPageWidget> _iPageWidgetRepo;

    public SysPageController(IUnitOfWork unitOfWork, ISysAppRepository<SysPage> iPageRepo,
        ISysAppRepository<SysPageLayout> iPageLayoutRepo, ISysAppRepository<SysPageWidget> iPageWidgetRepo)
    {
        _unitOfWork = unitOfWork;
        _iPageRepo = iPageRepo;
        _iPageLayoutRepo = iPageLayoutRepo;
        _iPageWidgetRepo = iPageWidgetRepo;
    }

    /// <summary>
    /// 创建
    /// </summary>
    /// <param name="input"></param>
    /// <param name="dictId"></param>
    /// <param name="sysAppLogger"></param>
    /// <returns></returns>
    [ApiScope("admin")]
    [Display(Name = "创建")]
    [HttpPost]
    [Route("Add")]
    public async Task Add([FromBody] SysPageForm input, long dictId,
        [FromServices] SysAppLogger sysAppLogger)
    {
        var entity = new SysPage();
        entity.Label = input.Label;
        entity.Code = input.Code;
        entity.Setting = input.Setting;
        entity.LayoutId = input.LayoutId;
        // Status is nullable on the form, so .Value throws InvalidOperationException when the body
        // carries no Status.
        entity.Status = input.Status.Value;
        _iPageRepo.Add(entity);
        sysAppLogger.Log(entity, "创建页面");
        await _unitOfWork.CommitAsync();
    }

    /// <summary>
    /// 获取页面详情
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    [AllowAnonymous]
    [ApiScope("admin")]
    [Display(Name = "创建")]
    [HttpPost]
    [Route("GetDetail")]
    public async Task<object> GetDetail(string name)
    {
       // Code is the lookup key. If no page has it, the method returns null, and if several do,
       // FirstOrDefault takes whichever the query yields first.
       var entity= _iPageRepo.GetQuery().Where(x => x.Code == name).FirstOrDefault();
       if (entity == null)
       {
           return null;
       }

       // A missing LayoutId or layout gives no nodes.
       var pageLayout= _iPageLayoutRepo.GetQuery().ById(entity.LayoutId);

       // Only widgets of this page whose Status equals the enabled id are returned. Disabled
       // widgets are dropped here, not by the caller.
       var widgets =  _iPageWidgetRepo.GetQuery().Where(x => x.SysPageId == entity.Id&&x.Status==SysNormalStatus.Enabled.Id).ToList();
    
      // The layout text must be a JSON array of objects, for example [{"id":"a"}] becomes one
      // dictionary. Text of any other shape makes JsonSerializer throw.
      return new
       {
           widgets = widgets,
           nodes= JsonSerializer.Deserialize<List<Dictionary<string,object>>>(pageLayout?.Layout ?? "[]")
       };
       
       
    }


    /// <summary>
    /// 修改
    /// </summary>
    /// <param name="id"></param>
    /// <param name="input"></param>
    /// <param name="sysAppLogger"></param>
    /// <returns></returns>
    [Display(Name = "编辑")]
    [HttpPost]
    [Route("Edit")]
    public async Task Edit(long id, [FromBody] SysPageForm input,
        [FromServices] SysAppLogger sysAppLogger)
    {
        // An unknown id throws MoonlitValidationException before anything is changed or logged.
        var entity =
            _iPageRepo.GetQuery().ById(id) ?? throw new MoonlitValidationException("数据不存在");
        // The form writes into the tracked entity in place, so the following commit saves those
        // changes without calling the repository again.
        input.CopyPropertiesTo(entity);
        sysAppLogger.Log(entity, "更新数据字段资料");
        await _unitOfWork.CommitAsync();
    }
}
