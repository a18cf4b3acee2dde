// Stand-in for ServiceStack's IoC container (Funq), which no package serves. The host hands it to
// Configure; nothing is registered in it, since the services are created with their default
// constructors.
namespace Funq
{
    /// <summary>
    /// The container a host's Configure receives.
    /// </summary>
    public class Container
    {
    }
}
