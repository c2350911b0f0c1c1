/*
 * Scenario subtitle, sound and UI-effect adapter, a singleton exposed through ISubtitleAdapter.
 * Each method forwards its arguments unchanged as one Lua command and keeps no state.
 */
using Game.Common;
using UnityEngine;

public class ScenarioSubtitleAdapter : Singleton<ScenarioSubtitleAdapter>, ISubtitleAdapter
{
    public override void Clear()
    {
    }

    public ISubtitleAdapter GetInterface()
    {
        return this;
    }

    public void OpenBlackBorder(bool isSimpleDialog)
    {
        // Opening and closing use the same command type and are told apart by the leading bool;
        // only opening also sends isSimpleDialog.
        LuaCommandManager.Instance.SendCommand(ECmdType.eScenario_CutSceneBegin, (bool)true, isSimpleDialog);
    }

    public void CloseBlackBorder()
    {
        // Closing sends only false.
        LuaCommandManager.Instance.SendCommand(ECmdType.eScenario_CutSceneBegin, (bool)false);
    }

    public void PlayText(int dialogId, float duration)
    {
        LuaCommandManager.Instance.SendCommand(ECmdType.eScenario_Dialog, dialogId, duration);
    }

    public void PlaySimpleText(int dialogId, float duration)
    {
        // The simple dialog uses its own command type, with the same id and duration arguments as
        // PlayText.
        LuaCommandManager.Instance.SendCommand(ECmdType.eScenario_SimpleDialog, dialogId, duration);
    }

    public void PlayUiEffect(string uiEffectName, float offsetX, float offsetY, float duration)
    {
        LuaCommandManager.Instance.SendCommand(ECmdType.eScenario_UiEffect, uiEffectName, offsetX, offsetY, duration);
    }

    public void PlaySound(string clipName, bool isLoop, float playDuration, int channel)
    {
        LuaCommandManager.Instance.SendCommand(ECmdType.eScenario_PlaySound, clipName, isLoop, playDuration, channel);
    }
}
