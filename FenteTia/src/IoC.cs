/*
 * Wraps one static LightInject container with resolve and register helpers, so Kernel must be
 * assigned before any helper runs.
 */
using LightInject;

namespace FenteTia
{
    public static class IoC
    {
        public static IServiceContainer Kernel { get; set; }

        public static T GetService<T>()
        {
            return Kernel.GetInstance<T>();
        }

        /// <summary>
        /// With no lifetime given, LightInject creates a new instance on each resolve.
        /// </summary>
        public static void RegisterService<TService, TImplementation>() where TImplementation : TService
        {
            Kernel.Register<TService, TImplementation>();
        }
        public static void RegisterServiceSingle<TImplementation>() where TImplementation : class
        {
            // PerContainerLifetime shares one instance per container across every resolve.
            Kernel.Register<TImplementation>(new PerContainerLifetime());
        }
        public static void RegisterServiceSingle<TService, TImplementation>() where TImplementation : TService
        {
            Kernel.Register<TService, TImplementation>(new PerContainerLifetime());
        }
    }
}
