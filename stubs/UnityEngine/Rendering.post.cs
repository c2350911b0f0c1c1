// Stand-in for Unity's camera pass as image effects see it: each frame after LateUpdate, every enabled camera (by depth)
// hands a screen-sized texture through OnRenderImage(source, destination) of its enabled scripts in component order,
// the last one writing to the camera's targetTexture (null: the screen); a script renders once it has started. Nothing is drawn.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        static readonly bool s_cameraPass = HookCameraPass();
        static bool HookCameraPass() { BeforeOnGUI += RenderCameras; return true; }

        static void RenderCameras()
        {
            foreach (var cam in Camera.allCameras.OrderBy(c => c.depth))
            {
                var effects = cam.GetComponents<MonoBehaviour>().Select(b => (b, m: ImageEffect(b.GetType()))).Where(e => e.m != null && e.b.m_on && e.b.m_started).ToList();
                if (effects.Count == 0) continue;
                var src = RenderTexture.GetTemporary(cam.pixelWidth, cam.pixelHeight, 24);
                for (int i = 0; i < effects.Count; i++)
                {
                    var dst = i == effects.Count - 1 ? cam.targetTexture : RenderTexture.GetTemporary(src.width, src.height, 24);
                    Messages.Call(effects[i].b, effects[i].m, new object[] { src, dst });
                    RenderTexture.ReleaseTemporary(src);
                    src = dst;
                }
            }
        }

        static MethodInfo ImageEffect(Type t)
        {
            for (MethodInfo m = null; t != typeof(MonoBehaviour); t = t.BaseType)
                if ((m = t.GetMethod("OnRenderImage", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, new[] { typeof(RenderTexture), typeof(RenderTexture) }, null)) != null) return m;
            return null;
        }
    }
}
