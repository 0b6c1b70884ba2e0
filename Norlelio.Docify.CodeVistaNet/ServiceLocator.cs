using Unity;

namespace Norlelio.Docify.CodeVistaNet
{
    /*
     * When the Unity container (IUnityContainer) is not passed to the dll, the service locator is used to resolve from Unity.
     */
    public static class ServiceLocator
    {
        /// <summary>
        /// Null until Initialize runs; Resolve throws a NullReferenceException before that.
        /// </summary>
        private static IUnityContainer _container;

        public static void Initialize(IUnityContainer container)
        {
            _container = container;
        }

        public static T Resolve<T>()
        {
            return _container.Resolve<T>();
        }
    }
}
