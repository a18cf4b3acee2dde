// Stand-in for ServiceStack's dependency container (Funq), handed to AppHost.Configure.
namespace Funq
{
    public class Container
    {
    }
}
