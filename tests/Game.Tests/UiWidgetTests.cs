/*
 * Checks that Lua scripts drive the basic widgets of a panel spawned from a prefab, reading
 * results back both as Lua globals and from the Unity components underneath. Every helper goes
 * through the Lua property. On first use it builds the style node and a UI root with an
 * orthographic camera and a CALTENORoot host, publishes the host to Lua as ui_host, and caches it
 * in static fields so later tests reuse it. Tests run chunks through Do, advance the engine with
 * Frames or RunUntil, and press the mouse at points projected through the cached camera. Each test
 * ends with RemovePanel so the next one starts from an empty host.
 */
using static GameStart;
using System;
using System.IO;
using Engine.CALTENO;
using UniLua;
using UnityEngine;
using Xunit;

// The basic CALTENO widgets as Lua drives them, on panels that Lua builds from the shipped prefab widget_sample (ui.ab).
public class UiWidgetTests
{
    /// <summary>
    /// Static, so the UI root is built once per test process; a null value is the only sign that
    /// setup has not run yet.
    /// </summary>
    static CALTENORoot ms_Host;
    /// <summary>
    /// Set during the same setup; Press relies on it, so some call to Lua, Do or LuaTrue must come
    /// first.
    /// </summary>
    static Camera ms_Camera;

    // the started program, the scene's anim_style_node, and a
    // UI root (UIRoot, UI camera, a CALTENORoot host whose Lua table is the global ui_host) as CALTENOManager would make it
    static ILuaState Lua
    {
        get
        {
            ILuaState lua = GameStart.Lua;
            if (ms_Host == null)
            {
                // The node is renamed because Instantiate appends "(Clone)", and a later Find by
                // the plain name would otherwise miss it.
                if (GameObject.Find(CALTENOLabel.StyleStoreNodeName) == null)
                    UnityEngine.Object.Instantiate(Resources.Load<GameObject>(CALTENOLabel.StyleStoreNodeName)).name = CALTENOLabel.StyleStoreNodeName;

                GameObject root = new GameObject("ui_root");
                root.AddComponent<UIRoot>();
                GameObject cam = new GameObject("camera");
                cam.transform.SetParent(root.transform, false);
                ms_Camera = cam.AddComponent<Camera>();
                ms_Camera.orthographic = true;
                ms_Camera.orthographicSize = 1;
                // A negative near plane lets the camera see widgets at its own depth and on both
                // sides of it.
                ms_Camera.nearClipPlane = -10;
                ms_Camera.farClipPlane = 10;
                cam.AddComponent<UICamera>();
                GameObject host = new GameObject("host");
                host.transform.SetParent(root.transform, false);
                host.AddComponent<UIPanel>();
                ms_Host = host.AddComponent<CALTENORoot>();
                // PushThis leaves the host's Lua object on the stack, and SetGlobal pops it into
                // ui_host, so these two calls must stay together.
                ms_Host.PushThis();
                lua.SetGlobal("ui_host");
                GameStart.Frames(1);
            }
            return lua;
        }
    }

    // the host is made on first use
    static void Do(string chunk)
    {
        // Read only for its side effect: it forces the host to exist before a chunk that may refer
        // to ui_host.
        ILuaState lua = Lua;
        GameStart.Do(chunk);
    }

    static bool LuaTrue(string expr)
    {
        // Same reason as in Do: reading Lua creates the host before the expression runs.
        ILuaState lua = Lua;
        return GameStart.LuaTrue(expr);
    }

    // Lua builds a panel from the prefab through the host's AddChildAsync (CALTENOSpawner, ObjSpawnManager)
    static CALTENORoot NewPanel()
    {
        // panel is cleared first so that a panel left over from an earlier test cannot satisfy the
        // wait below.
        Do("panel = nil; ui_host:AddChildAsync('panel', 'widget_sample', function(w, name) panel = w; panelName = name end)");
        Assert.True(RunUntil(() => LuaTrue("panel ~= nil")));
        // GetGlobal pushes the value, GetLuaObject reads the C# object at the stack top (-1), and
        // Pop(1) rebalances the stack.
        Lua.GetGlobal("panel");
        CALTENORoot panel = (CALTENORoot)LuaObject.GetLuaObject(Lua, -1);
        Lua.Pop(1);
        Assert.True(LuaTrue("panelName == 'panel'"));
        Assert.Equal(ms_Host.transform, panel.transform.parent);
        return panel;
    }

    static void RemovePanel()
    {
        Do("ui_host:RemoveChild(panel); panel = nil");
        GameStart.Frames(1);
    }

    // the mouse button goes down or up over a point of the UI, as the UI camera sees it
    static void Press(Vector3 world, bool down)
    {
        // WorldToScreenPoint through the UI camera turns a widget's world position into the screen
        // point the UI hit test uses.
        Input.SetMouse(ms_Camera.WorldToScreenPoint(world), down);
    }

