/*
 * Synchronises a module's stored dictionaries and their items with a DictRegistrationMessage, then
 * clears the dictionary query cache. Handle loads the module's dictionaries and all dictionary
 * items once. It matches each incoming dictionary by code and each item by value, ignoring case,
 * and creates or updates the matching rows. Afterwards it deletes system dictionaries of the
 * module that the message no longer names, together with their items. Changes go through the
 * shared unit of work, committed step by step.
 */
using Sysato.AspNetCore.IntegratedMessage;
using Sysato.Module.Sys.Domain;
using Sysato.Module.Sys.Query;
using Moonlit.Data;
using Moonlit.DependencyInjection;
using Moonlit.Messaging;
using Moonlit.Utility;

namespace Sysato.Module.Sys.Api.MessageConsumers
{
    /// <summary>
    /// 构建字典
    /// </summary>
    public class BuildDictMessageConsumer : IMessageConsumer<DictRegistrationMessage>, IScopedDependency
    {
        private readonly ISysAppRepository<SysDict> _iDictRepo;
        private readonly ISysAppRepository<SysDictItem> _iDictItemRepo;
        private readonly SysDictQuery _sysDictQuery;
        private readonly IUnitOfWork _unitOfWork;
        public BuildDictMessageConsumer(ISysAppRepository<SysDict> iDictRepo,
            ISysAppRepository<SysDictItem> iDictItemRepo,
            SysDictQuery sysDictQuery,
            IUnitOfWork unitOfWork)
        {
            _iDictRepo = iDictRepo;
            _iDictItemRepo = iDictItemRepo;
            _sysDictQuery = sysDictQuery;
            _unitOfWork = unitOfWork;
        }
        public async Task Handle(DictRegistrationMessage msg, CancellationToken cancellation)
        {
            #region 构建字典
            // Dictionaries are filtered to the message's module, but items are loaded for every
            // module and narrowed per dictionary by DictId below.
            var dbDicts = _iDictRepo.GetQuery().Where(x => x.Module == msg.Module).ToList();
            var dbModuleDictItems = _iDictItemRepo.GetQuery().ToList();
            foreach (var dict in msg.Dicts)
            {
                // Codes compare case-insensitively, so an incoming "Gender" matches a stored
                // "gender" and no duplicate is created.
                var dbDict = dbDicts.FirstOrDefault(x => x.Code.EqualsIgnoreCase(dict.Code));
                if (dbDict == null)
                {
                    dbDict = new SysDict
                    {
                        Label = dict.Label,
                        Code = dict.Code,
                        CreatedAt = DateTime.Now,
                        Module = msg.Module,
                        IsSystem = dict.IsSystem
                    };
                    _iDictRepo.Add(dbDict);
                    // Committed before the items are built, so the new dictionary is stored before
                    // its Id is used as DictId; adding it to dbDicts also exposes it to the
                    // removal pass below.
                    await _unitOfWork.CommitAsync();
                    dbDicts.Add(dbDict);
                }
                else
                {
                    // For an existing dictionary only IsSystem is refreshed from the message;
                    // Label keeps its stored value.
                    dbDict.IsSystem = dict.IsSystem;
                    await _unitOfWork.CommitAsync();
                }

                var dbDictItems = dbModuleDictItems.Where(x => x.DictId == dbDict.Id).ToList();

                foreach (var dictItem in dict.Items)
                {
                    // Items are matched by value, ignoring case, and only within this dictionary.
                    var dbDictItem = dbDictItems.FirstOrDefault(x => x.Value.EqualsIgnoreCase(dictItem.Value));
                    if (dbDictItem == null)
                    {
                        // A new item is appended after the known ones: with 3 existing items its
                        // SortIndex is 4. It is added to dbDictItems, so a second new item in the
                        // same message gets 5.
                        dbDictItem = new SysDictItem()
                        {
                            Value = dictItem.Value,
                            Label = dictItem.Label,
                            CreatedAt = DateTime.Now,
                            DictId = dbDict.Id,
                            TagStyle = dictItem.TagStyle,
                            SortIndex = dbDictItems.Count + 1,
                            Module = dbDict.Module,
                            DictCode = dbDict.Code,
                        };
                        _iDictItemRepo.Add(dbDictItem);
                        dbDictItems.Add(dbDictItem);
                        await _unitOfWork.CommitAsync();
                    }
                    else
                    {
                        // An item flagged IsUserChanged keeps its stored TagStyle, while Module
                        // and DictCode are still realigned with the parent dictionary.
                        if (!dbDictItem.IsUserChanged)
                        {
                            dbDictItem.TagStyle = dictItem.TagStyle;
                        }
                        dbDictItem.Module = dbDict.Module;
                        dbDictItem.DictCode = dbDict.Code;
                        await _unitOfWork.CommitAsync();
                    }
                }
                await _unitOfWork.CommitAsync();
            }

            foreach (var dbDict in dbDicts)
            {
                // 后端已经删除的字典，但是数据库仍旧在存储，如果是系统字典则移除
                if (dbDict.IsSystem && !msg.Dicts.Any(x => x.Code.EqualsIgnoreCase(dbDict.Code)))
                {
                    // The dictionary and all its items are deleted together and committed as one
                    // step.
                    _iDictRepo.Delete(dbDict);
                    foreach (var item in dbModuleDictItems.Where(x => x.DictId == dbDict.Id).ToList())
                    {
                        _iDictItemRepo.Delete(item);
                    }
                    await _unitOfWork.CommitAsync();
                }
            }
            #endregion

            // Runs after every commit, so the cache is only dropped once the database reflects the
            // message.
            await _sysDictQuery.ClearCache();
        }
    }
}
