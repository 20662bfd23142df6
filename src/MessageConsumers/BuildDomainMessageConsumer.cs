/*
 * Synchronises a module's stored domains and domain fields with a DomainRegistrationMessage.
 * Handle loads the module's domains and all fields once. It matches domains and fields by name,
 * ignoring case, and creates any that are missing. It then deletes stored fields absent from the
 * message. Finally it deletes every stored domain of the module that the message no longer names,
 * along with its fields. Existing domains and fields are never updated, only added or removed.
 */
using Sysato.AspNetCore.IntegratedMessage;
using Sysato.Module.Sys.Domain;
using Moonlit.Data;
using Moonlit.DependencyInjection;
using Moonlit.EntityFrameworkCore;
using Moonlit.Messaging;
using Moonlit.Utility;

namespace Sysato.Module.Sys.Api.MessageConsumers;

/// <summary>
/// 构建领域
/// </summary>
public class BuildDomainMessageConsumer : IMessageConsumer<DomainRegistrationMessage>, IScopedDependency
{
    private readonly ISysAppRepository<SysDomain> _iDomainRepo;
    private readonly ISysAppRepository<SysDomainField> _iDomainFieldRepo;
    private readonly IUnitOfWork _unitOfWork;
    public BuildDomainMessageConsumer(ISysAppRepository<SysDomain> iDomainRepo,
        ISysAppRepository<SysDomainField> iDomainFieldRepo,
        IUnitOfWork unitOfWork)
    {
        _iDomainRepo = iDomainRepo;
        _iDomainFieldRepo = iDomainFieldRepo;
        _unitOfWork = unitOfWork;
    }
    public async Task Handle(DomainRegistrationMessage msg, CancellationToken cancellation)
    {
        #region 构建领域
        var dbDomainsAll = _iDomainRepo.GetQuery().Where(x => x.Module == msg.Module).ToList();
        // Fields are loaded across all modules and narrowed per domain by DomainId below.
        var dbDomainFieldsAll = _iDomainFieldRepo.GetQuery().ToList();
        foreach (var domain in msg.Domains)
        {
            var dbDomain = dbDomainsAll.FirstOrDefault(x => x.Name.EqualsIgnoreCase(domain.Name));
            if (dbDomain == null)
            {
                dbDomain = new SysDomain
                {
                    Name = domain.Name,
                    CreatedAt = DateTime.Now,
                    Module = msg.Module,
                };
                _iDomainRepo.Add(dbDomain);
                // Committed first so the new domain is stored before its Id is written into each
                // field's DomainId.
                await _unitOfWork.CommitAsync();
                dbDomainsAll.Add(dbDomain);
            }

            // This list holds only fields stored before this run; fields created below are not
            // added to it.
            var dbDomainFields = dbDomainFieldsAll.Where(x => x.DomainId == dbDomain.Id).ToList();

            foreach (var field in domain.Fields)
            {
                var dbDomainField = dbDomainFields.FirstOrDefault(x => x.Name.EqualsIgnoreCase(field.Name));
                if (dbDomainField == null)
                {
                    dbDomainField = new SysDomainField()
                    {
                        Name = field.Name,
                        CreatedAt = DateTime.Now,
                        DomainId = dbDomain.Id,
                        Module = msg.Module,
                        Domain = dbDomain.Name,
                    };
                    _iDomainFieldRepo.Add(dbDomainField);
                    await _unitOfWork.CommitAsync();
                }
            }

            // Only previously stored fields are checked, so fields just created from the message
            // are never deleted here.
            foreach (var dbDomainField in dbDomainFields)
            {
                if (domain.Fields.FirstOrDefault(x => x.Name.EqualsIgnoreCase(dbDomainField.Name)) == null)
                {
                    _iDomainFieldRepo.Delete(dbDomainField);
                    await _unitOfWork.CommitAsync();
                }
            }
            await _unitOfWork.CommitAsync();
        }

        // Unlike dictionaries, any stored domain of the module missing from the message is
        // removed, with no system flag to check.
        foreach (var dbDomain in dbDomainsAll)
        {
            // 后端已经删除的领域，但是数据库仍旧在存储则移除
            if (!msg.Domains.Any(x => x.Name.EqualsIgnoreCase(dbDomain.Name)))
            {
                _iDomainRepo.Delete(dbDomain);
                // The domain's fields come from the initial load, so fields created earlier in
                // this run for the same domain would not be in this list.
                foreach (var item in dbDomainFieldsAll.Where(x => x.DomainId == dbDomain.Id).ToList())
                {
                    _iDomainFieldRepo.Delete(item);
                }
                await _unitOfWork.CommitAsync();
            }
        }
        #endregion
    }
}
