/*
 * Plain data holder for a log entry's content, user name and creation time.
 */
namespace Sysato.Module.Sys.Api.Controllers.AppLog;

public class AppLogDto
{
    public string Content { get; set; }
    public string UserName { get; set; }
    public DateTime CreatedAt { get; set; }
}