    static void Click(Vector3 world)
    {
        Press(world, true);
        // A frame after each edge makes the press and the release arrive in separate frames.
        GameStart.Frames(1);
        Press(world, false);
        GameStart.Frames(1);
    }

    [Fact]
    public void LuaSetsAndReadsBackTextColourDepthSpriteAndSliderValue()
    {
        CALTENORoot panel = NewPanel();
        Do("panel.title:SetText('Hello'); panel.btn:SetText('Go'); btnText = panel.btn:GetText()");
        Do("panel.icon:SetColor(255, 51, 0); r, g, b, a = panel.icon:GetColor()");
        Do("panel.icon:SetDepth(7); depth = panel.icon:GetDepth(); panel.icon:SetSprite('icon_gem'); sprite = panel.icon:GetSprite()");
        Do("changes = 0; panel.slider:AddOnChangeEvent(function() changes = changes + 1 end)");
        Do("panel.slider:SetSliderValue(0.25); slider = panel.slider:GetSliderValue()");

        Assert.Equal("Hello", panel.transform.Find("title").GetComponent<UILabel>().text);
        Assert.True(LuaTrue("btnText == 'Go'"));
        // Colours go in as 0..255 and come back as 0..1: 255 gives 1, 51 gives 0.2 and 0 gives 0,
        // with alpha at 1. g gets a tolerance because 51/255 is not exact in float.
        Assert.True(LuaTrue("r == 1 and math.abs(g - 0.2) < 1e-6 and b == 0 and a == 1"));
        Assert.True(LuaTrue("depth == 7 and sprite == 'icon_gem'"));
        Assert.True(LuaTrue("slider == 0.25 and changes == 1"));
        // The slider's fg sprite mirrors the value through its fill amount.
        Assert.Equal(0.25f, panel.transform.Find("slider/fg").GetComponent<UISprite>().fillAmount);

        // a widget method registered by the mend: the flash fades the sprite in a loop until removed
        UISprite icon = panel.transform.Find("icon").GetComponent<UISprite>();
        Do("panel.icon:AddAnimat('Flash', 'Loop', 1)");
        GameStart.Frames(10);
        // After ten frames the fade is part way through, neither opaque nor below 0.3.
        Assert.InRange(icon.alpha, 0.3f, 0.99f);
        Do("panel.icon:RemoveAnimat('Flash')");
        // No frame runs between removal and this check, so full alpha must come back at once.
        Assert.Equal(1f, icon.alpha);

        Do("panel.icon:SetAtlas('common')");
        // The atlas arrives after some frames, not within the call, so the test waits for it.
        Assert.True(RunUntil(() => icon.atlas != null));
        Do("atlas = panel.icon:GetAtlas(); w, h = panel.icon:GetSpriteSize()");
        Assert.True(LuaTrue("atlas == 'common' and w == 48 and h == 48"));
        RemovePanel();
    }

    [Fact]
    public void ClickOnButtonReachesLuaAndPressScalesUp()
    {
        CALTENORoot panel = NewPanel();
        Do("clicks = 0; panel.btn:SetClick(function() clicks = clicks + 1 end)");
        Transform btn = panel.transform.Find("btn");

        Click(btn.position);
        Assert.True(LuaTrue("clicks == 1"));
        Click(panel.transform.Find("input").position);
        // The click on the input must not reach the button's handler, so the count stays at 1.
        Assert.True(LuaTrue("clicks == 1"));

        // a [url] label gets a collider; a click on the link's first letter gives Lua the link
        Do("url = nil; panel.title:SetText('[url=http://a]ab[/url] cd'); panel.title:OnClickUrl(function(u) url = u end)");
        Click(panel.transform.Find("title").TransformPoint(new Vector3(-145, 0, 0)));
        Assert.True(LuaTrue("url == 'http://a'"));

        // a pressed popup list grows by clickPressed, then goes back (it used to shrink to nothing)
        Transform popup = panel.transform.Find("popup");
        Press(popup.position, true);
        GameStart.Frames(10);
        // The third argument is the precision in decimal places, so the scale is compared to three
        // decimals once the ten frames have let it settle.
        Assert.Equal(1.1f, popup.localScale.x, 3);
        Press(popup.position, false);
        GameStart.Frames(10);
        Assert.Equal(1f, popup.localScale.x, 3);
        Do("choice = panel.popup:GetCurValue(); index = panel.popup:GetCurSelectIndex()");
        Assert.True(LuaTrue("choice == 'Deutsch' and index == 1"));
        RemovePanel();
    }

    [Fact]
    public void ButtonCountDownStartedAgainGivesBackItsStateAndText()
    {
        CALTENORoot panel = NewPanel();
        Do("panel.btn:SetEnable(false, 1)");
        GameStart.Frames(3);
        Do("panel.btn:SetEnable(false, 1)");
        // The second call comes while the first countdown is still running. After it ends, the
        // button must be enabled again with its original text.
        GameStart.Frames(40);
        Assert.Equal("OK", panel.transform.Find("btn/label").GetComponent<UILabel>().text);
        Assert.True(panel.transform.Find("btn").GetComponent<UIButton>().isEnabled);
        RemovePanel();
    }

