// Stand-in for the outside Sysato.AspNetCore.AppRegistration namespace: keeping a module's registration builders and publishing their messages.
using Moonlit.Messaging;
using Sysato.AspNetCore.IntegratedMessage;

namespace Sysato.AspNetCore.AppRegistration
{
    /// <summary>The delegates that build one module's registration messages.</summary>
    public class SysatoAppRegister
    {
        public Func<FormRegistrationMessage> Forms { get; private set; }

        public Func<MenuRegistrationMessage> Menus { get; private set; }

        public Func<DictRegistrationMessage> Dict { get; private set; }

        public Func<DomainRegistrationMessage> Domain { get; private set; }

        public Func<PermissionRegistrationMessage> Permissions { get; private set; }

        public static SysatoAppRegister Create(Func<FormRegistrationMessage> forms, Func<MenuRegistrationMessage> menus,
            Func<DictRegistrationMessage> dict, Func<DomainRegistrationMessage> domain,
            Func<PermissionRegistrationMessage> permissions)
        {
            return new SysatoAppRegister
            {
                Forms = forms,
                Menus = menus,
                Dict = dict,
                Domain = domain,
                Permissions = permissions
            };
        }
    }

    public static class SysatoAppRegistration
    {
        private static readonly List<SysatoAppRegister> Registers = new();

        /// <summary>Keeps the register until <see cref="PublishAsync"/>.</summary>
        public static void Register(SysatoAppRegister register)
        {
            lock (Registers)
            {
                Registers.Add(register);
            }
        }

        /// <summary>
        /// Builds and publishes the messages of each kept register (dictionaries, domains, permissions,
        /// menus, then forms), then forgets the registers.
        /// </summary>
        public static async Task PublishAsync(IMessageBus bus)
        {
            List<SysatoAppRegister> registers;
            lock (Registers)
            {
                registers = Registers.ToList();
                Registers.Clear();
            }

            foreach (var register in registers)
            {
                await bus.PublishAsync(register.Dict());
                await bus.PublishAsync(register.Domain());
                await bus.PublishAsync(register.Permissions());
                await bus.PublishAsync(register.Menus());
                await bus.PublishAsync(register.Forms());
            }
        }
    }
}
