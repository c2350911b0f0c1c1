// Stand-in for Unity's Application.wantsToQuit: Application.Quit asks these handlers first; one answering false
// cancels the quit.
namespace UnityEngine
{
    public static partial class Application
    {
        public static event System.Func<bool> wantsToQuit;

        static bool QuitWanted()
        {
            if (wantsToQuit != null)
                foreach (System.Func<bool> f in wantsToQuit.GetInvocationList())
                    if (!f()) return false;
            return true;
        }
    }
}
