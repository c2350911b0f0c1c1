/*
 * Measures frame rate for a debug console panel and draws it, together with counters read from the
 * game's spawn, resource and atlas managers. Update adds up frames and unscaled time, and at the
 * end of each interval of m_UpdateInterval seconds it turns them into one FPS sample. That sample
 * updates the FPS text and is stored in a ring buffer of ms_FpsPointCount slots. OnDraw stacks
 * rows from the top of the given rect: the FPS label, then the resource lines from DrawResources,
 * then the atlas button from DrawAtlasInfo. Each helper returns the height it used, so the next
 * block starts below it. DrawFpsLine plots the ring buffer as a line graph in normalized GL
 * coordinates.
 */
using UnityEngine;
using Engine;
using Engine.Resource;
using Engine.Utility;
using Game;
using Game.Avatar;
using System.Text;

/// <summary>
/// 基本信息
/// </summary>
public class BasicInfo : ConsoleNode
{
    #region Members
    /// <summary>
    /// fps统计间隔
    /// </summary>
    public float m_UpdateInterval = 0.25f;

    /// <summary>
    /// Frames counted in the current interval; set back to zero when the interval closes and by
    /// OnClick.
    /// </summary>
    private int m_Frames = 0;			// 计数帧
    /// <summary>
    /// Counts down from m_UpdateInterval. It starts at 0, so the very first Update closes an
    /// interval at once: with a 0.016 s frame, the first sample is 1 / 0.016 ≈ 63 FPS.
    /// </summary>
    private float m_Timeleft;			// Left time for current interval
    /// <summary>
    /// Unscaled seconds gathered in the current interval, used as the divisor of the FPS sample.
    /// </summary>
    private float m_TimeCount;
    private float m_Fps;                // FPS

    /// <summary>
    /// Sets the length of m_FpsDatas when the panel is constructed, is the modulus for every ring
    /// index, and is the number of segments DrawFpsLine plots.
    /// </summary>
    public static int ms_FpsPointCount = 100;		//fps统计点
    /// <summary>
    /// FPS value that maps to the top edge of the graph; samples above it plot above the frame.
    /// </summary>
    public static float ms_FpsMax = 120f;			//fps统计最大

    private GUIStyle m_Style1;
    private GUIStyle m_Style2;
    private GUIStyle m_StyleRes;

    private Material m_LineMat;
    private StringBuilder m_FpsInfo = new StringBuilder(16);
    private StringBuilder m_ResInfo = new StringBuilder(32);

    /// <summary>
    /// Number of samples ever stored. It is incremented before each write, so slot m_FpsCount %
    /// ms_FpsPointCount always holds the newest sample and the first sample lands in slot 1.
    /// </summary>
    private int m_FpsCount = 0;
    private float[] m_FpsDatas = new float[ms_FpsPointCount];

    public GUIStyle Style1
    {
        get
        {
            // Created on first access and then reused; red text, used for the FPS label when FPS
            // is below 28.
            if (m_Style1 == null)
            {
                m_Style1 = new GUIStyle();
                m_Style1.normal.textColor = new Color(1, 0, 0, 0.85f);
                m_Style1.fontSize = 20;
            }

            return m_Style1;
        }
    }

    public GUIStyle Style2
    {
        get
        {
            // Green text, used for the FPS label when FPS is 28 or more.
            if (m_Style2 == null)
            {
                m_Style2 = new GUIStyle();
                m_Style2.normal.textColor = new Color(0, 1, 0, 0.85f);
                m_Style2.fontSize = 20;
            }

            return m_Style2;
        }
    }

    public GUIStyle StyleRes
    {
        get
        {
            // Yellow text shared by every line that DrawResources draws.
            if (m_StyleRes == null)
            {
                m_StyleRes = new GUIStyle();
                m_StyleRes.normal.textColor = new Color(1, 1, 0, 0.85f);
                m_StyleRes.fontSize = 20;
            }

            return m_StyleRes;
        }
    }

    public Material LineMat
    {
        get
        {
            return m_LineMat;
        }
    }

