/*
 * Moves this object to follow the camera with horizontal parallax, recomputed every physics step.
 */
using UnityEngine;

public class Background : MonoBehaviour
{
    public GameObject camera;
    float startpos;
    public float parallaxFactor;
    public Vector3 offset;
    
    // Start is called before the first frame update
    void Start()
    {
        startpos = transform.position.x;
    }

    void FixedUpdate()
    {
        // A factor of 0.5 with camera x at 10 shifts it 5 units from its start.
        float dist = (camera.transform.position.x * parallaxFactor);
        Vector3 pos = new Vector3(startpos + dist, camera.transform.position.y, transform.position.z);
        transform.position = pos;
    }
}
