/*
 * Checks BuildSql without a database: each filter entry appends an and-condition after where 1 =
 * 1, with a parameter keyed by its Name, and a whitespace-only value adds nothing.
 */
using Sysato.Module.Sys.Api;

namespace Sysato.Module.Sys.Tests;

public class MySqlBuilderTests
{
    [Fact]
    public void BuildSql_eq_and_like_give_where_clause_and_parameters_blank_adds_nothing()
    {
        var sql = new MySqlBuilder().BuildSql("select * from sys_user", new List<DynamicFetchFilterEntry>
        {
            new() { Field = "User.RoleId", Name = "role1", Op = "eq", Value = "1" },
            new() { Field = "Name", Name = "name", Op = "like", Value = "adm" },
            new() { Field = "Phone", Name = "phone", Op = "eq", Value = " " },
        }, out var parameters);

        // User.RoleId becomes user.role_id, and like wraps the value as %adm%.
        Assert.Equal("select * from sys_user where 1 = 1 and user.role_id = @role1 and name like @name", sql);
        Assert.Equal(new Dictionary<string, object> { ["role1"] = "1", ["name"] = "%adm%" }, parameters);
    }
}
