/*
 * Window states are checked through CALTENOManager from Lua. Reset clears the manager and sets it
 * up again on the UI root. Each test then loads panels from Lua, waits for their load callbacks
 * with Until, and reads the state roots under game_main/ui_root. Panels load asynchronously into
 * the named or default state and stack so that the top one is shown; they unload with a callback.
 * UseState and UseDefault switch which state root is active, and Click presses and releases the
 * mouse over a point for the lock test.
 */
using static GameStart;
using System;
using Engine.CALTENO;
using UniLua;
using UnityEngine;
using Xunit;

// UI window states as Lua drives them through CALTENOManager (handed to Lua by the start, its states under the start
// scene's game_main/ui_root), with the shipped panel prefabs panel_a and panel_b (ui.ab).
public class UiStateTests
{
    // each test starts as after a restart: the states cleared, the manager set up again on the UI root
    static void Reset()
    {
        ILuaState lua = GameStart.Lua;
        // Clear drops the states of earlier tests before Init sets the manager up on the UI root
        // again.
        CALTENOManager.Instance.Clear();
        CALTENOManager.Instance.Init(GameObject.Find("game_main/ui_root").GetComponent<UIRoot>());
    }

    static bool Until(string expr)
    {
        // Runs at most 10 frames until the Lua expression is true.
        return GameStart.RunUntil(() => LuaTrue(expr), 10);
    }

    static GameObject StateRoot(string name)
    {
        // Each state has its own child of ui_root named after the state, such as "main", "battle"
        // or "Global".
        return GameObject.Find("game_main/ui_root").transform.Find(name).gameObject;
    }

    static void Click(Vector3 world)
    {
        // The point is projected with the UI camera, and the press and the release each get a
        // frame of their own.
        Vector3 screen = UICamera.mainCamera.WorldToScreenPoint(world);
        Input.SetMouse(screen, true);
        GameStart.Frames(1);
        Input.SetMouse(screen, false);
        GameStart.Frames(1);
    }

    [Fact]
    public void PanelsLoadIntoStatesStackAndUnload()
    {
        Reset();
        // With 'main' as the default, Load given nil puts panels into main.
        GameStart.Do("CALTENOManager:SetDefault('main'); a = nil; b = nil; unloaded = {}");
        GameStart.Do("function onUnloaded(name) unloaded[#unloaded + 1] = name end");
        GameStart.Do("CALTENOManager:Load(nil, 'panel_a', 'panel_a', function(w) a = w; w:Show() end, onUnloaded)");
        Assert.True(Until("a ~= nil"));
        Transform panelA = StateRoot("main").transform.Find("panel_a");
        Assert.True(LuaTrue("CALTENOManager:GetTopPanel() == a"));
        Assert.Equal("A", panelA.Find("title").GetComponent<UILabel>().text);

        // a second panel goes on top and hides the first; hidden, it gives the top back
        GameStart.Do("CALTENOManager:Load(nil, 'panel_b', 'panel_b', function(w) b = w; w:Show() end, onUnloaded)");
        Assert.True(Until("b ~= nil"));
        Assert.True(LuaTrue("CALTENOManager:GetTopPanel() == b"));
        // The panel below the top is deactivated.
        Assert.False(panelA.gameObject.activeSelf);
        GameStart.Do("b:Hide()");
        // Hiding the top panel makes the one below it top again and shows it.
        Assert.True(LuaTrue("CALTENOManager:GetTopPanel() == a"));
        Assert.True(panelA.gameObject.activeSelf);
        GameStart.Do("CALTENOManager:UnLoad(nil, 'panel_b')");
        // UnLoad calls the unload callback with the panel's name.
        Assert.True(LuaTrue("#unloaded == 1 and unloaded[1] == 'panel_b'"));

        // another state: its own root and panel stack
        GameStart.Do("CALTENOManager:UseState('battle')");
        Assert.False(StateRoot("main").activeSelf);
        Assert.True(StateRoot("battle").activeSelf);
        // The new state has no panels yet, so it has no top.
        Assert.True(LuaTrue("CALTENOManager:GetTopPanel() == nil"));
        GameStart.Do("b = nil; CALTENOManager:Load('battle', 'panel_b', 'panel_b', function(w) b = w; w:Show() end, onUnloaded)");
        Assert.True(Until("b ~= nil"));
        // Load given 'battle' parents the panel under the battle root.
        Assert.Equal(StateRoot("battle").transform, LuaTransform("b").parent);
        GameStart.Do("CALTENOManager:UseDefault()");
        Assert.True(StateRoot("main").activeSelf);
        Assert.False(StateRoot("battle").activeSelf);
        Assert.True(LuaTrue("CALTENOManager:GetTopPanel() == a"));
        GameStart.Do("CALTENOManager:SetDefault('battle')");
        // SetDefault switches to the new default, whose top is b.
        Assert.True(LuaTrue("CALTENOManager:GetTopPanel() == b"));

        // a panel destroyed behind the state's back loads again
        GameStart.Do("CALTENOManager:UseDefault(); CALTENOManager:DestroyUI(b); b = nil");
        GameStart.Do("CALTENOManager:Load(nil, 'panel_b', 'panel_b', function(w) b = w end, onUnloaded)");
        Assert.True(Until("b ~= nil"));
    }

