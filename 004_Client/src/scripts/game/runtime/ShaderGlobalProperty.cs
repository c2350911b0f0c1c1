using UnityEngine;

// The scene's global shader colours, on the `render_root` object: sets them as Shader globals every frame, so a field
// changed directly (the console's glow editor) shows too; the rim colour can be switched off and back.
public class ShaderGlobalProperty : MonoBehaviour
{
    public static string ms_Name = "render_root";

    public Color m_GlobalGlowColor = Color.black;
    public Color m_GlobalAmbientColor = Color.black;
    public Color m_GlobalRimColor = Color.yellow;
    public Color m_GlobalLightColor = Color.white;
    private bool m_RimCleared = false;

    public Color GlowColor { get { return m_GlobalGlowColor; } set { m_GlobalGlowColor = value; Apply(); } }
    public Color AmbientColor { get { return m_GlobalAmbientColor; } set { m_GlobalAmbientColor = value; Apply(); } }
    public Color RimColor { get { return m_GlobalRimColor; } set { m_GlobalRimColor = value; Apply(); } }
    public Color LightColor { get { return m_GlobalLightColor; } set { m_GlobalLightColor = value; Apply(); } }

    public void ClearRimColor()
    {
        m_RimCleared = true;
        Apply();
    }

    public void ResetRimColor()
    {
        m_RimCleared = false;
        Apply();
    }

    void OnEnable()
    {
        Apply();
    }

    void Update()
    {
        Apply();
    }

    void Apply()
    {
        Shader.SetGlobalColor("_GlobalGlowColor", m_GlobalGlowColor);
        Shader.SetGlobalColor("_GlobalAmbientColor", m_GlobalAmbientColor);
        Shader.SetGlobalColor("_GlobalRimColor", m_RimCleared ? Color.clear : m_GlobalRimColor);
        Shader.SetGlobalColor("_GlobalLightColor", m_GlobalLightColor);
    }
}
