/*
 * Runs MySqlBuilder's SQL against the real MariaDB and checks the hilo id sequence. The SQL test
 * stores three areas under a city id no other row uses and builds a filtered select. It then runs
 * the paged, count and sum forms of that select through a raw connection taken from the scope's
 * SysDbContext, binding the builder's parameters by hand. The hilo test reads blocks from
 * HiloGenerator directly and through IIdGenerator, with fresh keys so that rows from earlier runs
 * cannot shift the numbers.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Moonlit.Data;
using Sysato.Module.Sys.Api;
using Sysato.Module.Sys.Api.Extensions;
using Sysato.Module.Sys.Domain;
using Sysato.Utility;

namespace Sysato.Module.Sys.Tests;

[Collection("host")]
public class HelperTests(HostFixture host)
{
    [Fact]
    public Task BuildSql_paged_count_and_sum_run_on_mariadb() => host.InScope(async sp =>
    {
        // Random.Next is non-negative, so the id lies between 7,000,000,000 and about
        // 9,147,483,646, which is outside 32-bit range and unique to this run.
        var cityId = 7_000_000_000L + Random.Shared.Next();
        var name = HostFixture.Unique("sql");
        var areas = Enumerable.Range(0, 3).Select(i => new SysArea { CityId = cityId, Name = name + i, Status = i }).ToList();
        areas.ForEach(sp.GetRequiredService<ISysAppRepository<SysArea>>().Add);
        await sp.GetRequiredService<IUnitOfWork>().CommitAsync();

        // Status < 5 keeps all three rows (0, 1, 2). The blank entry must add no condition, or
        // comparing status with an empty string would change the count.
        var sql = sp.GetRequiredService<MySqlBuilder>().BuildSql("select id, status from sys_area", new List<DynamicFetchFilterEntry>
        {
            new() { Field = "CityId", Name = "city", Op = "eq", Value = cityId.ToString() },
            new() { Field = "Name", Name = "name", Op = "like", Value = name },
            new() { Field = "Status", Name = "status", Op = "<", Value = "5" },
            new() { Field = "Status", Name = "blank", Op = "eq", Value = "" },
        }, out var parameters);
        var connection = sp.GetRequiredService<SysDbContext>().Database.GetDbConnection();
        await connection.OpenAsync();
        // Each command gets its own parameter objects, named with the @ prefix that the builder's
        // placeholders use, and only the first column is read.
        async Task<List<long>> Run(string text)
        {
            await using var command = connection.CreateCommand();
            command.CommandText = text;
            foreach (var (key, value) in parameters)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@" + key;
                parameter.Value = value;
                command.Parameters.Add(parameter);
            }

            await using var reader = await command.ExecuteReaderAsync();
            var result = new List<long>();
            while (await reader.ReadAsync()) result.Add(Convert.ToInt64(reader.GetValue(0)));
            return result;
        }

        var ids = areas.Select(x => x.Id).OrderDescending().ToList();
        Assert.Equal(ids[..2], await Run(sql.AsPagedSql("id desc", 1, 2)));
        Assert.Equal(ids[2..], await Run(sql.AsPagedSql("id desc", 2, 2)));
        Assert.Equal(ids.Order(), await Run(sql.AsPagedSql("id", 1, 10)));
        Assert.Equal([3L], await Run(sql.AsCount()));
        // The sum of statuses 0 + 1 + 2 is 3, and Convert.ToInt64 takes in whatever numeric type
        // the driver returns for SUM.
        Assert.Equal([3L], await Run(sql.AsSum("status")));
        return 0;
    });

    [Fact]
    public Task Hilo_gives_1_11_21_and_id_generator_uses_it() => host.InScope(sp =>
    {
        var context = sp.GetRequiredService<SysDbContext>();
        var key = HostFixture.Unique("hilo");
        var hilo = new HiloGenerator(context, key);
        Assert.Equal([1L, 11L, 21L], new[] { hilo.GetNewValue(), hilo.GetNewValue(), hilo.GetNewValue() });

        var idKey = HostFixture.Unique("ids");
        var generator = sp.GetRequiredService<IIdGenerator>();
        // Eleven calls give 1 to 11: the first block covers 1–10 and the eleventh call opens the
        // block at 11, so a new generator on that key continues at 21.
        Assert.Equal(Enumerable.Range(1, 11).Select(x => (long)x), Enumerable.Range(0, 11).Select(_ => generator.GetNext(idKey)).ToList());
        Assert.Equal(21L, new HiloGenerator(context, idKey).GetNewValue());
        return Task.FromResult(0);
    });
}
