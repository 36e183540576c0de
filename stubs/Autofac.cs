// Stand-in for the Volo.Abp.Autofac package, which is not served here. It holds only what the
// helper program calls, and hands the container on to Autofac.Extensions.DependencyInjection.
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Modularity;

namespace Volo.Abp.Autofac
{
    public class AbpAutofacModule : AbpModule
    {
    }

    public static class AbpAutofacApplicationCreationOptionsExtensions
    {
        /// <summary>
        /// ABP builds the application's container from the service provider factory registered in
        /// the services, so the application's services come out of Autofac.
        /// </summary>
        public static void UseAutofac(this AbpApplicationCreationOptions options)
        {
            options.Services.AddSingleton<IServiceProviderFactory<ContainerBuilder>>(new AutofacServiceProviderFactory());
        }
    }
}
