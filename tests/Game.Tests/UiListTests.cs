/*
 * UI widgets are driven from Lua on a fresh panel per test. Start makes a CALTENORoot host once,
 * which Lua knows as list_host. NewPanel has Lua load list_sample under it asynchronously and
 * returns the panel's transform, and RemovePanel removes it again. Do runs Lua for its effects and
 * LuaTrue tests a Lua condition, and both make sure the host exists first. Tests compare what Lua
 * callbacks record in Lua globals with positions and values read from the Unity objects, running
 * frames with GameStart.Frames or RunUntil where a widget acts over time.
 */
using static GameStart;
using System;
using Engine.CALTENO;
using UniLua;
using UnityEngine;
using Xunit;

// Lists, scrolling, progress, tweens, follow and particles as Lua drives them, on panels that Lua builds from the
// shipped prefab list_sample (ui.ab) under the start scene's UI root.
public class UiListTests
{
    /// <summary>
    /// Created at the first Start and reused by every later test, so the host is built once per
    /// run.
    /// </summary>
    static CALTENORoot ms_Host;

    // the started program (its start installed the resource packs) and a CALTENORoot host under game_main/ui_root whose
    // Lua table is the global list_host
    static void Start()
    {
        // GameStart.Lua is read before the host check, so every call has it in place.
        ILuaState lua = GameStart.Lua;
        if (ms_Host != null) return;
        GameObject host = new GameObject("list_host");
        host.transform.SetParent(GameObject.Find("game_main/ui_root").transform, false);
        host.AddComponent<UIPanel>();
        ms_Host = host.AddComponent<CALTENORoot>();
        // PushThis leaves the root's Lua table on the stack, and SetGlobal pops it into the global
        // name.
        ms_Host.PushThis();
        lua.SetGlobal("list_host");
    }

    static void Do(string chunk)
    {
        Start();
        GameStart.Do(chunk);
    }

    static bool LuaTrue(string expr)
    {
        Start();
        // Eval returns the result as text, so only the exact string "true" counts.
        return GameStart.Eval(expr) == "true";
    }

    static Transform NewPanel()
    {
        Do("panel = nil; list_host:AddChildAsync('panel', 'list_sample', function(w) panel = w end)");
        // The panel arrives through the Lua callback, so frames run until it is set.
        Assert.True(RunUntil(() => LuaTrue("panel ~= nil")));
        // One more frame lets the new panel's components run their first frame before its
        // transform is used.
        GameStart.Frames(1);
        return LuaTransform("panel");
    }

    static void RemovePanel()
    {
        Do("list_host:RemoveChild(panel); panel = nil");
        // A frame passes so the removed panel is gone before the next test builds one.
        GameStart.Frames(1);
    }

    static void Near(Vector3 want, Vector3 got)
    {
        // The distance must be under 1e-3; on failure the message shows both vectors.
        Assert.True((want - got).magnitude < 1e-3f, "expected " + want + ", got " + got);
    }

    static Vector3 ClipCentre(Transform scroll)
    {
        Vector3[] c = scroll.GetComponent<UIPanel>().worldCorners;
        // Corners 0 and 2 lie opposite each other, so their midpoint is the centre of the scroll
        // panel's clip region.
        return (c[0] + c[2]) * 0.5f;
    }

