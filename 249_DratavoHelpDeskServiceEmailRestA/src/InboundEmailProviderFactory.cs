/*
 * Reads the inbound and SMTP email settings from the main configuration provider and builds either
 * an IMAP or a POP3 provider, as chosen by the inbound protocol type. Both provider kinds get the
 * same messenger, attachment, auto-response and group configuration dependencies. Only the
 * received-data tracker differs between them. When a cancellable token is supplied, cancelling it
 * disposes the created provider. The result is null when inbound settings are absent, have no
 * host, or name another protocol.
 */
using System.Collections.Generic;
using System.Threading;
using Dratavo.HelpDesk.Framework.Configuration.Providers;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Service.Contracts.Email;
using Dratavo.HelpDesk.Service.Email.Database.Interface;
using Dratavo.HelpDesk.Service.Email.RestApi.Providers;

namespace Dratavo.HelpDesk.Service.Email.RestApi.Factories
{
    public class InboundEmailProviderFactory : IInboundEmailProviderFactory
    {
        /// <summary>
        /// The whole sequence of configuration providers is kept as group configuration and handed
        /// to every provider this factory creates.
        /// </summary>
        public InboundEmailProviderFactory(IConfigurationProvider configurationProvider, 
            IImapLastReceivedDataProvider imapLastReceivedDataProvider, IPop3ReceivedDataProvider pop3ReceivedDataProvider,
            IMessenger messenger, IEmailAttachmentProvider emailAttachmentProvider, 
            IAutoResponseEmailProvider autoResponseEmailProvider, IEnumerable<IConfigurationProvider> configurationProviders)
        {
            ConfigurationProvider = configurationProvider;
            ImapLastReceivedDataProvider = imapLastReceivedDataProvider;
            Pop3ReceivedDataProvider = pop3ReceivedDataProvider;
            Messenger = messenger;
            EmailAttachmentProvider = emailAttachmentProvider;
            AutoResponseEmailProvider = autoResponseEmailProvider;
            GroupsConfiguration = configurationProviders;
        }

        public IConfigurationProvider ConfigurationProvider { get; set; }

        public IImapLastReceivedDataProvider ImapLastReceivedDataProvider { get; set; }

        public IPop3ReceivedDataProvider Pop3ReceivedDataProvider { get; set; }

        public IMessenger Messenger { get; set; }

        public IEmailAttachmentProvider EmailAttachmentProvider { get; set; }

        public IAutoResponseEmailProvider AutoResponseEmailProvider { get; set; }

        public IEnumerable<IConfigurationProvider> GroupsConfiguration { get; set; }

        public IInboundEmailProvider CreateInstance(CancellationToken cancellationToken)
        {
            var provider = default(IInboundEmailProvider);
            var configuration = ConfigurationProvider.ReadConfiguration<InboundEmailConfiguration>();
            // The SMTP settings are read on every call and passed through without a null check,
            // even when no provider is built.
            var smtpConfiguration = ConfigurationProvider.ReadConfiguration<SmtpEmailConfiguration>();
            if (configuration != null && !string.IsNullOrEmpty(configuration.Host))
            {
                // One whitelist provider is built per call from the inbound settings and given
                // only to the provider created in this call.
                IWhitelistEmailProvider whitelistEmailProvider = new WhitelistEmailProvider(configuration);
                if (configuration.InboundType == InboundProtocolType.Imap)
                {
                    provider = new ImapProvider(configuration, smtpConfiguration, ImapLastReceivedDataProvider, 
                        Messenger, EmailAttachmentProvider, whitelistEmailProvider, AutoResponseEmailProvider, GroupsConfiguration);
                }
                else if (configuration.InboundType == InboundProtocolType.Pop3)
                {
                    provider = new Pop3Provider(configuration, smtpConfiguration, Pop3ReceivedDataProvider, 
                        Messenger, EmailAttachmentProvider, whitelistEmailProvider, AutoResponseEmailProvider, GroupsConfiguration);
                }

                // CancellationToken.None can never be cancelled, so registering a disposal
                // callback on it would do nothing.
                if (provider != null && cancellationToken != CancellationToken.None)
                {
                    cancellationToken.Register(() =>
                    {
                        // If the token is already cancelled, Register runs this callback at once,
                        // so the returned provider is already disposed.
                        provider.Dispose();
                    });
                }
            }
            
            // Callers must handle null, for example when Host is empty.
            return provider;
        }
    }
}