    public int DefaultHeight
    {
        // One text row is 1/16 of the screen height, for example (int)(1080 * 0.0625) = 67 pixels.
        get { return (int)(Screen.height * 0.0625f); }
    }
    #endregion
    #region 方法
    /// <summary>
    /// 鼠标点击
    /// </summary>
    public override void OnClick()
    {
        // Restarts measuring: zeroes the counters and the graph, and gives the next sample a full
        // interval.
        m_Frames = 0;
        m_FpsCount = 0;
        m_Timeleft = m_UpdateInterval;
        for (int i = 0; i < m_FpsDatas.Length; ++i)
        {
            m_FpsDatas[i] = 0f;
        }
    }
    /// <summary>
    /// 每帧刷新
    /// </summary>
    public override void Update()
    {
        ++m_Frames;

        // Unscaled time keeps the measurement correct when Time.timeScale is changed or set to 0.
        m_Timeleft -= Time.unscaledDeltaTime;
        m_TimeCount += Time.unscaledDeltaTime;

        // Interval ended - update GUI text and start new interval
        if (m_Timeleft <= 0.0)
        {
            // For example, 15 frames over 0.25 s gives 60 FPS; reading the real elapsed time
            // rather than m_UpdateInterval corrects for the last frame overshooting the interval.
            m_Fps = m_Frames / m_TimeCount;
            m_TimeCount = 0f;
            m_Timeleft = m_UpdateInterval;

            m_Frames = 0;

            //fps信息
            m_FpsInfo.Length = 0;
            // The "f0" format rounds the FPS to a whole number, so 59.6 shows as 60.
            m_FpsInfo.AppendFormat("FPS:{0}", m_Fps.ToString("f0"));

            //fps数据
            ++m_FpsCount;
            // Writes over the oldest slot once the buffer has wrapped; for example, count 101 with
            // 100 slots writes slot 1.
            m_FpsDatas[m_FpsCount % ms_FpsPointCount] = m_Fps;
        }
    }

    /// <summary>
    /// 绘制
    /// </summary>
    /// <param name="rect"></param>
    public override void OnDraw(Rect rect)
    {
        // Empty box drawn as the panel background behind every row.
        GUI.Box(rect, string.Empty);

        //Fps
        Rect rectText = rect;
        rectText.height = DefaultHeight;
        // The colour threshold is fixed at 28 FPS, independent of ms_FpsMax.
        GUI.Label(rectText, m_FpsInfo.ToString(), m_Fps >= 28 ? this.Style2 : this.Style1);

        //资源
        rectText.y += rectText.height;
        // Only the y, x and width of this rect matter downstream, because DrawResources resets the
        // row height to DefaultHeight.
        rectText.height = rectText.height * 4;
        // Advances by the full height DrawResources reports, so the atlas button sits just below
        // the resource button.
        rectText.y += DrawResources(rectText);

        rectText.y += DrawAtlasInfo(rectText);
    }

