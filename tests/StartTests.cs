/*
 * Checks what the module writes at start-up and the sign-in flow. The registration test counts the
 * sys module's menus, permissions, dictionaries, forms and domain fields, then deletes one row of
 * each kind. It starts a second host over the same database, expects the counts restored exactly,
 * and inspects how the written rows link to each other. It ends by publishing a permission
 * registration and checking that both nodes are stored. The sign-in test checks the token and the
 * two login failure messages.
 */
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Sysato.AspNetCore.IntegratedMessage;
using Sysato.Module.Sys.Domain;

namespace Sysato.Module.Sys.Tests;

[Collection("host")]
public class StartTests(HostFixture host)
{
    /// <summary>
    /// Form items are counted through the module of the form that owns them.
    /// </summary>
    private Task<(int Menus, int Permissions, int Dicts, int DictItems, int Forms, int FormItems, int Domains, int Fields)> Counts() =>
        host.InScope(async sp => (
            sp.GetRequiredService<ISysAppRepository<SysMenu>>().GetQuery().Count(x => x.Module == "sys"),
            sp.GetRequiredService<ISysAppRepository<SysPermission>>().GetQuery().Count(x => x.Module == "sys"),
            sp.GetRequiredService<ISysAppRepository<SysDict>>().GetQuery().Count(x => x.Module == "sys"),
            sp.GetRequiredService<ISysAppRepository<SysDictItem>>().GetQuery().Count(x => x.Module == "sys"),
            sp.GetRequiredService<ISysAppRepository<SysForm>>().GetQuery().Count(x => x.Module == "sys"),
            sp.GetRequiredService<ISysAppRepository<SysFormItem>>().GetQuery().Count(x => sp.GetRequiredService<ISysAppRepository<SysForm>>().GetQuery().Any(f => f.Id == x.FormId && f.Module == "sys")),
            sp.GetRequiredService<ISysAppRepository<SysDomain>>().GetQuery().Count(x => x.Module == "sys"),
            sp.GetRequiredService<ISysAppRepository<SysDomainField>>().GetQuery().Count(x => x.Module == "sys")));

    /// <summary>Deletes one row of each kind that start registers, so that a new start must write it again.</summary>
    private Task<bool> DeleteRegisteredRows() => host.InScope(async sp =>
    {
        // Uses the DbContext service directly so that RemoveRange can delete without going through
        // the repositories.
        var db = sp.GetRequiredService<Microsoft.EntityFrameworkCore.DbContext>();
        db.RemoveRange(db.Set<SysMenu>().Where(x => x.Module == "sys" && x.Name == "sys-user"));
        db.RemoveRange(db.Set<SysPermission>().Where(x => x.Module == "sys" && x.Name == "sys-user:Add"));
        // Removes every item of the sys_yes_no dictionary.
        db.RemoveRange(db.Set<SysDictItem>().Where(x => x.DictCode == "sys_yes_no"));
        db.RemoveRange(db.Set<SysFormItem>().Where(x => x.Name == "Name" && db.Set<SysForm>().Any(f => f.Id == x.FormId && f.Name == "SysUserForm")));
        db.RemoveRange(db.Set<SysDomainField>().Where(x => x.Module == "sys" && x.Domain == "SysUser" && x.Name == "Password"));
        await db.SaveChangesAsync();
        return true;
    });

