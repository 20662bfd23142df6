/*
 * Read-side lookups over the sys tables, each kept in the shared IMemoryCache under a fixed "sys:"
 * key: users and roles per id, and dictionaries, currencies and settings as whole tables. Entries
 * get no expiry here, so code that changes those rows must call the matching RemoveCache or
 * ClearCache. Rows are loaded untracked. SysUserAuthQuery reads through the user and role caches.
 * SysPermissionQuery and SysUserMessageQuery only remove keys; they fill none.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Moonlit.DependencyInjection;
using Sysato.Module.Sys.Domain;

namespace Sysato.Module.Sys.Query
{
    /// <summary>Users by id, cached until RemoveCache.</summary>
    public class SysUserQuery(ISysAppRepository<SysUser> userRepo, IMemoryCache cache) : IScopedDependency
    {
        /// <summary>
        /// A missing id is cached as null as well, and stays null until RemoveCache is called for
        /// that id.
        /// </summary>
        public Task<SysUser> GetSysUser(long id) =>
            cache.GetOrCreateAsync($"sys:user:{id}", _ => userRepo.GetQuery().AsNoTracking().FirstOrDefaultAsync(x => x.Id == id));

        public Task RemoveCache(long id)
        {
            cache.Remove($"sys:user:{id}");
            return Task.CompletedTask;
        }
    }

    /// <summary>Roles by id, cached until RemoveCache.</summary>
    public class SysRoleQuery(ISysAppRepository<SysRole> roleRepo, IMemoryCache cache) : IScopedDependency
    {
        /// <summary>
        /// Example: id 5 gives the key "sys:role:5". A null id gives "sys:role:" and matches no
        /// row, so null is cached under that key.
        /// </summary>
        public Task<SysRole> GetSysRole(long? id) =>
            cache.GetOrCreateAsync($"sys:role:{id}", _ => roleRepo.GetQuery().AsNoTracking().FirstOrDefaultAsync(x => x.Id == id));

        public Task RemoveCache(long id)
        {
            cache.Remove($"sys:role:{id}");
            return Task.CompletedTask;
        }
    }

    public class SysUserAuthQuery(SysUserQuery sysUserQuery, SysRoleQuery sysRoleQuery) : IScopedDependency
    {
        /// <summary>The comma-separated permissions of the user's role; none without a user or role.</summary>
        public async Task<IList<string>> GetPermissionsByUserId(long userId)
        {
            var user = await sysUserQuery.GetSysUser(userId);
            // A missing user, a null RoleId, a missing role and a null Permission all end up
            // splitting an empty string, which gives an empty list. Example: "a, b,,c " gives a, b
            // and c.
            var role = user?.RoleId == null ? null : await sysRoleQuery.GetSysRole(user.RoleId);
            return (role?.Permission ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        }
    }

    /// <summary>All dictionaries and all dictionary items, cached until ClearCache.</summary>
    public class SysDictQuery(ISysAppRepository<SysDict> dictRepo, ISysAppRepository<SysDictItem> dictItemRepo, IMemoryCache cache) : IScopedDependency
    {
        public Task<List<SysDict>> GetSysDicts() =>
            cache.GetOrCreateAsync("sys:dicts", _ => dictRepo.GetQuery().AsNoTracking().ToListAsync());

        public Task<List<SysDictItem>> GetDictItems() =>
            cache.GetOrCreateAsync("sys:dict-items", _ => dictItemRepo.GetQuery().AsNoTracking().ToListAsync());

        public Task ClearCache()
        {
            cache.Remove("sys:dicts");
            cache.Remove("sys:dict-items");
            return Task.CompletedTask;
        }
    }

    public class SysPermissionQuery(IMemoryCache cache) : IScopedDependency
    {
        public Task RemoveCache()
        {
            cache.Remove("sys:permissions");
            return Task.CompletedTask;
        }
    }

    /// <summary>All currencies, cached until ClearCache.</summary>
    public class SysCurrencyQuery(ISysAppRepository<SysCurrency> currencyRepo, IMemoryCache cache) : IScopedDependency
    {
        public Task<List<SysCurrency>> GetAll() =>
            cache.GetOrCreateAsync("sys:currencies", _ => currencyRepo.GetQuery().AsNoTracking().ToListAsync());

        public Task ClearCache()
        {
            cache.Remove("sys:currencies");
            return Task.CompletedTask;
        }
    }

    /// <summary>Setting values by key, all cached together until ClearCache.</summary>
    public class SysSettingQuery(ISysAppRepository<SysSetting> settingRepo, IMemoryCache cache) : IScopedDependency
    {
        public async Task<string> Get(string key)
        {
            // Null keys are dropped, and keys differing only in case merge into one entry holding
            // the first loaded row's value. A null key asked for returns null rather than reaching
            // the dictionary, which would throw.
            var settings = await cache.GetOrCreateAsync("sys:settings", async _ =>
                (await settingRepo.GetQuery().AsNoTracking().Where(x => x.Key != null).ToListAsync())
                .GroupBy(x => x.Key, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First().Value, StringComparer.OrdinalIgnoreCase));
            return key != null && settings.TryGetValue(key, out var value) ? value : null;
        }

        public Task ClearCache()
        {
            cache.Remove("sys:settings");
            return Task.CompletedTask;
        }
    }

    public class SysUserMessageQuery(IMemoryCache cache) : IScopedDependency
    {
        public Task RemoveCache(long userId)
        {
            cache.Remove($"sys:user-messages:{userId}");
            return Task.CompletedTask;
        }
    }
}