    [Fact]
    public void GridFilledFromLuaLaysOutByCellSizeAndCentresOnAChild()
    {
        Transform panel = NewPanel();
        Do("items = {}; lefts = {}; repos = 0; panel.gview.grid:SetOnRepostion(function() repos = repos + 1 end)");
        Do("panel.gview.grid:AddChildRepeated('item', 'grid_item', 5, function(w, name, left) items[#items + 1] = w; lefts[#lefts + 1] = left end)");
        // Loads are asynchronous; each of the five calls back with its widget and the count of
        // loads still to come.
        Assert.True(RunUntil(() => LuaTrue("#items == 5")));
        // every load reaches Lua, the last one with nothing left to load
        Assert.True(LuaTrue("table.concat(lefts, ',') == '4,3,2,1,0'"));

        Do("panel.gview.grid:Fresh()");
        // Fresh repositions once, and the callback set before it runs exactly once.
        Assert.True(LuaTrue("repos == 1"));
        Transform grid = panel.Find("gview/grid");
        Assert.Equal(5, grid.childCount);
        // Cells are 80 wide and 60 high with three to a row, so the fourth child (index 3) starts
        // row two at (0, -60) and the fifth sits at (80, -60).
        Vector3[] cells = { new Vector3(0, 0), new Vector3(80, 0), new Vector3(160, 0), new Vector3(0, -60), new Vector3(80, -60) };
        for (int i = 0; i < 5; i++) Near(cells[i], grid.GetChild(i).localPosition);

        // a grid with no children repositions too
        Do("empty = 0; panel.grid2:SetOnRepostion(function() empty = empty + 1 end); panel.grid2:Fresh()");
        Assert.True(LuaTrue("empty == 1"));

        // the scroll view springs the fifth item to its clip region's centre, then Lua hears of it
        Do("centred = false; panel.gview.grid:SetOnFinished(function() centred = true end); panel.gview.grid:CenterOn(items[5])");
        // Two frames into the spring the finish callback has not yet run, because the centring
        // takes time.
        GameStart.Frames(2);
        Assert.True(LuaTrue("not centred"));
        Assert.True(RunUntil(() => LuaTrue("centred")));
        Assert.True(LuaTrue("panel.gview.grid:GetCenteredObject() == items[5]"));
        // The fifth child's world x equals the clip centre's to four decimals.
        Assert.Equal(ClipCentre(panel.Find("gview")).x, grid.GetChild(4).position.x, 4);

        // the table lays its children out in columns as wide as their widest widget
        Do("panel.table:Reposition()");
        Transform table = panel.Find("table");
        Near(new Vector3(50, -15), table.Find("t1").localPosition);
        Near(new Vector3(130, -25), table.Find("t2").localPosition);
        Near(new Vector3(40, -60), table.Find("t3").localPosition);
        RemovePanel();
    }

    [Fact]
    public void EndlessListShowsAndRecyclesItsCellsWhileMoved()
    {
        Transform panel = NewPanel();
        Transform list = panel.Find("scroll/list");
        // The callback gets the item index, the widget and the cell number, recorded as
        // index:cell.
        Do("shown = {}; panel.scroll.list:SetOnUpdateItem(function(i, w, cell) w:SetText('item ' .. i); shown[#shown + 1] = i .. ':' .. cell end)");
        Do("panel.scroll.list:Fresh(100)");
        // After Fresh(100) sets 100 items, six cells, c0 to c5, show items 0 to 5.
        Assert.True(LuaTrue("table.concat(shown, ',') == '0:0,1:1,2:2,3:3,4:4,5:5'"));
        Assert.Equal("item 5", list.Find("c5").GetComponent<UILabel>().text);

        // moved down by four cells and a bit: the four cells that left the view take the next items
        Do("shown = {}; panel.scroll:MoveRelative(0, 250, 0)");
        GameStart.Frames(1);
        // Cells are 60 high, so 250 moves past four whole cells (240); cells 0 to 3 take items 6
        // to 9, and c0 moves to 6 × 60 = 360 below the top.
        Assert.True(LuaTrue("table.concat(shown, ',') == '6:0,7:1,8:2,9:3'"));
        Assert.Equal("item 6", list.Find("c0").GetComponent<UILabel>().text);
        Near(new Vector3(0, -360), list.Find("c0").localPosition);
        // c4 was not passed over and still shows item 4.
        Assert.Equal("item 4", list.Find("c4").GetComponent<UILabel>().text);

        // a glide to item 50 ends with it at the view's centre
        Do("panel.scroll.list:CenterOn(50, true)");
        // ShouldMove(50) is true while item 50 is not yet centred.
        Assert.True(LuaTrue("panel.scroll.list:ShouldMove(50)"));
        // The glide is run by a SpringPanel, and that component being disabled marks the end of
        // the move.
        Assert.True(RunUntil(() => !panel.Find("scroll").GetComponent<SpringPanel>().enabled));
        GameStart.Frames(1);
        Transform c2 = list.Find("c2");
        // Items go round the six cells by index modulo 6, so item 50 lands in c2 (50 = 8 × 6 + 2)
        // and item 99 later lands in c3.
        Assert.Equal("item 50", c2.GetComponent<UILabel>().text);
        Assert.Equal(ClipCentre(panel.Find("scroll")).y, c2.position.y, 4);
        // Once 50 is centred it needs no move, but item 0 does.
        Assert.True(LuaTrue("not panel.scroll.list:ShouldMove(50) and panel.scroll.list:ShouldMove(0)"));

        // moved far past the end, the view stops at the last item
        Do("panel.scroll:MoveRelative(0, 100000, 0)");
        GameStart.Frames(1);
        Assert.Equal("item 99", list.Find("c3").GetComponent<UILabel>().text);
        UIPanel clip = panel.Find("scroll").GetComponent<UIPanel>();
        // The last item's bottom, half a cell (30) below its centre, sits on the clip region's
        // lower edge, 150 below the clip centre, to within 1.
        Assert.Equal(clip.baseClipRegion.y + clip.clipOffset.y - 150, clip.transform.InverseTransformPoint(list.Find("c3").position).y - 30, 1);
        RemovePanel();
    }

