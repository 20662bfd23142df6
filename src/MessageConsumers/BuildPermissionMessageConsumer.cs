/*
 * Keeps a module's system permissions in line with the tree of permissions in a
 * PermissionRegistrationMessage. Handle first flattens the tree with Flat and deletes stored
 * permissions whose names appear nowhere in it. Fill then walks the tree depth-first, inserting
 * missing permissions with a parent link and updating Type on existing ones, with a commit after
 * each node. The permission query cache is removed last.
 */
using Sysato.AspNetCore.IntegratedMessage;
using Sysato.Module.Sys.Domain;
using Sysato.Module.Sys.Enumerations;
using Sysato.Module.Sys.Query;
using Moonlit.Data;
using Moonlit.DependencyInjection;
using Moonlit.Messaging;
using Moonlit.Utility;

namespace Sysato.Module.Sys.Api.MessageConsumers;

public class BuildPermissionMessageConsumer : IMessageConsumer<PermissionRegistrationMessage>, IScopedDependency
{
    private ISysAppRepository<SysPermission> _iPermissionRepo;
    private IUnitOfWork                      _unitOfWork;
    private SysPermissionQuery               _sysPermissionQuery;

    public BuildPermissionMessageConsumer(ISysAppRepository<SysPermission> iPermissionRepo, IUnitOfWork unitOfWork,
        SysPermissionQuery sysPermissionQuery)
    {
        _iPermissionRepo    = iPermissionRepo;
        _unitOfWork         = unitOfWork;
        _sysPermissionQuery = sysPermissionQuery;
    }

    public async Task Handle(PermissionRegistrationMessage msg, CancellationToken cancellation)
    {
        // Only this module's IsSystem permissions are considered, so non-system rows and other
        // modules' rows are left alone.
        var existsPermissions = _iPermissionRepo.GetQuery().Where(x => x.Module == msg.Module && x.IsSystem).ToList();

        // Flattening lets a name match at any depth, so a permission that moved under a different
        // parent is kept, not deleted.
        var flatItems = Flat(msg.Items);

        foreach (var existPermission in existsPermissions)
        {
            if (flatItems.All(x => !x.Name.EqualsIgnoreCase(existPermission.Name)))
            {
                // Deleted rows stay in existsPermissions, but their names are absent from the
                // message, so Fill never matches them.
                _iPermissionRepo.Delete(existPermission);
                await _unitOfWork.CommitAsync();
            }
        }

        // Top-level items start with no parent.
        await Fill(existsPermissions, null, msg.Items, msg.Module);
        await _sysPermissionQuery.RemoveCache();
    }

    private async Task Fill(List<SysPermission> dbPermissions, PermissionRegistrationMessage.Permission parentPermission,
        List<PermissionRegistrationMessage.Permission> items, string module)
    {
        foreach (var permission in items ?? [])
        {
            // The lookup spans all of the module's permissions, not just siblings, so one name
            // used at two places in the tree maps to a single row.
            var dbPermission = dbPermissions.FirstOrDefault(x => x.Name.EqualsIgnoreCase(permission.Name));
            if (dbPermission == null)
            {
                dbPermission = new SysPermission
                {
                    Name      = permission.Name,
                    Title     = permission.Title,
                    Type      = permission.Type,
                    IsHidden  = permission.IsHidden,
                    CreatedAt = DateTime.Now,
                    IsSystem  = true,
                    Module    = module,
                    Status    = SysNormalStatus.Enabled.Id
                };

                if (parentPermission != null)
                {
                    // The parent is resolved by name. It was handled and committed one recursion
                    // level up, before its children, so it is already in dbPermissions.
                    var parentPerm = dbPermissions.FirstOrDefault(x => x.Name.EqualsIgnoreCase(parentPermission.Name));

                    if (parentPerm != null)
                    {
                        dbPermission.ParentId = parentPerm.Id;
                    }
                }

                _iPermissionRepo.Add(dbPermission);
                dbPermissions.Add(dbPermission);
            }
            else
            {
                // Only Type is refreshed for an existing permission; Title, IsHidden and ParentId
                // keep their stored values.
                dbPermission.Type = permission.Type;
            }

            await _unitOfWork.CommitAsync();

            // Children are handled after this node's commit. A null Children list ends the
            // recursion through the items ?? [] guard.
            await Fill(dbPermissions, permission, permission.Children, module);
        }
    }

    private List<PermissionRegistrationMessage.Permission> Flat(List<PermissionRegistrationMessage.Permission> items)
    {
        if (items == null || items.Count == 0)
        {
            return new List<PermissionRegistrationMessage.Permission>();
        }

        // The result holds the given items first, then each item's flattened descendants appended
        // in turn. The caller only checks names against it, so the order doesn't matter.
        var returns = items.ToList();
        foreach (var item in items)
        {
            returns.AddRange(Flat(item.Children));
        }

        return returns;
    }
}