    private void DrawFpsLine(Rect rect)
    {
        // Converts the pixel rect into the 0..1 space of GL.LoadOrtho. Y is flipped because GUI y
        // grows downward while ortho y grows upward, so yMax here is the top edge.
        float xMin = rect.xMin / Screen.width;
        float xMax = rect.xMax / Screen.width;
        float yMax = 1f - rect.yMin / Screen.height;
        float yMin = 1f - rect.yMax / Screen.height;

        // Saves the matrix and sets an orthographic projection so the vertices below are screen
        // fractions; PopMatrix at the end restores it.
        GL.PushMatrix();
        GL.LoadOrtho();
        LineMat.SetPass(0);
        GL.Begin(GL.LINES);

        // Yellow frame, drawn as four separate segments because GL.LINES takes vertices in pairs.
        GL.Color(Color.yellow);
        GL.Vertex3(xMin, yMax, 0);
        GL.Vertex3(xMax, yMax, 0);

        GL.Vertex3(xMin, yMin, 0);
        GL.Vertex3(xMax, yMin, 0);

        GL.Vertex3(xMin, yMax, 0);
        GL.Vertex3(xMin, yMin, 0);

        GL.Vertex3(xMax, yMax, 0);
        GL.Vertex3(xMax, yMin, 0);

        GL.Color(Color.white);
        int lastIndex = 0;
        // width is the horizontal span of one sample. step is negative, so y = yMax + (ms_FpsMax -
        // fps) * step puts ms_FpsMax on the top edge and 0 FPS on the bottom edge; 60 FPS with max
        // 120 lands halfway.
        float width = (xMax - xMin) / ms_FpsPointCount;
        float step = (yMin - yMax) / ms_FpsMax;

        float left = xMin;
        float yFps = yMin;
        float yFps2 = yMax;

        // Until the buffer has filled once, the first segment starts at the bottom edge.
        if (m_FpsCount >= ms_FpsPointCount)
        {
            yFps = yMax + (ms_FpsMax - m_FpsDatas[m_FpsCount % ms_FpsPointCount]) * step;
        }

        for (int i = 0; i < ms_FpsPointCount; ++i)
        {
            // Walks from the slot after the newest one, which is the oldest, up to the newest slot
            // at i = N-1, so the newest sample is at the right edge.
            lastIndex = (m_FpsCount + i + 1) % ms_FpsPointCount;
            yFps2 = yMax + (ms_FpsMax - m_FpsDatas[lastIndex]) * step;

            // Each segment joins the previous point to this sample's point, one slot width further
            // right.
            GL.Vertex3(left + width * (i + 1), yFps2, 0);
            GL.Vertex3(left + width * i, yFps, 0);

            yFps = yFps2;
        }

        // Red guide lines at 1/2, 1/4 and 3/4 of the height from the top; with ms_FpsMax 120 these
        // mark 60, 90 and 30 FPS.
        float yMid = (yMin + yMax) * 0.5f;
        float yMid2 = yMax + (yMin - yMax) * 0.25f;
        float yMid3 = yMax + (yMin - yMax) * 0.75f;

        GL.Color(Color.red);
        GL.Vertex3(xMin, yMid, 0);
        GL.Vertex3(xMax, yMid, 0);
        GL.Vertex3(xMin, yMid2, 0);
        GL.Vertex3(xMax, yMid2, 0);
        GL.Vertex3(xMin, yMid3, 0);
        GL.Vertex3(xMax, yMid3, 0);
        GL.End();
        GL.PopMatrix();
    }

