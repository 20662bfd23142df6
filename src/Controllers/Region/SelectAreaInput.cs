/*
 * Filter input for selecting areas: a list of status values, a name, and an optional province id.
 */
using System.Collections.Generic;
using Sysato.Module.Sys.Api.Controllers.Region;

namespace Sysato.Module.Sys.Api.Controllers.Region;

public class SelectAreaInput
{
    public List<int> Status { get; set; }
    public string Name { get; set; }
    public long? ProvinceId { get; set; }
}
