/*
 * Drives file groups and uploads, email accounts, email sending through the message bus, user
 * messages and actions against the shared host. Uploads are checked through the API and on disk
 * under Oss:Root, then the written file and any folders it left empty are removed. The SMTP test
 * starts a local aiosmtpd process on a free port and watches its stdout for the delivered headers.
 * The sending test adds its own logger provider to capture the error logged for an unknown sender.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Moonlit.Data;
using Moonlit.Messaging;
using Sysato.Module.Sys.Domain;
using Sysato.Module.Sys.IntegratedMessages;
using Sysato.Module.Sys.Query;
using static Sysato.Module.Sys.Tests.HostFixture;

namespace Sysato.Module.Sys.Tests;

[Collection("host")]
public class FileAndMailTests(HostFixture host)
{
    /// <summary>
    /// Sends one "file" part holding the bytes of "hello" for each name, plus a plain "note" field,
    /// to the given group with type 7; with no names, only the note is sent, which is how the
    /// no-file rejection below is produced.
    /// </summary>
    private static async Task<HttpResponseMessage> Upload(HttpClient client, long group, params string[] names)
    {
        var content = new MultipartFormDataContent();
        foreach (var name in names)
        {
            content.Add(new ByteArrayContent("hello"u8.ToArray()), "file", name);
        }
        content.Add(new StringContent("x"), "note");
        return await client.PostAsync($"sys-file/Upload?fileGroupId={group}&type=7", content);
    }

    [Fact]
    public async Task File_groups_and_upload_list_edit()
    {
        var client = await host.Admin();
        // The upload URL contains the oss-bucket setting; when it is missing, the test stores
        // "sys" and clears the setting query's cache so that the new value is read.
        var bucket = await host.InScope(sp => sp.GetRequiredService<SysSettingQuery>().Get("oss-bucket"));
        if (bucket == null)
        {
            // The assignment inside the anonymous object also sets bucket, so the later URL and
            // list checks use "sys".
            await Post(client, "sys-setting/Add", new { key = "oss-bucket", value = bucket = "sys" });
            await host.InScope(async sp => { await sp.GetRequiredService<SysSettingQuery>().ClearCache(); return 0; });
        }

        Assert.Equal("请输入排序", await PostBad(client, "sys-file-group/Add", new { name = "g" }));
        var groupName = Unique("g");
        await Post(client, "sys-file-group/Add", new { name = groupName, sortIndex = 3 });
        var group = (await host.Rows<SysFileGroup>(q => q.Where(x => x.Name == groupName))).Single().Id;
        await Post(client, $"sys-file-group/Edit?id={group}", new { name = groupName + "e", sortIndex = 4 });
        // The select list uses the group id, as a string, for "value".
        var option = (await Post(client, "sys-file-group/selectlist")).AsArray().Single(x => x["value"]!.GetValue<string>() == group.ToString())!;
        Assert.Equal(groupName + "e", option["text"]!.GetValue<string>());

        var name = Unique("f") + ".txt";
        var response = await Upload(client, group, name);
        var answer = await Json(response);
        var root = Path.GetFullPath(host.Services.GetRequiredService<IConfiguration>()["Oss:Root"]!);
        // LocalFileClient builds URLs as "/oss/" followed by the path relative to Oss:Root, so
        // stripping that prefix and joining with root gives the written file.
        var path = Path.Join(root, answer!["url"]!.GetValue<string>()["/oss/".Length..]);
        // The finally block removes the file even when an assertion fails.
        try
        {
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(name, answer["fileName"]!.GetValue<string>());
            // Files are expected under bucket/sysfile/type-7/ followed by today's local date as
            // yyyy/MM/dd.
            Assert.StartsWith($"/oss/{bucket}/sysfile/type-7/{DateTime.Now:yyyy/MM/dd}/", answer["url"]!.GetValue<string>());
            Assert.Equal("hello", await System.IO.File.ReadAllTextAsync(path));

            // fileExt is a comma list without dots and searchText has surrounding spaces; a total
            // of 1 shows that both are still expected to match.
            var list = await Post(client, "sys-file/GetList", new { pageNum = 1, pageSize = 5, fileGroupId = group, type = 7, fileExt = "doc,txt", searchText = $" {name} " });
            Assert.Equal(1, list!["total"]!.GetValue<int>());
            var file = list["items"]![0]!;
            Assert.Equal((bucket, ".txt"), (file["bucket"]!.GetValue<string>(), file["ext"]!.GetValue<string>()));
            // The group holds one file, so page 2 of size 5 is empty, and a ".png" filter leaves
            // nothing.
            Assert.Empty((await Post(client, "sys-file/GetList", new { pageNum = 2, pageSize = 5, fileGroupId = group }))!["items"]!.AsArray());
            Assert.Empty((await Post(client, "sys-file/GetList", new { pageNum = 1, pageSize = 5, fileGroupId = group, fileExt = ".png" }))!["items"]!.AsArray());

            var id = file["id"]!.GetValue<long>();
            Assert.Equal("请输入文件组", await PostBad(client, $"sys-file/Edit?id={id}", new { name = "n" }));
            await Post(client, $"sys-file/Edit?id={id}", new { name = "renamed" + name, fileGroupId = group });
            Assert.Equal("renamed" + name, (await host.Rows<SysFile>(q => q.Where(x => x.Id == id))).Single().Name);
        }
        finally
        {
            System.IO.File.Delete(path);
            // Walks upward from the file's folder, deleting each folder left empty, and stops at
            // the first folder that still has entries or whose path is no longer than root, so
            // root and anything above it are kept.
            for (var dir = Path.GetDirectoryName(path); dir!.Length > root.Length && !Directory.EnumerateFileSystemEntries(dir).Any(); dir = Path.GetDirectoryName(dir))
            {
                Directory.Delete(dir);
            }
        }

        // An upload with no file part is refused with the at-least-one-file message; two file
        // parts give 400 and the one-file message.
        Assert.Equal("请上传至少一个文件", (await Json(await Upload(client, group)))!["message"]!.GetValue<string>());
        var two = await Upload(client, group, "a.txt", "b.txt");
        Assert.Equal(HttpStatusCode.BadRequest, two.StatusCode);
        Assert.Equal("只能上传一个文件", (await Json(two))!["message"]!.GetValue<string>());
    }

    [Fact]
    public async Task Email_account_add_edit_and_send_test_reaches_smtp()
    {
        // Port 0 makes the OS pick a free port; the listener is stopped so that aiosmtpd can bind
        // to that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // -u keeps Python's output unbuffered, so each line the SMTP server prints about a
        // received mail reaches OutputDataReceived promptly and is queued in output.
        using var smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-u -m aiosmtpd -n -l 127.0.0.1:{port}") { RedirectStandardOutput = true })!;
        var output = new ConcurrentQueue<string>();
        smtp.OutputDataReceived += (_, e) => output.Enqueue(e.Data);
        smtp.BeginOutputReadLine();
        try
        {
            var client = await host.Admin();
            var address = Unique("m") + "@wt6.test";
            // Adds an account as form fields that point at the local SMTP port with SSL off, then
            // reads its id back by address.
            async Task<long> Add(string email, int status)
            {
                var response = await client.PostAsync("sys-email-account/Add", Form(("EmailAddress", email), ("SmtpServer", "127.0.0.1"),
                    ("SmtpPort", port.ToString()), ("SmtpSsl", "false"), ("Status", status.ToString())));
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                return (await host.Rows<SysEmailAccount>(q => q.Where(x => x.EmailAddress == email))).Single().Id;
            }

            var id = await Add(address, 0);
            // The edit sends only displayName and status; the check expects SmtpPort to keep the
            // port given on Add.
            await Post(client, $"sys-email-account/Edit?id={id}", new { displayName = "Wt Six", status = 0 });
            Assert.Equal(("Wt Six", port), (await host.Rows<SysEmailAccount>(q => q.Where(x => x.Id == id))).Select(x => (x.DisplayName, x.SmtpPort)).Single());

            // Polls up to 50 times, 100 ms apart (about 5 s), until the freshly started SMTP
            // process accepts connections.
            for (var i = 0; i < 50 && !await CanConnect(port); i++) await Task.Delay(100);
            await Post(client, $"sys-email-account/SendTest?id={id}");
            // Waits up to about 5 s for the From line; output.Contains compares whole output
            // lines, so the header must match exactly.
            for (var i = 0; i < 50 && !output.Contains($"From: \"Wt Six\" <{address}>"); i++) await Task.Delay(100);
            Assert.Contains($"To: {address}", output);
            Assert.Contains($"From: \"Wt Six\" <{address}>", output);

            var disabled = await Add(Unique("d") + "@wt6.test", 1);
            // An account added with status 1 is expected to refuse SendTest with the disabled
            // message.
            Assert.Equal("邮箱已禁用", await PostBad(client, $"sys-email-account/SendTest?id={disabled}"));
        }
        finally
        {
            smtp.Kill();
        }
    }

    /// <summary>
    /// Returns true when a loopback TCP connect succeeds; ContinueWith turns a refused connection
    /// into false instead of a thrown exception.
    /// </summary>
    private static async Task<bool> CanConnect(int port)
    {
        using var tcp = new TcpClient();
        return await tcp.ConnectAsync(IPAddress.Loopback, port).ContinueWith(t => t.IsCompletedSuccessfully);
    }

    [Fact]
    public async Task Send_email_message_stores_created_record_for_known_sender_only()
    {
        var from = Unique("s") + "@wt6.test";
        var accountId = (await host.Save(new SysEmailAccount { EmailAddress = from, SmtpServer = "127.0.0.1", Status = 0 }))[0].Id;
        var logs = new LogSink();
        // The provider stays on the host's logger factory for the rest of the run and records only
        // error-level messages.
        host.Services.GetRequiredService<ILoggerFactory>().AddProvider(logs);
        var bus = host.Services.GetRequiredService<IMessageBus>();
        var title = Unique("t");
        await bus.PublishAsync(new SendEmailIntegratedMessage { From = from, To = "to@wt6.test", Cc = "cc@wt6.test", Title = title, Body = "b", IsHtml = true });
        // This sender has no stored account; its subject is title + "x".
        await bus.PublishAsync(new SendEmailIntegratedMessage { From = Unique("n") + "@wt6.test", To = "to@wt6.test", Title = title + "x", Body = "b" });

        // StartsWith(title) also matches title + "x", so Single shows that no record was stored
        // for the unknown sender.
        var record = (await host.Rows<SysEmailSendRecord>(q => q.Where(x => x.Subject.StartsWith(title)))).Single();
        Assert.Equal((accountId, 0, from, "to@wt6.test", "cc@wt6.test", title, true),
            (record.EmailAccountId, record.Status, record.From, record.To, record.Cc, record.Subject, record.IsHtml));
        // The error logged for the unknown sender is expected to include that subject between 【
        // and 】.
        Assert.Contains(logs.Errors, m => m.Contains($"【{title}x】"));
    }

    /// <summary>
    /// Acts as both provider and logger: each category gets this same instance, and only entries at
    /// Error or above are formatted and queued.
    /// </summary>
    private class LogSink : ILoggerProvider, ILogger
    {
        public readonly ConcurrentQueue<string> Errors = new();
        public ILogger CreateLogger(string categoryName) => this;
        public IDisposable BeginScope<TState>(TState state) => null;
        public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Error;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (IsEnabled(logLevel)) Errors.Enqueue(formatter(state, exception));
        }

        public void Dispose() { }
    }

    [Fact]
    public async Task User_messages_add_to_listed_and_all_and_update_read_own_only()
    {
        var client = await host.Admin();
        // An empty recipient list and a missing msgType are each refused with their own message.
        Assert.Equal("至少要包含一个收件人", await PostBad(client, "sys-user-message/Add", new { toUserList = "", msgType = 1, title = "t" }));
        Assert.Equal("请输入消息类型", await PostBad(client, "sys-user-message/Add", new { toUserList = "1", title = "t" }));

        var title = Unique("um");
        await Post(client, "sys-user-message/Add", new { toUserList = "1", msgType = 1, title, content = "c" });
        var own = (await host.Rows<SysUserMessage>(q => q.Where(x => x.Title == title))).Single();
        // Sending from the admin client to user 1 is expected to store FromUserId 1 and an unread
        // message.
        Assert.Equal((1L, 1L, "c", false), (own.ToUserId, own.FromUserId, own.Content, own.IsRead));

        var all = Unique("all");
        var users = await host.Rows<SysUser>(q => q);
        await Post(client, "sys-user-message/Add", new { isSendToAll = true, msgType = 1, title = all });
        var sent = await host.Rows<SysUserMessage>(q => q.Where(x => x.Title == all));
        // Every recipient of the send-to-all message must be an existing user, and no user may
        // receive it twice.
        Assert.Subset(sent.Select(x => x.ToUserId).ToHashSet(), users.Select(x => x.Id).ToHashSet());
        Assert.Equal(sent.Count, sent.Select(x => x.ToUserId).Distinct().Count());

        var other = sent.FirstOrDefault(x => x.ToUserId != 1);
        // The admin's own message is marked together with, when one exists, a message addressed to
        // another user; only the own message is expected to become read.
        var ids = new[] { own.Id }.Concat(other == null ? [] : new[] { other.Id });
        var response = await client.PostAsync("sys-user-message/UpdateRead", Form(ids.Select(x => ("Ids", x.ToString())).ToArray()));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var after = await host.Rows<SysUserMessage>(q => q.Where(x => ids.Contains(x.Id)));
        Assert.True(after.Single(x => x.Id == own.Id).IsRead);
        Assert.All(after.Where(x => x.Id != own.Id), x => Assert.False(x.IsRead));
    }

    [Fact]
    public async Task Actions_get_all_lists_stored_actions()
    {
        // An empty SysAction is saved directly, and get-all is expected to include its id.
        var id = (await host.Save(new SysAction()))[0].Id;
        var all = (await Post(await host.Admin(), "sys-action/get-all")).AsArray();
        Assert.Contains(id, all.Select(x => x!["id"]!.GetValue<long>()));
    }
}
