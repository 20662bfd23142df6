/*
 * Carries the optional status filter for the province select list; a null Status returns every
 * province.
 */
using System.ComponentModel.DataAnnotations;
using Sysato.AspNetCore.Utility;
using Sysato.Module.Sys.Api.Resources;
using Sysato.Module.Sys.Domain;

namespace Sysato.Module.Sys.Api.Controllers.Province;

public class ProvinceSelectListInput
{
    /// <summary>
    /// 状态
    /// </summary>
    public int? Status { get; set; }

}
