/*
 * Manages stored file records through three POST actions: paged, filtered listing; single-file
 * upload to object storage; and editing a file's name and group. Upload reads the one posted file
 * into memory and base64-encodes it. It saves it through IFileClient under a path built from the
 * type and the current date, using the bucket from the "oss-bucket" setting. It then stores a
 * SysFile built from the first save result. Upload and Edit write an audit entry through
 * SysAppLogger before the unit of work commits.
 */
using Sysato.AspNetCore;
using Sysato.AspNetCore.Authorization;
using Sysato.AspNetCore.Dtos;
using Sysato.Module.Oss;
using Sysato.Module.Sys.Domain;
using Sysato.Module.Sys.Query;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Moonlit;
using Moonlit.Data;
using System.ComponentModel.DataAnnotations;

namespace Sysato.Module.Sys.Api.Controllers.File;

[Resource("sys-file")]
[SysatoApi("sys-file")]
[Display(Name = "文件管理")]
[DefaultHttpPost]
[ResourceAuthorize]
public class SysFileController : ControllerBase
{
    private ISysAppRepository<SysFile> _iFileRepo;
    private IUnitOfWork _unitOfWork;
    private SysAppLogger _sysAppLogger;
    private SysSettingQuery _sysSettingQuery;
    private ILogger<SysFileController> _logger;

    public SysFileController(
       ISysAppRepository<SysFile> iFileRepo,
       IUnitOfWork unitOfWork,
       SysAppLogger sysAppLogger,
       SysSettingQuery sysSettingQuery,
       ILogger<SysFileController> logger)
    {
        this._iFileRepo = iFileRepo;
        this._unitOfWork = unitOfWork;
        this._sysAppLogger = sysAppLogger;
        this._sysSettingQuery = sysSettingQuery;
        this._logger = logger;
    }

    [Route("GetList")]
    [Display(Name = "创建")]
    public async Task<PageResult<SysFile>> GetList([FromBody] SysFileInput input)
    {
        var q = this._iFileRepo.GetQuery();
        if (input.Type.HasValue)
        {
            q = q.Where(x => x.Type == input.Type);
        }

        // FileGroupId is a non-nullable long, so an omitted value is 0 and restricts the list to
        // group 0. Only a negative value turns the group filter off.
        if (input.FileGroupId >= 0)
        {
            q = q.Where(x => x.FileGroupId == input.FileGroupId);
        }

        if (!string.IsNullOrWhiteSpace(input.FileExt))
        {
            // Each comma-separated entry gets a leading dot if it lacks one, e.g. ".doc,png"
            // becomes [".doc", ".png"]; entries are not trimmed.
            var fileExtNames = input.FileExt
                                    .Split(",")
                                    .Select(x => x.StartsWith(".") ? x : "." + x)
                                    .ToList();
            this._logger.LogDebug(string.Join("|", fileExtNames));
            // Ext must equal one of the normalised names exactly, dot included, which matches how
            // Upload stores it via Path.GetExtension.
            q = q.Where(x => fileExtNames.Contains(x.Ext));
        }

        // Trimming first means a whitespace-only search adds no name filter.
        input.SearchText = input.SearchText?.Trim();
        if (!string.IsNullOrWhiteSpace(input.SearchText))
        {
            q = q.Where(x => x.Name.Contains(input.SearchText));
        }

        // Skip is (PageNum − 1) × PageSize, so PageNum is 1-based: PageNum 3 with PageSize 20
        // skips 40 rows and takes 20. The total comes from the filtered query before paging.
        return new PageResult<SysFile>(
            q.Skip(input.PageSize * input.PageNum - input.PageSize)
                .Take(input.PageSize).ToList(),
            input.PageNum, input.PageSize, q.Count());
    }
    /// <summary>
    ///  上传文件
    /// </summary>
    [Route("Upload")]
    [Display(Name = "创建")]
    public async Task<UploadFileResultEntry> Upload(long? fileGroupId, int type, [FromServices] IFileClient fileClient)
    {
        var fileItems = new List<FileUploadInputItem>();
        var files = this.Request.Form.Files;
        // Exactly one file must be posted; zero or several are rejected before anything is read.
        if (files.Count == 0)
        {
            throw new MoonlitValidationException("请上传至少一个文件");
        }
        if (files.Count > 1)
        {
            throw new MoonlitValidationException("只能上传一个文件");
        }
        var fileForm = files.First();

        var fileName = fileForm.FileName;
        Stream stream = fileForm.OpenReadStream();
        try
        {
            // The whole file is buffered in memory and base64-encoded, because FileUploadInputItem
            // carries its content as a string. That string is about 4/3 of the raw size.
            using (var ms = new MemoryStream())
            {
                await stream.CopyToAsync(ms);
                fileItems.Add(new FileUploadInputItem()
                {
                    FileName = fileName,
                    FileContent = Convert.ToBase64String(ms.ToArray())
                });
            }

            var bucketName = await this._sysSettingQuery.Get("oss-bucket");
            // Local date; for type 2 the folder has the form "sysfile/type-2/yyyy/MM/dd".
            var datePath = DateTime.Now.ToString("yyyy/MM/dd");
            var saveRootPath = $"sysfile/type-{type}/{datePath}";
            var res = await fileClient.Save(saveRootPath, bucketName, new FileUploadInput()
            {
                Files = fileItems
            });
            // Name, Url and Ext come from the first save result, not the uploaded file name. A
            // null fileGroupId is stored as group 0, the group GetList selects by default.
            var sysFile = new SysFile()
            {
                FileGroupId = fileGroupId ?? 0,
                Type = type,
                Name = res[0].FileName,
                Url = res[0].Url,
                Bucket = bucketName,
                Ext = Path.GetExtension(res[0].FileName),
                CreatedAt = DateTime.Now
            };
            // The audit entry is written before the commit, so both are part of the same save.
            this._iFileRepo.Add(sysFile);
            this._sysAppLogger.Log(sysFile, "上传文件");
            await this._unitOfWork.CommitAsync();
            return res[0];
        }
        finally
        {
            // The upload stream is disposed even when saving or committing throws.
            if (stream != null) await stream.DisposeAsync();
        }
    }

    [Route("Edit")]
    [Display(Name = "编辑")]
    public async Task Edit(long id, [FromBody] SysFileForm form)
    {
        var model = this._iFileRepo.GetQuery().ById(id) ?? throw new MoonlitValidationException("数据不存在");
        form.CopyPropertiesTo(model);
        this._sysAppLogger.Log(model, "更新文件");
        await this._unitOfWork.CommitAsync();
    }
    /// <summary>
    /// Request body for GetList: PageNum is 1-based, and a FileGroupId below 0 means all groups.
    /// </summary>
    public class SysFileInput
    {
        public int PageNum { get; set; }
        public int PageSize { get; set; }
        public long FileGroupId { get; set; }
        public int? Type { get; set; }
        public string? SearchText { get; set; }
        /// <summary>
        /// 文件扩展名，逗号 能区分指定多个 如：.doc,.png
        /// </summary>
        public string? FileExt { get; set; }
    }
}