    private float DrawResources(Rect rect)
    {
        Rect rectText = rect;
        rectText.height = DefaultHeight;
        // The loader is fetched once and used both for the type-dependent line and for the
        // optional LKLoader line.
        BaseLoader loader = ResourceManager.Instance.GetLoader();

        // The shared builder is cleared before each line so no text from the previous line carries
        // over.
        m_ResInfo.Length = 0;
        m_ResInfo.AppendFormat("Avatar:Unused:{0} Loading:{1}", AvatarSpawnManager.Instance.UnusedEquips.Size, AvatarSpawnManager.Instance.LoadingEquips.Size);
        GUI.Label(rectText, m_ResInfo.ToString(), StyleRes);
        rectText.y += rectText.height;

        //特效
        m_ResInfo.Length = 0;
        m_ResInfo.AppendFormat("Effect:Unused:{0} Unused:{1} Loading:{2}", Engine.Effect.EffectSpawmManager.Instance.Usings.Size, Engine.Effect.EffectSpawmManager.Instance.Unused.Size, Engine.Effect.EffectSpawmManager.Instance.Loadings.Size);
        GUI.Label(rectText, m_ResInfo.ToString(), StyleRes);
        rectText.y += rectText.height;

        //资源托管泄露
        m_ResInfo.Length = 0;
        m_ResInfo.AppendFormat("ObjSpawn:Using:{0} Unused:{1} ", ObjSpawnManager.Instance.Using.Count, ObjSpawnManager.Instance.Unused.Size);
        GUI.Label(rectText, m_ResInfo.ToString(), StyleRes);
        rectText.y += rectText.height;

        m_ResInfo.Length = 0;
        m_ResInfo.AppendFormat("ObjSpawn: Seed:{0} Loading:{1}", ObjSpawnManager.Instance.Seeds.Size, ObjSpawnManager.Instance.Loading.Size);
        GUI.Label(rectText, m_ResInfo.ToString(), StyleRes);
        rectText.y += rectText.height;

        

        m_ResInfo.Length = 0;
        m_ResInfo.AppendFormat("AssetSpawn: Using:{0} Loading:{1} ", AssetSpawnManager.Instance.Using.Count, AssetSpawnManager.Instance.Loading.Count );
        GUI.Label(rectText, m_ResInfo.ToString(), StyleRes);
        rectText.y += rectText.height;

        m_ResInfo.Length = 0;
        m_ResInfo.AppendFormat("ResManager: Loaded:{0} Loading:{1} FrameLoad:{2}", ResourceManager.Instance.Loaded.Count, ResourceManager.Instance.Loadings.Size, ResourceManager.FrameLoad);
        GUI.Label(rectText, m_ResInfo.ToString(), StyleRes);
        rectText.y += rectText.height;

        m_ResInfo.Length = 0;
        // The loader's concrete type decides the content of this row. If it is neither type, the
        // row is still drawn, with empty text.
        if (loader is ResourceLoader)
        {
            m_ResInfo.AppendFormat("ResourceLoader");
        }
        else if (loader is AssetBundleLoader)
        {
            AssetBundleLoader abLoader = loader as AssetBundleLoader;
            m_ResInfo.AppendFormat("ABLoadder: Loaded:{0} Loading:{1} AB:{2}", abLoader.LoadedAbInfos.Count, abLoader.LoadingABs.Count, abLoader.LoadedAbInfos.Count);
            var dict = abLoader.LoadedAbInfos;
            int size = 0;
            foreach (var item in dict)
            {
                // Adds up the runtime memory of every loaded bundle; integer division by 1024 then
                // gives whole kilobytes.
                size += UnityEngine.Profiler.GetRuntimeMemorySize(item.Value.AB);
            }
            size = size / 1024;
            m_ResInfo.AppendFormat(" Size:{0}", size);
        }
        GUI.Label(rectText, m_ResInfo.ToString(), StyleRes);
        rectText.y += rectText.height;

        m_ResInfo.Length = 0;
        m_ResInfo.AppendFormat("UnpackTexture: Textures:{0}", ResourceManager.Instance.GetLoader().UnpackTexCount);
        GUI.Label(rectText, m_ResInfo.ToString(), StyleRes);
        rectText.y += rectText.height;

        if (loader.LKLoader != null)
        {
            //lk网络加载
            m_ResInfo.Length = 0;
            int count = loader.LKLoader.TextureCount;
            int imageSize = loader.LKLoader.GetAllTexSize(false);
            int realSize = loader.LKLoader.GetAllTexSize(true);

            // Shows the square root of each total returned by GetAllTexSize; for example,
            // 4,194,304 shows as 2048.
            imageSize = (int)Mathf.Sqrt(imageSize);
            realSize = (int)Mathf.Sqrt(realSize);

            m_ResInfo.AppendFormat("LKTexture: Textures:{0} Size:{1}({2})", count, imageSize, realSize);
            GUI.Label(rectText, m_ResInfo.ToString(), StyleRes);
            rectText.y += rectText.height;
        }

        m_ResInfo.Length = 0;
        // The N0 format adds thousands separators and drops decimals.
        m_ResInfo.AppendFormat("UIBetterList: Cache {0:N0} Alloc{1:N0}", BetterListConfig.ms_CacheLength, BetterListConfig.ms_AllocLength);
        GUI.Label(rectText, m_ResInfo.ToString(), StyleRes);
        rectText.y += rectText.height;

        // The button takes the row after the last label; GUI.Button returns true only in the frame
        // it is clicked.
        if (GUI.Button(rectText, "打印资源"))
        {
            GameCore.OutputResource();
        }

        // Height used from the top of the passed rect through the bottom of the button, so the
        // caller can place the next block directly below it.
        return rectText.yMax - rect.yMin;
    }

    private float DrawAtlasInfo(Rect rect)
    {
        Rect rectText = rect;
        rectText.height = DefaultHeight;
        if (GUI.Button(rectText, "打印图集"))
        {
            AtlasTextureManager.Instance.OutputAtlas();
        }

        // Reports one row of height so OnDraw can advance past the button.
        return rectText.height;
    }
    #endregion
}
