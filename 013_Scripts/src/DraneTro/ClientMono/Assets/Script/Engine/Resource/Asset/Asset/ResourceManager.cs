/*
 * Declares the resource category IDs and the file storage kinds used by the resource layer.
 * AssetSpawnManager switches on EFileType to decide whether a load starts immediately.
 */
using UnityEngine;

namespace Engine.Resource
{
    /// <summary>
    /// Categories start at 2000. The aliases at the end reuse existing values, so for example
    /// Texture, TTexture and UITexture all equal UITex, which is 2009.
    /// </summary>
    public enum EResType
    {
        None,
        LogicRes = 2000,    //Res Define
        EmptyObject = 2001,   //有一些对象会用一个GameObject做基础，往里面添加Component，比如动画Controller的ده来源
        EquipObj = 2002,
        EquipAnim = 2003,
        GameMaterial = 2004,   //游戏材质
        SkillEffect= 2005,      //技能，游戏特效
        Music = 2006,           //音乐
        Sound = 2007,           //声音
        UI = 2008,              //UI,但是一般游戏对象没有做成这样
        UITex = 2009,
        UIMat = 2010,
        UIAltas = 2011,                 //UI图集，图集是指材质所用的贴图集合
        UIAtlasTex = 2012,              //UI贴图
        CSVConfig = 2013,
        XMLConfig = 2014,
        Scene = 2015,
        ToS = 2016,
        SceneData = 2017,
        USeq = 2018,
        CameraTracks = 2019,
        CameraClip= 2020,
        SkillInfo = 2021,
        PostTexture=2022,    //后期处理的贴图
        GameShader= 2023,      //Shader
        GameCginc= 2024,        //cginc文件
        GameFont=2025,
        CoreRes=2026,    //CoreScene的资源集合
        URLTex=2027,
        GameUI = 2028, ResTypeScript = 2029,
        EResType_Resources = EquipObj, EResGameObject = EquipObj, Ani = EquipAnim, Material = GameMaterial, EResBundle_Material = GameMaterial,
        Effect = SkillEffect, EffectPrefab = SkillEffect, PFX = SkillEffect, EResType_GameObjectEffect = SkillEffect, EResType_AudioClip = Sound,
        UIResource = UI, ERT_SYSTEM_CALTENO = UI, ResGUI = UI, UITexture = UITex, Texture = UITex, TTexture = UITex, TMaterial = UIMat,
        ERT_SYSTEM_ATLAS = UIAltas, TUITexAtlasPrefab = UIAltas, TUITexAtlasTexture = UIAtlasTex, TOS = ToS, Others = SceneData, ECamera = CameraClip,
        Text = SkillInfo, Erestype_PostEffectTexture = PostTexture, ResommonShader = GameShader, ResTypeSkillIcon = URLTex, TFile = URLTex,
    };

    public enum EABUnloadType
    {
        Hold,
        Unload,
    };
    
    /// <summary>
    /// Default and AB are both 0. UnpackTexture and ForceUnpackTexture are the two kinds that
    /// AssetSpawnManager loads as soon as they are requested.
    /// </summary>
    public enum EFileType
    {
        Default,
        AB = 0,
        File,
        UnpackTexture,
        MP3File,  //需要流式读取的音乐
        TextFile,
        ForceUnpackTexture
    }

}
