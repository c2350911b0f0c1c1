namespace GameProto { }
namespace Engine.Event { }

namespace Engine.Effect
{
    // pool of preloaded effects; PlayEffect takes them from the SkillEffect pool
    public enum EPoolID
    {
        POOL_SCENE = (int)Engine.Resource.EResType.SkillEffect,
    }
}
