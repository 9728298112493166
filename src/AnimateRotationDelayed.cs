/*
 * A MonoBehaviour whose per-frame Update runs with an empty body.
 */
using UnityEngine;

public class AnimateRotationDelayed : MonoBehaviour
{
    private void Update()
    {
    }
}
