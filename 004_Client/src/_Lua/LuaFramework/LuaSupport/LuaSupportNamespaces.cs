// Namespaces LuaEffectManager and LuaQualityManager import that no compiled file declares; none of the types they use
// live in them.
namespace Engine.Input { }
namespace Engine.Proxy { }
namespace Game.PostEffect { }
namespace Game.UI { }
namespace Game.Input { }
namespace Game.Audio { }
