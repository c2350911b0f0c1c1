/*
 * Defines two exceptions whose ToString puts a message before the base text: one reports a
 * destroyed object with pointer info from LuaTool, the other a closed Lua state.
 */
using System;

namespace UniLua {
	public class ErrorInvokingException : Exception
	{
		IntPtr m_IntPtr = IntPtr.Zero;

		public ErrorInvokingException(string e, IntPtr ptr) : base(e)
		{
			m_IntPtr = ptr;
		}

		public override string ToString()
		{
			// The info text is empty unless LuaTool has a read callback set.
			return string.Format(
				"Error Invoking Exception,This Object (<color='red'>{0}</color>) has been destroyed.\n{1}", LuaTool.GetObjectPtrInfo(m_IntPtr),  base.ToString());
		}
	}

	public class StateCloseException : Exception
	{
		public StateCloseException ()
		{
		}

		public override string ToString()
		{
			return string.Format(
				"Lua State Already Close\n{0}",   base.ToString());
		}
	}
}
