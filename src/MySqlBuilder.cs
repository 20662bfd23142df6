/*
 * Extends a base SELECT with AND conditions built from filter entries, returning the SQL text and
 * a dictionary of named parameter values. Column names come from the sanitised field converted to
 * underscore case. Values never enter the text: each condition refers to a parameter named after
 * the sanitised filter name.
 */
using System;
using System.Collections.Generic;
using Moonlit.DependencyInjection;

namespace Sysato.Module.Sys.Api
{
    using Moonlit.Utility;

    public class MySqlBuilder : IScopedDependency
    {
        /// <summary>
        /// Gives "date" the parsed date with its time part dropped and "datetime" the parsed value
        /// as is; any other type, null included, stays a string. A value that does not parse as a
        /// date throws FormatException.
        /// </summary>
        private object ConvertValue(DynamicFetchFilterEntry filter)
        {
            return filter.Type switch
            {
                "date" => Convert.ToDateTime(filter.Value).Date,
                "datetime" => Convert.ToDateTime(filter.Value),
                _ => filter.Value
            };
        }

        public string BuildSql(string sql, List<DynamicFetchFilterEntry> filters,
            out Dictionary<string, object> parameters)
        {
            parameters = new Dictionary<string, object>();
            // The always-true "where 1 = 1" lets every condition start with " and ", so a base
            // query that already has its own WHERE would end up with two.
            sql = sql + " where 1 = 1";
            foreach (var filter in filters)
            {
                // Filters whose value is null, empty or whitespace are skipped, and so is any
                // operator that no case below matches.
                if (!string.IsNullOrWhiteSpace(filter.Value))
                {
                    switch (filter.Op)
                    {
                        case "eq":
                        case "=":
                            sql = sql + " and " + filter.GetField().ToUnderscoreCase() + " = @" + filter.GetName();
                            // Dictionary.Add throws ArgumentException if two filters with values
                            // sanitise to the same name, so those names must be unique.
                            parameters.Add(filter.GetName(), ConvertValue(filter));
                            break;
                        case "<>":
                        case "!=":
                        case "ne":
                            sql = sql + " and " + filter.GetField().ToUnderscoreCase() + " <> @" + filter.GetName();
                            parameters.Add(filter.GetName(), ConvertValue(filter));
                            break;
                        case "gt":
                        case ">":
                            sql = sql + " and " + filter.GetField().ToUnderscoreCase() + " > @" + filter.GetName();
                            parameters.Add(filter.GetName(), ConvertValue(filter));
                            break;
                        case "gte":
                        case ">=":
                            sql = sql + " and " + filter.GetField().ToUnderscoreCase() + " >= @" + filter.GetName();
                            parameters.Add(filter.GetName(), ConvertValue(filter));
                            break;
                        case "lt":
                        case "<":
                            sql = sql + " and " + filter.GetField().ToUnderscoreCase() + " < @" + filter.GetName();
                            parameters.Add(filter.GetName(), ConvertValue(filter));
                            break;
                        case "lte":
                        case "<=":
                            sql = sql + " and " + filter.GetField().ToUnderscoreCase() + " <= @" + filter.GetName();
                            parameters.Add(filter.GetName(), ConvertValue(filter));
                            break;
                        case "like":
                            sql = sql + " and " + filter.GetField().ToUnderscoreCase() + " like @" + filter.GetName();
                            // Wraps the value in % so that like matches it anywhere. Type is
                            // ignored here, and any % or _ inside the value still acts as a
                            // wildcard.
                            parameters.Add(filter.GetName(), "%" + filter.Value + "%");
                            break;
                    }
                }
            }

            return sql;
        }
    }
}
