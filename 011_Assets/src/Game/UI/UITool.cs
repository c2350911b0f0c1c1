using UnityEngine;

public static class UITool
{
    // A point of the 3D scene (seen by the main camera) as the point of the UI (UI camera) over it; z keeps the depth
    // from the main camera.
    public static Vector3 ConvertPosition(Vector3 world)
    {
        Camera main = Camera.main;
        Camera ui = UICamera.mainCamera;
        if (main == null || ui == null) return world;
        Vector3 screen = main.WorldToScreenPoint(world);
        Vector3 result = ui.ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0f));
        result.z = screen.z;
        return result;
    }
}
