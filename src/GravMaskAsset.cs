/*
 * Lowers gravity while this mask is equipped, and lowers it further when Space is held during a
 * fall. OnEquip caches the concrete FPSMotor so that Tick can read its holdGravityBoost, which a
 * hacked gravity boost sets. Tick rewrites the multiplier every frame, and OnUnequip restores 1.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "MASK/Grav")]
public class GravMaskAsset : MaskAsset
{
    [Range(0.1f, 1f)] public float lowGravity = 0.45f;   // 装备后的默认重力倍率
    [Range(0.05f, 1f)] public float holdGravity = 0.15f; // 按住空格下落时更慢（缓降感）

    public override IMaskRuntime CreateRuntime() => new Runtime(this);

    class Runtime : IMaskRuntime
    {
        private readonly GravMaskAsset data;
        private FPSMotor fpsMotor;

        public Runtime(GravMaskAsset d){ data = d; }

        public void OnEquip(IPlayerMotor motor)
        {
            fpsMotor = motor as FPSMotor;
            if (fpsMotor == null)
            {
                fpsMotor = motor.Transform.GetComponent<FPSMotor>();
            }
            // 装备时立刻把重力设为 low
            motor.SetGravityMultiplier(data.lowGravity);
        }

        public void OnUnequip(IPlayerMotor motor)
        {
            motor.SetGravityMultiplier(1f);
        }

        public void Tick(IPlayerMotor motor, float dt)
        {
            // 只在空中且下落时生效
            bool falling = !motor.IsGrounded && motor.Velocity.y < 0f;

            // 按住空格：更慢（缓降）——只在下落时才缓降
            if (Input.GetKey(KeyCode.Space) && falling)
            {
                // 应用强化：holdGravityBoost 减少主动缓降时的重力倍率
                float boost = fpsMotor != null ? fpsMotor.holdGravityBoost : 0f;
                // The hack boost is subtracted from the hold multiplier, and the result is floored
                // at 0.01 so gravity never reaches zero or reverses. For example, 0.15 − 0.05
                // gives 0.10, while a boost of 0.2 gives 0.01.
                float finalHoldGravity = Mathf.Max(0.01f, data.holdGravity - boost);
                motor.SetGravityMultiplier(finalHoldGravity);
            }
            else
            {
                // 其他情况：保持 low
                motor.SetGravityMultiplier(data.lowGravity);
            }
        }

        public void OnAbilityPressed(IPlayerMotor motor) { }
        public void OnAbilityReleased(IPlayerMotor motor) { }
    }
}
