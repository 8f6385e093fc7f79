/*
 * Plays a vertical sprite-sheet animation on this object's material by moving the main texture
 * offset one frame at a time. Start records the start time and the per-frame scale; Update turns
 * elapsed time into a frame number at fps and rewrites offset and scale only when that number
 * changes. Frames below initialAppearFrames play once in order. After that, frame 40 is held,
 * broken now and then by a short glitch that steps into the final frames and back.
 */
using UnityEngine;

public class EstablishingAnimationPlayer : MonoBehaviour
{
    private int noOfFrames = 43;
    private float initialAppearFrames = 40;
    private Vector2 size;
    private Renderer myRenderer;

    private int fps = 32;

    private float startTime;
    private int lastIndex;

    private bool performGlitch;
    private int glitchIndex;

    private Vector2 offset = new Vector2(0, 0);

    private int glitchDirection = 1;

    void Start()
    {
        startTime = Time.timeSinceLevelLoad;
        // The sheet is split into noOfFrames equal strips, so each frame covers 1/43 of the
        // texture height and frame i starts at i/43.
        size = new Vector2(1, 1f/noOfFrames);
    }

    void Update()
    {
        // Counts whole frames elapsed since Start; for example, 1.5 seconds at 32 fps gives index
        // 48.
        int index = (int) ((Time.timeSinceLevelLoad - startTime) * fps);
        if (index != lastIndex)
        {
            if (index < initialAppearFrames)
            {
                offset = new Vector2(0, size.y*index);
            }
            else if (performGlitch)
            {
                // The glitch plays frames 41 and 42, then back to 40, since 40 + 2 reaching the
                // last frame, 42, sets the direction to -1.
                glitchIndex += glitchDirection;

                if (initialAppearFrames + glitchIndex == noOfFrames - 1)
                {
                    glitchDirection = -1;
                }

                // Once the glitch has walked back to zero, the held frame resumes and glitchIndex
                // is already 0 for the next glitch.
                if (glitchIndex == 0)
                {
                    performGlitch = false;
                }

                offset = new Vector2(0, size.y * (initialAppearFrames + glitchIndex));
            }
            else
            {
                offset = new Vector2(0, size.y * initialAppearFrames);
                // This is rolled once per frame change, so at 32 fps a glitch starts about every
                // three seconds on average.
                if (Random.value < 0.01)
                {
                    performGlitch = true;
                    glitchDirection = 1;
                }
            }

            myRenderer = GetComponent<Renderer>();
            myRenderer.material.SetTextureOffset("_MainTex", offset);
            myRenderer.material.SetTextureScale("_MainTex", size);
            lastIndex = index;
        }
    }
}
