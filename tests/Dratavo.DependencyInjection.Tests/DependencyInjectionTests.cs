using System;
using System.Linq;
using Dratavo.DependencyInjection;
using Dratavo.DependencyInjection.Abstractions;
using Dratavo.DependencyInjection.Unity;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Dratavo.DependencyInjection.Tests;

public interface IClock { }
public sealed class Clock : IClock { }
public interface IChannel { IClock Clock { get; } }
/// <summary>
/// Both channels take IClock, so resolving them shows whether the singleton clock is injected.
/// </summary>
public sealed class MqttChannel : IChannel { public MqttChannel(IClock clock) => Clock = clock; public IClock Clock { get; } }
public sealed class HttpChannel : IChannel { public HttpChannel(IClock clock) => Clock = clock; public IClock Clock { get; } }

public class DependencyInjectionTests
{
    private static IServiceCollectionImplementation UnityServices(Action<IServiceCollectionBuilder> configure = null)
    {
        // Named registrations only work once this plugin is added. The last named-registration
        // test shows the failure without it.
        var builder = UnityServiceCollectionFactory.CreateBuilder().AddNamedDependenciesSupport();
        configure?.Invoke(builder);
        return builder.Build();
    }

    [Fact]
    public void RegistersThroughContainerWrapperAndResolvesFromUnity()
    {
        var services = UnityServices();
        IContainerWrapper wrapper = new ContainerWrapper(services);
        wrapper.AddSingleton<IClock, Clock>();
        // This unnamed factory registration is what GetRequiredService<IChannel> returns. The
        // named registrations below neither replace it nor appear next to it.
        wrapper.AddTransient<IChannel>(sp => new HttpChannel(sp.GetRequiredService<IClock>()));
        wrapper.AddNamedTransient<IChannel, MqttChannel>("mqtt");
        // Named singleton: the "http" name must yield the same instance each time.
        wrapper.AddNamedSingleton<IChannel, HttpChannel>("http");

        var provider = services.BuildServiceProvider();

        var clock = wrapper.GetRequiredService<IClock>(provider);
        Assert.Same(clock, wrapper.GetRequiredService<IClock>(provider));
        var channel = wrapper.GetRequiredService<IChannel>(provider);
        Assert.IsType<HttpChannel>(channel);
        // A transient registration gives a new instance on each resolve.
        Assert.NotSame(channel, wrapper.GetRequiredService<IChannel>(provider));
        Assert.Same(clock, channel.Clock);

        var named = provider.GetRequiredService<INamedDependencyProvider<IChannel>>();
        Assert.IsType<MqttChannel>(named.Get("mqtt"));
        Assert.Same(named.Get("http"), named.Get("http"));
        // GetAll returns only the named registrations, in registration order, without the unnamed
        // factory one.
        Assert.Equal(new[] { typeof(MqttChannel), typeof(HttpChannel) }, named.GetAll().Select(c => c.GetType()));
    }

    [Fact]
    public void InterceptorsReplaceCancelAndStopInOrder()
    {
        var seen = 0;
        // The first interceptor cancels HttpChannel and stops on MqttChannel, keeping it but
        // skipping later interceptors. Everything else is replaced by a singleton. The second
        // interceptor counts what reaches it.
        var services = UnityServices(b => b
            .AddServiceRegistrationInterceptor((_, sd) => sd.ServiceType == typeof(HttpChannel)
                ? new TransformationResult<ServiceDescriptor>(sd, TransformationStatus.Cancel)
                : sd.ServiceType == typeof(MqttChannel)
                    ? new TransformationResult<ServiceDescriptor>(sd, TransformationStatus.Stop)
                    : new TransformationResult<ServiceDescriptor>(ServiceDescriptor.Singleton(sd.ServiceType, sd.ImplementationType)))
            .AddServiceRegistrationInterceptor((_, sd) => { seen++; return new TransformationResult<ServiceDescriptor>(sd); }));

        services.AddTransient<IClock, Clock>();   // turned into a singleton
        services.AddTransient<HttpChannel>();     // cancelled: never registered
        services.AddTransient<MqttChannel>();     // stopped: registered, second interceptor skipped

        var provider = services.BuildServiceProvider();
        Assert.Same(provider.GetService(typeof(IClock)), provider.GetService(typeof(IClock)));
        // Only IClock reached the second interceptor.
        Assert.Equal(1, seen);
        Assert.Contains(services, sd => sd.ServiceType == typeof(MqttChannel));
        Assert.DoesNotContain(services, sd => sd.ServiceType == typeof(HttpChannel));
    }

    [Fact]
    public void UniqueRegistrationConstraintRejectsSecondRegistration()
    {
        var services = UnityServices(b => b.AddUniqueRegistrationConstraint());
        services.AddSingleton<IClock, Clock>();

        // A second registration of the same service type throws even with a different lifetime.
        // The message is compared verbatim.
        var error = Assert.Throws<InvalidOperationException>(() => services.AddTransient<IClock, Clock>());
        Assert.Equal($"Service for the type {typeof(IClock)} was already registered in the collection.", error.Message);
    }

    [Fact]
    public void NamedRegistrationNeedsPluginAwareCollectionWithSupportEnabled()
    {
        var plain = new ServiceCollection();
        // A plain ServiceCollection cannot take named registrations, and neither can a Unity
        // collection built without the plugin.
        Assert.Throws<InvalidOperationException>(() => plain.AddNamedTransient<IChannel, MqttChannel>("mqtt"));

        var withoutPlugin = UnityServiceCollectionFactory.CreateBuilder().Build();
        Assert.Throws<InvalidOperationException>(() => withoutPlugin.AddNamedTransient<IChannel, MqttChannel>("mqtt"));

        // A name that is only whitespace is rejected as an argument error.
        Assert.Throws<ArgumentException>(() => UnityServices().AddNamedTransient<IChannel, MqttChannel>(" "));
    }

    [Fact]
    public void UnityCollectionRefusesScopedLifetime()
    {
        var services = UnityServices();
        // Scoped is refused in both the type and the factory form.
        Assert.Throws<InvalidOperationException>(() => services.AddScoped<IClock, Clock>());
        Assert.Throws<InvalidOperationException>(() => services.AddScoped<IClock>(_ => new Clock()));
        // A refused registration leaves nothing behind.
        Assert.False(((IRegistrationAwareServiceCollection)services).IsTypeRegistered(typeof(IClock)));
    }

    [Fact]
    public void ContainerWrapperOverMicrosoftContainerRegistersFactoriesUnderTheService()
    {
        var services = new ServiceCollection();
        // Over Microsoft's container, a factory registration lands under the service type only.
        // The concrete MqttChannel stays unresolvable, and so does the concrete Clock, since only
        // IClock was registered.
        IContainerWrapper wrapper = new ContainerWrapper(services, ApplicationHostType.ManagementServer);
        wrapper.AddSingleton<IClock>(new Clock());
        wrapper.AddTransient<IChannel, MqttChannel>(sp => new MqttChannel(sp.GetRequiredService<IClock>()));
        wrapper.AddTransient<IChannel, HttpChannel>();

        using var provider = services.BuildServiceProvider();
        Assert.Null(provider.GetService<MqttChannel>());
        // GetServices returns both implementations in registration order.
        Assert.Equal(new[] { typeof(MqttChannel), typeof(HttpChannel) }, wrapper.GetServices(provider, typeof(IChannel)).Select(c => c.GetType()));
        Assert.Throws<InvalidOperationException>(() => wrapper.GetRequiredService(provider, typeof(Clock)));
    }
}