    [Fact]
    public async Task Start_writes_the_module_registrations_once()
    {
        // Creating a client starts the host, so the first start's registrations exist before
        // counting.
        host.CreateClient();
        var before = await Counts();
        await DeleteRegisteredRows();
        // A second host over the same database runs start again and is disposed at the end of the
        // block.
        using (var second = new HostFixture())
        {
            second.CreateClient();
        }

        // Equal counts mean that start restored exactly the deleted rows without duplicating the
        // ones that remained.
        Assert.Equal(before, await Counts());
        await host.InScope(async sp =>
        {
            var menus = sp.GetRequiredService<ISysAppRepository<SysMenu>>().GetQuery().Where(x => x.Module == "sys").ToList();
            var user = menus.Single(x => x.Name == "sys-user");
            // Menus form a tree through ParentId, and sys-user sits under sys-authorize-dir.
            Assert.Equal("sys-authorize-dir", menus.Single(x => x.Id == user.ParentId).Name);
            Assert.Equal("sys-user:*", user.Perms);
            Assert.Equal(2, user.Type);
            Assert.Equal("sys/sys-form/index", menus.Single(x => x.Name == "sys-form").Component);

            var permissions = sp.GetRequiredService<ISysAppRepository<SysPermission>>().GetQuery().Where(x => x.Module == "sys").ToList();
            var sysUser = permissions.Single(x => x.Name == "sys-user");
            // Permissions nest sys, then sys-user, then sys-user:Add.
            Assert.Equal("sys", permissions.Single(x => x.Id == sysUser.ParentId).Name);
            Assert.Equal(sysUser.Id, permissions.Single(x => x.Name == "sys-user:Add").ParentId);

            var dicts = sp.GetRequiredService<ISysAppRepository<SysDict>>().GetQuery().ToList();
            var items = sp.GetRequiredService<ISysAppRepository<SysDictItem>>().GetQuery().ToList();
            var yesNo = dicts.Single(x => x.Code == "sys_yes_no");
            // Values are ordered as strings, so false comes before true.
            Assert.Equal(new[] { "false", "true" }, items.Where(x => x.DictId == yesNo.Id).Select(x => x.Value).OrderBy(x => x));
            var status = dicts.Single(x => x.Code == "sys_normal_status");
            Assert.True(status.IsSystem);
            Assert.Equal(new[] { "0", "1" }, items.Where(x => x.DictId == status.Id).Select(x => x.Value).OrderBy(x => x));

            var form = sp.GetRequiredService<ISysAppRepository<SysForm>>().GetQuery().Single(x => x.Name == "SysUserForm");
            var group = sp.GetRequiredService<ISysAppRepository<SysFormGroup>>().GetQuery().Single(x => x.FormId == form.Id);
            Assert.Equal("default", group.Name);
            var formItems = sp.GetRequiredService<ISysAppRepository<SysFormItem>>().GetQuery().Where(x => x.FormId == form.Id).ToList();
            // The Name item belongs to the single default group created for the form.
            Assert.Contains(formItems, x => x.Name == "Name" && x.Label == "登录名" && x.Required && x.FormGroupId == group.Id);
            Assert.Contains(formItems, x => x.Name == "Password" && x.ControlType == "Passwordbox");

            var domain = sp.GetRequiredService<ISysAppRepository<SysDomain>>().GetQuery().Single(x => x.Name == "SysUser");
            var fields = sp.GetRequiredService<ISysAppRepository<SysDomainField>>().GetQuery().Where(x => x.DomainId == domain.Id).Select(x => x.Name).ToList();
            Assert.Contains("Password", fields);
            Assert.Contains("CreatedAt", fields);
            return true;
        });

        var module = HostFixture.Unique("perm");
        // A unique module keeps the count free of earlier rows. The leaf's null Children must be
        // accepted, which gives the parent and the leaf as two rows.
        await Issue5Db.Publish(host, new PermissionRegistrationMessage { Module = module, Items = { new() { Name = module, Children = { new() { Name = module + ":leaf", Children = null } } } } });
        Assert.Equal(2, (await host.Rows<SysPermission>(q => q.Where(x => x.Module == module))).Count);
    }

    [Fact]
    public async Task Sign_in_gives_a_token_that_get_profile_accepts()
    {
        // Login sends the default captcha 1234 and returns the access token.
        var token = await host.Login("admin", HostFixture.AdminPassword);
        var profile = await HostFixture.Post(host.WithToken(token), "sys-user/get-profile");
        Assert.Equal("admin", profile!["user"]!["username"]!.GetValue<string>());
        // The admin's first permission is the wildcard *.
        Assert.Equal("*", profile["permissions"]![0]!.GetValue<string>());

        var client = host.CreateClient();
        // With a non-empty captcha, the correct admin name and a wrong password fail as a 400 with
        // the password message.
        var wrong = await client.PostAsync("sys-user/login", HostFixture.Form(("UserName", "admin"), ("Password", "wrong"), ("CaptchaValue", "1")));
        Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);
        Assert.Equal("登录失败，密码错误", (await HostFixture.Json(wrong))!["message"]!.GetValue<string>());

        // An empty captcha fails with the captcha message even when the password is right.
        var noCaptcha = await client.PostAsync("sys-user/login", HostFixture.Form(("UserName", "admin"), ("Password", HostFixture.AdminPassword), ("CaptchaValue", "")));
        Assert.Equal(HttpStatusCode.BadRequest, noCaptcha.StatusCode);
        Assert.Equal("验证码不正确", (await HostFixture.Json(noCaptcha))!["message"]!.GetValue<string>());
    }
}
