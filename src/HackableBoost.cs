/*
 * A scene device that, when hacked, grants the player one boost chosen in the Inspector and shows
 * its state through its renderer's color. CanHack refuses a None type, and refuses a repeat hack
 * when single use is set. Hack resolves the FPSMotor, writes the boost fields onto it, notifies
 * the feedback manager, recolors the device and can hide it. The hack mask's targeting drives the
 * highlight color, but once the device is hacked the hacked color takes precedence.
 */
using UnityEngine;

/// <summary>
/// 可破解的强化装置
/// 这个脚本必须附加到场景中需要被 Hack 的 GameObject 上
/// 提供角色在 FPS 模式下 Hack 时应用能力强化的功能
/// </summary>
public class HackableBoost : MonoBehaviour, IHackable, IHighlightable
{
    // ========== Inspector 可调参数 ==========

    /// <summary>
    /// 强化类型枚举：只能选一种
    /// </summary>
    public enum BoostType
    {
        None = 0,           // 无强化
        DashBoost = 1,      // 冲刺强化
        JumpBoost = 2,      // 跳跃强化
        GravityBoost = 3    // 重力强化
    }

    [Header("强化类型（只能选一种）")]
    public BoostType boostType = BoostType.None;

    [Header("冲刺强化参数")]
    [Tooltip("冲刺速度加成")]
    public float dashSpeedBonus = 6f;
    [Tooltip("冲刺持续时间加成")]
    public float dashDurationBonus = 0.05f;

    [Header("跳跃强化参数")]
    [Tooltip("跳跃高度加成")]
    public float jumpHeightBonus = 0.5f;
    [Tooltip("额外空中跳跃次数加成")]
    public int extraAirJumpsBonus = 1;

    [Header("重力强化参数（只影响主动缓降）")]
    [Tooltip("主动缓降重力减少量（按住空格时更轻盈）")]
    public float holdGravityReduction = 0.05f;

    [Header("设置")]
    [Tooltip("是否只能被 Hack 一次")]
    public bool canOnlyHackOnce = true;
    [Tooltip("强化持续时间（秒），0 表示无限期")]
    public float boostDuration = 60f;
    [Tooltip("Hack 后是否隐藏物体")]
    public bool hideAfterHack = false;

    [Header("视觉效果")]
    public Color normalColor = Color.white;
    public Color highlightColor = Color.cyan;
    public Color hackedColor = Color.gray;

    // ========== 私有字段 ==========

    private bool hasBeenHacked = false;
    /// <summary>
    /// First renderer found on this object or its children. It is used for all color feedback and
    /// may be null, in which case color changes are skipped.
    /// </summary>
    private Renderer rend;

    // ========== Unity 生命周期方法 ==========

    void Awake()
    {
        // 获取渲染器用于视觉反馈
        rend = GetComponentInChildren<Renderer>();
        if (rend)
        {
            // Reading Renderer.material gives this renderer its own material instance, so
            // recoloring this device leaves other objects that share the material unchanged.
            rend.material.color = normalColor;
        }
    }

    // ========== IHackable 接口方法 ==========

    /// <summary>
    /// 检查是否可以被 Hack（实现 IHackable 接口）
    /// </summary>
    public bool CanHack(IPlayerMotor motor)
    {
        // 如果已经被 Hack 过了，不能再 Hack
        if (canOnlyHackOnce && hasBeenHacked)
        {
            return false;
        }

        // 如果强化类型是 None，不能 Hack
        if (boostType == BoostType.None)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Hack 装置（实现 IHackable 接口）
    /// </summary>
    public void Hack(IPlayerMotor motor)
    {
        hasBeenHacked = true;

        // 玩家当前是 FPS 模式，通过接口获取具体的 FPSMotor 组件
        FPSMotor fpsMotor = motor as FPSMotor;
        // The motor is normally the FPSMotor itself; otherwise the component is looked up on the
        // motor's transform.
        if (fpsMotor == null)
        {
            fpsMotor = motor.Transform.GetComponent<FPSMotor>();
        }

        if (fpsMotor == null)
        {
            Debug.LogWarning("HackableBoost: 无法获取 FPSMotor，强化未应用");
            return;
        }

        // 应用强化
        ApplyBoost(fpsMotor);

        // 通知反馈管理器
        if (HackFeedbackManager.Instance != null)
        {
            HackFeedbackManager.Instance.OnHackSuccess(boostType);
        }

        // 视觉反馈
        if (rend)
        {
            rend.material.color = hackedColor;
        }

        // 如果需要，隐藏物体
        if (hideAfterHack)
        {
            // Deactivating the object also disables its colliders, so the hack mask's ray no
            // longer hits it.
            gameObject.SetActive(false);
        }

        Debug.Log($"Hack 成功！获得强化: {boostType}");
    }

    /// <summary>
    /// 根据类型应用强化到玩家
    /// </summary>
    private void ApplyBoost(FPSMotor motor)
    {
        // 先清除旧的强化
        motor.ClearHackBoost();

        // 设置当前强化类型
        motor.currentBoostType = (int)boostType;

        // 应用对应的强化参数
        switch (boostType)
        {
            // Each case writes only its own fields on the motor, after ClearHackBoost has run and
            // currentBoostType has been set.
            case BoostType.DashBoost:
                motor.dashSpeedBoost = dashSpeedBonus;
                motor.dashDurationBoost = dashDurationBonus;
                Debug.Log($"冲刺强化: 速度+{dashSpeedBonus}, 持续时间+{dashDurationBonus}");
                break;

            case BoostType.JumpBoost:
                motor.jumpHeightBoost = jumpHeightBonus;
                motor.extraAirJumpsBoost = extraAirJumpsBonus;
                Debug.Log($"跳跃强化: 高度+{jumpHeightBonus}, 额外跳跃+{extraAirJumpsBonus}");
                break;

            // The gravity mask's Tick reads this reduction back and subtracts it from its hold
            // multiplier.
            case BoostType.GravityBoost:
                // 只影响主动缓降，通过缓存传递给 Mask
                motor.holdGravityBoost = holdGravityReduction;
                Debug.Log($"重力强化: 主动缓降减少{holdGravityReduction}");
                break;
        }

        // 设置过期时间
        if (boostDuration > 0)
        {
            // When boostDuration is 0 or less, no expiry is set, which matches the tooltip's
            // meaning of 0 as unlimited.
            motor.SetBoostExpiry(boostDuration);
        }
    }

    /// <summary>
    /// 高亮显示/取消高亮（实现 IHighlightable 接口）
    /// </summary>
    public void SetHighlighted(bool on)
    {
        if (rend == null)
        {
            return;
        }

        // 如果已经被 Hack 了，保持已 Hack 的颜色
        if (hasBeenHacked)
        {
            // A hacked device ignores highlight on and off requests and keeps the hacked color.
            rend.material.color = hackedColor;
            return;
        }

        // 否则根据高亮状态改变颜色
        rend.material.color = on ? highlightColor : normalColor;
    }
}
