using System.Collections.Generic;
using UnityEngine;

namespace Engine.Effect
{
	public partial class EffectRoot
	{
		bool checkArraySame<T>(T[] a, T[] b)
		{
			if (a == null || b == null)
				return a == b;
			if (a.Length != b.Length)
				return false;
			for (int i = 0; i < a.Length; i++)
				if (!EqualityComparer<T>.Default.Equals(a[i], b[i]))
					return false;
			return true;
		}

		// minimum quality level of each item, from its name prefix (h=, m=, ex=)
		int[] InitEnableInfo<T>(T[] items) where T : Object
		{
			int[] tb = new int[items.Length];
			for (int i = 0; i < items.Length; i++)
				tb[i] = (int)GameQualitySetting.GetQualityByName(items[i].name);
			return tb;
		}
	}
}
