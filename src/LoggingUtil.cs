/*
 * Pages through operation log entries. GetAppLog narrows the given query by TargetType and
 * TargetId when they are supplied, orders the entries newest first, and maps each row to an
 * AppLogDto.
 */
using Sysato.AspNetCore.Controllers;
using Sysato.Module.Sys.Api.Controllers.AppLog;
using Sysato.Module.Sys.Domain;

namespace Sysato.AspNetCore.Logging
{
    public class AppLogQueryInput
    {
        public string TargetType { get; set; }
        public long? TargetId { get; set; }
        public int PageNum { get; set; } = 1;
        public int PageSize { get; set; } = 20;
    }

    public static class LoggingUtil
    {
        /// <summary>The log entries of the target type and id (where given), newest first, one page.</summary>
        public static Paged<AppLogDto> GetAppLog(AppLogQueryInput input, IQueryable<SysOperationLog> query)
        {
            if (!string.IsNullOrEmpty(input.TargetType))
            {
                query = query.Where(x => x.TargetType == input.TargetType);
            }

            if (input.TargetId != null)
            {
                query = query.Where(x => x.TargetId == input.TargetId);
            }

            // A PageNum of 0 or less is read as 1. Example: page 3 with PageSize 20 skips 40 rows
            // and takes 20. The total is counted on the filtered query, before Skip and Take.
            var pageNum = Math.Max(input.PageNum, 1);
            // Id breaks ties between entries with the same CreatedAt, so the order, and therefore
            // each page, stays fixed.
            var items = query.OrderByDescending(x => x.CreatedAt).ThenByDescending(x => x.Id)
                .Skip((pageNum - 1) * input.PageSize).Take(input.PageSize)
                .Select(x => new AppLogDto { Content = x.Content, UserName = x.UserName, CreatedAt = x.CreatedAt })
                .ToList();
            return new Paged<AppLogDto>(items, pageNum, input.PageSize, query.LongCount());
        }
    }
}
