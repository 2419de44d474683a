/*
 * Shows a whole-second countdown when the game starts and again on each rematch, then hides the
 * text. Update counts countdownTimer down from the inspector value. The start handler only
 * switches counting on and relies on Awake having set the timer, while the rematch handler refills
 * the timer first.
 */
using TMPro;
using UnityEngine;

public class GameStartCountdown : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI countdownTMP;
    [SerializeField] private float countdownTime;

    private bool countingDown = false;
    private float countdownTimer = 0;

    private void Awake() {
        countdownTimer = countdownTime;
    }

    private void Start() {
        DOTSEventsMonoBehaviour.Instance.OnGameStartedEvent += DOTSEventsMonoBehaviour_OnGameStartedEvent;
        DOTSEventsMonoBehaviour.Instance.OnRematchEvent += DOTSEventsMonoBehaviour_OnRematchEvent;
    }

    private void OnDestroy()
    {
        DOTSEventsMonoBehaviour.Instance.OnGameStartedEvent -= DOTSEventsMonoBehaviour_OnGameStartedEvent;
        DOTSEventsMonoBehaviour.Instance.OnRematchEvent -= DOTSEventsMonoBehaviour_OnRematchEvent;
    }

    private void Update()
    {
        if (countingDown)
        {
            // The text is set before subtracting, and the ceiling makes 2.3 seconds left show "3"
            // and 0.1 show "1", so "0" is never displayed.
            if (countdownTimer > 0) {
                countdownTMP.text = Mathf.CeilToInt(countdownTimer).ToString();

                countdownTimer -= Time.deltaTime;
            }
            else
            {
                // Counting stops once the timer reaches zero or below; only the rematch handler
                // refills it.
                countingDown = false;
                countdownTMP.gameObject.SetActive(false);
            }
        }
    }

    private void DOTSEventsMonoBehaviour_OnGameStartedEvent(object sender, System.EventArgs e) {
        countingDown = true;
        countdownTMP.gameObject.SetActive(true);
    }

    private void DOTSEventsMonoBehaviour_OnRematchEvent(object sender, System.EventArgs e) {
        countdownTimer = countdownTime;
        countingDown = true;
        countdownTMP.gameObject.SetActive(true);
    }
}
