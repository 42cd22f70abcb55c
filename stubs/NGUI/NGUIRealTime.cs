// Stand-in for the NGUI UI library: the frame time NGUI animations run on. Like NGUI's, they
// ignore Time.timeScale, so a paused game (timeScale 0) still animates its popups.
using UnityEngine;

internal static class NGUIRealTime
{
    /// <summary>
    /// Seconds the current frame lasts, not scaled by Time.timeScale: the engine stand-in's frame
    /// length (the step of Time.realtimeSinceStartup).
    /// </summary>
    internal static float DeltaTime
    {
        get
        {
            return Engine.DeltaTime;
        }
    }
}
