/*
 * Sends one mail through SMTP from a stored account, with port 25 and no SSL when the account
 * leaves those null. The client and the message are both disposed when Send returns.
 */
using System.Net;
using System.Net.Mail;
using Moonlit.DependencyInjection;
using Sysato.Module.Sys.Domain;

namespace Sysato.Module.Sys.Api.Components
{
    /// <summary>Sends mail over SMTP with a stored account's server, port, SSL flag and login.</summary>
    public class EmailComponent : IScopedDependency
    {
        public async Task Send(SysEmailAccount account, string to, string subject, bool isHtml, string body)
        {
            using var client = new SmtpClient(account.SmtpServer, account.SmtpPort ?? 25)
            {
                EnableSsl = account.SmtpSsl ?? false
            };
            // A null or empty user name means the mail is sent without logging in, and the
            // password is not used.
            if (!string.IsNullOrEmpty(account.UserName))
            {
                client.Credentials = new NetworkCredential(account.UserName, account.Password);
            }

            using var message = new MailMessage(new MailAddress(account.EmailAddress, account.DisplayName), new MailAddress(to))
            {
                Subject = subject,
                Body = body,
                IsBodyHtml = isHtml
            };
            await client.SendMailAsync(message);
        }
    }
}
