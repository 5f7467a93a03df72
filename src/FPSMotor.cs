/*
 * Moves a CharacterController from player input for first-person control: walking and sprinting,
 * buffered jumps with coyote time and a limited number of air jumps, and dashes that leave
 * decaying momentum. Update is the single per-frame pipeline. It refreshes ground state, handles a
 * buffered jump, advances the dash timer, and computes the wish direction and sprint state. It
 * then blends input velocity with dash momentum, applies gravity, calls Move, and finally checks
 * boost expiry and footsteps. Other components change its behaviour through public setters, a
 * stack of speed overrides and temporary boost fields, and listen to its events for sound and
 * camera effects. While DialogueManager reports active dialogue, jump, movement, sprint and dash
 * input are ignored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
public class FPSMotor : MonoBehaviour, IPlayerMotor
{
    [Header("Move")]
    public float baseMoveSpeed = 6f;
    public float sprintSpeed = 9f;
    public float acceleration = 35f;
    /// <summary>
    /// Rate at which movePlanarVel approaches the target while airborne. Going from 0 to 6 m/s
    /// takes about 0.33 s at 18, against about 0.17 s on the ground at 35.
    /// </summary>
    public float airAcceleration = 18f;

    [Header("Jump")]
    public float jumpHeight = 1.35f;
    /// <summary>
    /// A jump pressed this many seconds after leaving the ground still counts as a ground jump and
    /// uses up no air jump.
    /// </summary>
    public float coyoteTime = 0.1f;
    /// <summary>
    /// A press made up to this long before landing is remembered and fires on the landing frame.
    /// </summary>
    public float jumpBufferTime = 0.1f;
    [Tooltip("Prevents 'ground double tap' from consuming air jump immediately due to buffering.")]
    public float minAirJumpDelay = 0.05f;
    /// <summary>多段跳最大次数（不含地面第一次起跳）。例如 2 = 地面起跳 + 2 次空中跳 = 三段跳。</summary>
    int extraAirJumpsMax;
    /// <summary>
    /// Refilled to TotalExtraAirJumps on every grounded frame and reduced by one for each air jump.
    /// </summary>
    int extraAirJumpsRemaining;

    /// <summary>面具等设置的最大额外空中跳次数（不含钩锁强化 Hack）</summary>
    public int ExtraAirJumpsMax => extraAirJumpsMax;

    /// <summary>面具上限 + Hack 强化中的额外跳次</summary>
    public int TotalExtraAirJumps => extraAirJumpsMax + extraAirJumpsBoost;

    [Header("Gravity")]
    [Range(0.1f, 2f)] public float gravityMultiplier = 1f;
    /// <summary>
    /// Replaces any downward velocity while grounded so the controller keeps pressing into the
    /// floor. Gravity is still added afterwards, so each grounded Move has a vertical speed of
    /// about -2 minus g times dt.
    /// </summary>
    public float groundedStickForce = -2f;

    [Header("Dash Core")]
    [Tooltip("If true, you can slightly influence movement during dash via WASD.")]
    public bool allowSteerDuringDash = false;
    [Range(0f, 1f)] public float dashSteerStrength = 0.25f; // 0..1 (only used if allowSteerDuringDash)

    [Header("Dash Inertia (Ghostrunner-like)")]
    [Range(0f, 1f)] public float dashEndRetention = 0.65f; // 0..1
    [Tooltip("How fast the retained dash momentum decays (m/s^2). Higher = stops sooner.")]
    public float postDashFriction = 16f; // m/s^2 applied to dashMomentum when not dashing
    [Tooltip("Optional planar speed cap (set very high to disable).")]
    public float planarSpeedCap = 999f; // keep large to disable

    [Header("Boost (Hack 强化 - 只能拥有一种)")]
    [HideInInspector] public int currentBoostType; // (int)HackableBoost.BoostType: 0=None, 1=DashBoost, 2=JumpBoost, 3=GravityBoost
    [HideInInspector] public float dashSpeedBoost;
    [HideInInspector] public float dashDurationBoost;
    [HideInInspector] public float jumpHeightBoost;
    [HideInInspector] public int extraAirJumpsBoost;
    [HideInInspector] public float holdGravityBoost;
    /// <summary>
    /// The absolute Time.time at which Update calls ClearHackBoost. A value of 0 means the boost
    /// has no timed end.
    /// </summary>
    float boostExpiryTime;
    
    // Additional move speed overrides (stack-based)
    readonly List<Func<float>> speedOverrides = new List<Func<float>>();

    [Header("Footsteps")]
    public float stepDistance = 2f; // 每走约 stepDistance 米播放一次脚步声

    [Header("Refs")]
    public Camera cam;
    public MonoBehaviour inputSourceBehaviour;

    IFpsInput input;

    CharacterController cc;
    /// <summary>
    /// Horizontal distance in metres covered on the ground since the last Footstep event.
    /// </summary>
    float stepAccum;

    Vector3 velocity;
    /// <summary>
    /// The input-driven horizontal velocity, kept separate from dashMomentum so acceleration
    /// smooths only the input part. The two are added together just before Move.
    /// </summary>
    Vector3 movePlanarVel;

    float lastGroundedTime;
    /// <summary>
    /// -999 makes the buffer check fail until the first real press.
    /// </summary>
    float lastJumpPressedTime = -999f;
    bool wasGrounded;
    /// <summary>
    /// Seconds spent airborne, reset on each grounded frame and compared with minAirJumpDelay.
    /// </summary>
    float timeSinceUngrounded;

    // Dash internal
    float dashTimer;
    Vector3 dashDir;
    float dashSpeed;

    bool wasDashing;
    Vector3 dashMomentum;   // "赋带速度"

    // Latest WASD-driven direction in world XZ (unit or clamped)
    Vector3 planarInputDir;
    /// <summary>
    /// The last input direction with non-zero length, used by Dash when it is given no direction.
    /// Awake sets it to the facing direction.
    /// </summary>
    Vector3 lastNonZeroPlanarDir;

    public Transform Transform => transform;
    public Camera Cam => cam;

    public bool IsGrounded => cc.isGrounded;
    /// <summary>
    /// Reports the controller's actual motion from its last Move, after collisions, not the
    /// internal velocity field.
    /// </summary>
    public Vector3 Velocity => cc.velocity;

    public Vector3 PlanarForward
    {
        get
        {
            Vector3 f = cam ? cam.transform.forward : transform.forward;
            f.y = 0;
            // Falls back to transform.forward when the camera looks almost straight up or down and
            // its flattened forward has nearly zero length.
            return f.sqrMagnitude < 0.0001f ? transform.forward : f.normalized;
        }
    }
    
    /// <summary>WASD input this frame in world XZ (not dash/wall/momentum blended).</summary>
    public Vector3 PlanarInputDir => planarInputDir;

    public event Action Jumped;
    public event Action AirJumped;
    public event Action Landed;
    public event Action Dashed;
    public event Action Footstep;
    public event Action<bool> SprintChanged; // true = 开始疾跑, false = 停止疾跑

    bool isSprinting;
    public bool IsSprinting => isSprinting;

    void Awake()
    {
        cc = GetComponent<CharacterController>();
        input = inputSourceBehaviour as IFpsInput;

        if (input == null)
            Debug.LogError("FPSMotor: inputSourceBehaviour must implement IFpsInput.");

        if (!cam) cam = GetComponentInChildren<Camera>();

        wasGrounded = cc.isGrounded;
        if (wasGrounded)
        {
            lastGroundedTime = Time.time;
            extraAirJumpsRemaining = TotalExtraAirJumps;
        }

        planarInputDir = Vector3.zero;
        lastNonZeroPlanarDir = PlanarForward;
        velocity = Vector3.zero;
        movePlanarVel = Vector3.zero;
        dashMomentum = Vector3.zero;
        wasDashing = false;
        isSprinting = false;
    }

    void Update()
    {
        float dt = Time.deltaTime;
        bool grounded = cc.isGrounded;

        if (grounded)
        {
            lastGroundedTime = Time.time;
            timeSinceUngrounded = 0f;
            // Because this refill happens on every grounded frame, a change from SetExtraAirJumps
            // or a boost applies at the next landing at the latest.
            extraAirJumpsRemaining = TotalExtraAirJumps;

            // Landed fires only on the frame grounded changes from false to true.
            if (!wasGrounded)
                Landed?.Invoke();
        }
        else
        {
            timeSinceUngrounded += dt;
        }

        wasGrounded = grounded;

        // Cache jump input event
        bool dlgBlocking = DialogueManager.Instance != null && DialogueManager.Instance.IsDialogueActive;
        // Only the press time is stored. TryHandleJump uses it while it is within jumpBufferTime,
        // so a press just before landing still jumps on the landing frame.
        if (!dlgBlocking && input != null && input.JumpPressed)
            lastJumpPressedTime = Time.time;

        // 多跳：地面跳 / 二段跳 / 回弹等
        // Use a small min delay for air jumps to avoid "ground double tap" triggering immediately on land due to buffering.
        TryHandleJump(grounded);

        // 位移技能：状态机
        if (dashTimer > 0f) dashTimer -= dt;
        // dashing becomes false once the timer reaches zero or below. The frame where it turns
        // false is caught below through wasDashing.
        bool dashing = dashTimer > 0f;

        // 1) 读取当前帧意图方向（WASD）作为水平目标（禁止对话时忽略 WASD）
        Vector3 wishDir = Vector3.zero;
        if (!dlgBlocking && input != null)
            wishDir = GetWishDir(input.Move);

        planarInputDir = wishDir;
        if (wishDir.sqrMagnitude > 0.0001f)
            lastNonZeroPlanarDir = wishDir;

        // Sprint detection (对话中不处理疾跑)
        bool nowSprinting = (!dlgBlocking && input != null && input.SprintHeld) && grounded && wishDir.sqrMagnitude > 0.01f;
        
        // Notify sprint state change
        if (nowSprinting != isSprinting)
        {
            // SprintChanged fires only when the state changes. For example, leaving the ground
            // while holding sprint ends the sprint and fires false.
            isSprinting = nowSprinting;
            SprintChanged?.Invoke(isSprinting);
        }

        // 2) Dash：生成"赋带速度"（dashMomentum）
        //    - Dash 结束时保留一定比例的速度，并在之后做摩擦衰减（像 Ghostrunner）
        if (wasDashing && !dashing)
        {
            // On the first frame after a dash, the retained momentum is set here and then, in the
            // else branch below, already loses one frame of friction.
            dashMomentum = dashDir * dashSpeed * dashEndRetention;
        }
        if (dashing)
        {
            // During a dash the full dash velocity replaces the momentum every frame, so input can
            // never turn it.
            dashMomentum = dashDir * dashSpeed;
        }
        else
        {
            dashMomentum = Vector3.MoveTowards(dashMomentum, Vector3.zero, postDashFriction * dt);
        }
        wasDashing = dashing;

        // 3) 目标速度 = WASD 意图
        float targetSpeed = GetTargetMoveSpeed();
        Vector3 targetVel = wishDir * targetSpeed;

        // 4) 水平速度逼近目标（Dash 中默认基本锁定，只给一点点可控权）
        float accel = grounded ? acceleration : airAcceleration;

        if (dashing)
        {
            if (allowSteerDuringDash)
            {
                // For example, on the ground 35 × 0.25 gives 8.75 m/s² of steering while dashing.
                float dashAccel = accel * Mathf.Clamp01(dashSteerStrength);
                movePlanarVel = Vector3.MoveTowards(movePlanarVel, targetVel, dashAccel * dt);
            }
            else
            {
                // Dash 内的控制：默认几乎锁死输入（像 Ghostrunner 的"冲刺中 WASD 不改线速度"）
                // 不更新 movePlanarVel -> 输入不影响本帧 dash 线速度
            }
        }
        else
        {
            movePlanarVel = Vector3.MoveTowards(movePlanarVel, targetVel, accel * dt);
        }

        // 5) 移动向量 = movePlanarVel + dashMomentum（关键：Dash 的"赋带速度"与输入速度叠加）
        Vector3 finalMove = movePlanarVel + dashMomentum;
        finalMove.y = 0f;

        // For example, with a cap of 10 a combined speed of 13 m/s is scaled down to 10 in the
        // same direction. The vertical part was zeroed first and is not affected.
        if (planarSpeedCap < 999f && finalMove.magnitude > planarSpeedCap)
            finalMove = finalMove.normalized * planarSpeedCap;

        // velocity 维持水平 + 垂直
        velocity.x = finalMove.x;
        velocity.z = finalMove.z;

        // 6) 重力
        if (grounded && velocity.y < 0f)
            velocity.y = groundedStickForce;

        // velocity.y carries over between frames, so gravity builds up while airborne.
        // Physics.gravity.y is negative.
        velocity.y += Physics.gravity.y * gravityMultiplier * dt;

        // 7) 实际移动
        var flags = cc.Move(velocity * dt);

        // Dash 中撞墙：清 dashMomentum
        if (dashing && (flags & CollisionFlags.Sides) != 0)
        {
            dashTimer = 0f;
            dashMomentum = Vector3.zero;
            // 否则下一帧会当作 Dash 正常结束，又恢复保留的速度
            wasDashing = false;
        }

        // 8) 检查 Hack 强化是否过期
        if (boostExpiryTime > 0 && Time.time >= boostExpiryTime)
        {
            // Expiry is checked after the move, so the boost still applies during the frame in
            // which it expires.
            ClearHackBoost();
        }

        HandleFootsteps(dt, grounded);
    }

    public void SetBoostExpiry(float durationSeconds)
    {
        // A zero or negative duration removes any pending expiry, and the boost then lasts until
        // ClearHackBoost is called.
        if (durationSeconds <= 0)
        {
            boostExpiryTime = 0f;
            return;
        }
        boostExpiryTime = Time.time + durationSeconds;
    }

    /// <summary>
    /// Zeroes every boost value and the type, and cancels the timer, so no boost effect remains
    /// afterwards.
    /// </summary>
    public void ClearHackBoost()
    {
        dashSpeedBoost = 0f;
        dashDurationBoost = 0f;
        jumpHeightBoost = 0f;
        extraAirJumpsBoost = 0;
        holdGravityBoost = 0f;
        currentBoostType = 0; // 0=none
        boostExpiryTime = 0f;
    }

    Vector3 GetWishDir(Vector2 move)
    {
        Vector3 fwd = PlanarForward;
        Vector3 right = cam ? cam.transform.right : transform.right;
        right.y = 0;
        right.Normalize();

        Vector3 d = fwd * move.y + right * move.x;
        // Only lengths above 1 are normalised. Diagonal input (1,1), with length about 1.41,
        // becomes 1, while a half-tilted (0.5,0) stays at 0.5 and moves the player more slowly.
        return d.sqrMagnitude > 1f ? d.normalized : d;
    }

    float GetTargetMoveSpeed()
    {
        if (speedOverrides.Count > 0)
        {
            // While any override exists, sprint is ignored and the most recently pushed getter
            // decides the speed. It is called every frame, and its result is raised to at least
            // 0.1 m/s.
            return Mathf.Max(0.1f, speedOverrides[speedOverrides.Count - 1]());
        }
        return isSprinting ? sprintSpeed : baseMoveSpeed;
    }

    /// <summary>
    /// Returns at once unless the last press is within jumpBufferTime. If neither branch below
    /// fires, the press is kept and can still fire later inside that window, for example once
    /// minAirJumpDelay has passed.
    /// </summary>
    void TryHandleJump(bool grounded)
    {
        // need a press recently (buffered)
        if (Time.time - lastJumpPressedTime > jumpBufferTime) return;

        // For example, 0.08 s after walking off a ledge with a coyoteTime of 0.1, the jump still
        // counts as a ground jump.
        bool canCoyote = (Time.time - lastGroundedTime) <= coyoteTime;

        // 1) 地面起跳（含土狼时间内也算地面）——这一帧确定是「地面跳」，优先消耗地面跳、不消耗空中跳
        if (grounded || canCoyote)
        {
            DoJump();
            // 起跳即用掉土狼时间，之后的按键只能算空中跳
            lastGroundedTime = -999f;
            lastJumpPressedTime = -999f;
            return;
        }

        // 2) 空中跳 / 二段跳：起跳时刻必须离地（非土狼），土狼内按一次只当地面跳
        if (!grounded && timeSinceUngrounded > minAirJumpDelay && extraAirJumpsRemaining > 0)
        {
            // An air jump also requires more than minAirJumpDelay of airtime and at least one
            // remaining air jump. Jumped fires in DoJump, then AirJumped fires as well.
            extraAirJumpsRemaining--;
            DoJump();
            AirJumped?.Invoke();
            lastJumpPressedTime = -999f;
        }
    }

    void DoJump()
    {
        // Boost handling
        float currentJumpHeight = jumpHeight + jumpHeightBoost;

        float g = -Physics.gravity.y * gravityMultiplier;
        // Solves v² = 2gh for the take-off speed. With gravity at 9.81, a multiplier of 1 and a
        // height of 1.35, v0 = √(2·9.81·1.35) ≈ 5.15 m/s. The vertical speed is replaced rather
        // than added to, so an air jump cancels any fall speed.
        float v0 = Mathf.Sqrt(2f * g * currentJumpHeight);
        velocity.y = v0;
        Jumped?.Invoke();
    }

    void HandleFootsteps(float dt, bool grounded)
    {
        // 在地面且有水平移动，则在累计一定距离后触发脚步声事件
        if (!grounded)
        {
            stepAccum = 0f;
            return;
        }

        // Uses the controller's actual velocity, so pushing straight into a wall produces no
        // steps.
        Vector3 planarVel = cc.velocity;
        planarVel.y = 0;
        float speed = planarVel.magnitude;
        if (speed < 0.2f)
        {
            stepAccum = 0f;
            return;
        }

        stepAccum += speed * dt;
        if (stepAccum >= stepDistance)
        {
            // Subtracting instead of zeroing keeps the leftover distance. At 6 m/s with a
            // stepDistance of 2, a step fires about every third of a second, and at most one step
            // fires per frame.
            stepAccum -= stepDistance;
            Footstep?.Invoke();
        }
    }

    public void SetGravityMultiplier(float multiplier)
    {
        // The clamp range of 0.05 to 3 is wider than the Inspector slider's range of 0.1 to 2.
        gravityMultiplier = Mathf.Clamp(multiplier, 0.05f, 3f);
    }

    public void SetExtraAirJumps(int extra)
    {
        extraAirJumpsMax = Mathf.Max(0, extra);
        // In the air only the maximum changes here. The remaining count is updated on the next
        // grounded frame.
        if (cc.isGrounded)
            extraAirJumpsRemaining = TotalExtraAirJumps;
    }

    /// <summary>外部（如回弹面具）在空中再跳一次：不消耗多跳名额，用于回弹等效果。</summary>
    public void AddVerticalVelocity(float deltaV)
    {
        // Adds to the current vertical speed, so a bounce while falling fast is reduced by that
        // fall speed. The air jump count is left unchanged, and Jumped does not fire.
        velocity.y += deltaV;
    }

    public void Dash(Vector3 worldDir, float speed, float duration)
    {
        if (DialogueManager.Instance != null && DialogueManager.Instance.IsDialogueActive)
            return;
        worldDir.y = 0;

        // If no explicit dash direction, prefer current input, then last non-zero input, then facing.
        if (worldDir.sqrMagnitude < 0.0001f)
        {
            worldDir = (lastNonZeroPlanarDir.sqrMagnitude > 0.0001f) ? lastNonZeroPlanarDir : PlanarForward;
        }

        dashDir = worldDir.normalized;
        // Boost values are added before the floors of 0.1 m/s for speed and 0.01 s for duration
        // are applied.
        dashSpeed = Mathf.Max(0.1f, speed + dashSpeedBoost);
        dashTimer = Mathf.Max(0.01f, duration + dashDurationBoost);

        // Reached only when dialogue is not active, since the method returns earlier during
        // dialogue.
        Dashed?.Invoke();
    }
    
    /// <summary>
    /// Push a custom move-speed function (LIFO). Dispose to pop.
    /// </summary>
    public IDisposable PushMoveSpeedOverride(Func<float> speedGetter)
    {
        // Tokens may be disposed in any order. Removing a getter makes whichever override is now
        // last take over.
        speedOverrides.Add(speedGetter);
        return new SpeedOverrideToken(speedOverrides, speedGetter);
    }
    
    private sealed class SpeedOverrideToken : IDisposable
    {
        private readonly List<Func<float>> list;
        private readonly Func<float> fn;
        private bool disposed;
        public SpeedOverrideToken(List<Func<float>> list, Func<float> fn)
        {
            this.list = list;
            this.fn = fn;
        }
        public void Dispose()
        {
            // Later calls to Dispose do nothing, so a token removes its getter at most once.
            if (disposed) return;
            disposed = true;
            list.Remove(fn);
        }
    }

    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        // Unity calls this for each collider hit during cc.Move, so a TrapPlatform's Trigger can
        // run on every frame the player keeps touching it.
        var tp = hit.collider.GetComponent<TrapPlatform>();
        if (tp != null) tp.Trigger();
    }
}
