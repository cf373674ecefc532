/*
 * Shows frame time, frames per second and a running average in the GUIText, refreshed once per
 * second of real time, so time scale does not affect it.
 */
using UnityEngine;

[System.Serializable]
[ExecuteInEditMode]

public class ShowFps : MonoBehaviour
{
    private GUIText gui;
    private float updateInterval = 1;
    private double lastInterval;
    private int frames = 0;
    private int framesavtick = 0;
    private float framesav = 0;

    public void Start()
    {
        gui = GetComponent<GUIText>();
        lastInterval = Time.realtimeSinceStartup;
        frames = 0;
        framesav = 0;
    }

    public void Update()
    {
        if (!GameStatus.showFps)
        {
            gui.text = "";
            return;
        }

        ++frames;
        float timeNow = Time.realtimeSinceStartup;
        if (timeNow > lastInterval + updateInterval)
        {
            // Frames over real elapsed time: 120 frames in 1.5 s gives 80 FPS and 12.5 ms; the
            // average weights each interval equally.
            float fps = (float)(frames / (timeNow - lastInterval));
            float ms = 1000.0f / Mathf.Max(fps, 0.00001f);
            ++framesavtick;
            framesav += fps;
            float fpsav = framesav / framesavtick;
            gui.text = ms.ToString("f1") + " ms, " + fps.ToString("f2") + " FPS, " + fpsav.ToString("f2") + " AvgFPS";

           frames = 0;
            lastInterval = timeNow;
        }
    }
}
