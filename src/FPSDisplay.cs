/*
 * Draws a smoothed frame time and frame rate as white text in the top-right corner on each GUI
 * pass, using a running average that Update maintains.
 */
using UnityEngine;
 
public class FPSDisplay : MonoBehaviour
{
    float deltaTime = 0.0f;
    private string[] _textFPS;
    public int _maxFPSStrLength = 500;

    void Start()
    {
        _textFPS = new string[_maxFPSStrLength+1];
    }

    void Update()
    {
        // Moves the average 10% of the way toward the latest frame time, for example 0.016 +
        // (0.026 − 0.016) × 0.1 = 0.017 s.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
    }

    void OnGUI()
    {
        int w = Screen.width, h = Screen.height;

        GUIStyle style = new GUIStyle();

        // Uses integer math, so a 1080-pixel-high screen gives a 21-pixel strip and a 21-point
        // font.
        Rect rect = new Rect(0, 0, w, h * 2 / 100);
        style.alignment = TextAnchor.UpperRight;
        style.fontSize = h * 2 / 100;
        style.normal.textColor = new Color (1.0f, 1.0f, 1.0f, 1.0f);
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;

        _textFPS[_maxFPSStrLength] = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
        GUI.Label(rect, _textFPS[_maxFPSStrLength], style); 
    }
}
