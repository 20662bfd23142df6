/*
 * Builds the app info answer. The title and favicon come from SysSettingQuery's cached settings
 * and are null when the setting is missing. The version comes from this assembly's name and the
 * runtime from RuntimeInformation. ClearCache drops the cached settings, so edited values show on
 * the next call.
 */
using System.Runtime.InteropServices;
using Moonlit.DependencyInjection;
using Sysato.Module.Sys.Api.Controllers.AppInfo;
using Sysato.Module.Sys.Query;

namespace Sysato.Module.Sys.Api.Services
{
    public class SysSettingService(SysSettingQuery sysSettingQuery) : IScopedDependency
    {
        /// <summary>Title and icon from the "title" and "favicon" settings, with the module's and runtime's versions.</summary>
        public async Task<AppInfoDto> GetAppInfo()
        {
            return new AppInfoDto
            {
                Title = await sysSettingQuery.Get("title"),
                Favicon = await sysSettingQuery.Get("favicon"),
                Version = typeof(SysSettingService).Assembly.GetName().Version?.ToString(),
                RuntimeVersion = RuntimeInformation.FrameworkDescription
            };
        }

        public Task ClearCache() => sysSettingQuery.ClearCache();
    }
}
