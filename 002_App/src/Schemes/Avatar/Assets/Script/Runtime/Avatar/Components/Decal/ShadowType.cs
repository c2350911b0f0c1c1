/*
 * Shadow modes that ShadowMesh records through SetShadowType; Clear resets it to None.
 */
using UnityEngine;

public enum ShadowType
{
    None,
    Plane,
    Dynamic,
}
