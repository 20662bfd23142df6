/*
 * Builds the whole form catalogue as one cached value. It loads all groups, all items and all
 * forms untracked, then joins them in memory: each form gets the groups and items whose FormId
 * matches, each list ordered by SortIndex. The result stays under "sys:forms" until ClearCache, so
 * edits to any form, group or item need that call before they show.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Moonlit.DependencyInjection;
using Sysato.Module.Sys.Domain;

namespace Sysato.Module.Sys.Api.Services
{
    public class SysFormService(
        ISysAppRepository<SysForm> formRepo,
        ISysAppRepository<SysFormGroup> formGroupRepo,
        ISysAppRepository<SysFormItem> formItemRepo,
        IMemoryCache cache) : IScopedDependency
    {
        /// <summary>Each form with its groups and items (in sort order), cached until ClearCache.</summary>
        public Task<List<FormDto>> GetAll() => cache.GetOrCreateAsync("sys:forms", async _ =>
        {
            var groups = await formGroupRepo.GetQuery().AsNoTracking().ToListAsync();
            var items = await formItemRepo.GetQuery().AsNoTracking().ToListAsync();
            return (await formRepo.GetQuery().AsNoTracking().ToListAsync()).Select(f => new FormDto
            {
                Form = f,
                Groups = groups.Where(g => g.FormId == f.Id).OrderBy(g => g.SortIndex).ToList(),
                Items = items.Where(i => i.FormId == f.Id).OrderBy(i => i.SortIndex).ToList()
            }).ToList();
        });

        public Task ClearCache()
        {
            cache.Remove("sys:forms");
            return Task.CompletedTask;
        }

        public class FormDto
        {
            public SysForm Form { get; set; }
            public List<SysFormGroup> Groups { get; set; }
            public List<SysFormItem> Items { get; set; }
        }
    }
}
