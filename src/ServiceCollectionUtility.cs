/*
 * Provides an AddApp extension that returns the service collection unchanged, so it can sit in a
 * call chain.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Sysato.Module.Sys.Api
{
    public static class ServiceCollectionUtility
    {
        public static IServiceCollection AddApp(this IServiceCollection services)
        {
            return services;
        }
    }
}
