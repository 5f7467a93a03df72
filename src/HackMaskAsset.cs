/*
 * Lets the player target hackable objects with a ray cast from the motor's camera on every Tick,
 * and hacks the current target when the ability is pressed. The runtime remembers one target and
 * its highlight, and moves the highlight only when the target changes. It clears both when the
 * camera is missing or the mask is unequipped.
 */
using UnityEngine;

[CreateAssetMenu(menuName="MASK/Hack")]
public class HackMaskAsset : MaskAsset
{
    public LayerMask hackLayer;
    public float rayDistance = 3.5f;

    public override IMaskRuntime CreateRuntime() => new Runtime(this);

    class Runtime : IMaskRuntime
    {
        private readonly HackMaskAsset data;
        private IHackable current;
        private IHighlightable highlight;

        public Runtime(HackMaskAsset d){ data = d; }

        public void OnEquip(IPlayerMotor motor) { }
        public void OnUnequip(IPlayerMotor motor){ SetTarget(null); }

        public void Tick(IPlayerMotor motor, float dt)
        {
            var cam = motor.Cam;
            if (!cam) { SetTarget(null); return; }

            Ray r = new Ray(cam.transform.position, cam.transform.forward);
            if (Physics.Raycast(r, out var hit, data.rayDistance, data.hackLayer))
            {
                // The ray may hit a child collider, so the hackable is searched for on it and its
                // parents. A hit with no hackable clears the target.
                var h = hit.collider.GetComponentInParent<IHackable>();
                SetTarget(h);
            }
            else SetTarget(null);
        }

        public void OnAbilityPressed(IPlayerMotor motor)
        {
            if (current == null) return;
            if (!current.CanHack(motor)) return;
            current.Hack(motor);   // 这里会改变 motor 的数值/状态
        }

        public void OnAbilityReleased(IPlayerMotor motor){}

        void SetTarget(IHackable next)
        {
            // Returning early for the same target stops the highlight from being toggled off and
            // on again every frame.
            if (current == next) return;

            highlight?.SetHighlighted(false);
            current = next;
            highlight = null;

            // Only a target that is a Component can supply a highlight, found on that target or
            // its parents.
            var comp = current as Component;
            if (comp != null)
                highlight = comp.GetComponentInParent<IHighlightable>();

            highlight?.SetHighlighted(true);
        }
    }
}
