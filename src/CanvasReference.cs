/*
 * Keeps one CanvasReference in a static property: later copies destroy their GameObject, and the
 * property is cleared when that one is destroyed.
 */
using UnityEngine;

public class CanvasReference : MonoBehaviour
{
    public static CanvasReference Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