    [Fact]
    public void MissingPanelLeavesTheQueueFree()
    {
        Reset();
        // with no default state yet, panels go to the global one
        GameStart.Do("ghost = 0; b = nil; CALTENOManager:Load(nil, 'ghost', 'no_such_panel', function() ghost = ghost + 1 end, function() end)");
        GameStart.Do("CALTENOManager:Load(nil, 'panel_b', 'panel_b', function(w) b = w end, function() end)");
        // panel_b, queued after the missing panel, still loads, so a failed load does not hold up
        // the queue.
        Assert.True(Until("b ~= nil"));
        Assert.Equal(StateRoot("Global").transform, LuaTransform("b").parent);
        GameStart.Frames(10);
        // The missing panel's load callback never runs.
        Assert.True(LuaTrue("ghost == 0"));

        // callbacks that are not functions: a warning, and the calling chunk goes on
        GameStart.Do("went_on = false; CALTENOManager:Load(nil, 'bad', 'panel_a', nil, nil); went_on = true");
        // The chunk ran to its end.
        Assert.True(LuaTrue("went_on"));
        // panel_b is unloaded so it stays out of later tests' states.
        GameStart.Do("CALTENOManager:UnLoad(nil, 'panel_b')");
    }

    [Fact]
    public void LockedUiLetsOnlyWhiteListedClicksThrough()
    {
        Reset();
        GameStart.Do("CALTENOManager:SetDefault('main'); a = nil; CALTENOManager:Load(nil, 'panel_a', 'panel_a', function(w) a = w; w:Show() end, function() end)");
        Assert.True(Until("a ~= nil"));
        Transform panel = LuaTransform("a");
        GameStart.Do("clicks = {}; a.ok:SetClick(function() clicks[#clicks + 1] = 'ok' end); a.cancel:SetClick(function() clicks[#clicks + 1] = 'cancel' end)");
        // ok gets the other name ok_btn, and only that name is white-listed while the UI is
        // locked.
        GameStart.Do("a.ok:SetOtherName('ok_btn'); CALTENOManager:LockUI(true); CALTENOManager:AddWhiteList('ok_btn')");
        GameStart.Frames(1);
        Click(panel.Find("cancel").position);
        Click(panel.Find("ok").position);
        // Under the lock the cancel click is dropped and the ok click goes through.
        Assert.True(LuaTrue("table.concat(clicks, ',') == 'ok'"));
        GameStart.Do("CALTENOManager:RemoveWhiteList('ok_btn')");
        Click(panel.Find("ok").position);
        // Once removed from the white list, ok is blocked too.
        Assert.True(LuaTrue("table.concat(clicks, ',') == 'ok'"));
        GameStart.Do("CALTENOManager:LockUI(false)");
        Click(panel.Find("cancel").position);
        // With the lock off, cancel goes through again.
        Assert.True(LuaTrue("table.concat(clicks, ',') == 'ok,cancel'"));
        GameStart.Do("CALTENOManager:UnLoad(nil, 'panel_a')");
    }

    [Fact]
    public void ClearUnloadsPanelsAndLetsGoOfTheirCallbacks()
    {
        Reset();
        // Keys of a weak-keyed table do not keep their functions alive, so an entry stays only
        // while something else holds that function.
        GameStart.Do("weak = setmetatable({}, { __mode = 'k' }); a = nil; cleared = nil");
        // l and u are locals of this chunk, so once it ends only the manager holds them.
        GameStart.Do("local l = function(w) a = w end; local u = function(name) cleared = name end; weak[l] = true; weak[u] = true; CALTENOManager:SetDefault('main'); CALTENOManager:Load(nil, 'panel_a', 'panel_a', l, u)");
        Assert.True(Until("a ~= nil"));

        // a clone of a panel's widget belongs to that panel
        GameStart.Do("clone = CALTENOManager:CloneUI(a.title)");
        // CloneUI gives a widget whose root is panel a.
        Assert.True(LuaTrue("clone ~= nil and clone:GetRoot() == a"));
        GameStart.Do("CALTENOManager:DestroyUI(clone); clone = nil");

        CALTENOManager.Instance.Clear();
        // Clear unloads the panel and calls its unload callback with the panel's name.
        Assert.True(LuaTrue("cleared == 'panel_a'"));
        GameStart.Do("a = nil; collectgarbage(); collectgarbage()");
        // An empty weak table after collection shows the manager let go of both callbacks.
        Assert.True(LuaTrue("next(weak) == nil"));
    }

}
