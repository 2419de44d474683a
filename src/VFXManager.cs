/*
 * Plays one reused particle effect wherever a point is scored, rotating it by which side of x = 0
 * the score happened on.
 */
using UnityEngine;

public class VFXManager : MonoBehaviour
{
    [SerializeField] private ParticleSystem scoredVFXPrefab;

    private ParticleSystem scoredVFXCache;

    private void Start()
    {
        DOTSEventsMonoBehaviour.Instance.OnPointScoredEvent += DOTSEventsMonoBehaviour_OnPointScoredEvent;
    }

    private void OnDestroy()
    {
        DOTSEventsMonoBehaviour.Instance.OnPointScoredEvent -= DOTSEventsMonoBehaviour_OnPointScoredEvent;
    }

    private void DOTSEventsMonoBehaviour_OnPointScoredEvent(object sender, DOTSEventsMonoBehaviour.OnPointScoredEventArgs e) {
        SpawnScoredVFX(e.ScorePosition);
    }

    public void SpawnScoredVFX(Vector3 scorePosition) {
        // A negative x gives −45 degrees around z; zero or positive gives 135, exactly 180 degrees
        // apart.
        float zRotation = scorePosition.x < 0 ? -45 : 135; 

        // The first call instantiates the prefab at the score position; later calls reactivate,
        // move and replay the cached instance.
        if (scoredVFXCache == null) {
            GameObject vfxInstance = Instantiate(scoredVFXPrefab.gameObject, scorePosition, Quaternion.identity);
            scoredVFXCache = vfxInstance.GetComponent<ParticleSystem>();
        }
        else {
            scoredVFXCache.gameObject.SetActive(true);
            scoredVFXCache.transform.position = scorePosition;
            scoredVFXCache.Play();
        }

        // The angle is applied after both branches, so a new instance and a reused one get the
        // same z rotation while x and y are kept.
        scoredVFXCache.gameObject.transform.eulerAngles =
                new Vector3(scoredVFXCache.gameObject.transform.eulerAngles.x,
                            scoredVFXCache.gameObject.transform.eulerAngles.y,
                            zRotation);
    }
}
