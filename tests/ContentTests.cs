/*
 * Drives the system module's content endpoints from outside: form registration and editing, page
 * layouts and pages, banners, currencies, shipping companies and SVG icons. Each test gives the
 * data it creates a name from Unique, so rows left by earlier runs or by other tests on the same
 * host are told apart. Writes go through the admin client. Reads go through a client from
 * fx.CreateClient() or through Issue5Db lookups. Required fields are checked by sending a request
 * without one and comparing the rejection text returned by PostBad.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using Sysato.AspNetCore.IntegratedMessage;
using Sysato.Module.Sys.Domain;
using static Sysato.Module.Sys.Tests.HostFixture;
using FormMessage = Sysato.AspNetCore.IntegratedMessage.FormRegistrationMessage;

namespace Sysato.Module.Sys.Tests;

/// <summary>
/// Both test classes are in the "host" collection, so xUnit does not run them in parallel with each
/// other.
/// </summary>
[Collection("host")]
public class ContentTests(HostFixture fx)
{
    /// <summary>
    /// Builds one registration message for the module, with a form for each name; every form has a
    /// single group "default" and two textbox items, A and B, labelled "a" and "b", which the edit
    /// test later checks after re-registration.
    /// </summary>
    private static FormMessage TestForms(string module, params string[] names) => new()
    {
        Module = module,
        Forms = names.Select(name => new FormMessage.Form
        {
            Name = name, Label = name,
            Groups = { new FormMessage.FormGroup { Name = "default", Label = "默认" } },
            Items = { new FormMessage.FormItem { Name = "A", Label = "a", ControlType = "Textbox", Span = 24 }, new FormMessage.FormItem { Name = "B", Label = "b", ControlType = "Textbox", Span = 24 } }
        }).ToList()
    };

    /// <summary>
    /// Returns the get-all entry whose form.name equals name, or null when none matches; each entry
    /// keeps the form under "form" and its groups and items beside it.
    /// </summary>
    private static JsonObject Form(JsonNode all, string name) =>
        all.AsArray().Select(x => x!.AsObject()).FirstOrDefault(x => x["form"]!["name"]!.GetValue<string>() == name);

    [Fact]
    public async Task Forms_get_all_delete_reset_and_item_edit_surviving_registration()
    {
        var admin = await fx.Admin();
        var module = Unique("f");
        // Three forms are registered so that one can be edited, one deleted and one reset, and all
        // three outcomes can be read from one get-all.
        var message = TestForms(module, module + "One", module + "Two", module + "Three");
        await Issue5Db.Publish(fx, message);

        var all = await Post(admin, "sys-form/get-all");
        // SysSettingForm is expected in get-all alongside this test's forms, with "default" as its
        // first group and a Key item with the checked label.
        var setting = Form(all, "SysSettingForm")!;
        Assert.Equal("default", setting["groups"]![0]!["name"]!.GetValue<string>());
        Assert.Equal("关键字", Issue5Db.Find(setting["items"]!, "name", "Key")!["label"]!.GetValue<string>());
        var one = Form(all, module + "One")!;
        var itemA = Issue5Db.Find(one["items"]!, "name", "A")!;

        var edit = $"sys-form-item/Edit?id={itemA["id"]}";
        // The edit without sortIndex is expected to be refused with the display-order message; the
        // next call supplies sortIndex and the item's current group id.
        Assert.Equal("请输入显示顺序", await PostBad(admin, edit, new { label = "edited" }));
        await Post(admin, edit, new { label = "edited", sortIndex = "5", formGroupId = itemA["formGroupId"]!.GetValue<long>() });
        // Publishing the same message again after the edit checks that registration keeps A's
        // edited label, while B still has its registered label "b".
        await Issue5Db.Publish(fx, message);
        var items = Form(await Post(admin, "sys-form/get-all"), module + "One")!["items"]!;
        Assert.Equal("edited", Issue5Db.Find(items, "name", "A")!["label"]!.GetValue<string>());
        Assert.Equal("b", Issue5Db.Find(items, "name", "B")!["label"]!.GetValue<string>());

        // The ids of Two and Three come from the get-all taken before Delete and Reset.
        var two = Form(all, module + "Two")!["form"]!["id"]!.ToString();
        var three = Form(all, module + "Three")!["form"]!["id"]!.ToString();
        // HostFixture.Form is qualified because this class's own Form(JsonNode, string) hides the
        // statically imported Form of the same name.
        Assert.True((await admin.PostAsync("sys-form/Delete", HostFixture.Form(("Ids", two)))).IsSuccessStatusCode);
        Assert.True((await admin.PostAsync("sys-form/Reset", HostFixture.Form(("Ids", three)))).IsSuccessStatusCode);
        // After Delete on Two and Reset on Three, both are expected to be missing from get-all,
        // while One is still listed.
        all = await Post(admin, "sys-form/get-all");
        Assert.NotNull(Form(all, module + "One"));
        Assert.Null(Form(all, module + "Two"));
        Assert.Null(Form(all, module + "Three"));
    }

    [Fact]
    public async Task Page_layouts_and_pages()
    {
        var admin = await fx.Admin();
        var label = Unique("layout");
        // One layout is added with status 0 and one with status 1; the selectlist checks below
        // expect the status-1 layout to be left out.
        await Post(admin, "sys-page-layout/Add", new { label, layout = "[{\"i\":\"a\",\"x\":1}]", status = 0 });
        await Post(admin, "sys-page-layout/Add", new { label = label + "off", layout = "[]", status = 1 });
        Assert.Equal("请输入状态", await PostBad(admin, "sys-page-layout/Add", new { label }));
        var layoutId = await Issue5Db.IdOf<SysPageLayout>(fx, x => x.Label == label);
        // The edit renames the layout to label + "e"; the select list is then searched by the
        // layout id, as a string, in its "value" field.
        await Post(admin, $"sys-page-layout/Edit?id={layoutId}", new { label = label + "e", status = 0 });
        var layouts = await Post(admin, "sys-page-layout/selectlist");
        Assert.Equal(label + "e", Issue5Db.Find(layouts, "value", layoutId.ToString())!["text"]!.GetValue<string>());
        Assert.Null(Issue5Db.Find(layouts, "text", label + "off"));

        var code = Unique("page");
        // The page is first stored under code + "x" with layout 0, so GetDetail for that name has
        // no nodes.
        await Post(admin, "sys-page/Add", new { label = "P", code = code + "x", setting = "{}", layoutId = 0, status = 0 });
        var pageId = await Issue5Db.IdOf<SysPage>(fx, x => x.Code == code + "x");
        Assert.Empty((await Post(fx.CreateClient(), $"sys-page/GetDetail?name={code}x"))["nodes"]!.AsArray());
        // The edit moves the page to the bare code and to the layout above, whose layout JSON
        // holds one node with x = 1.
        await Post(admin, $"sys-page/Edit?id={pageId}", new { code, layoutId, status = 0 });
        Assert.Equal("数据不存在", await PostBad(admin, "sys-page/Edit?id=-1", new { status = 0 }));
        // Two widgets are saved directly, with status 0 and status 1; GetDetail is expected to
        // list only the status-0 widget.
        await fx.Save(new SysPageWidget { SysPageId = pageId, Status = 0 }, new SysPageWidget { SysPageId = pageId, Status = 1 });

        var detail = await Post(fx.CreateClient(), $"sys-page/GetDetail?name={code}");
        Assert.Equal(1, detail["nodes"]![0]!["x"]!.GetValue<int>());
        Assert.Equal(0, Assert.Single(detail["widgets"]!.AsArray())!["status"]!.GetValue<int>());
        // A page name that does not exist gives a null body rather than an error message.
        Assert.Null(await Post(fx.CreateClient(), $"sys-page/GetDetail?name={code}none"));
    }

    [Fact]
    public async Task Banners()
    {
        var admin = await fx.Admin();
        var label = Unique("banner");
        // sortIndex is sent as the string "3" and is compared as a string when read back.
        await Post(admin, "sys-banner/Add", new { label, imageUrl = "/b.png", hrefType = 1, bannerScope = 2, sortIndex = "3", status = 0 });
        Assert.Contains("请输入跳转方式", await PostBad(admin, "sys-banner/Add", new { label }));
        // The edit leaves out imageUrl and sortIndex; the tuple check expects both to keep their
        // added values, while desc, hrefType and status take the edited ones.
        await Post(admin, $"sys-banner/Edit?id={await Issue5Db.IdOf<SysBanner>(fx, x => x.Label == label)}", new { desc = "d", hrefType = 2, bannerScope = 2, status = 1 });
        // The SelectList is expected to include this banner even though the edit set its status to
        // 1.
        var banner = Issue5Db.Find(await Post(fx.CreateClient(), "sys-banner/SelectList", new { }), "label", label)!;
        Assert.Equal(("/b.png", "d", 2, 1, "3"), (banner["imageUrl"]!.GetValue<string>(), banner["desc"]!.GetValue<string>(),
            banner["hrefType"]!.GetValue<int>(), banner["status"]!.GetValue<int>(), banner["sortIndex"]!.GetValue<string>()));
    }

    [Fact]
    public async Task Currencies()
    {
        var admin = await fx.Admin();
        var name = Unique("cur");
        // Currency A gets sortIndex 2, B gets sortIndex 1, and the third has status 1 and no
        // sortIndex.
        await Post(admin, "sys-currency/Add", new { name, code = name + "A", sortIndex = 2, status = 0 });
        await Post(admin, "sys-currency/Add", new { name = name + "B", code = name + "B", sortIndex = 1, status = 0 });
        await Post(admin, "sys-currency/Add", new { name = name + "off", code = name + "C", status = 1 });
        Assert.Contains("请输入编码", await PostBad(admin, "sys-currency/Add", new { name }));
        await Post(admin, $"sys-currency/Edit?id={await Issue5Db.IdOf<SysCurrency>(fx, x => x.Name == name)}", new { name = name + "E", code = name + "A", status = 0 });

        var options = await Post(fx.CreateClient(), "sys-currency/SelectList", new { });
        // SelectList still lists the status-1 currency and carries its code under extra.group.
        Assert.Equal(name + "C", Issue5Db.Find(options, "text", name + "off")!["extra"]!["group"]!.GetValue<string>());
        // The "off" currency also starts with name, so the StartsWith filter does not hide it;
        // GetAll is expected to drop it for its status and to order the rest by sortIndex, B (1)
        // before E (2).
        var enabled = (await Post(fx.CreateClient(), "sys-currency/GetAll")).AsArray().Select(x => x!["name"]!.GetValue<string>()).Where(x => x.StartsWith(name));
        Assert.Equal(new[] { name + "B", name + "E" }, enabled);
    }

    [Fact]
    public async Task Shipping_companies()
    {
        var admin = await fx.Admin();
        var name = Unique("ship");
        await Post(admin, "sys-shipping-company/Add", new { name = name + "x", isEnabled = true });
        await Post(admin, "sys-shipping-company/Add", new { name = name + "off", isEnabled = false });
        // A company without isEnabled is refused with the is-enabled message.
        Assert.Equal("请输入是否启用", await PostBad(admin, "sys-shipping-company/Add", new { name }));
        var id = await Issue5Db.IdOf<SysShippingCompany>(fx, x => x.Name == name + "x");
        await Post(admin, $"sys-shipping-company/Edit?id={id}", new { name, isEnabled = true });

        var options = await Post(fx.CreateClient(), "sys-shipping-company/selectList");
        Assert.Equal(name, Issue5Db.Find(options, "value", id.ToString())!["text"]!.GetValue<string>());
        Assert.Null(Issue5Db.Find(options, "text", name + "off"));
        // Filtering by both id and name is expected to narrow the result to the edited company.
        var byIdAndName = await Post(fx.CreateClient(), "sys-shipping-company/selectShippingCompany", new { id = new[] { id }, name });
        Assert.Equal(id, Assert.Single(byIdAndName.AsArray())!["id"]!.GetValue<long>());
        // A filter on name alone is expected to return both name and name + "off", so it matches
        // more than exact equality; isOnlyEnabled then leaves one.
        Assert.Equal(2, (await Post(fx.CreateClient(), "sys-shipping-company/selectShippingCompany", new { name })).AsArray().Count);
        Assert.Single((await Post(fx.CreateClient(), "sys-shipping-company/selectShippingCompany", new { name, isOnlyEnabled = true })).AsArray());
    }

    [Fact]
    public async Task Svg_icons_are_downloaded_and_listed()
    {
        // Binding to port 0 lets the OS pick a free loopback port; the port is read, the
        // TcpListener is released, and the HttpListener takes the port.
        var tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        var port = ((IPEndPoint)tcp.LocalEndpoint).Port;
        tcp.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        const string sized = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"16\"><path d=\"M0 0\"/></svg>";
        const string boxed = "<svg viewBox=\"0 0 8 8\"><path/></svg>";
        // Background server for this test only: /sized.svg returns the SVG that has width and
        // height, and any other path returns the SVG that has only a viewBox.
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                var body = Encoding.UTF8.GetBytes(context.Request.Url!.AbsolutePath == "/sized.svg" ? sized : boxed);
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        });

        var admin = await fx.Admin();
        var name = Unique("icon");
        await Post(admin, "sys-svg-icon/Add", new { name, uploadData = $"http://127.0.0.1:{port}/sized.svg" });
        Assert.Equal("请输入图标名称", await PostBad(admin, "sys-svg-icon/Add", new { remark = "r" }));
        Assert.Equal("不允许从该地址下载图标", await PostBad(admin, "sys-svg-icon/Add", new { name, uploadData = $"http://localhost:{port}/sized.svg" }));
        // The stored copy of the sized SVG is expected to begin with a viewBox of "0 0 24 16",
        // taken from width 24 and height 16, followed by xmlns.
        Assert.StartsWith("<svg  viewBox=\"0 0 24 16\" xmlns=", Issue5Db.Find(await Post(fx.CreateClient(), "sys-svg-icon/get-all-svg-icon"), "name", name)!["data"]!.GetValue<string>());

        await Post(admin, $"sys-svg-icon/Edit?id={await Issue5Db.IdOf<SysSvgIcon>(fx, x => x.Name == name)}", new { name, uploadData = $"http://127.0.0.1:{port}/boxed.svg" });
        // An SVG that already has a viewBox is expected to be stored exactly as served.
        Assert.Equal(boxed, Issue5Db.Find(await Post(fx.CreateClient(), "sys-svg-icon/get-all-svg-icon"), "name", name)!["data"]!.GetValue<string>());
        Assert.NotNull(Issue5Db.Find(await Post(fx.CreateClient(), "sys-svg-icon/selectlist"), "value", name));
    }
}
