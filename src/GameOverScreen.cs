/*
 * Shows the end-of-match panel on the client and handles its rematch and exit buttons. A game-over
 * event fills in both scores and picks the victory or defeat view by comparing them with the local
 * player's id. Each rematch click flips a local flag and sends the new value to the server as an
 * RPC entity in the client world. A rematch event clears the flag and hides the panel, and the
 * other player disconnecting hides the rematch button. Handlers are added in Start and removed in
 * OnDestroy, so both event singletons must exist by then.
 */
using TMPro;
using Unity.Entities;
using Unity.NetCode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameOverScreen : MonoBehaviour
{
    [SerializeField] private GameObject container;
    [SerializeField] private GameObject victoryScreen;
    [SerializeField] private GameObject defeatScreen;
    [SerializeField] private TextMeshProUGUI player1ScoreTMP;
    [SerializeField] private TextMeshProUGUI player2ScoreTMP;
    [SerializeField] private Button rematchBtn;
    [SerializeField] private Sprite rematchButtonSprite;
    [SerializeField] private Sprite requestedRematchButtonSprite;
    [SerializeField] private Button exitBtn;

    /// <summary>
    /// Whether this client is currently asking for a rematch; each click flips it, the rematch
    /// event resets it to false, and the button sprite mirrors it.
    /// </summary>
    private bool requestedRematch = false;

    private void Awake() {
        rematchBtn.onClick.AddListener(() => {
            // A second click withdraws the request, so consecutive clicks send true, then false,
            // then true.
            requestedRematch = !requestedRematch;
            // An entity carrying SendRpcCommandRequest with RematchRpc is picked up by Netcode and
            // sent as an RPC.
            var entity = ClientServerBootstrap.ClientWorld.EntityManager.CreateEntity(typeof(RematchRpc), typeof(SendRpcCommandRequest));
            ClientServerBootstrap.ClientWorld.EntityManager.SetComponentData(entity, new RematchRpc {
                WantsToRematch = requestedRematch
            });

            SetRematchButtonSprite();
        });

        exitBtn.onClick.AddListener(() => {
            // Disconnect is skipped when the connection has already ended.
            if (!GameConnectionManager.Instance.IsDisconnected) {
                GameConnectionManager.Instance.Disconnect();
            }

            // Loads the lobby by scene name, which must match a scene included in the build.
            SceneManager.LoadScene("LobbyScene");
        });
    }

    private void Start() {
        DOTSEventsMonoBehaviour.Instance.OnGameOverEvent += DOTSEventsMonoBehaviour_OnGameOverEvent;
        DOTSEventsMonoBehaviour.Instance.OnRematchEvent += DOTSEventsMonoBehaviour_OnRematchEvent;
        GameConnectionManager.Instance.OnOtherPlayerDisconnectedEvent += GameConnectionManager_OnOtherPlayerDisconnectedEvent;
    }

    private void OnDestroy() {
        DOTSEventsMonoBehaviour.Instance.OnGameOverEvent -= DOTSEventsMonoBehaviour_OnGameOverEvent;
        DOTSEventsMonoBehaviour.Instance.OnRematchEvent -= DOTSEventsMonoBehaviour_OnRematchEvent;
        GameConnectionManager.Instance.OnOtherPlayerDisconnectedEvent -= GameConnectionManager_OnOtherPlayerDisconnectedEvent;
    }

    private void DOTSEventsMonoBehaviour_OnGameOverEvent(object sender, DOTSEventsMonoBehaviour.OnGameOverEventArgs e) {
        container.SetActive(true);

        player1ScoreTMP.text = e.Player1Score.ToString();
        player2ScoreTMP.text = e.Player2Score.ToString();

        // Victory needs a strictly higher score for the local player: 5–3 wins for player 1, 3–5
        // wins for player 2, and a tie such as 4–4 falls to the else branch and shows defeat on
        // both clients.
        if (((e.Player1Score > e.Player2Score) && GameManager.Instance.PlayerId == 1) ||
            ((e.Player1Score < e.Player2Score) && GameManager.Instance.PlayerId == 2))
        {
            victoryScreen.SetActive(true);
            defeatScreen.SetActive(false);
        }
        else
        {
            victoryScreen.SetActive(false);
            defeatScreen.SetActive(true);
        }
    }

    private void DOTSEventsMonoBehaviour_OnRematchEvent(object sender, System.EventArgs e) {
        // Clearing the flag means the next game over starts with the plain button sprite and no
        // pending request.
        requestedRematch = false;
        SetRematchButtonSprite();
        container.SetActive(false);
    }

    private void GameConnectionManager_OnOtherPlayerDisconnectedEvent(object sender, System.EventArgs e) {
        // Nothing in this class shows the button again once it is hidden here.
        rematchBtn.gameObject.SetActive(false);
    }

    /// <summary>
    /// Keeps the button image in step with requestedRematch; it runs after every toggle and after
    /// the rematch reset.
    /// </summary>
    private void SetRematchButtonSprite() {
        if (requestedRematch) {
            rematchBtn.image.sprite = requestedRematchButtonSprite;
        }
        else {
            rematchBtn.image.sprite = rematchButtonSprite;
        }
    }
}
