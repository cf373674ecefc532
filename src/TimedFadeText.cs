/*
 * Fade shows a message at the material's starting alpha for liveTime seconds, then fades it over
 * fadeTime seconds and clears it; calling Fade again restarts the cycle from full alpha. Without a
 * material on the GUIText the component disables itself.
 */
using UnityEngine;

[System.Serializable]
[RequireComponent(typeof(GUIText))]
[AddComponentMenu("Shooter Engine/GUI/Timed Fade Text")]

public class TimedFadeText : MonoBehaviour
{
    public float liveTime = 5;
    public float fadeTime = 2;

    private GUIText gui;
    private float time;
    private float startAlpha = 1;

    private bool isFading;
    private bool fade;

    public void Awake()
    {
        gui = GetComponent<GUIText>();

        if (!gui.material)
        {
            Debug.Log("TimedFadeText script requires a material assigned to GUIText component!");
            enabled = false;
        }
        else
        {
            startAlpha = gui.material.color.a;
        }
    }

    public void Update()
    {
        if (fade) time += Time.deltaTime;

        if(isFading)
        {
            // After the fade ends, ResetText zeroes time, so the alpha set below returns to
            // startAlpha on the now-empty text.
            if (time >= fadeTime) ResetText();

            float alpha = CalculateAlpha();
            Color newColor = gui.material.color;
            newColor.a = alpha;
            gui.material.color = newColor;
        }
        else
        {
            if(time >= liveTime)
            {
                isFading = true;
                time = 0;
            }
        }
    }

    public void Fade(string textToDisplay)
    {
        ResetText();
        gui.text = textToDisplay;

        fade = true;
    }

    public void ResetText()
    {
        gui.text = "";

        float alpha = startAlpha;
        Color newColor = gui.material.color;
        newColor.a = alpha;

        gui.material.color = newColor;

        fade = false;
        time = 0;
        isFading = false;
    }

    public float CalculateAlpha()
    {
        // Remaining fraction of the fade, smoothed: with fadeTime 2 and time 0.5, percent is 0.75
        // and alpha is 0.84375 of startAlpha.
        float percent = Mathf.Clamp01((fadeTime - time) / fadeTime);
        return Mathf.SmoothStep(0, startAlpha, percent);
    }
}
