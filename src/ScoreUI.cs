/*
 * Keeps the two score labels in line with the totals from the point-scored event and zeroes them
 * on rematch.
 */
using TMPro;
using UnityEngine;

public class ScoreUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI Player1ScoreTMP;
    [SerializeField] private TextMeshProUGUI Player2ScoreTMP;

    private void Start() {
        DOTSEventsMonoBehaviour.Instance.OnPointScoredEvent += DOTSEventsMonoBehaviour_OnPointScoredEvent;
        DOTSEventsMonoBehaviour.Instance.OnRematchEvent += DOTSEventsMonoBehaviour_OnRematchEvent;
    }

    private void OnDestroy() {
        DOTSEventsMonoBehaviour.Instance.OnPointScoredEvent -= DOTSEventsMonoBehaviour_OnPointScoredEvent;
        DOTSEventsMonoBehaviour.Instance.OnRematchEvent -= DOTSEventsMonoBehaviour_OnRematchEvent;
    }

    private void DOTSEventsMonoBehaviour_OnPointScoredEvent(object sender, DOTSEventsMonoBehaviour.OnPointScoredEventArgs e) {
        // The event carries running totals rather than a change, so the labels simply copy them.
        UpdateScore(e.Player1Score, e.Player2Score);
    }

    private void DOTSEventsMonoBehaviour_OnRematchEvent(object sender, System.EventArgs e) {
        // A rematch starts from 0–0, so both labels reset at once without waiting for a point
        // event.
        UpdateScore(0, 0);
    }

    /// <summary>
    /// Overwrites both labels with the given values on every call and can also be called from
    /// outside this class.
    /// </summary>
    public void UpdateScore(int player1Score, int player2Score) {
        Player1ScoreTMP.text = player1Score.ToString();
        Player2ScoreTMP.text = player2Score.ToString();
    }
}
