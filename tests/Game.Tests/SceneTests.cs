using System.Text;
using Engine.SimpleAI;
using UnityEngine;
using Xunit;

public class SceneTests
{
    // a grid in SimpleWorld's map format: "side cellSize" then one number per cell, rows from -z
    static byte[] Map(int side, float cell, string cells)
    {
        return Encoding.ASCII.GetBytes(side + " " + cell + "\n" + cells);
    }

    static Vector3[] Path(Vector3 from, Vector3 to)
    {
        Vector3[] path = null;
        PathManagerEx.Instance.MoveToPosition(from, to, p => path = p);
        return path;
    }

    // every cell the path's segments cross, sampled finely, is free
    static void AssertWalkable(Vector3[] path)
    {
        for (int i = 1; i < path.Length; i++)
            for (float t = 0; t <= 1; t += 0.01f)
                Assert.False(SimpleWorld.Instance.IsBlocked(Vector3.Lerp(path[i - 1], path[i], t)), "blocked at " + Vector3.Lerp(path[i - 1], path[i], t));
    }

    [Fact]
    public void SimpleWorldRejectsMapsThatAreNotOneGrid()
    {
        SimpleWorld w = SimpleWorld.Instance;
        w.LoadBlockAndHeight(Map(2, 1, "0 1 0 0"), Map(2, 1, "1 2 3 4"));
        Assert.Equal(2, w.m_numberOfSide);
        Assert.Equal(3, w.GetIndexByPos(new Vector3(0.5f, 0, 0.5f)));
        Assert.Equal(-1, w.GetIndexByPos(new Vector3(1, 0, 0)));
        Assert.True(w.IsBlocked(new Vector3(0.5f, 0, -0.5f)));
        Assert.Equal(3f, w.GetHeightByPos(new Vector3(-0.5f, 0, 0.5f)));

        w.LoadBlockAndHeight(Map(2, 1, "0 0 0 0"), Map(2, 2, "1 2 3 4"));
        Assert.Equal(0, w.m_numberOfSide);
        Assert.True(w.IsBlocked(Vector3.zero));
        w.LoadBlockAndHeight(Map(2, 1, "0 0 0"), Map(2, 1, "1 2 3"));
        Assert.Equal(-1, w.GetIndexByPos(Vector3.zero));
        w.LoadBlockAndHeight(Map(2, 1, "0 0 0 x"), Map(2, 1, "1 2 3 4"));
        Assert.Equal(0f, w.GetHeightByPos(Vector3.zero));
    }

    [Fact]
    public void PathGoesStraightWhenFreeAndAroundWhatBlocks()
    {
        // 5x5, cells of 2: a wall on column 2 from row 0 to row 3
        string obs = "0 0 1 0 0  0 0 1 0 0  0 0 1 0 0  0 0 1 0 0  0 0 0 0 0";
        SimpleWorld.Instance.LoadBlockAndHeight(Map(5, 2, obs), Map(5, 2, "0 0 0 0 0 1 1 1 1 1 2 2 2 2 2 3 3 3 3 3 4 4 4 4 4"));
        Vector3 a = new Vector3(-4, 0, -4), b = new Vector3(4, 0, -4);

        Assert.Equal(new[] { a, new Vector3(-4, 0, 4) }, Path(a, new Vector3(-4, 0, 4)));
        Vector3[] around = Path(a, b);
        Assert.Equal(a, around[0]);
        Assert.Equal(b, around[around.Length - 1]);
        AssertWalkable(around);
        Assert.Contains(around, p => p.z >= 3);
        Assert.All(around[1..^1], p => Assert.Equal(SimpleWorld.Instance.GetHeightByPos(p), p.y));
        // a start inside the wall does not hold the walker in
        Vector3 inside = new Vector3(0, 0, -4);
        Assert.Equal(new[] { inside, b }, Path(inside, b));
    }

    [Fact]
    public void PathStaysWhereNoWayLeads()
    {
        // 3x3: (1,0) and (0,1) blocked, so (0,0) reaches (1,1) only past two blocked corners
        SimpleWorld.Instance.LoadBlockAndHeight(Map(3, 1, "0 1 0 1 0 0 0 0 1"), Map(3, 1, "0 0 0 0 0 0 0 0 0"));
        Vector3 corner = new Vector3(-1, 0, -1);

        Assert.Equal(new[] { corner }, Path(corner, Vector3.zero));
        Assert.Equal(new[] { corner }, Path(corner, new Vector3(1, 0, 1)));
        Assert.Equal(new[] { corner }, Path(corner, new Vector3(5, 0, 0)));
        Assert.Equal(new[] { new Vector3(9, 0, 9) }, Path(new Vector3(9, 0, 9), Vector3.zero));
    }
}
