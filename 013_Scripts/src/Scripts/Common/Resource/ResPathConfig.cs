/*
 * Row type of the resource path table: for each resource type ID it gives the path, file type,
 * extensions, name prefix, priority and bundle unload rule.
 */
namespace Engine.Resource
{
	public class ResPathConfig : BaseConfig 
	{
		public string Name{ get; set;}
		public string Path{ get; set;}
		public EFileType FileType{ get; set;}
		public string[] FileList{ get; set; }
        public string[] Extensions { get; set; }
        public string HeadAdd { get; set; }
        public int Priority { get; set; }
        public int TagOrder { get; set; }           // 同一资源的多个副本之间的排序
		public EABUnloadType ABUnloadType{ get; set; }
	}
}
