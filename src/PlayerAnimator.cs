/*
 * Drives the first-person arm Animator. Horizontal speed and inspect state are pushed to it every
 * frame. A mask change from MaskManager plays a timed wear-mask sequence, and the pickup key runs
 * a timed pickup sequence against nearby MaskPickupItem triggers. Two flags, isPlayingWearMask and
 * isPlayingPickup, let these sequences block new pickups and the inspect hand mask;
 * IsPlayingAction exposes both together. When either sequence finishes, it raises its completion
 * event and calls MaskManager.TryApplyRequestedInspect. Hand mask objects are shown and hidden by
 * slot index, with a separate set used during inspection.
 */
using System;
using System.Collections;
using UnityEngine;

public class PlayerAnimator : MonoBehaviour
{
    [Header("引用")]
    [Tooltip("Animator组件，如果为空则自动查找")]
    public Animator animator;
    
    [Tooltip("FPSMotor组件")]
    public FPSMotor motor;
    
    [Tooltip("MaskManager组件")]
    public MaskManager maskManager;
    
    [Tooltip("CharacterController用于检测速度")]
    public CharacterController characterController;
    
    [Header("手部面具（戴面具动画用）")]
    [Tooltip("戴面具动画时手部的四个面具GameObject，按顺序对应面具槽位0-3")]
    public GameObject[] handMasks = new GameObject[4];
    
    [Header("检视时手部面具")]
    [Tooltip("按 Y 检视时手上面具的挂载点，按顺序对应面具槽位0-3。可单独设置位置/朝向，与戴面具动画互不共用")]
    public GameObject[] inspectHandMasks = new GameObject[4];
    
    [Header("检视时隐藏")]
    [Tooltip("检视面具时隐藏这些物体（如手部模型）避免穿模，在 Inspector 中拖入需要隐藏的 GameObject")]
    public GameObject[] hideWhenInspecting;
    
    [Header("动画参数名")]
    public string speedParam = "Speed";
    public string pickupTrigger = "Pickup";
    public string wearMaskTrigger = "WearMask";
    [Tooltip("按 Y 检视面具时设为 true，用于检视动画")]
    public string inspectParam = "Inspecting";
    
    [Header("动画时间设置")]
    [Tooltip("戴面具动画总时长")]
    public float wearMaskDuration = 1.5f;
    [Tooltip("面具显示的时间点（从动画开始算起）")]
    public float maskShowTime = 1.0f;
    [Tooltip("面具隐藏的时间点（从动画开始算起）")]
    public float maskHideTime = 1.5f;
    
    [Header("拾取设置")]
    [Tooltip("拾取检测距离")]
    public float pickupRange = 2f;
    [Tooltip("拾取按键")]
    public KeyCode pickupKey = KeyCode.E;
    
    /// <summary>
    /// Set to true when WearMaskSequence starts. It is cleared when the sequence finishes, or
    /// earlier by OnDisable or by a negative mask index.
    /// </summary>
    private bool isPlayingWearMask = false;
    private bool isPlayingPickup = false;
    /// <summary>
    /// Kept so that a new mask change, or OnDisable, can stop a sequence that is still running.
    /// </summary>
    private Coroutine wearMaskCoroutine;
    
    public event Action<int> OnMaskWearComplete;
    public event Action<GameObject> OnPickupComplete;
    
    void Awake()
    {
        if (!animator)
        {
            animator = GetComponentInChildren<Animator>();
        }
        
        if (!motor)
        {
            motor = GetComponent<FPSMotor>();
        }
        
        if (!maskManager)
        {
            maskManager = GetComponent<MaskManager>();
        }
        
        if (!characterController)
        {
            characterController = GetComponent<CharacterController>();
        }
        
        if (animator == null)
        {
            Debug.LogError("[PlayerAnimator] Animator 未找到！请确保手臂模型上有 Animator 组件");
        }
        
        if (maskManager == null)
        {
            Debug.LogError("[PlayerAnimator] MaskManager 未找到！");
        }
    }
    
    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps the handlers attached only while this
    /// component is enabled. Hand masks start hidden. Hand models are set directly from
    /// IsInspecting instead of waiting for the next OnInspectChanged.
    /// </summary>
    void OnEnable()
    {
        if (maskManager != null)
        {
            maskManager.MaskChanged += OnMaskChanged;
        }
        
        HideAllHandMasks();
        HideAllInspectHandMasks();
        
        if (maskManager != null)
        {
            maskManager.OnInspectChanged += OnInspectChanged;
            if (maskManager.IsInspecting)
                SetHandModelVisibility(false);
            else
                SetHandModelVisibility(true);
        }
    }
    
