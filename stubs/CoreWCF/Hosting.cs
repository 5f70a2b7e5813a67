// Stand-in for the ASP.NET Core hosting of CoreWCF (AddServiceModelServices, UseNetTcp, UseServiceModel).
// No net.tcp transport: UseNetTcp gives the web host a server that starts and stops without listening
// anywhere, and UseServiceModel creates the services (or takes them from the host's services) and holds
// them for as long as the host lives.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;

namespace CoreWCF.Configuration;

public interface IServiceBuilder
{
    IServiceBuilder AddService<TService>() where TService : class;
    IServiceBuilder AddServiceEndpoint<TService, TContract>(NetTcpBinding binding, string address) where TService : class;
}

public static class ServiceModelHostingExtensions
{
    public static IServiceCollection AddServiceModelServices(this IServiceCollection services)
    {
        return services.AddSingleton<ServiceBuilder>();
    }

    public static IWebHostBuilder UseNetTcp(this IWebHostBuilder webHostBuilder, IPAddress address, int port)
    {
        return webHostBuilder.ConfigureServices(services => services.AddSingleton<IServer, InProcessServer>());
    }

    public static IApplicationBuilder UseServiceModel(this IApplicationBuilder app, Action<IServiceBuilder> configure)
    {
        configure(app.ApplicationServices.GetRequiredService<ServiceBuilder>());
        return app;
    }
}

/// <summary>The services of the host, one instance each; an endpoint serves a contract that its service implements.</summary>
internal sealed class ServiceBuilder : IServiceBuilder
{
    private readonly IServiceProvider _serviceProvider;
    private readonly Dictionary<Type, object> _services = new();

    public ServiceBuilder(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public IServiceBuilder AddService<TService>() where TService : class
    {
        _services[typeof(TService)] = ActivatorUtilities.GetServiceOrCreateInstance<TService>(_serviceProvider);
        return this;
    }

    public IServiceBuilder AddServiceEndpoint<TService, TContract>(NetTcpBinding binding, string address) where TService : class
    {
        if (!_services.TryGetValue(typeof(TService), out var service) || service is not TContract)
        {
            throw new InvalidOperationException($"{typeof(TService).Name} is not an added service implementing {typeof(TContract).Name}");
        }

        return this;
    }
}

/// <summary>A web server that starts and stops and listens nowhere.</summary>
internal sealed class InProcessServer : IServer
{
    public IFeatureCollection Features { get; } = new FeatureCollection();

    public Task StartAsync<TContext>(IHttpApplication<TContext> application, CancellationToken cancellationToken) => Task.CompletedTask;

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    public void Dispose()
    {
    }
}
