using System;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Engine.SimpleAI
{
    // The game's walk grid: m_numberOfSide x m_numberOfSide square cells of CellSize, centred on the origin, stored row by
    // row from (-x,-z). Both maps are text bytes: "side cellSize" then one number per cell (obstacles: 0 free, else
    // blocked; heights: the ground's y). Outside the grid, and before any map is loaded, everything is blocked.
    public class SimpleWorld : Singleton<SimpleWorld>
    {
        public int m_numberOfSide;
        private float m_CellSize;
        private float[] m_Obs;
        private float[] m_Height;

        public float CellSize { get { return m_CellSize; } }

        public void LoadBlockAndHeight(byte[] obs, byte[] height)
        {
            Clear();
            float[] o = Read(obs), h = Read(height);
            if (o == null || h == null || o[0] != h[0] || o[1] != h[1])
            {
                Debug.LogError("SimpleWorld: the obstacle and height maps are not two maps of one grid");
                return;
            }
            m_Obs = o;
            m_Height = h;
            m_CellSize = o[1];
            m_numberOfSide = (int)o[0];
        }

        static float[] Read(byte[] data)
        {
            string[] s = Encoding.ASCII.GetString(data ?? new byte[0]).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            float[] v = new float[s.Length];
            for (int i = 0; i < s.Length; i++)
                if (!float.TryParse(s[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
                    return null;
            return v.Length > 2 && v[0] >= 1 && v[0] == (int)v[0] && v[1] > 0 && v.Length == 2 + v[0] * v[0] ? v : null;
        }

        public int GetIndexByPos(Vector3 pos)
        {
            if (m_numberOfSide == 0)
                return -1;
            float half = 0.5f * m_CellSize * m_numberOfSide;
            int x = Mathf.FloorToInt((pos.x + half) / m_CellSize), z = Mathf.FloorToInt((pos.z + half) / m_CellSize);
            return x < 0 || z < 0 || x >= m_numberOfSide || z >= m_numberOfSide ? -1 : z * m_numberOfSide + x;
        }

        public bool IsBlocked(Vector3 pos)
        {
            int i = GetIndexByPos(pos);
            return i < 0 || m_Obs[2 + i] != 0;
        }

        public bool IsBlocked(int x, int z)
        {
            return x < 0 || z < 0 || x >= m_numberOfSide || z >= m_numberOfSide || m_Obs[2 + z * m_numberOfSide + x] != 0;
        }

        public float GetHeightByPos(Vector3 pos)
        {
            int i = GetIndexByPos(pos);
            return i < 0 ? 0 : m_Height[2 + i];
        }

        public override void Clear()
        {
            m_numberOfSide = 0;
            m_CellSize = 0;
            m_Obs = m_Height = null;
        }
    }
}
