/*
 * Holds Lua runtime constants: the chunk signature, integer bit width, pseudo-index base, stack
 * limit and the platform directory separator.
 */
using System.IO;

namespace UniLua {

	public static class LuaConf 
	{
		public const string LUA_SIGNATURE = "\x1BLua";
		public const int LUAI_BITSINT = 32;
		
		public static string LUA_DIRSEP {
			get { return System.IO.Path.DirectorySeparatorChar.ToString (); }
		}
		
		public const int LUAI_FIRSTPSEUDOIDX = -10000;
		public const int LUAI_MAXSTACK = 1000000;
	}
}
