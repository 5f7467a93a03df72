/*
 * Marks a mask pickup spot. When a Player-tagged collider enters its trigger, it shows a highlight
 * and an interaction prompt, and hides them again when the player leaves. When Pickup is called,
 * it hides the model and optionally the stand, spawns an effect, raises OnPickedUp and asks a
 * MaskUnlockManager to unlock maskSlotIndex. After that, trigger events and further Pickup calls
 * are ignored until Reset clears the picked-up flag.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Collider))]
public class MaskPickupItem : MonoBehaviour
{
    [Header("面具设置")]
    [Tooltip("对应的面具槽位索引 (0-3)")]
    public int maskSlotIndex;
    
    [Tooltip("面具模型（拾取后会隐藏）")]
    public GameObject maskModel;
    
    [Tooltip("展示台（可选，拾取后可以一起隐藏或保留）")]
    public GameObject displayStand;
    
    [Tooltip("拾取后是否隐藏展示台")]
    public bool hideStandOnPickup = false;
    
    [Header("视觉效果")]
    [Tooltip("高亮效果（玩家靠近时显示）")]
    public GameObject highlightEffect;
    
    [Tooltip("拾取特效预制体")]
    public GameObject pickupEffectPrefab;
    
    [Header("交互提示")]
    [Tooltip("交互提示UI（如'按E拾取'）")]
    public GameObject interactionPrompt;
    
    [Header("事件")]
    public UnityEvent OnPickedUp;
    
    bool isPickedUp;
    bool playerInRange;
    
    public bool IsPickedUp => isPickedUp;
    
    void Awake()
    {
        // 确保Collider是触发器
        Collider col = GetComponent<Collider>();
        // Only logs a warning and leaves the collider as it is. The trigger callbacks below need a
        // trigger on one side of the contact.
        if (col != null && !col.isTrigger)
        {
            Debug.LogWarning($"MaskPickupItem on {gameObject.name}: Collider should be a trigger!");
        }
        
        // 隐藏UI
        SetHighlight(false);
        SetPrompt(false);
    }
    
    void OnTriggerEnter(Collider other)
    {
        if (isPickedUp) return;
        
        // Only objects tagged Player count. Once the mask is picked up, enter and exit are
        // ignored, so the hidden highlight stays hidden.
        if (other.CompareTag("Player"))
        {
            playerInRange = true;
            SetHighlight(true);
            SetPrompt(true);
        }
    }
    
    void OnTriggerExit(Collider other)
    {
        if (isPickedUp) return;
        
        if (other.CompareTag("Player"))
        {
            playerInRange = false;
            SetHighlight(false);
            SetPrompt(false);
        }
    }
    
    /// <summary>
    /// 执行拾取
    /// </summary>
    public void Pickup()
    {
        if (isPickedUp) return;
        
        // Set before any other step, so a second call made while the callbacks below run does
        // nothing.
        isPickedUp = true;
        
        // 隐藏模型
        if (maskModel != null) maskModel.SetActive(false);
        if (hideStandOnPickup && displayStand != null) displayStand.SetActive(false);
        SetHighlight(false);
        SetPrompt(false);
        
        // 播放特效
        if (pickupEffectPrefab != null)
        {
            // The effect appears at the model's position, or at this object's position if there is
            // no model.
            Vector3 effectPos = maskModel != null ? maskModel.transform.position : transform.position;
            Instantiate(pickupEffectPrefab, effectPos, Quaternion.identity);
        }
        
        // OnPickedUp listeners run before NotifyMaskUnlock is called.
        OnPickedUp?.Invoke();
        
        NotifyMaskUnlock();
    }
    
    void NotifyMaskUnlock()
    {
        // The scene is searched at pickup time. If no MaskUnlockManager exists, the pickup still
        // completes but no slot is unlocked.
        MaskUnlockManager manager = FindAnyObjectByType<MaskUnlockManager>();
        if (manager != null)
        {
            manager.UnlockMask(maskSlotIndex);
        }
    }
    
    void SetHighlight(bool show)
    {
        if (highlightEffect != null) highlightEffect.SetActive(show);
    }
    
    void SetPrompt(bool show)
    {
        if (interactionPrompt != null) interactionPrompt.SetActive(show);
    }
    
    /// <summary>
    /// 重置拾取状态（用于测试）
    /// </summary>
    public void Reset()
    {
        // Shows the model and the stand again regardless of hideStandOnPickup. The highlight and
        // prompt stay off until the player enters the trigger again.
        isPickedUp = false;
        if (maskModel != null) maskModel.SetActive(true);
        if (displayStand != null) displayStand.SetActive(true);
    }
}
