/*
 * At application start, takes the message bus from the service provider and subscribes one
 * consumer to the email message and one to each of the menu, form, dictionary, permission and
 * domain registration messages.
 */
using Sysato.AspNetCore.IntegratedMessage;
using Sysato.Module.Sys.Api.MessageConsumers;
using Sysato.Module.Sys.IntegratedMessages;
using Microsoft.Extensions.DependencyInjection;
using Moonlit.Boot;
using Moonlit.Messaging;

namespace Sysato.Module.Sys.Api
{
    public class SysApiApplicationBoot : IApplicationBoot
    {
        public void Use(Microsoft.AspNetCore.Builder.IApplicationBuilder app)
        {
            // GetRequiredService throws InvalidOperationException when no IMessageBus is
            // registered, so startup fails instead of going on without subscriptions.
            var bus = app.ApplicationServices.GetRequiredService<IMessageBus>();
            bus.Subscribe<SendEmailIntegratedMessage, SendEmailMessageConsumer>();
            bus.Subscribe<MenuRegistrationMessage, BuildMenuMessageConsumer>();
            bus.Subscribe<FormRegistrationMessage, BuildFormMessageConsumer>();
            bus.Subscribe<DictRegistrationMessage, BuildDictMessageConsumer>();
            bus.Subscribe<PermissionRegistrationMessage, BuildPermissionMessageConsumer>();
            bus.Subscribe<DomainRegistrationMessage, BuildDomainMessageConsumer>();
        }
    }
}
