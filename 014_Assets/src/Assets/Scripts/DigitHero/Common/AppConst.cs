/* 类: AppConst
 * 描述: 程序变量
 */
using UnityEngine;

/// <summary>
/// Global switches and asset bundle naming. AppPrefix is built once from AppName during static
/// initialization, giving "dhss_". Assigning AppName later does not change it.
/// </summary>
public class AppConst
{
    /// <summary>
    /// 测试模式开关
    /// </summary>
    public static bool BetaMode = false;
    /// <summary>
    /// 调试模式开关
    /// </summary>
    public static bool DebugMode = true;
    /// <summary>
    /// 内网测试开关
    /// </summary>
    public static bool InnerNetMode = true;
    /// <summary>
    /// setting计时器更新的间隔
    /// </summary>
    public static int TimerInterval = 1; 
    /// <summary>
    /// 用户Id
    /// </summary>
    public static string UserId = string.Empty;
    /// <summary>
    /// 程序名称
    /// </summary>
    public static string AppName = "dhss";
    /// <summary>
    /// 资源前缀
    /// </summary>
    public static string AppPrefix = AppName + "_";
    /// <summary>
    /// AssetBundle后缀
    /// </summary>
    public const string AssetBundleExtName = ".ab";
    /// <summary>
    /// 资源所在文件夹名称
    /// </summary>
    public const string AssetBundleRoot = "AssetBundles";
    /// <summary>
    /// 场景资源名称key前缀
    /// </summary>
    public const string SceneAbNamePrefix = "Arts/";
    /// <summary>
    /// 普通资源名称key前缀
    /// </summary>
    public const string NormalAbNamePrefix = "Resources/";
    /// <summary>
    /// 解压缩的AB存放路径
    /// </summary>
    public const string AssetUnpackFolder = "Assets/Unpack/";
    /// <summary>
    /// 解压缩的根目录名
    /// </summary>
    public const string UnpackRoot = "Unpack";
    /// <summary>
    /// 保存lua脚本数组
    /// </summary>
    public static UnityEngine.TextAsset[] luaScripts;
}