    [Fact]
    public void ProgressBarTweensToFullAndCallsBackOnce()
    {
        Transform panel = NewPanel();
        UIProgressBar bar = panel.Find("bar").GetComponent<UIProgressBar>();
        Do("full = 0; panel.bar:SetPercent(0); panel.bar:SetTweenPercentWithCallback(1, function() full = full + 1 end)");
        GameStart.Frames(10);
        // After ten frames the value is partway, between 0.2 and 0.4, and the foreground sprite's
        // fill follows it exactly.
        Assert.InRange(bar.value, 0.2f, 0.4f);
        Assert.Equal(bar.value, panel.Find("bar/fg").GetComponent<UISprite>().fillAmount);
        Assert.True(LuaTrue("full == 0"));
        // The callback runs once when the tween reaches 1, and five more frames leave the count at
        // 1.
        Assert.True(RunUntil(() => LuaTrue("full == 1"), 60));
        Assert.Equal(1f, bar.value);
        GameStart.Frames(5);
        Assert.True(LuaTrue("full == 1"));
        RemovePanel();
    }

    [Fact]
    public void TweensPlayToTheirEndsAndTellLua()
    {
        Transform panel = NewPanel();
        // Each widget gets its end callback by a different method: EndEvent, AddFinishedEvent and
        // the last argument of Play.
        Do("ends = {}; panel.fade:EndEvent(function() ends[#ends + 1] = 'fade' end); panel.fade:PlayTween()");
        Do("panel.mover:AddFinishedEvent(function() ends[#ends + 1] = 'mover' end); panel.mover:PlayTween(true)");
        Do("panel.mixed:Play(0, 0, 0, false, nil, function() ends[#ends + 1] = 'mixed' end)");
        GameStart.Frames(5);
        // Five frames in, none has ended and the fade is partway.
        Assert.True(LuaTrue("#ends == 0"));
        Assert.InRange(panel.Find("fade").GetComponent<UISprite>().alpha, 0.1f, 0.9f);
        Assert.True(RunUntil(() => LuaTrue("#ends == 3"), 40));
        GameStart.Frames(5);
        Assert.True(LuaTrue("#ends == 3"));
        // The fade ends fully transparent, and mover and mixed end at their target positions.
        Assert.Equal(0f, panel.Find("fade").GetComponent<UISprite>().alpha);
        Near(new Vector3(100, -130), panel.Find("mover").localPosition);
        Near(new Vector3(200, -120), panel.Find("mixed").localPosition);

        // a panel fades out, calls back, shows again (and stays shown), and fades out again
        CALTENORoot root = panel.GetComponent<CALTENORoot>();
        // TweenHide calls back once the panel has faded out, and the panel is deactivated by then.
        Do("hides = 0; panel:TweenHide(function() hides = hides + 1 end)");
        Assert.True(RunUntil(() => LuaTrue("hides == 1"), 40));
        Assert.False(panel.gameObject.activeSelf);
        Do("panel:TweenShow()");
        GameStart.Frames(30);
        Assert.True(panel.gameObject.activeSelf);
        // TweenShow brings the panel back at full alpha, and the earlier hide callback does not
        // run again.
        Assert.Equal(1f, panel.GetComponent<UIPanel>().alpha);
        Assert.True(LuaTrue("hides == 1"));
        Do("panel:TweenHide(function() hides = hides + 10 end)");
        // The second hide runs only its own callback: 1 + 10 = 11, where a call of the first
        // callback as well would give 12.
        Assert.True(RunUntil(() => LuaTrue("hides == 11"), 40));
        // Show brings the hidden panel back before it is removed.
        Do("panel:Show()");
        RemovePanel();
    }

