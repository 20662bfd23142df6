/*
 * Stores SVG icons and serves them back as name/data pairs or as option lists keyed by icon name.
 * Add and Edit copy Name and Remark from SysSvgIconForm. DownloadData then fetches the SVG markup
 * from the URL in UploadData, but only when the host is listed under the Oss:Hosts configuration.
 * It also patches in a viewBox when the markup lacks one. Each write logs the icon and ends with
 * one unit-of-work commit, and a rejected URL throws before the add or commit.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using Sysato.AspNetCore;
using Sysato.AspNetCore.Authorization;
using Sysato.AspNetCore.DynamicForm;
using Sysato.AspNetCore.DynamicForm.Controls;
using Sysato.AspNetCore.Utility;
using Sysato.ObjectMapping;
using Sysato.Module.Sys.Domain;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Moonlit;
using Moonlit.Data;
using SelectListItem = Sysato.SelectOptions.SelectListDto;

namespace Sysato.Module.Sys.Api.Controllers.SvgIcon;

/// <summary>
/// Response shape for GetAllSvgIcon: the icon name plus its stored SVG markup.
/// </summary>
public class SvgDto
{
    public string Name { get; set; }

    public string Data { get; set; }
}

[TypeMapping(TargetType = typeof(SysSvgIcon))]
[DynamicForm(Name = nameof(SysSvgIconForm), Label = "系统SVG图标表单")]
public class SysSvgIconForm
{
    [Required(AllowEmptyStrings = false,
        ErrorMessageResourceType = typeof(Resources.ValidationResource),
        ErrorMessageResourceName = nameof(Resources.ValidationResource.RequiredInput))]
    [Display(Name = "图标名称", Description = "图标名称")]
    public string Name { get; set; }

    /// <summary>
    /// Holds the URL of an uploaded file rather than the markup itself; the Ignore attributes and
    /// CopyPropertiesTo leave it out of mapping, and only DownloadData reads it.
    /// </summary>
    [Display(Name = "svg数据", Description = "svg数据")]
    [UploadFile("zmly", "/tmp", FileType = "svg", Max = 1)]
    [IgnoreFrom]
    [IgnoreTo]
    public string? UploadData { get; set; }


    [Display(Name = "备注", Description = "备注")]
    public string? Remark { get; set; }

    /// <summary>
    /// Copies only Name and Remark; the icon's Data is set separately by DownloadData.
    /// </summary>
    public SysSvgIconForm CopyPropertiesTo(SysSvgIcon target)
    {
        target.Name = InputUtility.GetInputValue(Name, target.Name);
        target.Remark = InputUtility.GetInputValue(Remark, target.Remark);
        return this;
    }

    public SysSvgIconForm CopyPropertiesFrom(SysSvgIcon target)
    {
        Name = target.Name;
        Remark = target.Remark;
        return this;
    }
}

[ApiController]
[ResourceAuthorize]
[SysatoApi("sys-svg-icon")]
[Resource("sys-svg-icon")]
[Display(Name = "矢量图标")]
[DefaultHttpPost]
public class SysSvgIconController
{
    private readonly ISysAppRepository<SysSvgIcon> _iSvgIconRepo;
    private readonly SysAppLogger _sysAppLogger;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ICurrentUserProvider _currentUserProvider;
    private readonly IConfiguration _configuration;

    public SysSvgIconController(ISysAppRepository<SysSvgIcon> iSvgIconRepo,
        SysAppLogger sysAppLogger,
        IUnitOfWork unitOfWork, IHttpClientFactory httpClientFactory, ICurrentUserProvider currentUserProvider,
        IConfiguration configuration)
    {
        _iSvgIconRepo = iSvgIconRepo;
        _sysAppLogger = sysAppLogger;
        _unitOfWork = unitOfWork;
        _httpClientFactory = httpClientFactory;
        _currentUserProvider = currentUserProvider;
        _configuration = configuration;
    }

    [Route("get-all-svg-icon")]
    [AllowAnonymous]
    public List<SvgDto> GetAllSvgIcon()
    {
        // Loads every icon and builds the DTOs in memory, so one response carries the full markup
        // of all icons.
        return _iSvgIconRepo.GetQuery().ToList().Select(icon =>
        {
            return new SvgDto() { Name = icon.Name, Data = icon.Data };
        }).ToList();
    }

    [Route("selectlist")]
    [AllowAnonymous]
    public List<SelectListItem> SelectList()
    {
        return _iSvgIconRepo.GetQuery().ToList().Select(icon =>
        {
            // The icon name serves as both value and label, so a selection identifies an icon by
            // name, not by id.
            return new SelectListItem(icon.Name, icon.Name);
        }).ToList();
    }


    [Route("Add")]
    [Display(Name = "创建")]
    public async Task Add([FromBody] SysSvgIconForm input)
    {
        var sysSvgIcon = new SysSvgIcon();
        input.CopyPropertiesTo(sysSvgIcon);
        // DownloadData can throw on a disallowed URL or a failed request. Running it before Add
        // and CommitAsync means nothing is saved in that case.
        await DownloadData(input, sysSvgIcon);
        _iSvgIconRepo.Add(sysSvgIcon);
        _sysAppLogger.Log(sysSvgIcon, "创建图标");
        await _unitOfWork.CommitAsync();
    }

    private async Task DownloadData(SysSvgIconForm input, SysSvgIcon sysSvgIcon)
    {
        // Values that are blank or don't start with http leave Data untouched (https also passes
        // this check). On Add the new entity then keeps whatever Data it starts with, and on Edit
        // the old markup stays.
        if (!string.IsNullOrWhiteSpace(input.UploadData) && input.UploadData.StartsWith("http"))
        {
            // Only files on the storage hosts listed under "Oss:Hosts" are fetched.
            var hosts = _configuration.GetSection("Oss:Hosts").Get<string[]>() ?? [];
            // The value must parse as an absolute URI whose host equals a configured host,
            // ignoring case. With no Oss:Hosts section the list is empty, and every URL is
            // rejected.
            if (!Uri.TryCreate(input.UploadData, UriKind.Absolute, out var uri) ||
                !hosts.Contains(uri.Host, StringComparer.OrdinalIgnoreCase))
            {
                throw new MoonlitValidationException("不允许从该地址下载图标");
            }

            // GetStringAsync throws HttpRequestException on a non-success status, which aborts the
            // add or edit before the commit.
            sysSvgIcon.Data = await _httpClientFactory.CreateClient().GetStringAsync(uri);

            //有些svg svg标签没有viewBox属性
            if (sysSvgIcon.Data.IndexOf("viewBox", StringComparison.Ordinal) < 0)
            {
                // Takes the first numeric width and height attributes found anywhere in the text;
                // values with units such as 24px don't match the pattern, and then no viewBox is
                // added.
                var widthMatch = Regex.Match(sysSvgIcon.Data, @"width=""([\d\.]+)""");
                var heightMatch = Regex.Match(sysSvgIcon.Data, @"height=""([\d\.]+)""");
                if (widthMatch.Success && heightMatch.Success)
                {
                    // For width="24" height="16" this turns "<svg " into "<svg  viewBox="0 0 24
                    // 16" ". Replace rewrites every "<svg " occurrence, and a tag with no space
                    // right after svg is not matched.
                    sysSvgIcon.Data = sysSvgIcon.Data.Replace("<svg ",
                        $"<svg  viewBox=\"0 0 {widthMatch.Groups[1].Value} {heightMatch.Groups[1].Value}\" ");
                }
            }
        }
    }

    [Route("Edit")]
    [Display(Name = "编辑")]
    public async Task Edit(long id, [FromBody] SysSvgIconForm input)
    {
        // Unknown ids throw before any change; Data is replaced only when UploadData carries an
        // allowed http URL.
        var sysSvgIcon = _iSvgIconRepo.GetQuery().ById(id) ?? throw new MoonlitValidationException("数据不存在");
        input.CopyPropertiesTo(sysSvgIcon);
        await DownloadData(input, sysSvgIcon);
        _sysAppLogger.Log(sysSvgIcon, "更新图标资料");
        await _unitOfWork.CommitAsync();
    }
}
