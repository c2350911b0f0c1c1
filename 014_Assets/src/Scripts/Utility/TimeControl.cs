/*
 * Keeps Unity's Time.timeScale as a base scale times a temporary factor. ScaleTime sets the factor
 * and returns the previous one, and Reset goes back to the base.
 */
using UnityEngine;
using System;
public class TimeControl
{
    static float m_BaseScale= 1.0f;
    public static float BaseScale
    {
        set{
            m_BaseScale = value;
            Time.timeScale = m_BaseScale;
        }
        get{
            return m_BaseScale;
        }
    }
    
    public static void Reset()
    {
        Time.timeScale = BaseScale;
    }

    public static float ScaleTime(float scale)
    {
        float old=1.0f;
        try
        {
            // With BaseScale 0.5 and timeScale 1, ScaleTime(0.2) returns 2 and sets timeScale to
            // 0.1.
            old = Time.timeScale / BaseScale;
            Time.timeScale = BaseScale*scale;
        }catch(Exception e)
        {
            Debug.LogException(e);
        }
        return old;
    }
}
