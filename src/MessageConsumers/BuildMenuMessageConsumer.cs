/*
 * Keeps a module's system menus in line with a MenuRegistrationMessage. Handle loads the module's
 * menus marked IsSystem. It inserts menus that are named in the message but not stored, and
 * updates the routing fields of those that exist, committing after each. Finally it deletes stored
 * system menus whose names no longer appear in the message.
 */
using System.Text.Json;
using Sysato.AspNetCore.IntegratedMessage;
using Sysato.Module.Sys.Domain;
using Sysato.Module.Sys.Enumerations;
using Moonlit.Data;
using Moonlit.DependencyInjection;
using Moonlit.Messaging;
using Moonlit.Utility;

namespace Sysato.Module.Sys.Api.MessageConsumers;

public class BuildMenuMessageConsumer : IMessageConsumer<MenuRegistrationMessage>, IScopedDependency
{
    private readonly ISysAppRepository<SysMenu> _iMenuRepo;
    private readonly IUnitOfWork _unitOfWork;

    public BuildMenuMessageConsumer(ISysAppRepository<SysMenu> iMenuRepo, IUnitOfWork unitOfWork)
    {
        _iMenuRepo = iMenuRepo;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(MenuRegistrationMessage msg, CancellationToken cancellation)
    {
        // Menus with IsSystem false are never loaded, so they are neither matched, updated nor
        // deleted here.
        var existsMenus = _iMenuRepo.GetQuery().Where(x => x.Module == msg.Module && x.IsSystem).ToList();
        
        // orderIndex advances only when a menu is created, so it counts new menus, not message
        // positions. For [A stored, B new, C new], B gets 0 and C gets 1.
        int orderIndex = 0;
        
        foreach (var menuItem in msg.MenuItems)
        {
            var existsMenu = existsMenus.FirstOrDefault(x => x.Name.EqualsIgnoreCase(menuItem.Name));
            if (existsMenu == null)
            {
                var dbMenuItem = new SysMenu
                {
                    Name = menuItem.Name,
                    Title = menuItem.Title,
                    Icon = menuItem.Icon,
                    SortIndex = orderIndex++,
                    IsFrame = menuItem.IsFrame,
                    Component = menuItem.Component,
                    Perms = menuItem.Perms,
                    Status = SysNormalStatus.Enabled.Id,
                    Query = menuItem.Query == null ? null : JsonSerializer.Serialize(menuItem.Query),
                    Remark = "",
                    CreatedAt = DateTime.Now,
                    Type = menuItem.Type,
                    Path = menuItem.Path,
                    ParentName = menuItem.ParentName,
                    IsSystem = true,
                    Module = msg.Module,
                    IsHidden = menuItem.Hidden
                };

                if (!dbMenuItem.ParentName.IsNullOrEmpty())
                {
                    // The parent is searched among stored menus and those created earlier in this
                    // loop. If the parent is listed after its child in the message, it isn't there
                    // yet and ParentId stays null.
                    dbMenuItem.ParentId = existsMenus.FirstOrDefault(x => x.Name.EqualsIgnoreCase(menuItem.ParentName))?.Id;
                }

                _iMenuRepo.Add(dbMenuItem);
                
                existsMenus.Add(dbMenuItem);
            }
            else
            {
                // For an existing menu, Title, Icon, SortIndex, IsFrame and ParentName stay as
                // stored; only these fields follow the message.
                existsMenu.Component = menuItem.Component;
                existsMenu.Type = menuItem.Type;
                existsMenu.Path = menuItem.Path;
                existsMenu.Query = menuItem.Query == null ? null : JsonSerializer.Serialize(menuItem.Query);
                existsMenu.Perms = menuItem.Perms;
                existsMenu.IsHidden = menuItem.Hidden;
            }
            
            // Each menu is committed before the next is handled, so a later child reads its
            // parent's Id after the parent was saved.
            await _unitOfWork.CommitAsync();
        }
        
        foreach (var existsMenu in existsMenus) 
        {
            // Each removed menu is deleted and committed on its own. Menus added above are in the
            // message and are kept.
            if (msg.MenuItems.All(x => !x.Name.EqualsIgnoreCase(existsMenu.Name)))
            {
                _iMenuRepo.Delete(existsMenu);
                
                await _unitOfWork.CommitAsync();
            }
        }
    }
}
