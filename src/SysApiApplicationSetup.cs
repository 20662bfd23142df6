/*
 * Sets up the sys module at boot in three steps. It registers five factories that build the
 * module's form, menu, dictionary, domain and permission registration messages, adds the module's
 * DbContext to the services, and adds the boot step that subscribes consumers for those messages.
 * The factories are passed as delegates and are not called here. Domain and form data come from
 * reflection over assemblies. Menus, permissions and most dictionaries are listed by hand, with
 * Chinese labels as display text.
 */
namespace Sysato.Module.Sys.Api
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Controllers.Banner;
    using Controllers.Currency;
    using Controllers.DictItem;
    using Controllers.EmailAccount;
    using Controllers.EmailSendRecord;
    using Controllers.File;
    using Controllers.FileGroup;
    using Controllers.Form;
    using Controllers.FormItem;
    using Controllers.Menu;
    using Controllers.Page;
    using Controllers.PageLayout;
    using Controllers.Permission;
    using Controllers.Province;
    using Controllers.Region;
    using Controllers.Role;
    using Controllers.Setting;
    using Controllers.ShippingCompany;
    using Controllers.SvgIcon;
    using Controllers.User;
    using Controllers.UserMessage;
    using Sysato.AspNetCore.AppRegistration;
    using Sysato.AspNetCore.IntegratedMessage;
    using Sysato.Module.Sys.Domain;
    using Sysato.Module.Sys.Enumerations;
    using Sysato.Utility;
    using Microsoft.Extensions.DependencyInjection;
    using Moonlit.Boot;

    public class SysApiApplicationSetup : IApplicationSetup
    {
        public void Setup(IBootSetupContext context)
        {
            // Passes method groups, so each message is built only when the registration code
            // invokes the matching delegate.
            SysatoAppRegistration.Register(SysatoAppRegister.Create(CreateForms, CreateMenus, CreateDict, CreateDomain, CreatePermissions));

            // Registers SysDbContext with EF Core's default scoped lifetime; its constructor needs
            // a SysatoDbContextOptionsBuilder<SysDbContext> resolved from the container.
            context.Services.AddDbContext<SysDbContext>();
            // Adds the boot whose Use step subscribes the registration and email consumers to the
            // message bus.
            context.AddBoot(new SysApiApplicationBoot());
        }


        /// <summary>
        /// Builds one domain entry for each exported class in the domain assembly whose direct base
        /// type is SysAggregateRoot. A class that derives through an intermediate class is not
        /// matched, because BaseType is compared exactly.
        /// </summary>
        private DomainRegistrationMessage CreateDomain()
        {
            var buildDomainMessage = new DomainRegistrationMessage()
            {
                Module = Constants.ModuleName
            };

            //扫描领域类
            var types = typeof(SysUser).Assembly
                .GetExportedTypes()
                .Where(x => x.IsClass && x.BaseType == typeof(SysAggregateRoot));

            foreach (var type in types)
            {
                // GetProperties returns public properties, inherited ones included, so the fields
                // also list the members declared on SysAggregateRoot.
                var fields = type.GetProperties().Select(f => new DomainRegistrationMessage.DomainField(f.Name))
                    .ToList();
                buildDomainMessage.Domains.Add(new DomainRegistrationMessage.Domain(type.Name, fields));
            }

            return buildDomainMessage;
        }

        /// <summary>
        /// Builds the dictionary message in three parts: the system dictionary sys_yes_no with
        /// fixed items, three non-system dictionaries given only by code and label, and
        /// dictionaries generated from the enumeration assembly.
        /// </summary>
        private DictRegistrationMessage CreateDict()
        {
            var builder = DictRegistrationMessage.Create(Constants.ModuleName);

            // The two items map their labels to the string values "true" and "false", not to
            // booleans.
            builder.AddDict(new DictRegistrationMessage.Dict()
            {
                Label = "是/否",
                Code = "sys_yes_no",
                IsSystem = true,
                Items = new List<DictRegistrationMessage.DictItem>()
                {
                    new("是", "true", "success"),
                    new("否", "false", "info"),
                }
            });
            // No items are supplied to AddNonSystem, so these dictionaries carry only a code and a
            // label here.
            builder.AddNonSystem("sys_login_captcha_type", "验证码类型");
            builder.AddNonSystem("sys_region_usage_scope", "区域使用范围");
            builder.AddNonSystem("sys_user_message_type", "消息类型");

            // Scans the assembly that contains SysMenuType; which types become dictionaries is
            // decided inside AddEnumerationDicts.
            builder.AddEnumerationDicts(typeof(SysMenuType).Assembly);

            return builder;
        }

        private FormRegistrationMessage CreateForms()
        {
            // Scans the assembly that contains this class, so form types declared in other
            // assemblies are not included.
            return FormRegistrationMessage.Create(Constants.ModuleName, Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Builds one top-level permission node, "sys", whose children are resources taken from the
        /// listed controller types, plus a "sys-form" directory. A controller that is not added to
        /// this chain gets no permission entry.
        /// </summary>
        private static PermissionRegistrationMessage CreatePermissions()
        {
            var buildPermissionMessage = new PermissionRegistrationMessage()
            {
                Module = Constants.ModuleName
            };

            buildPermissionMessage.AddItem("sys", "系统管理",
                x =>
                {
                    // Each call returns the builder, so the chain adds the controllers in order.
                    // SysFormItemController is not added as a resource; it appears only through
                    // its actions under the sys-form directory.
                    x.AddItemWithResource(typeof(SysUserController))
                        .AddItemWithResource(typeof(SysRoleController))
                        .AddItemWithResource(typeof(SysMenuController))
                        .AddItemWithResource(typeof(SysPermissionController))
                        .AddItemWithResource(typeof(SysSettingController))
                        .AddItemWithResource(typeof(SysSvgIconController))
                        .AddItemWithResource(typeof(SysShippingCompanyController))
                        .AddItemWithResource(typeof(SysDictItemController))
                        .AddItemWithResource(typeof(SysEmailAccountController))
                        .AddItemWithResource(typeof(SysEmailSendRecordController))
                        .AddItemWithResource(typeof(SysProvinceController))
                        .AddItemWithResource(typeof(SysCityController))
                        .AddItemWithResource(typeof(SysPageController))
                        .AddItemWithResource(typeof(SysFormController))
                        .AddItemWithResource(typeof(SysPageLayoutController))
                        .AddItemWithResource(typeof(SysBannerController))
                        .AddItemWithResource(typeof(SysUserMessageController))
                        .AddItemWithResource(typeof(SysFileController))
                        .AddItemWithResource(typeof(SysFileGroupController))
                        .AddItemWithResource(typeof(SysCurrencyController))
                        .AddDirectory("sys-form", "表单管理"
                            , d => { d.AddItemWithResourceActions(typeof(SysFormItemController)); });
                });

            return buildPermissionMessage;
        }

        /// <summary>
        /// Collects menu items for three top-level directories, sys, monitoring and content, and
        /// appends them in that order to one flat list.
        /// </summary>
        private static MenuRegistrationMessage CreateMenus()
        {
            var buildMenuMessage = new MenuRegistrationMessage
            {
                Module = Constants.ModuleName
            };

            // Each helper adds its directory item first and its children after it, which keeps
            // every parent ahead of its children in the list.
            addMenuSys(buildMenuMessage);
            addMenuMonitoring(buildMenuMessage);
            addMenuContent(buildMenuMessage);

            return buildMenuMessage;
        }

        private static void addMenuContent(MenuRegistrationMessage buildMenuMessage)
        {
            var moduleName = "content";
            // The content directory is visible, unlike the sys and monitoring roots, which pass
            // hide: true.
            buildMenuMessage.MenuItems.Add(
                MenuRegistrationMessage.Dir(moduleName, "内容"));

            // These components name their parent through parent:, instead of being attached with
            // WithChildren as in the other helpers.
            buildMenuMessage.MenuItems.AddRange(new MenuRegistrationMessage.MenuItem[]
            {
                MenuRegistrationMessage.Component("sys-banner", "广告位", "sys/sys-banner/index", parent: moduleName)
                , MenuRegistrationMessage.Component("sys-file", "文件管理", "sys/sys-file/index", parent: moduleName)
                , MenuRegistrationMessage.Component("sys-file-group", "文件组管理", "sys/sys-file-group/index", parent: moduleName)
            });
        }

        private static void addMenuMonitoring(MenuRegistrationMessage buildMenuMessage)
        {
            var moduleName = "monitoring";

            buildMenuMessage.MenuItems.Add(
                MenuRegistrationMessage.Dir(moduleName, "监控", hide: true));

            // The "logging" directory is placed under monitoring, and the items that WithChildren
            // yields are appended here; its only child is the email send record page.
            buildMenuMessage.MenuItems.AddRange(MenuRegistrationMessage.Dir("logging", "系统日志", moduleName).WithChildren(
                MenuRegistrationMessage.Component("sys-email-send-record", "邮件发送记录", "sys/sys-email-send-record/index")));
        }

        private static void addMenuSys(MenuRegistrationMessage buildMenuMessage)
        {
            var moduleName = "sys";
            buildMenuMessage.MenuItems.Add(
                MenuRegistrationMessage.Dir(moduleName, "系统", hide: true));

            // The permission management directory holds the user, role and permission pages, each
            // given only a route and a component path.
            buildMenuMessage.MenuItems.AddRange(MenuRegistrationMessage.Dir("sys-authorize-dir", "权限管理", moduleName).WithChildren(
                MenuRegistrationMessage.Component("sys-user", "管理员管理", "sys/sys-user/index"),
                MenuRegistrationMessage.Component("sys-role", "角色管理", "sys/sys-role/index"),
                MenuRegistrationMessage.Component("sys-permission", "权限策略", "sys/sys-permission/index")
            ));


            // Some entries take an optional fourth argument, a string such as "sys-dict-item:*"
            // that can join several values with |, as the sys-form entry does. The dict-item and
            // form-item pages are added with hide: true.
            buildMenuMessage.MenuItems.AddRange(MenuRegistrationMessage.Dir("sys-setting-dir", "系统设置", moduleName).WithChildren(
                MenuRegistrationMessage.Component("sys-setting-adv", "高级参数", "sys/sys-setting/edit",
                    "sys-setting:*"),
                MenuRegistrationMessage.Component("sys-setting", "参数设置", "sys/sys-setting/index"),
                MenuRegistrationMessage.Component("sys-dict", "字典管理", "sys/sys-dict/index",
                    "sys-dict-item:*"),
                MenuRegistrationMessage.Component("sys-dict-item", "字典明细", "sys/sys-dict-item/index", hide: true),
                MenuRegistrationMessage.Component("sys-form", "表单明细", "sys/sys-form/index",
                    "sys-form:*|sys-form-item:*"),
                MenuRegistrationMessage.Component("sys-form-item", "表单字段管理", "sys/sys-form-item/index", hide: true),
                MenuRegistrationMessage.Component("sys-menu", "菜单管理", "sys/sys-menu/index"),
                MenuRegistrationMessage.Component("sys-svg-icon", "矢量图标", "sys/sys-svg-icon/index"),
                MenuRegistrationMessage.Component("sys-email-account", "邮箱账号设置", "sys/sys-email-account/index"),
                MenuRegistrationMessage.Component("sys-currency", "币种管理", "sys/sys-currency/index"),
                MenuRegistrationMessage.Component("sys-user-message", "用户消息管理", "sys/sys-user-message/index")
            ));

            // The province and city pages reuse the "sys-setting:*" string rather than strings of
            // their own.
            buildMenuMessage.MenuItems.AddRange(MenuRegistrationMessage.Dir("sys-area-dir", "地区管理", moduleName).WithChildren(
                MenuRegistrationMessage.Component("sys-province", "行政省管理", "sys/sys-province/index", "sys-setting:*"),
                MenuRegistrationMessage.Component("sys-city", "行政市管理", "sys/sys-city/index", "sys-setting:*"))
            );
            // The delivery directory holds only the shipping company page.
            buildMenuMessage.MenuItems.AddRange(MenuRegistrationMessage.Dir("delivery", "配送", moduleName).WithChildren(
                MenuRegistrationMessage.Component("sys-shipping-company", "物流公司", "sys/sys-shipping-company/index")));
        }
    }
}
