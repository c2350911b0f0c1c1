using UnityEngine;

// A render texture handed to Lua (a camera renders into it; a CALTENOTexture shows it).
public class LuaRenderTexture : LuaBase
{
    private readonly RenderTexture m_Texture;

    public LuaRenderTexture(int width, int height)
    {
        m_Texture = new RenderTexture(width, height, 24);
        RefLua();
    }

    public RenderTexture GetTexture()
    {
        return m_Texture;
    }
}
