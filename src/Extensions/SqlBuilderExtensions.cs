/*
 * String helpers that wrap a SQL query for paging, counting and summing.
 */
namespace Sysato.Module.Sys.Api.Extensions;

using System.Text.RegularExpressions;

public static class SqlBuilderExtensions
{
    /// <summary>
    /// A trailing desc is cut off, and every character outside letters, digits, underscore and dot
    /// becomes " desc ". For example, "name desc" gives " order by name desc ". The offset is
    /// (pageNum-1)*pageSize, so page 3 of size 10 gives LIMIT 20, 10.
    /// </summary>
    public static string AsPagedSql(this string sql, string sort, int pageNum, int pageSize)
    {
        if (!string.IsNullOrEmpty(sort))
        {
            var sortDesc = "";
            if (sort.EndsWith("desc"))
            {
                sort = sort.Substring(0, sort.Length - 4);
                sortDesc = "desc";
            }
            sql += " order by " + Regex.Replace(sort, @"[^a-zA-Z0-9_\.]", $" {sortDesc} ", RegexOptions.Compiled);
        }
        return sql + $" LIMIT {pageNum * pageSize - pageSize}, {pageSize}";
    }

    public static string AsCount(this string sql)
    {
        return "select count(*) from (" + sql + ") m";
    }

    public static string AsSum(this string sql, string sum)
    {
        return "select sum(" + sum + ") from (" + sql + ") m";
    }
}