    [Fact]
    public void FollowNodeStaysOverAMoving3DObject()
    {
        Transform panel = NewPanel();
        Do("box = nil; LuaNormalSpawnManager:CreateWithCallback('test_box', 2001, function(name, obj) box = obj end)");
        Assert.True(RunUntil(() => LuaTrue("box ~= nil")));
        Transform box = LuaTransform("box");
        Transform follow = panel.Find("follow");
        Camera ui = UICamera.mainCamera;

        // With a follow offset of (0, 1, 0), the node should sit over the point one unit above the
        // box.
        Do("box:SetPosition(2, 1, 10); panel.follow:FollowStart(box, 0, 1, 0, false)");
        GameStart.Frames(1);
        // The main camera's screen point for box + up is compared with the UI camera's screen
        // point for the follow node, to two decimals.
        Vector3 want = Camera.main.WorldToScreenPoint(box.position + Vector3.up), got = ui.WorldToScreenPoint(follow.position);
        Assert.Equal(want.x, got.x, 2);
        Assert.Equal(want.y, got.y, 2);
        // Starting a follow leaves a CALTENONodeSorter on the panel.
        Assert.NotNull(panel.GetComponent<CALTENONodeSorter>());

        Do("box:SetPosition(-3, -1, 12)");
        GameStart.Frames(1);
        want = Camera.main.WorldToScreenPoint(box.position + Vector3.up);
        got = ui.WorldToScreenPoint(follow.position);
        Assert.Equal(want.x, got.x, 2);
        Assert.Equal(want.y, got.y, 2);

        Do("panel.follow:FollowStop(); box:SetPosition(0, 0, 10)");
        // After FollowStop the node keeps its place even though the box moves.
        Vector3 stopped = follow.position;
        GameStart.Frames(1);
        Assert.Equal(stopped, follow.position);
        Do("LuaNormalSpawnManager:Destory(box); box = nil");
        RemovePanel();
    }

    [Fact]
    public void PrinterWithFewerTimesThanTextsStillFinishes()
    {
        Transform panel = NewPanel();
        // Two texts come with one time, so the second text has no time of its own.
        Do("done = 0; panel.printer:SetOnFinish(function() done = done + 1 end); panel.printer:Print({'one', 'two'}, {0.1})");
        GameStart.Frames(10);
        Assert.Equal("", panel.Find("printer").GetComponent<UILabel>().text);
        // The printer still finishes, once, within ten frames and leaves its label empty.
        Assert.True(LuaTrue("done == 1"));
        RemovePanel();
    }

    [Fact]
    public void TextListPrinterMarqueeAndParticles()
    {
        Transform panel = NewPanel();
        UILabel log = panel.Find("log").GetComponent<UILabel>();
        Do("for _, s in ipairs({'a', 'b', 'c', 'd'}) do panel.log:Add(s, false) end");
        // The log keeps the last three lines, so after a, b, c and d it shows b, c and d.
        Assert.Equal("b\nc\nd", log.text);
        Do("panel.log:Add('x', true)");
        // With true, the log is cleared before adding.
        Assert.Equal("x", log.text);

        // the printer shows its texts in turn and calls its finish once
        Do("done = 0; panel.printer:SetOnFinish(function() done = done + 1 end); panel.printer:Print({'one', 'two'}, {0.1, 0.1})");
        // The first text shows at once.
        Assert.Equal("one", panel.Find("printer").GetComponent<UILabel>().text);
        Assert.True(RunUntil(() => LuaTrue("done == 1"), 20));
        GameStart.Frames(10);
        // The finish callback does not run again after the printer is done.
        Assert.True(LuaTrue("done == 1"));

        // the marquee row (centred on its view: the last label wraps round to the front) scrolls left at its speed; the first
        // label wraps round to the end of the row
        Transform content = panel.Find("marquee/content");
        Do("panel.marquee:SetSpeed(300); panel.marquee:Move(true)");
        // a is at 0 and d, wrapped round to the front, is at -100, so the labels are 100 apart.
        Assert.Equal(new Vector3(0, 0), content.Find("a").localPosition);
        Assert.Equal(new Vector3(-100, 0), content.Find("d").localPosition);
        GameStart.Frames(25);
        Do("panel.marquee:Stop()");
        // Over 25 frames at 300 per second the row moved 250 to the left, 10 per frame.
        Assert.Equal(-250f, panel.Find("marquee").localPosition.x, 3);
        // By then a has wrapped round to the end of the row at 400, after b at 100 and d at 300.
        Assert.Equal(400f, content.Find("a").localPosition.x, 3);
        Assert.Equal(100f, content.Find("b").localPosition.x, 3);
        Assert.Equal(300f, content.Find("d").localPosition.x, 3);
        GameStart.Frames(5);
        // Stop holds the row: five more frames leave it at -250.
        Assert.Equal(-250f, panel.Find("marquee").localPosition.x, 3);

        UIParticle sparks = panel.Find("sparks").GetComponent<UIParticle>();
        Do("panel.sparks:SetMaxParticle(5); panel.sparks:SetDepth(9); panel.sparks:Show()");
        GameStart.Frames(10);
        // With a maximum of 5, ten frames give exactly five births.
        Assert.Equal(5, sparks.emitter.births.Count);
        Assert.Equal(9, sparks.depth);
        Do("panel.sparks:Hide()");
        // Hide clears the births.
        Assert.Empty(sparks.emitter.births);
        RemovePanel();
    }
}
