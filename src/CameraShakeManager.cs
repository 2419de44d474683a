/*
 * Shakes the Cinemachine camera whenever a point is scored. The handler sets the Perlin noise
 * gains, and a coroutine sets them back to zero once the given duration has passed.
 */
using System.Collections;
using Unity.Cinemachine;
using UnityEngine;

public class CameraShakeManager : MonoBehaviour
{
    public static CameraShakeManager Instance { get; private set; }

    [SerializeField] private CinemachineCamera virtualCamera;
    private CinemachineBasicMultiChannelPerlin perlin;

    [SerializeField] private float attackAmplitude;
    [SerializeField] private float attackFrequency;
    [SerializeField] private float attackDuration;

    private void Awake()
    {
        Instance = this;

        perlin = virtualCamera.GetComponent<CinemachineBasicMultiChannelPerlin>();
    }

    /// <summary>
    /// Subscribing here, after the scene's Awake calls have run, relies on
    /// DOTSEventsMonoBehaviour.Instance already being set.
    /// </summary>
    private void Start()
    {
        DOTSEventsMonoBehaviour.Instance.OnPointScoredEvent += DOTSEventsMonoBehaviour_OnPointScoredEvent;
    }

    private void OnDestroy()
    {
        DOTSEventsMonoBehaviour.Instance.OnPointScoredEvent -= DOTSEventsMonoBehaviour_OnPointScoredEvent;
    }

    private void DOTSEventsMonoBehaviour_OnPointScoredEvent(object sender, DOTSEventsMonoBehaviour.OnPointScoredEventArgs e)
    {
        ShakeCamera(attackAmplitude, attackFrequency, attackDuration);
    }

    public void ShakeCamera(float amplitude, float frequency, float duration)
    {
        perlin.AmplitudeGain = amplitude;
        perlin.FrequencyGain = frequency;

        // Each shake starts its own coroutine. If shakes overlap, the first one to run out sets
        // the gains to zero even while a later shake is still meant to be running.
        StartCoroutine(ResetShake(duration));
    }

    private IEnumerator ResetShake(float duration)
    {
        yield return new WaitForSeconds(duration);
        perlin.AmplitudeGain = 0;
        perlin.FrequencyGain = 0;
    }
}
