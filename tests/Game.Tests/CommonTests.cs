/*
 * Unit checks for small shared helpers: a piecewise-linear curve with wrap modes, a named
 * averaging record and its text output, quality gating by name prefix or number, time scaling
 * against a base scale, and camp and joint rules. Tests that change static settings restore them
 * at the end.
 */
using System.Collections.Generic;
using Engine.Common;
using UnityEngine;
using Xunit;

public class CommonTests
{
    [Fact]
    public void AnimationLineInterpolatesAndWraps()
    {
        // 0.25 lies halfway between 0 and 10, which gives 5. 0.75 lies halfway between 10 and 4,
        // which gives 7.
        var line = new AnimationLine(new[] { new Vector2(0, 0), new Vector2(0.5f, 10), new Vector2(1, 4) });
        Assert.Equal(0f, line.GetValue(0));
        Assert.Equal(5f, line.GetValue(0.25f), 3);
        Assert.Equal(7f, line.GetValue(0.75f), 3);
        line.m_PostWrapMode = WrapMode.Loop;
        // Loop maps 1.25 back to 0.25, which gives 5. ClampForever holds the last value, 4.
        Assert.Equal(5f, line.GetValue(1.25f), 3);
        line.m_PostWrapMode = WrapMode.ClampForever;
        Assert.Equal(4f, line.GetValue(3));
    }

    [Fact]
    public void RecordsOutputTheirValuesByName()
    {
        var avg = new AverageRecord();
        avg.AddData("load", 1);
        avg.AddData("load", 3);
        var lines = new List<string>();
        avg.Output(lines.Add);
        Assert.Equal("<Engine.Common.AverageRecord>: load=1,3,2,2___", lines[0]);
        avg.Clear();
        lines.Clear();
        avg.Output(lines.Add);
        // After Clear, only the type prefix is written.
        Assert.Equal("<Engine.Common.AverageRecord>: ", lines[0]);
    }

    [Fact]
    public void QualityGateComparesLevels()
    {
        GameQualitySetting.QualityLevel = QualityLevelType.Medium;
        // At Medium an "m=" name passes, an "h=" name fails and an unprefixed name passes.
        Assert.True(GameQualitySetting.IsQualityEnough("m=fx"));
        Assert.False(GameQualitySetting.IsQualityEnough("h=fx"));
        Assert.True(GameQualitySetting.IsQualityEnough("plain"));
        Assert.False(GameQualitySetting.IsQualityEnough(3));
        // The level goes back to Low, the level the effect tests expect.
        GameQualitySetting.QualityLevel = QualityLevelType.Low;
    }

    [Fact]
    public void TimeScaleIsRelativeToTheBaseScale()
    {
        TimeControl.BaseScale = 2;
        // With base 2, ScaleTime(0.5) gives 0.5 × 2 = 1 and applies it to Time.timeScale. Reset
        // returns timeScale to the base, 2.
        Assert.Equal(1f, TimeControl.ScaleTime(0.5f));
        Assert.Equal(1f, Time.timeScale);
        TimeControl.Reset();
        Assert.Equal(2f, Time.timeScale);
        TimeControl.BaseScale = 1;
    }
}

public class GameHelperTests
{
    [Fact]
    public void CampsAndJointsFollowTheGameRules()
    {
        // Several enum members share a side: BLUE, eBlue and Blue against RED and eRed. ECT_NONE
        // has an empty root name.
        Assert.True(Game.Common.GameHelper.IsEnemy(Game.Common.ECamps.BLUE, Game.Common.ECamps.CAMP_RED_SIDE));
        Assert.False(Game.Common.GameHelper.IsEnemy(Game.Common.ECamps.eBlue, Game.Common.ECamps.Blue));
        Assert.Equal(Game.Common.ECamps.Blue, Game.Common.GameHelper.GetOtherComp(Game.Common.ECamps.RED));
        Assert.Equal("red_root", Game.Common.GameHelper.GetCampRootName(Game.Common.ECamps.eRed));
        Assert.Equal("", Game.Common.GameHelper.GetCampRootName(Game.Common.ECamps.ECT_NONE));
        // The parsed values keep the order of the text.
        Assert.Equal(new[] { 3, 1, 2 }, Game.Common.GameHelper.ToInt("3,1,2"));
        Assert.Equal(Game.Common.GameConfig.HitBoneName, Game.Common.GameHelper.ChangeToAvatarJoint(Game.Common.GameConfig.AvatarHitName));
        Assert.True(Game.Common.GameHelper.IsBattleJoint(Game.Common.GameConfig.BattleJoints[0]));
        Assert.False(Game.Common.GameHelper.IsBattleJoint("Bip01"));
    }
}
