/*
 * Handles a send-email message by storing a send record and does not deliver mail itself. It finds
 * the email account whose address equals the message's From. If there is none, it logs an error
 * and returns without throwing. Otherwise it adds a SysEmailSendRecord linked to that account,
 * copying recipients, subject, body, HTML flag and reply-to, and commits the unit of work.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Moonlit.DependencyInjection;
using Sysato.Module.Sys.Domain;
using Sysato.Module.Sys.Enumerations;
using Sysato.Module.Sys.IntegratedMessages;
using Microsoft.Extensions.Logging;
using Moonlit.Data;
using Moonlit.Messaging;

namespace Sysato.Module.Sys.Api.MessageConsumers;

public class SendEmailMessageConsumer : IMessageConsumer<SendEmailIntegratedMessage>, IScopedDependency
{
    private readonly ILogger<SendEmailMessageConsumer> _logger;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ISysAppRepository<SysEmailAccount> _iEmailAccountRepo;
    private readonly ISysAppRepository<SysEmailSendRecord> _iEmailSendRecordRepo;

    public SendEmailMessageConsumer(ILogger<SendEmailMessageConsumer> logger,
        IUnitOfWork unitOfWork,
        ISysAppRepository<SysEmailAccount> iEmailAccountRepo, ISysAppRepository<SysEmailSendRecord> iEmailSendRecordRepo)
    {
        _logger = logger;
        _unitOfWork = unitOfWork;
        _iEmailAccountRepo = iEmailAccountRepo;
        _iEmailSendRecordRepo = iEmailSendRecordRepo;
    }

    public async Task Handle(SendEmailIntegratedMessage msg, CancellationToken cancellation)
    {
        // 1. 查询发件用户的smtp账号信息
        var emailAccount = _iEmailAccountRepo.GetQuery().FirstOrDefault(x => x.EmailAddress == msg.From);
        // Returning instead of throwing means a missing sender account shows up only in the log.
        if (emailAccount == null)
        {
            _logger.LogError($"无法发送邮件【{msg.Title}】, 发件人未配置");
            return;
        }

        // Each record starts in status Created, and the message's Title is stored as Subject.
        _iEmailSendRecordRepo.Add(new SysEmailSendRecord()
        {
            To = msg.To,
            Cc = msg.Cc,
            Bcc = msg.Bcc,
            From = msg.From,
            EmailAccountId = emailAccount.Id,
            Status = SysEmailSendStatus.Created.Id,
            Subject = msg.Title,
            Body = msg.Body,
            IsHtml = msg.IsHtml,
            ReplyTo = msg.ReplyTo
        });
        await _unitOfWork.CommitAsync();
    }
}
