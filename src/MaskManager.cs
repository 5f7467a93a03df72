/*
 * Owns the player's mask slots and routes keyboard input to them. Awake builds one runtime per
 * slot, so each mask keeps its own state. Update pauses during dialogue, then ticks the switch
 * cooldown and handles number-key switching, the inspect toggle with its buffered request, and
 * finally the ability key, which first tries to pick up a mask in view. A switch unequips the old
 * runtime before equipping the new one, and OnDisable and OnEnable undo and reapply the equipped
 * mask without changing the current slot.
 */
using System;
using UnityEngine;

public class MaskManager : MonoBehaviour
{
    [Header("Refs")]
    public FPSMotor motor;

    [Header("4 Masks as ScriptableObjects")]
    public MaskAsset[] slots = new MaskAsset[4];

    [Header("Keys")]
    public KeyCode abilityKey = KeyCode.E;

    [Header("检视")]
    [Tooltip("按此键开始/取消检视当前面具；检视中键盘输入不打断，需再按 Y 取消")]
    public KeyCode inspectKey = KeyCode.Y;

    [Header("Cooldown")]
    [Tooltip("切换面具的冷却时间（秒）")]
    public float switchCooldown = 1f;        // 切换面具冷却时间

    [Tooltip("若引用则只能装备已解锁的面具；第一关拾取后由 MaskPickupItem 解锁对应槽位")]
    public MaskUnlockManager unlockManager;  // 若引用则只能装备已解锁的面具；第一关拾取后由 MaskPickupItem 解锁对应槽位

    [Tooltip("可选，用于 Y 键预输入：戴面具/拾取动画播放时按 Y 会等动画结束后再进入检视")]
    public PlayerAnimator playerAnimator;

    [Header("拾取优先")]
    [Tooltip("E 键射线检测拾取物距离（优先于面具能力）")]
    public float pickupRayDistance = 4f;         // E 键射线检测拾取物距离（优先于面具能力）

    // 已装备面具编号；-1 表示无装备
    private int current = -1;                    // 已装备的面具编号；-1 表示无装备
    /// <summary>
    /// Same length and order as slots. An empty slot gets a null runtime, so every call on a
    /// runtime uses a null-conditional.
    /// </summary>
    private IMaskRuntime[] runtimes;
    private float cooldownTimer;                 // 切换冷却计时
    private bool inspectRequestedWhenReady;     // 戴面具动画中途按 Y 预输入，动画结束后自动进入检视
    public event Action<int, MaskAsset> MaskChanged;

    /// <summary>0-3 为面具槽位，-1 表示无装备</summary>
    public int CurrentMaskIndex => current;

    /// <summary>当前装备的面具；无装备返回 null</summary>
    public MaskAsset CurrentMask => (current >= 0 && current < slots.Length) ? slots[current] : null;

    /// <summary>换面具冷却中</summary>
    public bool IsOnCooldown => cooldownTimer > 0f;

    /// <summary>当前是否处于检视状态</summary>
    public bool IsInspecting { get; private set; }

    /// <summary>检视状态变化时回调（true 进入 / false 退出）</summary>
    public event System.Action<bool> OnInspectChanged;

    /// <summary>冷却进度 0~1，1 表示刚切换完、0 表示可切换</summary>
    public float CooldownNormalized => switchCooldown > 0f ? Mathf.Clamp01(cooldownTimer / switchCooldown) : 0f;

    void Awake()
    {
        if (!motor) motor = GetComponent<FPSMotor>();
        if (!unlockManager) unlockManager = GetComponent<MaskUnlockManager>();
        if (!playerAnimator) playerAnimator = GetComponent<PlayerAnimator>();
        runtimes = new IMaskRuntime[slots.Length];
        for (int i = 0; i < slots.Length; i++)
            runtimes[i] = slots[i] ? slots[i].CreateRuntime() : null;

        // OnEnable runs after Awake, so on the first enable it sees -1 and equips nothing.
        current = -1; // 进入 FPS 不装备
    }

    void OnEnable()
    {
        // 首次仍保持不装备：不要自动装；禁用时卸下的面具效果在重新启用时恢复
        if (current >= 0) Equip(current);
    }

    void OnDisable()
    {
        // Undoes the equipped mask's effects when disabled; current itself is left unchanged, and
        // OnEnable equips it again.
        if (current >= 0) Unequip(current);
    }

