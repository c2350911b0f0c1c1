// Stand-in for Unity's Input.inputString (the characters typed in a frame), for NGUI's UIInput and GUI.TextArea: the
// host or a test sets it with SetInputString; it is seen during the first frame after it was set.
namespace UnityEngine
{
    public static partial class Input
    {
        static string typed = "";
        static int typedFrame = -1;

        public static string inputString => typedFrame == Time.frameCount ? typed : "";
        public static void SetInputString(string s) { typed = s ?? ""; typedFrame = Time.frameCount + 1; }
    }
}
