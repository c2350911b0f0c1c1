/*
 * Checks how Lua's input manager turns mouse presses into joystick, click, entity, drag and swipe
 * callbacks. Each test gets a new instance: the constructor sets the camera, turns input on and
 * points every callback at the Lua list got, and Dispose ends input with FinalSelf. Press feeds
 * mouse positions frame by frame through Input.SetMouse, On turns world points into screen points,
 * and Got reads and clears the list. Tests may change pickable layers, the hit plane or the touch
 * area and restore nothing, so they rely on InitSelf setting these again.
 */
using System;
using UnityEngine;
using Xunit;

// Input from the start: Lua's InitSelf with joystick, click and touch on, its callbacks writing into the Lua list `got`;
// the mouse of the stand-in's Input plays the finger. The camera looks down at (50, 0, 0) from (50, 10, -10).
public class InputTests : IDisposable
{
    public InputTests()
    {
        GameStart.Lua.GetTop();
        GameStart.Frames(1); // EntityManager is handed to Lua by RuntimeEditor, a frame after the start
        // With the hit plane at y 0, ground clicks land on y 0. v prints two decimals, so the
        // expected strings are stable.
        GameStart.Do(@"
            LuaCameraManager:Init(); LuaCameraManager:SetLocation(50, 10, -10, 45, 0, 0)
            got = {}
            local function log(s) got[#got + 1] = s end
            local function v(x, y, z) return string.format('%.2f %.2f %.2f', x, y, z) end
            LuaInputManager:InitSelf(true, true, true)
            LuaInputManager:SetHitPlanePosition(0, 0, 0)
            LuaInputManager:SetJoystickCallback(function(self, x, y, z) log('move ' .. v(x, y, z)) end,
                function(self, x, y, z) log('end ' .. v(x, y, z)) end, function(self) log('down') end, function(self) log('up') end)
            LuaInputManager:SetClickCallback(function(self, x, y, z) log('click ' .. v(x, y, z)) end)
            LuaInputManager:SetEntityClickCallback(function(self, e) log(e == hero and 'hero' or 'entity ' .. tostring(e)) end)
            LuaInputManager:SetSwipCallback(function(self, dx, dy) log('swipe') end)
            LuaInputManager:SetDragCallback(function(self, name) log('drag ' .. name) end,
                function(self, name) log('dragstart ' .. tostring(name)) end, function(self, name) log('dragend ' .. tostring(name)) end)");
    }

    public void Dispose()
    {
        GameStart.Do("LuaInputManager:FinalSelf()");
    }

    /// <summary>
    /// Clears the list after reading, so each call returns only what was logged since the last one.
    /// </summary>
    static string Got()
    {
        string s = GameStart.Eval("table.concat(got, '; ')");
        GameStart.Do("got = {}");
        return s;
    }

    // the mouse pressed at the first point, moved through the others, released at the last; a frame each
    static void Press(params Vector2[] points)
    {
        for (int i = 0; i < points.Length; i++)
        {
            Input.SetMouse(points[i], true);
            GameStart.Frames(1);
        }
        Input.SetMouse(points[points.Length - 1], false);
        GameStart.Frames(1);
    }

    static Vector2 On(float x, float y, float z)
    {
        return Camera.main.WorldToScreenPoint(new Vector3(x, y, z));
    }

    static GameObject Box(string name, int layer, Vector3 position)
    {
        GameObject go = new GameObject(name);
        go.layer = layer;
        go.transform.position = position;
        go.AddComponent<BoxCollider>();
        return go;
    }

    [Fact]
    public void JoystickDragMovesInItsDirectionAndEndsOnRelease()
    {
        Press(new Vector2(100, 100), new Vector2(130, 140));
        // The drag from (100, 100) to (130, 140) is an offset of (30, 40) pixels. It comes out as
        // x -0.40 and z 0.30: screen y goes to negative x and screen x to z.
        Assert.Equal("down; move -0.40 0.00 0.30; end -0.40 0.00 0.30; up", Got());
    }

    [Fact]
    public void TapOnAnEntityClicksItAndOnTheGroundClicksThePointOnTheHitPlane()
    {
        // The collider lets the tap below hit hero at (50, 1, 3).
        GameStart.Do("hero = EntityManager:CreateEntity(901, 0); hero:SetCollider(1, 2, 1); hero:SetPosXYZ(50, 0, 3)");
        // A tap on the entity calls only the entity callback, not the ground click.
        Press(On(50, 1, 3));
        GameStart.Do("LuaInputManager:SetHitPlanePosition(0, 1, 0)");
        // With the hit plane raised to y 1, the ground tap reports that height.
        Press(On(50, 1, 1));
        GameStart.Do("EntityManager:DestoryEntity(hero)");
        Assert.Equal("hero; click 50.00 1.00 1.00", Got());
    }

    [Fact]
    public void ClicksStopWhenClickIsDisabled()
    {
        GameStart.Do("LuaInputManager:SetClickEnable(false)");
        // While clicks are disabled this tap adds nothing to got.
        Press(On(50, 0, 1));
        Assert.Equal("false", GameStart.Eval("LuaInputManager:IsClickEnable()"));
        GameStart.Do("LuaInputManager:SetClickEnable(true)");
        Press(On(50, 0, 1));
        Assert.Equal("click 50.00 0.00 1.00", Got());
    }

    [Fact]
    public void PickableLayersNamedDecideWhatADragTakes()
    {
        // The boxes sit on layers 16 and 10, a metre either side of x 50.
        GameObject npc = Box("npc", 16, new Vector3(49, 0, 3)), ent = Box("ent", 10, new Vector3(51, 0, 3));
        // Under the initial pickable layers the layer-16 box is dragged, and dragend gets nil.
        Press(On(49, 0, 3), On(49, 0, 6));
        GameStart.Do("LuaInputManager:SetPickableLayers('UI|Entity')");
        // With 'UI|Entity' the same drag on the layer-16 box is only a swipe, while the layer-10
        // box is still taken.
        Press(On(49, 0, 3), On(49, 0, 6));
        Press(On(51, 0, 3), On(51, 0, 6));
        GameStart.Do("LuaInputManager:SetPickableLayers('Ground')");
        // With 'Ground' the layer-10 box is no longer taken either.
        Press(On(51, 0, 3), On(51, 0, 6));
        UnityEngine.Object.Destroy(npc);
        UnityEngine.Object.Destroy(ent);
        Assert.Equal("dragstart npc; drag npc; dragend nil; swipe; dragstart ent; drag ent; dragend nil; swipe", Got());
    }

    [Fact]
    public void TouchAreaIsTheRectOfItsSizeAtItsOffset()
    {
        // The offset (200, 100) and size (1000, 500) give the rect x 200..1200, y 100..600.
        GameStart.Do("LuaInputManager:SetTouchArea(0, 200, 100, 1000, 500)");
        // (100, 100) lies outside the area, so only a swipe is logged.
        Press(new Vector2(100, 100), new Vector2(100, 130));
        // (1100, 550) lies inside, so the joystick runs; the 30 pixel upward drag becomes x -0.30.
        Press(new Vector2(1100, 550), new Vector2(1100, 580));
        Assert.Equal("swipe; down; move -0.30 0.00 0.00; end -0.30 0.00 0.00; up", Got());
    }

    [Fact]
    public void NGuiModeWithTouchOffIsOff()
    {
        GameStart.Do("LuaInputManager:SetTouchEnable(false); LuaInputManager:SetEnableNGuiMode(true)");
        // NGui mode stays off while touch is disabled, though it was just asked for.
        Assert.Equal("false", GameStart.Eval("LuaInputManager:GetNGuiMode()"));
    }
}
