/*
 * Sends in-app messages from the current user to chosen users and marks a user's own messages as
 * read. Add resolves recipients either as all users or from a comma-separated id string. It then
 * creates one unread message per recipient and commits them together. UpdateRead touches only
 * messages addressed to the caller, commits, and then clears the SysUserMessageQuery cache for
 * that user.
 */
using System.ComponentModel.DataAnnotations;
using Sysato.AspNetCore;
using Sysato.AspNetCore.Authorization;
using Sysato.AspNetCore.DynamicForm;
using Sysato.AspNetCore.DynamicForm.Controls;
using Sysato.ObjectMapping;
using Sysato.Module.Sys.Domain;
using Sysato.Module.Sys.Query;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Moonlit;
using Moonlit.Data;
using SelectListItem = Sysato.SelectOptions.SelectListDto;

namespace Sysato.Module.Sys.Api.Controllers.UserMessage;

[SysatoApi("sys-user-message")]
[Resource("sys-user-message")]
[ResourceAuthorize]
[DefaultHttpPost]
[Display(Name = "用户消息")]
public class SysUserMessageController
{
    public const string Tag = "sys-user-message";

    #region DI

    private ISysAppRepository<SysUserMessage> _sysUserMessageRepo;
    private ISysAppRepository<SysUser> _sysUserRepo;
    private ICurrentUserProvider _currentUserProvider;
    private IUnitOfWork _unitOfWork;
    private SysUserMessageQuery _sysUserMessageQuery;

    public SysUserMessageController(ISysAppRepository<SysUserMessage> sysUserMessageRepo,
        ISysAppRepository<SysUser> sysUserRepo,
        SysAppLogger sysAppLogger, ICurrentUserProvider currentUserProvider, IUnitOfWork unitOfWork,
        SysUserMessageQuery sysUserMessageQuery)
    {
        _sysUserMessageRepo = sysUserMessageRepo;
        _sysUserRepo = sysUserRepo;
        _currentUserProvider = currentUserProvider;
        _unitOfWork = unitOfWork;
        _sysUserMessageQuery = sysUserMessageQuery;
    }

    #endregion

    [Route("Add")]
    [Display(Name = "创建")]
    public async Task Add([FromBody] SysUserMessageAddForm input)
    {
        var sendUsers = new List<SysUser>();

        //群发
        if (input.IsSendToAll)
        {
            sendUsers = _sysUserRepo.GetQuery().ToList();
        }
        else if (!string.IsNullOrWhiteSpace(input.ToUserList))
        {
            // Ids are split on commas and parsed with long.Parse, so "3,7" becomes [3, 7]; an
            // empty entry such as in "3,,7", or non-numeric text, throws FormatException.
            var toUserIds = input.ToUserList.Split(",").Select(long.Parse).ToArray();
            sendUsers = _sysUserRepo.GetQuery().ByIds(toUserIds).ToList();
        }

        // Reached with no recipients when neither option is given, or when none of the listed ids
        // resolve to a user.
        if (sendUsers.Count == 0)
        {
            throw new MoonlitValidationException("至少要包含一个收件人", null);
        }

        // The sender is the current user; every message starts unread and the messages differ only
        // in ToUserId.
        var currentUser = _currentUserProvider.GetCurrentUser();
        foreach (var sendUser in sendUsers)
        {
            var message = new SysUserMessage()
            {
                ToUserId = sendUser.Id,
                Title = input.Title,
                Content = input.Content,
                IsRead = false,
                FromUserId = currentUser.Id
            };
            _sysUserMessageRepo.Add(message);
        }

        // A single commit saves the messages for all recipients together.
        await _unitOfWork.CommitAsync();
    }

    [Route("UpdateRead")]
    [Authorize]
    public async Task UpdateRead(IdsInput<long> idsInput)
    {
        var userId = _currentUserProvider.GetCurrentUser().Id;
        // The ToUserId filter silently drops ids of messages sent to other users, so callers can
        // mark only their own messages; ids that match nothing are skipped the same way.
        var messages = _sysUserMessageRepo.GetQuery().ByIds(idsInput.Ids).Where(x => x.ToUserId == userId).ToList();
        foreach (var sysUserMessage in messages)
        {
            sysUserMessage.IsRead = true;
            // Messages that were already read are included, so their ReadAt is overwritten with
            // the current local server time.
            sysUserMessage.ReadAt = DateTime.Now;
        }

        await _unitOfWork.CommitAsync();

        // Cache removal comes after the commit, so a later read for this user does not refill the
        // cache from the state before these updates.
        await _sysUserMessageQuery.RemoveCache(userId);
    }
}

[DynamicForm(Name = nameof(SysUserMessageAddForm), Label = "系统角色")]
public class SysUserMessageAddForm
{
    [Display(Name = "发给所有人", Description = "发给所有人")]
    [IgnoreFrom]
    [IgnoreTo]
    public bool IsSendToAll { get; set; }

    /// <summary>
    /// Add expects this value as a comma-separated list of user ids.
    /// </summary>
    [Display(Name = "收消息用户", Description = "收消息用户")]
    [SelectList("/sys-user/selectlist", OptionsArg = "status: '0'", Multiple = true)]
    [IgnoreFrom]
    [IgnoreTo]
    public string? ToUserList { get; set; }

    /// <summary>
    /// Required rejects a null MsgType, so the form fails validation when no message type is
    /// chosen.
    /// </summary>
    [Required(AllowEmptyStrings = false,
        ErrorMessageResourceType = typeof(Resources.ValidationResource),
        ErrorMessageResourceName = nameof(Resources.ValidationResource.RequiredInput))]
    [Display(Name = "消息类型", Description = "消息类型")]
    [RadioGroup("dict:sys_user_message_type")]
    public int? MsgType { get; set; }

    [Display(Name = "消息内容", Description = "消息内容")]
    public string? Content { get; set; }

    [Display(Name = "标题", Description = "标题")]
    public string? Title { get; set; }
}