    /// <summary>
    /// The dialogue check returns before the cooldown tick, so the switch cooldown also pauses
    /// during dialogue. Switching is handled before the ability, so a runtime equipped this frame
    /// receives this frame's press and Tick.
    /// </summary>
    void Update()
    {
        // Don't process mask switching or ability use when dialogue is active
        if (DialogueManager.Instance != null && DialogueManager.Instance.IsDialogueActive)
            return;

        // cooldown tick
        if (cooldownTimer > 0f)
            cooldownTimer -= Time.deltaTime;

        // 检视中不允许切换面具，避免动画与切换混乱
        if (!IsInspecting)
        {
            if (Input.GetKeyDown(KeyCode.Alpha1)) TrySwitch(0);
            if (Input.GetKeyDown(KeyCode.Alpha2)) TrySwitch(1);
            if (Input.GetKeyDown(KeyCode.Alpha3)) TrySwitch(2);
            if (Input.GetKeyDown(KeyCode.Alpha4)) TrySwitch(3);
            if (Input.GetKeyDown(KeyCode.Alpha5)) TrySwitch(-1); // 无面具
        }

        // 检视：仅在已装备时可进入，按 Y 开始/取消
        // ========== 检视面具 ==========
        if (current >= 0)
        {
            if (Input.GetKeyDown(inspectKey))
            {
                if (IsInspecting)
                {
                    // 再按一次 Y：结束检视
                    IsInspecting = false;
                    inspectRequestedWhenReady = false;
                    OnInspectChanged?.Invoke(false);
                }
                else
                {
                    // 当前正在播放戴面具/拾取动画：留预输入，动画结束后自动进入检视（可随时再按 Y 取消）
                    if (playerAnimator != null && playerAnimator.IsPlayingAction)
                    {
                        // The request is only stored here. It becomes inspection when
                        // TryApplyRequestedInspect is called after the animation ends.
                        inspectRequestedWhenReady = true;
                    }
                    else
                    {
                        // 当前没有在播动画：立即进入检视
                        IsInspecting = true;
                        OnInspectChanged?.Invoke(true);
                    }
                }
            }
        }
        else
        {
            // 没装备面具就强制退出检视
            if (IsInspecting)
            {
                IsInspecting = false;
                OnInspectChanged?.Invoke(false);
            }
            // Dropping the buffered request stops a Y press made before unequipping from opening
            // inspection later.
            inspectRequestedWhenReady = false;
        }

        // ===== 之后再是面具能力逻辑 =====
        if (current >= 0)
        {
            if (Input.GetKeyDown(abilityKey))
            {
                // A successful pickup consumes the press and returns early, which also skips this
                // frame's release check and Tick.
                if (TryPickupMaskFirst())
                    return;
                runtimes[current]?.OnAbilityPressed(motor);
            }

            if (Input.GetKeyUp(abilityKey))
            {
                runtimes[current]?.OnAbilityReleased(motor);
            }

            runtimes[current]?.Tick(motor, Time.deltaTime);
        }
    }

    /// <summary>
    /// 若戴面具动画结束时用户曾按 Y 进入过「预输入」，在动画真正结束后调用此方法进入检视
    /// </summary>
    public void TryApplyRequestedInspect()
    {
        // Has no effect unless a request is pending, a mask is still equipped and inspection is
        // not already active. A late call after unequipping, or after a manual Y press, therefore
        // changes nothing.
        if (!inspectRequestedWhenReady || current < 0 || IsInspecting)
            return;

        inspectRequestedWhenReady = false;
        IsInspecting = true;
        OnInspectChanged?.Invoke(true);
    }

    private bool TryPickupMaskFirst()
    {
        if (motor == null || motor.Cam == null)
            return false;

        Transform cam = motor.Cam.transform;
        // The ray uses the default layers with no mask, so any collider in front can block the
        // pickup check.
        if (!Physics.Raycast(cam.position, cam.forward, out RaycastHit hit, pickupRayDistance))
            return false;

        MaskPickupItem pickup = hit.collider.GetComponentInParent<MaskPickupItem>();
        if (pickup == null || pickup.IsPickedUp)
            return false;

        // 找当前角色的 PlayerAnimator（FPS 模板下挂在玩家下）
        PlayerAnimator playerAnim = motor.Transform.GetComponentInChildren<PlayerAnimator>();
        if (playerAnim != null)
        {
            // When an animator is found, the pickup is handed to it; Pickup is called directly
            // only when no animator exists under the player.
            playerAnim.PlayPickupAnimation(pickup);
        }
        else
        {
            pickup.Pickup();
        }

        return true;
    }

    // ===== 切换逻辑 =====
    void TrySwitch(int idx)
    {
        // An index of -1 passes these checks and skips the unlock test, so removing the mask is
        // never locked but still waits for the cooldown. For example, with switchCooldown 1,
        // pressing 2 and then 5 half a second later does nothing.
        if (idx == current) return;
        if (idx >= slots.Length) return;

        // 如果解锁系统启用，只能切换到已解锁的面具
        if (idx >= 0 && unlockManager != null && !unlockManager.IsMaskUnlocked(idx))
        {
            return;
        }

        // 检查冷却时间
        if (cooldownTimer > 0f)
            return;

        Switch(idx);
    }

    void Switch(int idx)
    {
        if (current >= 0) Unequip(current);
        // The old runtime is unequipped before current changes, so it restores motor state before
        // the new mask sets its own. For example, gravity goes back to 1, then drops to the grav
        // mask's low value.
        current = idx;
        if (current >= 0) Equip(current);

        // 重置冷却
        cooldownTimer = switchCooldown;

        // Listeners receive -1 and null when no mask is equipped.
        MaskChanged?.Invoke(current, CurrentMask);
    }

    void Equip(int idx)
    {
        if (idx < 0 || idx >= runtimes.Length) return;
        runtimes[idx]?.OnEquip(motor);
    }

    void Unequip(int idx)
    {
        if (idx < 0 || idx >= runtimes.Length) return;
        runtimes[idx]?.OnUnequip(motor);
    }
}
