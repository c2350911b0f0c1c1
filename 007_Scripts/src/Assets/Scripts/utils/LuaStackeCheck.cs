/*
 * Checks that Lua stack work leaves the top balanced: CheckBegin records the current top, and
 * CheckEnd pops that value and compares it with the expected change.
 */
using System.Collections.Generic;

namespace UniLua {
	public class LuaStackeCheck
	{
		static bool ms_CheckLock = false;
		static Stack<int> ms_Tops = new Stack<int>();

		public static void CheckBegin(ILuaState lua)
		{
			ms_CheckLock = true;
			ms_Tops.Push(lua.GetTop());
		}

		public static void CheckEnd(ILuaState lua, int count = 0)
		{
			int top = ms_Tops.Pop();
			int ctop = lua.GetTop();
			// A top of 3 at begin and 5 at end passes only when count is 2.
			if (ctop - top != count)
				UnityEngine.Debug.LogError("LuaStackeCheck: start count is" + top + " ,end count is" + ctop);

			if (ms_Tops.Count == 0)
				ms_CheckLock = false;
		}

		public static void IsInCheck()
		{
		}
	}
}
