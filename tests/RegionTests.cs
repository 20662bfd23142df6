/*
 * Exercises the province, city, area and region endpoints over HTTP as admin. Provinces and cities
 * are added through their Add endpoints with random six-digit codes, while areas are saved
 * straight through the repository. Region builds a small tree with enabled and disabled members so
 * that each test can tell the status filters apart. The database is shared, so results are
 * narrowed to the ids a test created before they are compared.
 */
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Moonlit.Data;
using Sysato.Module.Sys.Domain;
using static Sysato.Module.Sys.Tests.HostFixture;

namespace Sysato.Module.Sys.Tests;

[Collection("host")]
public class RegionTests(HostFixture host)
{
    /// <summary>
    /// Gives a six-digit code for a two-digit prefix: prefix 37 yields 370000 to 379999.
    /// </summary>
    private static long Code(long prefix) => prefix * 10000 + Random.Shared.Next(10000);

    private static List<long> Values(JsonNode list, string key = "value") =>
        list.AsArray().Select(x => x[key]!.GetValue<long>()).ToList();

    private async Task<long> AddProvince(HttpClient client, int status = 0)
    {
        var code = Code(Random.Shared.Next(10, 100));
        await Post(client, "sys-province/Add", new { code = code.ToString(), name = Unique("p"), status });
        return code;
    }

    private async Task<long> AddCity(HttpClient client, long province, int status)
    {
        // Dividing by 10000 recovers the province's two leading digits, which the city Add check
        // requires.
        var code = Code(province / 10000);
        await Post(client, "sys-city/Add", new { provinceId = province, code = code.ToString(), name = Unique("c"), status });
        return code;
    }

    private async Task<long> AddArea(long cityId, int status, string name = null) =>
        (await host.Save(new SysArea { CityId = cityId, Status = status, Name = name ?? Unique("a") }))[0].Id;

    /// <summary>A province with an enabled city (areas: enabled, disabled) and a disabled city (an enabled area).</summary>
    private async Task<(long P, long C1, long C2, long A1, long A2, long A3)> Region(HttpClient client)
    {
        var p = await AddProvince(client);
        var c1 = await AddCity(client, p, 0);
        var c2 = await AddCity(client, p, 1);
        return (p, c1, c2, await AddArea(c1, 0), await AddArea(c1, 1), await AddArea(c2, 0));
    }

    [Fact]
    public async Task Province_add_edit_and_selectlist_by_status()
    {
        var client = await host.Admin();
        // A five-digit code is rejected with the length message.
        Assert.Equal("编码长度必须为6", await PostBad(client, "sys-province/Add", new { code = "12345", name = "x", status = 0 }));
        var code = await AddProvince(client);
        var name = Unique("pe");
        // The province code doubles as its id, here in Edit and below as the selectlist value.
        await Post(client, $"sys-province/Edit?id={code}", new { name, status = 1 });

        var disabled = await Post(client, "sys-province/selectlist", new { status = 1 });
        Assert.Equal(name, disabled.AsArray().Single(x => x["value"]!.GetValue<long>() == code)!["text"]!.GetValue<string>());
        Assert.DoesNotContain(code, Values(await Post(client, "sys-province/selectlist", new { status = 0 })));
        Assert.Contains(code, Values(await Post(client, "sys-province/selectlist", new { })));
    }

    [Fact]
    public async Task City_add_checks_province_prefix_edit_selectlist_and_query()
    {
        var client = await host.Admin();
        var p = await AddProvince(client);
        // This always gives a different two-digit prefix in 10–99: 37 gives 48, and 99 gives 20.
        var other = (p / 10000 + 1) % 90 + 10;
        Assert.Equal("城市编码前2位必须与省编码一至", await PostBad(client, "sys-city/Add", new { provinceId = p, code = $"{other}0101", name = "x", status = 0 }));
        Assert.Equal("编码长度必须为6", await PostBad(client, "sys-city/Add", new { provinceId = p, code = "1", name = "x", status = 0 }));

        var city = await AddCity(client, p, 0);
        var name = Unique("ce");
        // A different code is sent, but the query below expects the original code, so Edit keeps
        // it.
        await Post(client, $"sys-city/Edit?id={city}", new { provinceId = p, code = (city + 1).ToString(), name, pinYin = "py", status = 1 });

        Assert.Contains(city, Values(await Post(client, "sys-city/selectlist", new { status = 1 })));
        Assert.DoesNotContain(city, Values(await Post(client, "sys-city/selectlist", new { status = 0 })));
        var found = (await Post(client, "sys-city/query", new { name })).AsArray().Single()!;
        Assert.Equal((city, city.ToString(), p, "py", 1), (found["id"]!.GetValue<long>(), found["code"]!.GetValue<string>(),
            found["provinceId"]!.GetValue<long>(), found["pinYin"]!.GetValue<string>(), found["status"]!.GetValue<int>()));
    }

