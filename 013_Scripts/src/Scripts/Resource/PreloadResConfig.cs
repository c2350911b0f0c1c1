/*
 * Row type of the preload table: resource type, name, and core flag.
 */
using UnityEngine;

namespace Engine.Resource
{
	public class PreloadResConfig : BaseConfig
	{
        public EResType ResType
		{
			get;
			set;
		}

		public string ResName{ get; set; }
		public bool  IsCoreRes{ get; set; }
    }
}
