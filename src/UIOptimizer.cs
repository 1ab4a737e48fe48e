/*
 * When it starts, it strips work from every Image, Canvas and GraphicRaycaster below it, inactive
 * ones included. This turns off sprite meshes, pixel-perfect snapping and all raycasting, so the
 * hierarchy no longer takes pointer input. Objects added afterwards are not changed.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIOptimizer : MonoBehaviour
{

    void Start()
    {
        Image[] images = GetComponentsInChildren<Image>(includeInactive: true);

        for (int i = 0; i < images.Length; i++) {
            images[i].useSpriteMesh = false;
        }

        Canvas[] canvases = GetComponentsInChildren<Canvas>(includeInactive: true);

        for (int i = 0; i < canvases.Length; i++) {
            canvases[i].pixelPerfect = false;
        }

        GraphicRaycaster[] graphicRaycasts = GetComponentsInChildren<GraphicRaycaster>(includeInactive: true);

        for (int i = 0; i < graphicRaycasts.Length; i++) {
            graphicRaycasts[i].enabled = false;
        }

        // Turning off raycastTarget as well keeps the images out of raycasts run by any raycaster
        // outside this hierarchy.
        foreach (var item in images) {
            item.raycastTarget = false;
        }
    }
}
