// Stand-in for Unity's legacy Network class: keeps the connection limit the code sets.
namespace UnityEngine
{
    public static class Network
    {
        public static int maxConnections { get; set; } = 32;
    }
}