    [Fact]
    public async Task Area_selectlist_by_status_and_city_status()
    {
        var client = await host.Admin();
        var r = await Region(client);
        // Other tests add rows to the same tables, so only this region's three areas are kept,
        // sorted for comparison.
        async Task<long[]> Select(object input) =>
            Values(await Post(client, "sys-area/selectlist", input)).Intersect([r.A1, r.A2, r.A3]).Order().ToArray();

        Assert.Equal(new[] { r.A1, r.A3 }.Order(), await Select(new { status = 0 }));
        // cityStatus filters by the parent city's status: only A3 belongs to the disabled city C2.
        Assert.Equal(new[] { r.A3 }, await Select(new { cityStatus = 1 }));
        Assert.Equal(new[] { r.A1 }, await Select(new { status = 0, cityStatus = 0 }));
        Assert.Equal(3, (await Select(new { })).Length);
    }

    [Fact]
    public async Task Region_selects_by_id_picker_and_trees()
    {
        var client = await host.Admin();
        var r = await Region(client);
        var areas = new[] { r.A1, r.A2, r.A3 }.Order().ToArray();

        // These region endpoints take status as an array and return ids under id rather than
        // value.
        Assert.Contains(r.P, Values(await Post(client, "sys-region/select-province", new { status = new[] { 0 }, name = "" }), "id"));
        Assert.DoesNotContain(r.P, Values(await Post(client, "sys-region/select-province", new { status = new[] { 1 } }), "id"));
        // Exact equality holds because the province is new: C2 is disabled, which leaves C1.
        Assert.Equal(new[] { r.C1 }, Values(await Post(client, "sys-region/select-city", new { provinceId = r.P, status = new[] { 0 } }), "id"));
        Assert.Equal(r.P, (await Post(client, $"sys-region/get-city-by-id?id={r.C2}"))!["provinceId"]!.GetValue<long>());
        Assert.Equal(r.C1, (await Post(client, $"sys-region/get-area-by-id?id={r.A2}"))!["cityId"]!.GetValue<long>());
        // Without a status filter the areas of both cities are listed, including the disabled A2
        // and the disabled city's A3.
        Assert.Equal(areas, Values(await Post(client, "sys-region/select-area", new { provinceId = r.P }), "id").Order());
        Assert.Equal(new[] { r.A1, r.A3 }.Order(), Values(await Post(client, "sys-region/select-area", new { provinceId = r.P, status = new[] { 0 }, name = "" }), "id").Order());

        // The picker returns three lists, provinces, cities and areas in that order, and the
        // disabled C2 and A3 still appear.
        var picker = (await Post(client, "sys-region/selectPicker")).AsArray();
        Assert.Contains(r.P, Values(picker[0], "id"));
        Assert.Contains(r.C2, Values(picker[1], "id"));
        Assert.Contains(r.A3, Values(picker[2], "id"));

        var pca = (await Post(client, "sys-region/selecttree/pca")).AsArray().Single(x => x["value"]!.GetValue<long>() == r.P)!;
        var c1 = pca["children"]!.AsArray().Single(x => x["value"]!.GetValue<long>() == r.C1)!;
        // The full tree also lists C1's disabled area A2.
        Assert.Equal(new[] { r.A1, r.A2 }.Order(), Values(c1["children"]).Order());

        // Enabled cities such as C1 drop out, and C2 keeps only its enabled area A3.
        var ca = (await Post(client, "sys-region/selecttree/ca", new { cityStatus = 1, areaStatus = 0 })).AsArray();
        Assert.DoesNotContain(r.C1, Values(ca));
        Assert.Equal(new[] { r.A3 }, Values(ca.Single(x => x["value"]!.GetValue<long>() == r.C2)!["children"]));
        Assert.Equal(2, Values(await Post(client, "sys-region/selectlist-city")).Count(x => x == r.C1 || x == r.C2));
    }
}
