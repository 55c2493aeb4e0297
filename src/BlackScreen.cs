/*
 * Fades this UI element's CanvasRenderer alpha to fully shown or fully hidden over a given time,
 * then records in opaque whether it ended fully shown.
 */
using System.Collections;
using UnityEngine;

public class BlackScreen : MonoBehaviour
{
    public bool opaque;

    CanvasRenderer myRenderer;
    float timeToFade;
    int targetAlpha;
    int direction;

    void Awake()
    {
        opaque = true;
    }

    public void FadeIn(float time)
    {
        timeToFade = time;
        targetAlpha = 1;
        direction = 1;
        StartCoroutine(Fade());
    }

    public void FadeOut(float time)
    {
        timeToFade = time;
        targetAlpha = 0;
        direction = -1;
        StartCoroutine(Fade());
    }

    IEnumerator Fade()
    {
        if (myRenderer == null)
        {
            myRenderer = GetComponent<CanvasRenderer>();
        }
        float currentAlpha = myRenderer.GetAlpha();
        while (currentAlpha != targetAlpha)
        {
            // Alpha moves by direction/timeToFade per second, so a time of 2 changes it by 0.5 per
            // second; Clamp01 lands it exactly on 0 or 1 so the exact comparison in the loop can
            // end.
            float alphaToApply = Mathf.Clamp01(currentAlpha + (direction / timeToFade * Time.deltaTime));
            myRenderer.SetAlpha(alphaToApply);
            currentAlpha = myRenderer.GetAlpha();
            yield return null;
        }
        opaque = currentAlpha == 1;
    }
}
