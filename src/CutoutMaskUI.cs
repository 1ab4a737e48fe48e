/*
 * An Image that draws outside its mask instead of inside, by rendering with a copy of its material
 * whose stencil test is NotEqual.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Use the mask image as cutout.
/// </summary>
public class CutoutMaskUI : Image
{
    private Material cutoutMaskMat;
    private Material lastMaterial;

    public override Material materialForRendering
    {
        get {
            // The copy is rebuilt only when the base material changes, and the old copy destroyed;
            // otherwise the same instance is returned every frame.
            if ((cutoutMaskMat == null) || (lastMaterial != base.materialForRendering)) {
                if (cutoutMaskMat != null) {
                    Destroy(cutoutMaskMat);
                }
                cutoutMaskMat = new Material(base.materialForRendering);
                cutoutMaskMat.SetInt("_StencilComp", (int)UnityEngine.Rendering.CompareFunction.NotEqual);
                lastMaterial = base.materialForRendering;
            }

            return cutoutMaskMat;
        }
    }
}
