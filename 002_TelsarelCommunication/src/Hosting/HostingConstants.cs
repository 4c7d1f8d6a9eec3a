/*
 * Holds the internal name used for the visited-nodes parameter.
 */
namespace Telsarel.Communication.Hosting
{
    public static class HostingConstants
    {
        internal const string VISITED_NODES_PARAM_NAME = "visitedNodes";
    }
}
