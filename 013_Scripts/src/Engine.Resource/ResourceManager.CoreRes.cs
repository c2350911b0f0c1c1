using UnityEngine;

namespace Engine.Resource
{
    public partial class ResourceManager
    {
        // Shaders, fonts and the animator template preloaded by the loader are kept for CoreRes;
        // core resources stay loaded (released in ClearCoreRes), the others are let go after preloading.
        public void LoadCoreResCallback(ResHandle handle, Object obj, bool isCoreRes)
        {
            if (obj == null)
            {
                Debug.LogWarning("ResourceManager::LoadCoreResCallback obj is null " + handle.Name);
                return;
            }
            if (obj is Shader)
            {
                AddShader((Shader)obj);
            }
            else if (obj is RuntimeAnimatorController)
            {
                SetAnimTemplete((RuntimeAnimatorController)obj);
            }
            else if (obj is Font || handle.TypeID == (int)EResType.GameFont)
            {
                AddFont(obj);
            }

            if (isCoreRes)
            {
                m_CoreRes.Add(new CoreRes(handle, obj));
                ResInfo info = GetFromLoaded(handle);
                if (info == null)
                {
                    info = new ResInfo();
                    info.m_Handle = handle;
                    info.m_Obj = obj;
                    info.Ref = 1;
                    LoadedAdd(info);
                }
            }
            else
            {
                LoaderUnload(handle);
            }
        }
    }
}
