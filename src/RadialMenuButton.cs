/*
 * Holds the pieces of one radial menu entry and marks it selected or unselected by setting the
 * Animator's "Select" bool.
 */
using UnityEngine;
using UnityEngine.UI;

public class RadialMenuButton : MonoBehaviour
{
    public Vector2 angleBounds = new Vector2(0, 180);

    public RectTransform iconTransform;

    public Image buttonIcon;

    public Animator animator;

    public Image selectionImage;

    [Magic.Helpers.I2Term]
    public string buttonName;


    public virtual void SelectButton()
    {
        // Requires animator to be assigned; the Animator controller must have a "Select" bool
        // parameter.
        this.animator.SetBool("Select", true);
    }

    public virtual void UnselectButton()
    {
        this.animator.SetBool("Select", false);
    }
}
