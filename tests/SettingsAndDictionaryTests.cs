/*
 * Covers settings, app info, the app log, system variables and dictionaries through the host's
 * HTTP endpoints, checking both admin calls and anonymous front-facing ones. Issue5Db holds
 * helpers that read ids from the repositories, publish registration messages on the host's message
 * bus and find an object in a JSON array. Some tests change shared keys such as title and favicon.
 * The others use unique keys so that rows left from earlier runs do not interfere.
 */
using System.Linq.Expressions;
using System.Net;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Moonlit.Data;
using Moonlit.Messaging;
using Sysato.AspNetCore.IntegratedMessage;
using Sysato.Module.Sys.Api;
using Sysato.Module.Sys.Domain;
using static Sysato.Module.Sys.Tests.HostFixture;

namespace Sysato.Module.Sys.Tests;

/// <summary>Looks up and stores the module's rows through the host's repositories.</summary>
internal static class Issue5Db
{
    /// <summary>
    /// First throws when nothing matches, so callers rely on the row already being stored.
    /// </summary>
    public static Task<long> IdOf<T>(HostFixture fx, Expression<Func<T, bool>> where) where T : SysAggregateRoot =>
        fx.InScope(sp => Task.FromResult(sp.GetRequiredService<ISysAppRepository<T>>().GetQuery().Where(where).Select(x => x.Id).First()));

    public static Task Publish<T>(HostFixture fx, T message) => fx.Services.GetRequiredService<IMessageBus>().PublishAsync(message);

    /// <summary>
    /// Compares each object's value at key as text and returns null when none matches.
    /// </summary>
    public static JsonObject Find(JsonNode list, string key, string value) =>
        list.AsArray().Select(x => x!.AsObject()).FirstOrDefault(x => x[key]?.ToString() == value);
}

[Collection("host")]
public class SettingsAndDictionaryTests(HostFixture fx)
{
    [Fact]
    public async Task Settings_add_edit_batch_update_and_front_facing_lists()
    {
        var admin = await fx.Admin();
        var key = Unique("set");
        await Post(admin, "sys-setting/Add", new { key, value = "v1", label = "L" });
        // The upper-cased key updates the existing row and marks it front-facing, the blank key
        // adds no row, and the third entry adds a back-only row. The count of 2 below is the
        // original row plus that one.
        await Post(admin, "sys-setting/batch-update", new object[]
        {
            new { key = key.ToUpperInvariant(), value = "v2", isFront = true },
            new { key = " ", value = key + "blank" },
            new { key = key + "b", value = "back", isFront = false },
        });
        // An anonymous client reads get-all, which leaves out the setting whose isFront is false.
        var all = await Post(fx.CreateClient(), "sys-setting/get-all");
        Assert.Equal("v2", all[key]!.GetValue<string>());
        Assert.Null(all[key + "b"]);
        Assert.Equal(2, await fx.InScope(sp => Task.FromResult(sp.GetRequiredService<ISysAppRepository<SysSetting>>().GetQuery().Count(x => x.Key.StartsWith(key) || x.Value == key + "blank"))));

        await Post(admin, $"sys-setting/Edit?id={await Issue5Db.IdOf<SysSetting>(fx, x => x.Key == key)}", new { value = "v3" });
        // GetSettings is also anonymous and already shows the edited value.
        var front = await Post(fx.CreateClient(), "sys-setting/GetSettings");
        Assert.Equal("v3", front[key]!.GetValue<string>());
        Assert.Equal(HttpStatusCode.Unauthorized, (await fx.CreateClient().PostAsJsonAsync("sys-setting/Add", new { key })).StatusCode);
    }

    [Fact]
    public async Task App_info_gives_title_and_icon_settings_and_versions()
    {
        var admin = await fx.Admin();
        var title = Unique("title");
        // Writes the shared title and favicon keys with values unique to this run.
        await Post(admin, "sys-setting/batch-update", new[] { new { key = "title", value = title }, new { key = "favicon", value = "/" + title + ".ico" } });
        var info = await Post(fx.CreateClient(), "sysato/app-info");
        Assert.Equal(title, info["title"]!.GetValue<string>());
        Assert.Equal("/" + title + ".ico", info["favicon"]!.GetValue<string>());
        // The version comes from the Sys API assembly and the runtime from RuntimeInformation.
        Assert.Equal(typeof(SysApiApplicationSetup).Assembly.GetName().Version!.ToString(), info["version"]!.GetValue<string>());
        Assert.Equal(RuntimeInformation.FrameworkDescription, info["runtimeVersion"]!.GetValue<string>());

        // app-info must show the edit on the very next call.
        await Post(admin, $"sys-setting/Edit?id={await Issue5Db.IdOf<SysSetting>(fx, x => x.Key == "title")}", new { value = title + "2" });
        Assert.Equal(title + "2", (await Post(fx.CreateClient(), "sysato/app-info"))["title"]!.GetValue<string>());

        // Removes every title row straight through the repository, so the later Add creates a new
        // row and app-info must pick up that one.
        await fx.InScope(async sp =>
        {
            var repo = sp.GetRequiredService<ISysAppRepository<SysSetting>>();
            foreach (var row in repo.GetQuery().Where(x => x.Key == "title").ToList()) repo.Delete(row);
            await sp.GetRequiredService<IUnitOfWork>().CommitAsync();
            return 0;
        });
        await Post(admin, "sys-setting/Add", new { key = "title", value = title + "3", label = "Title" });
        Assert.Equal(title + "3", (await Post(fx.CreateClient(), "sysato/app-info"))["title"]!.GetValue<string>());
    }

