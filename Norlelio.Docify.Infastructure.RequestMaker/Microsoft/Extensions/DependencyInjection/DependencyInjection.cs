/*
 * Registers RequestAPI as the IRequestAPI implementation in the dependency injection container,
 * giving each scope its own instance.
 */
using Norlelio.Docify.Application.Interfaces;
using Norlelio.Docify.Infastructure.RequestMaker;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class DependencyInjection
    {
        public static IServiceCollection AddApplicationServices(this IServiceCollection services)
        {
            services.AddScoped<IRequestAPI, RequestAPI>();
            // Returning the same collection lets callers chain further registrations.
            return services;
        }
    }
}
