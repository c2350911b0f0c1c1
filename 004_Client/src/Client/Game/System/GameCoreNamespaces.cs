// the namespace GameCore.cs imports; nothing it uses lives in it
namespace Engine.PlatExt { }
