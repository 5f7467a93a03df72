/*
 * Defines a dash ability whose tuning values live on a ScriptableObject, and builds a runtime that
 * holds the per-equip state. The runtime keeps a cooldown timer and an air-charge count. Tick
 * counts the cooldown down and refills charges whenever the motor is grounded. OnAbilityPressed
 * checks both, then asks the motor for a horizontal dash along the input direction or the facing
 * direction.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "MASK/Dash")]
public class DashMaskAsset : MaskAsset
{
    [Header("Feel (Ghostrunner-like)")]
    public float dashSpeed = 24f;            // HORIZONTAL speed (m/s)  <- 不会飞天了
    public float dashDuration = 0.14f;       // seconds
    public float dashCooldown = 3f;          // seconds

    [Header("Air Dash")]
    public int airDashCharges = 1;           // 空中冲刺次数（通常 1 次）
    public bool groundDashUnlimited = true;  // 在地上冲刺时不消耗次数（可控制）

    public override IMaskRuntime CreateRuntime() => new Runtime(this);

    // -------- runtime instance --------
    private class Runtime : IMaskRuntime
    {
        private readonly DashMaskAsset data;
        /// <summary>
        /// Seconds left until the next dash. It can dip slightly below zero in Tick, and any value
        /// of zero or less counts as ready.
        /// </summary>
        private float cd;
        private int charges;

        public Runtime(DashMaskAsset data) { this.data = data; }

        public void OnEquip(IPlayerMotor motor)
        {
            cd = 0f;
            charges = data.airDashCharges;
        }

        public void OnUnequip(IPlayerMotor motor)
        {
            // nothing persistent to clean
        }

        public void Tick(IPlayerMotor motor, float dt)
        {
            // cooldown
            if (cd > 0f) cd -= dt;

            // refresh charges on ground
            if (motor.IsGrounded)
            {
                charges = data.airDashCharges;
            }
        }

        public void OnAbilityPressed(IPlayerMotor motor)
        {
            if (cd > 0f) return;

            // 空中冲刺次数限制：
            // - 在地面：如果 groundDashUnlimited=true 就不消耗次数；否则也要消耗
            // - 在空中：必须 charges>0 才允许 dash
            bool dashingOnGround = motor.IsGrounded && data.groundDashUnlimited;

            // With groundDashUnlimited set, a grounded dash skips the charge check. For example,
            // with airDashCharges 1, one air dash leaves charges at 0, and the next air press
            // returns here until Tick sees the ground again.
            if (!dashingOnGround)
            {
                if (charges <= 0) return; // out of air dashes
                charges--;
            }

            // 冷却
            cd = data.dashCooldown;

            // 方向：WASD 平面输入优先；没按就用平面前向
            Vector3 dashDir = motor.PlanarInputDir;
            // The squared-length threshold treats near-zero input as no input, so a player who is
            // standing still dashes the way they face.
            if (dashDir.sqrMagnitude < 0.0001f)
                dashDir = motor.PlanarForward;

            // ✅ 只给水平速度，不会飞天
            motor.Dash(dashDir, data.dashSpeed, data.dashDuration);
        }

        public void OnAbilityReleased(IPlayerMotor motor) { }
    }
}
