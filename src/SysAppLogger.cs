/*
 * Records an operation log entry for an aggregate and adds it through the log repository. The
 * entry takes the user's id, name and role from the current user, the target's id and type, and
 * the content cut to 300 characters.
 */
using System;
using Sysato.AspNetCore;
using Sysato.Module.Sys.Domain;
using Moonlit.DependencyInjection;

namespace Sysato.Module.Sys.Api
{
    public class SysAppLogger : IScopedDependency
    {
        private readonly ISysAppRepository<SysOperationLog> _iLogRepo;
        private readonly ICurrentUserProvider _currentUserProvider;

        public SysAppLogger(ISysAppRepository<SysOperationLog> iLogRepo,
            ICurrentUserProvider currentUserProvider)
        {
            _iLogRepo = iLogRepo;
            _currentUserProvider = currentUserProvider;
        }

        /// <summary>
        /// sysAggregateRoot must not be null, because its Id and target type are read without a
        /// check.
        /// </summary>
        public void Log(SysAggregateRoot sysAggregateRoot, string content)
        {
            // Keeps at most 300 characters, so 450 characters shrink to the first 300; null
            // content stays null.
            content = content?.Substring(0, Math.Min(300, content.Length));

            // When there is no current user the user fields stay null, and the entry is still
            // added.
            var user = _currentUserProvider.GetCurrentUser();
            var operationLog = new SysOperationLog()
            {
                UserId = user?.Id,
                UserName = user?.UserName,
                UserRole = user?.Role,
                TargetId = sysAggregateRoot.Id,
                TargetSn = null,
                TargetType = sysAggregateRoot.GetEntityTargetType(),
                Content = content
            };
            _iLogRepo.Add(operationLog);
        }
    }
}
