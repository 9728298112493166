/*
 * Waits timeout seconds of real time from Start, then reports a timeout through LeanTest if its
 * tests have not finished.
 */
using System.Collections;
using UnityEngine;

public class LeanTester : MonoBehaviour
{
    public float timeout = 15.0f;

    public void Start()
    {
        StartCoroutine(timeoutCheck());
    }

    private IEnumerator timeoutCheck()
    {
        // Real time ignores timeScale, so a paused game still times out.
        float pauseEndTime = Time.realtimeSinceStartup + timeout;
        while (Time.realtimeSinceStartup < pauseEndTime)
        {
            yield return 0;
        }
        if (!LeanTest.testsFinished)
        {
            Debug.Log(LeanTest.formatB("Tests timed out!"));
            LeanTest.overview();
        }
    }
}