    [Fact]
    public async Task App_log_lists_logged_entries_filtered_and_paged()
    {
        var admin = await fx.Admin();
        var key = Unique("log");
        await Post(admin, "sys-setting/Add", new { key, value = "1" });
        var id = await Issue5Db.IdOf<SysSetting>(fx, x => x.Key == key);
        await Post(admin, $"sys-setting/Edit?id={id}", new { value = "2" });

        var first = await Post(admin, "sysato/app-log", new { targetType = "SysSetting", targetId = id, pageNum = 1, pageSize = 1 });
        // The add and the edit each leave one entry. With page size 1, page 1 holds the edit's
        // entry and page 2 the add's, so entries come newest first.
        Assert.Equal(2, first["total"]!.GetValue<long>());
        Assert.Equal("更新系统配置资料", first["items"]![0]!["content"]!.GetValue<string>());
        var second = await Post(admin, "sysato/app-log", new { targetType = "SysSetting", targetId = id, pageNum = 2, pageSize = 1 });
        Assert.Equal("创建系统配置", Assert.Single(second["items"]!.AsArray())!["content"]!.GetValue<string>());
        Assert.Equal(HttpStatusCode.Unauthorized, (await fx.CreateClient().PostAsJsonAsync("sysato/app-log", new { })).StatusCode);
    }

    [Fact]
    public async Task System_variables_resolve_setting_values()
    {
        var key = Unique("var");
        await Post(await fx.Admin(), "sys-setting/Add", new { key, value = "resolved" });
        var parsed = await fx.InScope(sp =>
        {
            var provider = sp.GetRequiredService<SystemVariableComplexProvider>();
            // A known ${key} resolves to its value, an unknown one stays as written, and text
            // without ${} passes through unchanged.
            return Task.FromResult(new[] { provider.Parse("${" + key + "}"), provider.Parse("${" + key + "x}"), provider.Parse(key) });
        });
        Assert.Equal(new[] { "resolved", "${" + key + "x}", key }, parsed);
    }

    [Fact]
    public async Task Dictionaries_and_their_items()
    {
        var admin = await fx.Admin();
        var module = Unique("d");
        // One non-system dictionary and one system dictionary with a single item of value 1 are
        // registered under a unique module name. The IdOf lookups that follow need them stored
        // once PublishAsync completes.
        await Issue5Db.Publish(fx, DictRegistrationMessage.Create(module).AddNonSystem(module + "_free", "Free")
            .AddDict(new DictRegistrationMessage.Dict { Code = module + "_sys", Label = "Sys", IsSystem = true, Items = { new("One", "1", null) } }));
        var freeId = await Issue5Db.IdOf<SysDict>(fx, x => x.Code == module + "_free");
        var sysId = await Issue5Db.IdOf<SysDict>(fx, x => x.Code == module + "_sys");
        Assert.Equal("Free", Issue5Db.Find(await Post(admin, "sys-dict/selectlist"), "value", freeId.ToString())!["text"]!.GetValue<string>());

        var item = new { label = module + "L", value = "v", sortIndex = 1, status = 0, tagStyle = "info" };
        // Items cannot be added to a system dictionary or to a missing one (id -1), while the
        // non-system dictionary accepts one.
        Assert.Equal("系统级别设置不允许新建", await PostBad(admin, $"sys-dict-item/Add?dictId={sysId}", item));
        Assert.Equal("系统设置不存在", await PostBad(admin, "sys-dict-item/Add?dictId=-1", item));
        await Post(admin, $"sys-dict-item/Add?dictId={freeId}", item);
        var options = await Post(admin, "sys-dict-item/selectlist", new { type = module + "_free" });
        Assert.Equal(module + "L", Assert.Single(options.AsArray())!["text"]!.GetValue<string>());
        // The error for an unknown type names that type.
        Assert.Equal("字典类型nope不存在", await PostBad(admin, "sys-dict-item/selectlist", new { type = "nope" }));

        var sysItemId = await Issue5Db.IdOf<SysDictItem>(fx, x => x.DictId == sysId);
        // Editing the system item changes its label, but get-all shows its value still as 1.
        await Post(admin, $"sys-dict-item/Edit?id={sysItemId}", new { label = module + "U", value = "changed", sortIndex = 1, status = 0 });
        var all = await Post(admin, "sys-dict-item/get-all");
        Assert.Equal("1", Issue5Db.Find(all, "label", module + "U")!["value"]!.GetValue<string>());
        // get-all reports each item's dictionary code as groupName.
        Assert.Contains(all.AsArray(), x => x!["groupName"]!.GetValue<string>() == module + "_free" && x["value"]!.GetValue<string>() == "v" && x["tagStyle"]!.GetValue<string>() == "info");
        Assert.Equal(5, (await Post(admin, "sys-dict-item/tagStyleList")).AsArray().Count);
    }
}
