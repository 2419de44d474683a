/*
 * Moves the player marker to the local player's top corner when the game starts, using the client
 * id stored on the GameClientDataSingleton in the client world.
 */
using Unity.Entities;
using Unity.NetCode;
using UnityEngine;

public class PlayerIndicator : MonoBehaviour
{
    [SerializeField] private RectTransform playerIndicator;

    private void Start()
    {
        DOTSEventsMonoBehaviour.Instance.OnGameStartedEvent += DOTSEventsMonoBehaviour_OnGameStartedEvent;
    }

    private void OnDestroy()
    {
        DOTSEventsMonoBehaviour.Instance.OnGameStartedEvent -= DOTSEventsMonoBehaviour_OnGameStartedEvent;
    }

    private void DOTSEventsMonoBehaviour_OnGameStartedEvent(object sender, System.EventArgs e)
    {
        // GetSingleton throws unless exactly one entity has this component, so the client data
        // must already exist when the game-started event fires.
        var clientId = ClientServerBootstrap.ClientWorld.EntityManager.CreateEntityQuery(typeof(GameClientDataSingleton)).GetSingleton<GameClientDataSingleton>().ClientId;
        // Client id 1 anchors the marker 125 px right of and 50 px below the top-left corner; any
        // other id mirrors it to 125 px left of the top-right corner.
        if (clientId == 1)
        {
            playerIndicator.anchorMin = new Vector2(0, 1);
            playerIndicator.anchorMax = new Vector2(0, 1);
            playerIndicator.anchoredPosition = new Vector2(125, -50);
        }
        else
        {
            playerIndicator.anchorMin = new Vector2(1, 1);
            playerIndicator.anchorMax = new Vector2(1, 1);
            playerIndicator.anchoredPosition = new Vector2(-125, -50);
        }
    }
}
