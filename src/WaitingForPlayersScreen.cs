/*
 * Hides the waiting-for-players panel when the game-started event fires; nothing in this class
 * shows it again.
 */
using System;
using UnityEngine;

public class WaitingForPlayersScreen : MonoBehaviour
{
    [SerializeField] private GameObject waitingForPlayersScreen;

    private void Start()
    {
        DOTSEventsMonoBehaviour.Instance.OnGameStartedEvent += DOTSEventsMonoBehaviour_OnGameStartedEvent;
    }

    private void OnDestroy()
    {
        DOTSEventsMonoBehaviour.Instance.OnGameStartedEvent -= DOTSEventsMonoBehaviour_OnGameStartedEvent;
    }

    private void DOTSEventsMonoBehaviour_OnGameStartedEvent(object sender, EventArgs e)
    {
        Hide();
    }

    private void Hide() {
        waitingForPlayersScreen.SetActive(false);
    }
}