    void OnDisable()
    {
        if (maskManager != null)
        {
            maskManager.MaskChanged -= OnMaskChanged;
            maskManager.OnInspectChanged -= OnInspectChanged;
        }
        
        // A stopped sequence never raises OnMaskWearComplete for that mask, and no longer blocks
        // pickups once enabled again.
        if (wearMaskCoroutine != null)
        {
            StopCoroutine(wearMaskCoroutine);
            wearMaskCoroutine = null;
            isPlayingWearMask = false;
        }
    }
    
    void Update()
    {
        UpdateLocomotionAnimation();
        UpdateInspectParam();
        CheckPickupInput();
    }

    void UpdateInspectParam()
    {
        if (animator == null || maskManager == null || string.IsNullOrEmpty(inspectParam)) return;
        animator.SetBool(inspectParam, maskManager.IsInspecting);
    }
    
    void UpdateLocomotionAnimation()
    {
        if (animator == null || characterController == null) return;
        
        // Vertical velocity is dropped so that jumping or falling does not drive Speed. A velocity
        // of (3, -5, 4) gives a Speed of 5.
        Vector3 velocity = characterController.velocity;
        velocity.y = 0f;
        float speed = velocity.magnitude;
        
        // 直接设置 Speed，让过渡时间控制平滑度
        animator.SetFloat(speedParam, speed);
    }
    
    void OnMaskChanged(int maskIndex, MaskAsset maskAsset)
    {
        Debug.Log($"[PlayerAnimator] OnMaskChanged 被调用，maskIndex={maskIndex}");
        // If the mask is switched mid-sequence, the old sequence is stopped and its hand mask
        // hidden before the new one starts.
        if (wearMaskCoroutine != null)
        {
            StopCoroutine(wearMaskCoroutine);
            HideAllHandMasks();
        }
        
        // A negative index clears the wear flag and returns without playing any animation.
        if (maskIndex < 0)
        {
            isPlayingWearMask = false;
            return;
        }
        
        pendingMaskIndex = maskIndex;
        wearMaskCoroutine = StartCoroutine(WearMaskSequence(maskIndex));
    }
    
    private int pendingMaskIndex = -1;
    
    IEnumerator WearMaskSequence(int maskIndex)
    {
        isPlayingWearMask = true;
        
        if (animator != null)
        {
            Debug.Log($"[PlayerAnimator] 触发戴面具动画，Trigger名称: {wearMaskTrigger}");
            animator.SetTrigger(wearMaskTrigger);
        }
        else
        {
            Debug.LogError("[PlayerAnimator] Animator 为空，无法播放戴面具动画！");
        }
        
        // With the defaults, the hand mask appears at 1.0 s and is hidden at 1.5 s. The second
        // wait is maskHideTime minus maskShowTime, which is 0.5 s.
        yield return new WaitForSeconds(maskShowTime);
        
        ShowHandMask(maskIndex);
        
        yield return new WaitForSeconds(maskHideTime - maskShowTime);
        
        HideAllHandMasks();
        
        // The flags are cleared before the event and before TryApplyRequestedInspect, so any code
        // those run sees IsPlayingAction as false.
        isPlayingWearMask = false;
        wearMaskCoroutine = null;
        
        OnMaskWearComplete?.Invoke(maskIndex);
        if (maskManager != null)
            maskManager.TryApplyRequestedInspect();
    }

    void OnInspectChanged(bool inspecting)
    {
        if (inspecting)
        {
            // While a wear or pickup sequence plays, the inspect hand mask is not shown, but the
            // hand models are still hidden.
            if (!isPlayingWearMask && !isPlayingPickup && maskManager != null)
                ShowInspectHandMask(maskManager.CurrentMaskIndex);
            SetHandModelVisibility(false);
        }
        else
        {
            HideAllInspectHandMasks();
            SetHandModelVisibility(true);
        }
    }

    void SetHandModelVisibility(bool visible)
    {
        if (hideWhenInspecting == null) return;
        foreach (var go in hideWhenInspecting)
        {
            if (go != null) go.SetActive(visible);
        }
    }
    
