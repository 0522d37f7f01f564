using UnityEngine;

public class Sounds : MonoBehaviour
{
    public AudioClip dartHit;
    public AudioClip crowdBoo;

    public void PlayDartHit(Vector3 position, float volume)
    {
        AudioSource.PlayClipAtPoint(dartHit, position, volume);
    }

    // The crowd sits around the thrower, so the boo is heard at the camera.
    public void OnCrowdBooEvent()
    {
        AudioSource.PlayClipAtPoint(crowdBoo, Camera.main.transform.position);
    }
}