    [Fact]
    public void PopupAnswersItsChoiceInTheLoadCallback()
    {
        // The popup is queried inside the callback, before any frame has run for the new panel.
        Do("panel = nil; ui_host:AddChildAsync('panel', 'widget_sample', function(w) panel = w; choice = w.popup:GetCurValue(); index = w.popup:GetCurSelectIndex() end)");
        Assert.True(RunUntil(() => LuaTrue("panel ~= nil")));
        Assert.True(LuaTrue("choice == 'English' and index == 0"));
        RemovePanel();
    }

    [Fact]
    public void SubCloneGoesUnderAWidgetAndASubClickFiresEveryTime()
    {
        CALTENORoot panel = NewPanel();
        Do("cloned = panel:SubCloneAsChild('icon', 'title')");
        // The clone takes the source's name with a _0 suffix and goes under icon rather than next
        // to title.
        Assert.True(LuaTrue("cloned == 'title_0'"));
        Assert.NotNull(panel.transform.Find("icon/title_0"));
        Do("subClicks = 0; panel:SubSetClick('btn', function() subClicks = subClicks + 1 end)");
        Click(panel.transform.Find("btn").position);
        // Two clicks must give two calls, so the handler stays registered after the first.
        Click(panel.transform.Find("btn").position);
        Assert.True(LuaTrue("subClicks == 2"));
        RemovePanel();
    }

    [Fact]
    public void TypedTextReachesTheInputOnChange()
    {
        CALTENORoot panel = NewPanel();
        Do("typed = {}; panel.input:SetOnChange(function(text) typed[#typed + 1] = text end); panel.input:SetLimitNum(5)");
        Click(panel.transform.Find("input").position);

        Input.SetInputString("abc");
        GameStart.Frames(1);
        // Trace: "abc" fires once. The backspace drops c to give "ab", the limit of 5 keeps only
        // "def" of "defg" to give "abdef", and the newline submits and deselects the input.
        Input.SetInputString("\bdefg\n");
        GameStart.Frames(1);

        Assert.True(LuaTrue("#typed == 2 and typed[1] == 'abc' and typed[2] == 'abdef'"));
        Assert.True(LuaTrue("panel.input:GetText() == 'abdef'"));
        Assert.Equal("abdef", panel.transform.Find("input/label").GetComponent<UILabel>().text);
        Assert.False(panel.transform.Find("input").GetComponent<UIInput>().isSelected);
        RemovePanel();
    }

    [Fact]
    public void CountDownShowsMinutesAndSecondsThenCallsItsFinish()
    {
        CALTENORoot panel = NewPanel();
        UILabel label = panel.transform.Find("countdown").GetComponent<UILabel>();
        float step = EngineHost.FixedStep;
        // With 0.5 s per frame the countdown timing is predictable; finally restores the old step
        // for other tests.
        EngineHost.FixedStep = 0.5f;
        try
        {
            // 65000 ms shows 01:05. After 3 frames (1.5 s) it shows 01:04. After 129 frames (64.5
            // s) it shows 00:01 because the remainder rounds up, and by 131 frames (65.5 s) the
            // finish has run.
            Do("over = false; panel.countdown:SetCountDownTime(65000, function() over = true end)");
            GameStart.Frames(1);
            Assert.Equal("01:05", label.text);
            GameStart.Frames(2);
            Assert.Equal("01:04", label.text);
            Assert.True(LuaTrue("not over"));
            GameStart.Frames(126);
            Assert.Equal("00:01", label.text);
            Assert.True(LuaTrue("not over"));
            GameStart.Frames(2);
            Assert.True(LuaTrue("over"));
        }
        finally
        {
            EngineHost.FixedStep = step;
        }
        RemovePanel();
    }

    [Fact]
    public void EmptyTextIsClearedAndUnknownChildIsNil()
    {
        CALTENORoot panel = NewPanel();
        // nil text clears the widget, and the text reads back as an empty string.
        Do("panel.title:SetText(nil); panel.btn:SetText(nil); btnText = panel.btn:GetText()");
        // An unknown child indexes to nil, and SubSetText on a missing name raises no Lua error.
        Do("missing = panel.nosuch; panel:SubSetText('nosuch', 'x'); panel:SubSetText('title', 'sub')");

        Assert.True(LuaTrue("btnText == '' and missing == nil"));
        Assert.Equal("sub", panel.transform.Find("title").GetComponent<UILabel>().text);

        // A Lua reference is kept so the wrapper can still be inspected after removal.
        Do("old = panel");
        RemovePanel();
        // Once removed, the old table carries TraceMt and a false _ref instead of pointing at a
        // live widget.
        Assert.True(LuaTrue("getmetatable(old) == TraceMt and rawget(old, '_ref') == false"));
    }
}
