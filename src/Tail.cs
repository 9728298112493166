/*
 * Builds a chain of transforms, each a child of the one before, and lets each link's forward ease
 * toward its parent's forward while the root looks at target. Outside play mode OnValidate
 * schedules Create through Invoke, so changing count rebuilds the chain.
 */
using UnityEngine;

public class Tail : MonoBehaviour
{
    [Tooltip("Tail look target")]
    public Transform target;
    [Tooltip("Tail links")]
    public Transform[] links;
    [Tooltip("Total links count")]
    public int count = 10;
    [Tooltip("Single link rotate time")]
    public float delay = 0.1f;
    [Tooltip("Link forwards")]
    public Vector3[] forwards;
    [Tooltip("Link forward velocities")]
    public Vector3[] velocities;

    void OnValidate()
    {
        if (Application.isPlaying) return;
        var scene = gameObject.scene; // hack: to dirty scene on coponent value change
        this.Invoke(nameof(Create), 0);
    }

    void Create()
    {
        // Destroying the first link takes the rest, each a child of the one before.
        if (links != null && links.Length > 0 && links[0] != null)
            Destroy(links[0].gameObject);

        links = new Transform[count];
        forwards = new Vector3[count];
        velocities = new Vector3[count];
        var parent = transform;
        for (var i = 0; i < count; ++i)
        {
            links[i] = new GameObject("Link " + i).transform;
            // Each link is placed one unit behind its parent along the parent's forward axis.
            links[i].position = parent.position - parent.forward;
            links[i].rotation = parent.rotation;
            links[i].parent = parent;
            forwards[i] = links[i].forward;
            parent = links[i];
        }
    }

    void Update()
    {
        transform.LookAt(target);

        // SmoothDamp uses delay as its smoothing time and keeps one velocity per link; each link
        // follows its parent, so the lag builds up toward the tip.
        for (var i = 0; i < count; ++i)
            links[i].forward = forwards[i] = Vector3.SmoothDamp(forwards[i], links[i].parent.forward, ref velocities[i], delay);
    }
}
