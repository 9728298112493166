using UnityEngine;

/// <summary>
/// Drives a LineRenderer as a trailing tail. Each frame the last point snaps to targetDir, and each
/// earlier point eases with SmoothDamp toward its neighbour, offset along targetDir's right axis.
/// Each point then wobbles along a sine term.
/// </summary>
public class ProcedualTail : MonoBehaviour
{
    public int length;
    public LineRenderer line;
    public Vector3[] segmentPoses;
    public Vector3[] segmentsVelocity;

    public Transform targetDir;
    public float targetDistance;
    public float smoothSpeedMax;
    public float smoothSpeedMin;
    public float maxVel;
    public float sinIntensity;

    void Start()
    {
        // Update writes index length - 1, so length must be at least 1, and Start must run before
        // Update.
        line.positionCount = length;
        segmentPoses = new Vector3[length];
        segmentsVelocity = new Vector3[length];
    }

    void Update()
    {
        segmentPoses[length - 1] = targetDir.position;

        // Walking from the tail end backwards lets each point follow the neighbour already moved
        // this frame.
        for (int i = length - 2; i >= 0; i--)
        {
            Vector3 segmentDir = (segmentPoses[i] - segmentPoses[i + 1]).normalized;
            float segmentDist = (segmentPoses[i] - segmentPoses[i + 1]).magnitude;
            // Smooth time moves from smoothSpeedMax toward smoothSpeedMin as the gap nears maxVel,
            // and is clamped beyond it.
            segmentPoses[i] = Vector3.SmoothDamp(segmentPoses[i],
                segmentPoses[i + 1] + targetDir.right * targetDistance,
                ref segmentsVelocity[i], Mathf.Lerp(smoothSpeedMax, smoothSpeedMin, segmentDist / maxVel));

            // The point's own height sets the sine's frequency, so points at different heights
            // wobble out of step.
            float moveDist = Mathf.Sin(Time.timeSinceLevelLoad * segmentPoses[i].y) * sinIntensity;
            segmentPoses[i] += new Vector3(moveDist * segmentDir.x, moveDist * segmentDir.y);
        }

        line.SetPositions(segmentPoses);
    }
}