    void ShowHandMask(int index)
    {
        // Indices out of range are ignored. Otherwise the other slots are hidden first, so at most
        // one hand mask is visible.
        if (index < 0 || index >= handMasks.Length) return;
        
        HideAllHandMasks();
        
        if (handMasks[index] != null)
        {
            handMasks[index].SetActive(true);
        }
    }

    void ShowInspectHandMask(int index)
    {
        if (index < 0 || index >= inspectHandMasks.Length) return;
        HideAllInspectHandMasks();
        if (inspectHandMasks[index] != null)
            inspectHandMasks[index].SetActive(true);
    }

    void HideAllInspectHandMasks()
    {
        if (inspectHandMasks == null) return;
        foreach (var mask in inspectHandMasks)
        {
            if (mask != null) mask.SetActive(false);
        }
    }
    
    void HideAllHandMasks()
    {
        foreach (var mask in handMasks)
        {
            if (mask != null)
            {
                mask.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Key presses are ignored while either sequence plays, so a pickup cannot start during another
    /// action.
    /// </summary>
    void CheckPickupInput()
    {
        if (isPlayingPickup || isPlayingWearMask) return;
        
        if (Input.GetKeyDown(pickupKey))
        {
            TryPickup();
        }
    }
    
    void TryPickup()
    {
        // The sphere sits 1.5 units up and half the range ahead, with a radius of half the range.
        // With pickupRange 2 it is centred 1 unit forward and reaches from the player's vertical
        // axis out to 2 units ahead.
        var checkCenter = transform.position + Vector3.up * 1.5f;
        var forward = motor != null ? motor.PlanarForward : transform.forward;
        var checkOffset = forward * (pickupRange * 0.5f);
        
        Collider[] colliders = Physics.OverlapSphere(checkCenter + checkOffset, pickupRange * 0.5f);
        Debug.Log($"[PlayerAnimator] TryPickup 检测到 {colliders.Length} 个碰撞体");
        foreach (var col in colliders)
        {
            Debug.Log($"[PlayerAnimator] 检测到: {col.gameObject.name}, Tag={col.tag}, IsTrigger={col.isTrigger}");
            // Only trigger colliders tagged Pickup that carry a MaskPickupItem not yet picked up
            // qualify. The first such collider in OverlapSphere's order is used.
            if (col.CompareTag("Pickup") && col.isTrigger)
            {
                var item = col.GetComponent<MaskPickupItem>();
                if (item != null && !item.IsPickedUp)
                {
                    Debug.Log($"[PlayerAnimator] 找到可拾取物品: {col.gameObject.name}");
                    StartCoroutine(PickupSequence(item));
                    return;
                }
            }
        }
    }
    
    IEnumerator PickupSequence(MaskPickupItem item)
    {
        isPlayingPickup = true;
        
        if (animator != null)
        {
            Debug.Log($"[PlayerAnimator] 触发拾取动画，Trigger名称: {pickupTrigger}");
            animator.SetTrigger(pickupTrigger);
        }
        else
        {
            Debug.LogError("[PlayerAnimator] Animator 为空，无法播放拾取动画！");
        }
        
        // item.Pickup runs 0.5 s into the animation. The pickup flag then stays set for another
        // 0.5 s, one second in total.
        yield return new WaitForSeconds(0.5f);
        
        item.Pickup();
        
        yield return new WaitForSeconds(0.5f);
        
        isPlayingPickup = false;
        
        OnPickupComplete?.Invoke(item.gameObject);
        if (maskManager != null)
            maskManager.TryApplyRequestedInspect();
    }
    
    public void PlayPickupAnimation(MaskPickupItem item)
    {
        // Uses the same blocking rule as key input, so a call made during any action is dropped
        // without notice.
        if (!isPlayingPickup && !isPlayingWearMask)
        {
            StartCoroutine(PickupSequence(item));
        }
    }
    
    public bool IsPlayingAction => isPlayingWearMask || isPlayingPickup;
    
    public string GetDebugInfo()
    {
        if (animator == null) return "No Animator";
        
        float speed = animator.GetFloat(speedParam);
        
        return $"Speed: {speed:F1} | WearMask: {isPlayingWearMask} | Pickup: {isPlayingPickup}";
    }
}
