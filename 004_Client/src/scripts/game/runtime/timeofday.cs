/*
 * Holds one lighting setup for a scene (a lightmap, four global shader colours and fog parameters)
 * and writes it into Unity's global lightmap and render settings and into the scene's
 * ShaderGlobalProperty. These settings are global, so whichever apply call runs last wins.
 * SceneManager uses Apply for the main ToS and ApplyNotWithLightmap for sub-scenes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TimeOfScene : MonoBehaviour
{
    [SerializeField]
    private Texture2D m_LightMap = null;

    /// <summary>
    /// Child node names come from GameConfig and are shared with SceneManager's lookups.
    /// </summary>
    public static string ObjDynamicName { get { return Game.Common.GameConfig.ObjDynamicName; } }
    public static string ObjStaticName { get { return Game.Common.GameConfig.ObjStaticName; } }
    public static string FxStaticName { get { return Game.Common.GameConfig.FxStaticName; } }
    public static string FxDynamicName { get { return Game.Common.GameConfig.FxDynamicName; } }
    public static string LightStaticName { get { return Game.Common.GameConfig.LightStaticName; } }
    public static string LightDynamicName { get { return Game.Common.GameConfig.LightDynamicName; } }
    public static string ObjManualActive { get { return Game.Common.GameConfig.ObjManualActive; } }
    public Color m_GlobalLightColor = Color.white;
    public Color m_GlobalAmbientColor = Color.black;
    public Color m_GlobalRimColor = Color.yellow;
    public Color m_GlobalGlowColor = Color.black;

    public Texture2D LightMap
    {
        get { return m_LightMap; }
        set { m_LightMap = value; }
    }

    // Dynamic Nodes In Scene
    private Transform m_Transform = null;
    private Transform m_FxDynamic = null;
    private Transform m_ObjDynamic = null;
    public Transform FxDynamic { get { return m_FxDynamic; } }
    public Transform ObjDynamic { get { return m_ObjDynamic; } }

    [SerializeField]
    private bool m_FogEnable = true;
    [SerializeField]
    private FogMode m_FogModel = FogMode.Linear;
    [SerializeField]
    private Color m_FogColor = Color.white;
    [SerializeField]
    private float m_FogDensity = 0.01f;
    [SerializeField]
    private float m_FogStart = 10.0f;
    [SerializeField]
    private float m_FogEnd = 100.0f;

    /// <summary>
    /// Setters write through to RenderSettings at once; getters return the stored value, which can
    /// differ from RenderSettings after another ToS has applied its fog.
    /// </summary>
    public bool FogEnable { get { return m_FogEnable; } set { m_FogEnable = value; RenderSettings.fog = m_FogEnable; } }
    public FogMode FogMode { get { return m_FogModel; } set { m_FogModel = value; RenderSettings.fogMode = m_FogModel; } }
    public Color FogColor { get { return m_FogColor; } set { m_FogColor = value; RenderSettings.fogColor = m_FogColor; } }
    public float FogDensity { get { return m_FogDensity; } set { m_FogDensity = value; RenderSettings.fogDensity = m_FogDensity; } }
    public float FogStart { get { return m_FogStart; } set { m_FogStart = value; RenderSettings.fogStartDistance = m_FogStart; } }
    public float FogEnd { get { return m_FogEnd; } set { m_FogEnd = value; RenderSettings.fogEndDistance = m_FogEnd; } }

    void Start()
    {
        // The dynamic nodes are looked up only here, so SetDynamicVisible has no effect before
        // Start has run.
        m_Transform = transform;
        m_FxDynamic = m_Transform.FindChild(FxDynamicName);
        m_ObjDynamic = m_Transform.FindChild(ObjDynamicName);
    }

    public void Apply()
    {
        // Replaces the whole lightmap array with a single entry holding only the far map; without
        // a lightmap, the current lightmaps stay.
        if (m_LightMap != null)
        {
            LightmapData[] array = new LightmapData[1];
            array[0] = new LightmapData();
            array[0].lightmapFar = m_LightMap;
            LightmapSettings.lightmaps = array;
        }

        ApplyRenderParams();
        ApplyFog();
    }

    public void ApplyNotWithLightmap()
    {
        ApplyRenderParams();
        ApplyFog();
    }

    private void ApplyRenderParams()
    {
        // Uses the first ShaderGlobalProperty found; without one, the colours are skipped.
        ShaderGlobalProperty globalProperty = GameObject.FindObjectOfType<ShaderGlobalProperty>();
        if (globalProperty != null)
        {
            globalProperty.GlowColor = m_GlobalGlowColor;
            globalProperty.AmbientColor = m_GlobalAmbientColor;
            globalProperty.RimColor = m_GlobalRimColor;
            globalProperty.LightColor = m_GlobalLightColor;
        }
    }

    private void ApplyFog()
    {
        // All fog values are written whatever the mode, so a later mode switch uses this setup's
        // distances and density.
        RenderSettings.fog = m_FogEnable;

        RenderSettings.fogMode = m_FogModel;
        RenderSettings.fogColor = m_FogColor;
        RenderSettings.fogDensity = m_FogDensity;
        RenderSettings.fogStartDistance = m_FogStart;
        RenderSettings.fogEndDistance = m_FogEnd;
    }

    public void SetDynamicVisible(bool b)
    {
        if (FxDynamic != null)
            FxDynamic.gameObject.SetActive(b);

        if (ObjDynamic != null)
            ObjDynamic.gameObject.SetActive(b);
    }
}
