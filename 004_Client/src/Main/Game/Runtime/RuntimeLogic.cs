/*
 * Exposes the Lua command manager and entity manager singletons to Lua under fixed names when the
 * component starts, and shuts the core library down when the application quits.
 */
using AGE;
using UnityEngine;
using Engine;
using Interactive;
using Game.CameraCT;
using Engine.PostEffect.Test;
using Engine.Input;
using Engine.Utility;
using Engine.PostEffect;
using Engine.Resource;
using Game.GameInput;
using UnityEngine.SceneManagement;
using Game.UI;
using Game.Logic;
using Engine.CameraCT;
using UnityEngine.EventSystems;

public class RuntimeEditor : MonoBehaviour
{
    void Start()
    {
        LuaUtil.RegisterManager("CommandManager", LuaSingleton<LuaCommandManager>.Instance);
        LuaUtil.RegisterManager("EntityManager", LuaSingleton<EntityManager>.Instance);
    }

    void OnApplicationQuit()
    {
        UnityEngine.Debug.Log("OnApplicationQuit");
        LibCore.Close();
    }
}
