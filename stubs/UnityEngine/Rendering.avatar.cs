// Stand-in for Unity's culling messages: each frame after LateUpdate, a renderer that comes into or goes out of the
// cameras' view (Renderer.isVisible) sends OnBecameVisible / OnBecameInvisible to the scripts on its GameObject.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        static readonly HashSet<Renderer> s_seen = new HashSet<Renderer>();
        static readonly bool s_cullPass = HookCullPass();
        static bool HookCullPass() { BeforeOnGUI += Cull; return true; }

        static void Cull()
        {
            s_seen.RemoveWhere(r => !Object.Alive(r));
            foreach (var go in s_objects.ToArray())
                foreach (var r in go.GetComponents<Renderer>())
                    if (r.isVisible != s_seen.Contains(r))
                    {
                        bool now = s_seen.Add(r);
                        if (!now) s_seen.Remove(r);
                        go.SendMessage(now ? "OnBecameVisible" : "OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
                    }
        }
    }
}
