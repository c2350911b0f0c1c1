/*
 * Passes object-pointer info through two optional static callbacks: one writes an object's text
 * with its pointer, and the other reads text back for a pointer.
 */
using System;

namespace UniLua {
	public class LuaTool {
		public static Func<IntPtr, string> ms_ReadLogCallback;
		public static Action<string, int> ms_WriteLogCallback;

		public static void SetObjectPtrInfo(object o, IntPtr ptr)
		{
			if (ms_WriteLogCallback != null)
				ms_WriteLogCallback(o.ToString(), unchecked((int)ptr.ToInt64()));
		}

		public static string GetObjectPtrInfo(IntPtr ptr)
		{
			if (ms_ReadLogCallback != null) 
				return ms_ReadLogCallback(ptr);
			return string.Empty;
		}
	}
}
