/*
 * Builds the Unity container once through UnityConfig and hands it to ServiceLocator; later calls
 * do nothing once _isInitialized is set.
 */
using Unity;

namespace Norlelio.Docify.CodeVistaNet;

public static class ServiceLocatorSingleton
{
    public static bool _isInitialized;

    public static void Initialize()
    {
        if (!_isInitialized)
        {
            IUnityContainer container = UnityConfig.RegisterServices();
            ServiceLocator.Initialize(container);
            _isInitialized = true;

        }
    }

}
