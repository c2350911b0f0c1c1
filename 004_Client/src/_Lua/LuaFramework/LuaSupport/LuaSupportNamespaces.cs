// Namespaces LuaEffectManager and LuaQualityManager import; none of the types they use live in them (the parts
// that fill Engine.PostEffect, Game.Avatar and Game.Skill are not in the build yet).
namespace Engine.PostEffect { }
namespace Engine.Input { }
namespace Engine.Proxy { }
namespace Game.PostEffect { }
namespace Game.UI { }
namespace Game.Input { }
namespace Game.Audio { }
namespace Game.Avatar { }
namespace Game.Skill { }
