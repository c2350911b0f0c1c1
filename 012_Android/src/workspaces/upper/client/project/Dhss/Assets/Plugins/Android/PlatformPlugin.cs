// PluginTool is declared global; callers also reach it as PlatformPlugin.PluginTool (and from namespace Engine).
namespace PlatformPlugin
{
    public static class PluginTool
    {
        public static global::PluginTool Instance { get { return global::PluginTool.Instance; } }
    }
}

namespace Engine.PlatformPlugin
{
    public static class PluginTool
    {
        public static global::PluginTool Instance { get { return global::PluginTool.Instance; } }
    }
}
