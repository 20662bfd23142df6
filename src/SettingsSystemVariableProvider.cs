/*
 * Resolves a system variable name to the value of the setting whose key equals that name, read
 * through the setting repository's query.
 */
using System.Linq;
using Sysato.Module.Sys.Domain;
using Moonlit.DependencyInjection;

namespace Sysato.Module.Sys.Api
{
    public class SettingsSystemVariableProvider : ISystemVariableProvider, IScopedDependency
    {
        private readonly ISysAppRepository<SysSetting> _iSettingRepo;


        public SettingsSystemVariableProvider(ISysAppRepository<SysSetting> iSettingRepo)
        {
            _iSettingRepo = iSettingRepo;
        }

        public string Parse(string s)
        {
            // When no key matches, the method returns null, which lets
            // SystemVariableComplexProvider move on to its next provider.
            var setting = _iSettingRepo.GetQuery().Where(x => x.Key == s).FirstOrDefault();
            if (setting == null)
            {
                return null;
            }

            return setting.Value;
        }
    }
}
