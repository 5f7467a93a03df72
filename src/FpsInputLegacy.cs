/*
 * Implements IFpsInput by polling the legacy Input Manager on each read: raw movement axes,
 * smoothed mouse look, the Jump button's press frame, and left Shift held.
 */
using UnityEngine;

public class FpsInputLegacy : MonoBehaviour, IFpsInput
{
    public Vector2 Move
    {
        get
        {
            return new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
        }
    }

    public Vector2 Look
    {
        get
        {
            return new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
        }
    }

    public bool JumpPressed
    {
        get
        {
            return Input.GetButtonDown("Jump");
        }
    }

    public bool SprintHeld
    {
        get
        {
            return Input.GetKey(KeyCode.LeftShift);
        }
    }
}
