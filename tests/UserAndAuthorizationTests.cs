/*
 * Drives the sys module's user, role, permission and menu endpoints over HTTP through the shared
 * host fixture, as the admin front end calls them. Each test signs in as the admin and creates
 * roles and users under Unique names, so tests sharing the host's database do not collide. It then
 * logs in as those users and checks, through WithToken clients, what their role grants. AddRole
 * and AddUser post an Add and then find the new id in a select list by its text. Entity reads rows
 * straight from the database to confirm what an edit stored.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Sysato.Module.Sys.Domain;
using static Sysato.Module.Sys.Tests.HostFixture;

namespace Sysato.Module.Sys.Tests;

/// <summary>The signed-in user, users, roles, permissions and menus, as the admin front end calls them.</summary>
[Collection("host")]
public class UserAndAuthorizationTests(HostFixture host)
{
    /// <summary>
    /// Turns a JSON array response into a list that LINQ can search; AsArray throws if the node is
    /// not an array.
    /// </summary>
    private static List<JsonNode> Items(JsonNode node) => node.AsArray().ToList();

    /// <summary>Adds a role with the permission string and returns its id (from the enabled roles' select list).</summary>
    private async Task<long> AddRole(string permission)
    {
        var admin = await host.Admin();
        var name = Unique("role");
        await Post(admin, "sys-role/Add", new { name, code = name, permission, isEnabled = true });
        // The lookup depends on the unique name; Single throws if the role is absent, which is the
        // case for a role added with isEnabled false, since the select list holds enabled roles
        // only.
        return (long)Items(await Post(admin, "sys-role/selectlist")).Single(x => (string)x["text"] == name)["value"];
    }

    /// <summary>Adds a user and returns its id (from the users' select list).</summary>
    private async Task<long> AddUser(string name, string password, long? roleId, int status = 0)
    {
        var admin = await host.Admin();
        await Post(admin, "sys-user/Add", new { name, password, realName = "R1", status, roleId });
        // Once a nickname is set, select list text reads name(nickname), so the text is cut at the
        // first '(' before comparing; for example "ua1(nk)" gives "ua1", and a name with no '(' is
        // kept whole.
        return (long)Items(await Post(admin, "sys-user/SelectList", new { })).Single(x => ((string)x["text"]).Split('(')[0] == name)["value"];
    }

    /// <summary>
    /// Checks the stored row rather than an API response, so edits that the endpoint silently
    /// ignores show up; First throws if nothing matches.
    /// </summary>
    private async Task<T> Entity<T>(System.Linq.Expressions.Expression<Func<T, bool>> match) where T : SysAggregateRoot =>
        (await host.Rows<T>(q => q.Where(match))).First();

    [Fact]
    public async Task Signed_in_user_profile_info_password_checks_and_updates()
    {
        // A client without a token is refused.
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.CreateClient().PostAsync("sys-user/get-profile", null)).StatusCode);
        var admin = await host.Admin();
        // The admin's permission list starts with the wildcard "*".
        Assert.Equal("*", (string)(await Post(admin, "sys-user/get-profile"))["permissions"]![0]);
        Assert.Equal("*", (string)(await Post(admin, "sys-user/get-info"))["permissions"]![0]);

        var roleId = await AddRole("sys-user:*");
        var name = Unique("me");
        var id = await AddUser(name, "pw1", roleId);
        // Login returns a token, or null for bad credentials as asserted further down; WithToken
        // builds a client that sends that token.
        var me = host.WithToken(await host.Login(name, "pw1"));
        var profile = await Post(me, "sys-user/get-profile");
        // The role's permission string reaches the user's profile as its only entry.
        Assert.Equal(new[] { "sys-user:*" }, profile["permissions"]!.AsArray().Select(x => (string)x));
        Assert.Equal(name, (string)profile["user"]!["username"]);
        Assert.Equal("sys-user:*", (string)(await Post(me, "sys-user/get-info"))["permissions"]![0]);
        // This endpoint answers with a bare array rather than an object, so index 0 is read
        // directly.
        Assert.Equal("sys-user:*", (string)(await Post(host.CreateClient(), $"sys-user/GetPermissionsByUserId?id={id}"))[0]);

        // The password is sent as form fields, not JSON. A match answers with the literal body
        // true, and a mismatch answers 400 with a message.
        var valid = await me.PostAsync("sys-user/ValidateCurrentPassword", Form(("Password", "pw1")));
        Assert.Equal("true", await valid.Content.ReadAsStringAsync());
        var invalid = await me.PostAsync("sys-user/ValidateCurrentPassword", Form(("Password", "nope")));
        Assert.Equal(HttpStatusCode.BadRequest, invalid.StatusCode);
        Assert.Equal("密码错误", (string)(await Json(invalid))["message"]);

        await Post(me, "sys-user/UpdateProfile", new { nickName = "Nick", phoneNumber = "13800000000" });
        await Post(me, "sys-user/UpdateAvatar", new { avatar = "/a/me.png" });
        var user = (await Post(me, "sys-user/get-profile"))["user"]!;
        // The profile returns these under the keys phonenumber and avatarPath, which differ from
        // the request field names.
        Assert.Equal(("13800000000", "/a/me.png"), ((string)user["phonenumber"], (string)user["avatarPath"]));
        Assert.Equal("Nick", (string)(await Post(admin, $"sys-user/GetUserById?id={id}"))["nickName"]);

        // PostBad returns the error message; a wrong old password leaves the password unchanged,
        // so the next call with pw1 succeeds.
        Assert.Equal("原密码错误", await PostBad(me, "sys-user/UpdatePassword", new { oldPassword = "bad", newPassword = "pw2" }));
        await Post(me, "sys-user/UpdatePassword", new { oldPassword = "pw1", newPassword = "pw2" });
        // After the change the old password no longer logs in.
        Assert.Null(await host.Login(name, "pw1"));
        Assert.NotNull(await host.Login(name, "pw2"));
        // Logout succeeds even without a token.
        Assert.True((await host.CreateClient().PostAsync("sys-user/logout", null)).IsSuccessStatusCode);
    }

    [Fact]
    public async Task Users_add_edit_change_password_get_and_select()
    {
        var admin = await host.Admin();
        Assert.Equal("请输入登录名", await PostBad(admin, "sys-user/Add", new { status = 0 }));
        string a = Unique("ua"), b = Unique("ub");
        var aId = await AddUser(a, "pa1", 1);
        // b is added without a password and with status 1; the Login check before changePassword
        // shows it cannot log in with pb1 yet.
        await Post(admin, "sys-user/Add", new { name = b, status = 1 });
        // The status filter is sent as a string; a has status 0, so it is absent from the status-1
        // list.
        var bId = (long)Items(await Post(admin, "sys-user/SelectList", new { status = "1" })).Single(x => (string)x["text"] == b)["value"];
        Assert.DoesNotContain(Items(await Post(admin, "sys-user/SelectList", new { status = "1" })), x => (long)x["value"] == aId);

        var me = host.WithToken(await host.Login(a, "pa1"));
        await Post(me, "sys-user/UpdateProfile", new { nickName = "nk" });
        // After the nickname is set, the select list text becomes the name followed by "(nk)".
        Assert.Contains(Items(await Post(admin, "sys-user/SelectList", new { status = "0" })), x => (string)x["text"] == $"{a}(nk)");
        // The profile's nickName field carries the real name R1, not the nickname just set; after
        // the admin edit it reads R2.
        Assert.Equal("R1", (string)(await Post(me, "sys-user/get-profile"))["user"]!["nickName"]);

        // The admin edit replaces the password and real name, and the token taken earlier keeps
        // working.
        await Post(admin, $"sys-user/Edit?id={aId}", new { name = a, password = "pa2", realName = "R2", status = 0, roleId = 1 });
        Assert.Equal("R2", (string)(await Post(me, "sys-user/get-profile"))["user"]!["nickName"]);
        Assert.NotNull(await host.Login(a, "pa2"));

        Assert.Null(await host.Login(b, "pb1"));
        // changePassword needs the confirmation field as well as the new password.
        Assert.Equal("请输入确认新密码", await PostBad(admin, $"sys-user/changePassword?id={bId}", new { passwordNew = "pb1" }));
        await Post(admin, $"sys-user/changePassword?id={bId}", new { passwordNew = "pb1", passwordNewConfirm = "pb1" });
        Assert.NotNull(await host.Login(b, "pb1"));

        // GetUserById and SelectUserByIdList both need a token.
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.CreateClient().PostAsync($"sys-user/GetUserById?id={aId}", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.CreateClient().PostAsJsonAsync("sys-user/SelectUserByIdList", new { ids = new[] { aId } })).StatusCode);
        var got = await Post(admin, $"sys-user/GetUserById?id={aId}");
        Assert.Equal((a, "R2", 1L), ((string)got["name"], (string)got["realName"], (long)got["roleId"]));
        var listed = Items(await Post(admin, "sys-user/SelectUserByIdList", new { ids = new[] { aId, bId } }));
        // The names are sorted before comparing, so the order of the response does not affect the
        // result.
        Assert.Equal(new[] { a, b }, listed.Select(x => (string)x["name"]).Order());
    }

    [Fact]
    public async Task Roles_add_edit_permission_reaches_users_and_selectlist_has_enabled_only()
    {
        var admin = await host.Admin();
        Assert.Equal("请输入角色名", await PostBad(admin, "sys-role/Add", new { code = "x" }));
        var roleId = await AddRole("sys-user:*");
        var off = Unique("off");
        // A disabled role must not appear in the select list.
        await Post(admin, "sys-role/Add", new { name = off, code = off, permission = "*", isEnabled = false });
        Assert.DoesNotContain(Items(await Post(admin, "sys-role/selectlist")), x => (string)x["text"] == off);

        var name = Unique("ru");
        await AddUser(name, "pw", roleId);
        var me = host.WithToken(await host.Login(name, "pw"));
        Assert.Equal(new[] { "sys-user:*" }, (await Post(me, "sys-user/get-info"))["permissions"]!.AsArray().Select(x => (string)x));
        // The edit replaces the whole permission string. The comma-separated entries come back as
        // separate permissions, in order, for the token issued before the edit.
        await Post(admin, $"sys-role/Edit?id={roleId}", new { name = Unique("role"), permission = "sys-user:*,sys-role:*" });
        Assert.Equal(new[] { "sys-user:*", "sys-role:*" }, (await Post(me, "sys-user/get-info"))["permissions"]!.AsArray().Select(x => (string)x));
    }

    [Fact]
    public async Task Permissions_add_edit_system_entry_kept_tree_and_list()
    {
        var admin = await host.Admin();
        var tree = Items(await Post(admin, "sys-permission/selectTree"));
        // The tree nests module "sys", then page "sys-user", then actions such as "sys-user:Add".
        var users = Items(tree.Single(x => (string)x["value"] == "sys")["children"]).Single(x => (string)x["value"] == "sys-user");
        Assert.Contains(Items(users["children"]), x => (string)x["value"] == "sys-user:Add");

        // A type 2 entry without a title is rejected, even though a name is given.
        Assert.Equal("请输入名称", await PostBad(admin, "sys-permission/Add", new { name = "n", type = 2, sortIndex = 0, status = 0 }));
        string name = Unique("perm"), title = Unique("title");
        await Post(admin, "sys-permission/Add", new { name, title, type = 1, sortIndex = 1, status = 0 });
        // A type 1 entry shows at the top level of the tree, keyed by its name.
        Assert.Contains(Items(await Post(admin, "sys-permission/selectTree")), x => (string)x["value"] == name);
        // The select list shows the title as text, whereas the tree uses the name as value.
        var id = (long)Items(await Post(admin, "sys-permission/selectlist")).Single(x => (string)x["text"] == title)["value"];
        await Post(admin, $"sys-permission/Edit?id={id}", new { name = name + "x", title, type = 1, sortIndex = 1, status = 1 });
        var edited = await Entity<SysPermission>(x => x.Id == id);
        // A non-system entry takes both the new name and the new status.
        Assert.Equal((name + "x", 1), (edited.Name, edited.Status));

        var sys = await Entity<SysPermission>(x => x.IsSystem && x.Name == "sys-permission:Edit");
        // The edit changes name, type and status; every other field is sent back unchanged.
        await Post(admin, $"sys-permission/Edit?id={sys.Id}", new { name = "renamed", sys.Title, type = 2, sys.SortIndex, status = 1, sys.Remark, sys.IsHidden });
        var kept = await Entity<SysPermission>(x => x.Id == sys.Id);
        // For a system entry, the name and status survive the edit.
        Assert.Equal(("sys-permission:Edit", sys.Status), (kept.Name, kept.Status));
    }

    [Fact]
    public async Task Menus_routers_by_permission_add_edit_system_menu_kept_list_and_tree()
    {
        var admin = await host.Admin();
        var name = Unique("mu");
        await AddUser(name, "pw", await AddRole("sys-user:*"));
        // Routers for a user whose role grants only sys-user permissions.
        var routers = Items(await Post(host.WithToken(await host.Login(name, "pw")), "sys-menu/get-routers"));
        var top = routers.Single(x => (string)x["name"] == "sys");
        // The module's top-level route uses path "/sys" with the Layout component.
        Assert.Equal(("/sys", "Layout"), ((string)top["path"], (string)top["component"]));
        var dir = Items(top["children"]).Single(x => (string)x["name"] == "sys-authorize-dir");
        var pages = Items(dir["children"]).Select(x => (string)x["name"]).ToList();
        Assert.Contains("sys-user", pages);
        // Pages are filtered by permission: sys-role is missing here but present in the admin's
        // routers.
        Assert.DoesNotContain("sys-role", pages);
        Assert.Contains("sys-role", Items(Items(Items(await Post(admin, "sys-menu/get-routers")).Single(x => (string)x["name"] == "sys")["children"])
            .Single(x => (string)x["name"] == "sys-authorize-dir")["children"]).Select(x => (string)x["name"]));

        // Disabled, so that they stay out of everyone's routers.
        Assert.Equal("请输入类型", await PostBad(admin, "sys-menu/Add", new { name, title = name, path = name, status = 1 }));
        // Type 1 is a top-level entry; its id is then found by its title in the select list.
        await Post(admin, "sys-menu/Add", new { name, title = name, type = 1, path = name, status = 1 });
        var id = (long)Items(await Post(admin, "sys-menu/selectlist")).Single(x => (string)x["text"] == name)["value"];
        await Post(admin, "sys-menu/Add", new { name = name + "p", title = name + "p", type = 2, path = "p", parentId = id, status = 1 });
        // The select tree is keyed by id, and the type 2 child is nested under its parent.
        var node = Items(await Post(admin, "sys-menu/selecttree")).Single(x => (long)x["value"] == id);
        var childId = (long)node["children"]![0]!["value"];
        // The child is renamed to the parent's name and given type 3 and a new path, which a
        // non-system menu accepts.
        await Post(admin, $"sys-menu/Edit?id={childId}", new { name, title = name + "p", type = 3, path = "p2", parentId = id, status = 1 });
        var child = await Entity<SysMenu>(x => x.Id == childId);
        Assert.Equal(("p2", 3), (child.Path, child.Type));

        var sys = await Entity<SysMenu>(x => x.IsSystem && x.Name == "sys-role");
        // Path and type are changed; every other field is sent back as read.
        await Post(admin, $"sys-menu/Edit?id={sys.Id}", new { sys.Name, sys.Title, type = 1, path = "moved", sys.IsHidden, sys.Icon, sys.SortIndex, sys.Remark, sys.ParentId, sys.Status });
        var kept = await Entity<SysMenu>(x => x.Id == sys.Id);
        // A system menu keeps its stored path and type despite the edit.
        Assert.Equal((sys.Path, sys.Type), (kept.Path, kept.Type));
    }
}
