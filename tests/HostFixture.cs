using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Moonlit.Data;
using Sysato.Module.Sys.Domain;

namespace Sysato.Module.Sys.Tests;

/// <summary>The example host as it is joined, over the MariaDB of the README's test command.</summary>
public class HostFixture : WebApplicationFactory<Program>
{
    public const string AdminPassword = "admin123";

    private string _adminToken;

    /// <summary>The svg icon test serves its files from this machine.</summary>
    protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.UseSetting("Oss:Hosts:0", "127.0.0.1");

    /// <summary>Runs an action with a new scope of the host's services.</summary>
    public async Task<T> InScope<T>(Func<IServiceProvider, Task<T>> action)
    {
        using var scope = Services.CreateScope();
        return await action(scope.ServiceProvider);
    }

    /// <summary>The module's rows of type T that the filter keeps, read in a new scope.</summary>
    public Task<List<T>> Rows<T>(Func<IQueryable<T>, IQueryable<T>> filter) where T : SysAggregateRoot =>
        InScope(async sp => await filter(sp.GetRequiredService<ISysAppRepository<T>>().GetQuery().AsNoTracking()).ToListAsync());

    /// <summary>Adds the rows through the module's repository and commits them.</summary>
    public Task<T[]> Save<T>(params T[] rows) where T : SysAggregateRoot => InScope(async sp =>
    {
        foreach (var row in rows) sp.GetRequiredService<ISysAppRepository<T>>().Add(row);
        await sp.GetRequiredService<IUnitOfWork>().CommitAsync();
        return rows;
    });

    public async Task<string> Login(string userName, string password, string captcha = "1234")
    {
        var response = await CreateClient().PostAsync("sys-user/login", Form(("UserName", userName), ("Password", password), ("CaptchaValue", captcha)));
        return response.IsSuccessStatusCode ? (await Json(response))["accessToken"]!.GetValue<string>() : null;
    }

    public async Task<HttpClient> Admin()
    {
        _adminToken ??= await Login("admin", AdminPassword);
        return WithToken(_adminToken);
    }

    public HttpClient WithToken(string token)
    {
        var client = CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    public static FormUrlEncodedContent Form(params (string Key, string Value)[] values) =>
        new(values.Select(v => new KeyValuePair<string, string>(v.Key, v.Value)));

    public static async Task<JsonNode> Json(HttpResponseMessage response)
    {
        var text = await response.Content.ReadAsStringAsync();
        return string.IsNullOrEmpty(text) ? null : JsonNode.Parse(text);
    }

    /// <summary>Posts JSON and returns the parsed answer, failing on any status but 2xx.</summary>
    public static async Task<JsonNode> Post(HttpClient client, string url, object body = null)
    {
        var response = await client.PostAsJsonAsync(url, body);
        Assert.True(response.IsSuccessStatusCode, $"{url}: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        return await Json(response);
    }

    /// <summary>Posts JSON expecting 400, and returns the message.</summary>
    public static async Task<string> PostBad(HttpClient client, string url, object body = null)
    {
        var response = await client.PostAsJsonAsync(url, body);
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        return (await Json(response))["message"]!.GetValue<string>();
    }

    public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..10];

    public static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);
}

[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<HostFixture>
{
}
