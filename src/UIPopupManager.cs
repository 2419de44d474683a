/*
 * Persistent singleton that lazily creates one TextPopup under the scene canvas and reuses it for
 * every message.
 */
using UnityEngine;

public class UIPopupManager : MonoBehaviour
{
    public static UIPopupManager Instance { get; private set; }

    [SerializeField] private TextPopup textPopupPrefab;
    private TextPopup textPopup;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // DontDestroyOnLoad only works on root objects, so the manager is detached from any
            // parent first.
            transform.SetParent(null);
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // A second copy destroys itself, so Instance stays the first one.
            Destroy(gameObject);
        }
    }

    public void ShowTextPopup(string text) {
        // Unity's null check is also true for a popup destroyed with its canvas, so a new one is
        // made on the current canvas.
        if (textPopup == null) {
            textPopup = Instantiate(textPopupPrefab, CanvasReference.Instance.transform);
        }
        // Moving it to last sibling draws it above the canvas's other children.
        textPopup.transform.SetAsLastSibling();
        textPopup.Init(text);
    }
}
