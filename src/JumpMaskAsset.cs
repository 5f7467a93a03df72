/*
 * Grants extra air jumps while equipped by setting the motor's count on equip and resetting it to
 * zero on unequip. It has no per-frame or button logic.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "MASK/Jump")]
public class JumpMaskAsset : MaskAsset
{
    public int extraAirJumps = 1;
    public override IMaskRuntime CreateRuntime() => new Runtime(this);

    class Runtime : IMaskRuntime
    {
        private readonly JumpMaskAsset data;
        public Runtime(JumpMaskAsset d){ data = d; }
        public void OnEquip(IPlayerMotor motor)   => motor.SetExtraAirJumps(data.extraAirJumps);
        public void OnUnequip(IPlayerMotor motor) => motor.SetExtraAirJumps(0);
        public void Tick(IPlayerMotor motor, float dt) { }
        public void OnAbilityPressed(IPlayerMotor motor) { }
        public void OnAbilityReleased(IPlayerMotor motor) { }
    }
}
