/*
 * Hooks for scene objects started and stopped by interaction; both do nothing here.
 */
using UnityEngine;

public class SceneInteractionBase : MonoBehaviour
{
    public virtual void Interact()
    {
    }

    public virtual void InteractStop()
    {
    }
}
