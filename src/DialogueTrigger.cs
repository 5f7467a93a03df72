/*
 * Starts a dialogue when a collider tagged playerTag enters, but only if the manager exists and is
 * idle. It disables the player's FPSLook, subscribes to OnDialogueEnd and starts dialogueData.
 * OnDialogueEnded is guarded by isInDialogue so it runs once. It unsubscribes, re-enables look and
 * raises onDialogueEnd.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 对话触发器
/// 挂在带 Trigger Collider 的物体上，玩家进入范围时触发对话
/// 对话期间暂停玩家 Look
/// </summary>
[RequireComponent(typeof(Collider))]
public class DialogueTrigger : MonoBehaviour
{
    [Header("Dialogue")]
    /// <summary>要播放的对话数据</summary>
    public DialogueData dialogueData;

    [Header("Trigger Settings")]
    /// <summary>只触发一次</summary>
    public bool triggerOnce = true;

    /// <summary>触发者标签</summary>
    public string playerTag = "Player";

    [Header("Events")]
    /// <summary>对话开始时触发</summary>
    public UnityEvent onDialogueStart;

    /// <summary>对话结束时触发</summary>
    public UnityEvent onDialogueEnd;

    // ==================== 内部状态 ====================

    private bool hasTriggered;
    /// <summary>
    /// True from StartDialogue until OnDialogueEnded first runs; it blocks a second run of the end
    /// handling.
    /// </summary>
    private bool isInDialogue;

    // 暂停时记录的组件引用
    private FPSMotor playerMotor;
    private FPSLook playerLook;

    private void OnTriggerEnter(Collider other)
    {
        if (triggerOnce && hasTriggered) return;
        if (!other.CompareTag(playerTag)) return;
        if (DialogueManager.Instance == null) return;
        // A dialogue already running is never interrupted, and hasTriggered then stays unset.
        if (DialogueManager.Instance.IsDialogueActive) return;

        // Searched upward, so the collider can sit on a child of the player.
        playerMotor = other.GetComponentInParent<FPSMotor>();
        playerLook = other.GetComponentInParent<FPSLook>();
        StartDialogue();
    }

    private void StartDialogue()
    {
        // Set even when the data proves empty.
        hasTriggered = true;
        isInDialogue = true;

        // 暂停玩家控制
        if (playerLook != null)
            playerLook.enabled = false;

        // 订阅对话结束事件
        DialogueManager.Instance.OnDialogueEnd += OnDialogueEnded;

        // 开始对话
        onDialogueStart?.Invoke();
        // The end handler was subscribed before this call, so an end raised during start, such as
        // from a line's onLineStart, is still caught.
        DialogueManager.Instance.StartDialogue(dialogueData);

        // 对话数据为空时不会开始对话，也不会触发结束事件：立即恢复玩家控制
        if (!DialogueManager.Instance.IsDialogueActive)
            OnDialogueEnded();
    }

    private void OnDialogueEnded()
    {
        if (!isInDialogue) return;
        isInDialogue = false;

        DialogueManager.Instance.OnDialogueEnd -= OnDialogueEnded;

        // 恢复玩家控制
        RestorePlayerControl();

        onDialogueEnd?.Invoke();
    }

    private void RestorePlayerControl()
    {
        if (playerLook != null)
        {
            playerLook.enabled = true;
            playerLook = null;
        }

        playerMotor = null;
    }

    /// <summary>
    /// Disabling mid-dialogue unsubscribes and restores look, so the player is not left unable to
    /// look around.
    /// </summary>
    private void OnDisable()
    {
        if (DialogueManager.Instance != null)
            DialogueManager.Instance.OnDialogueEnd -= OnDialogueEnded;

        RestorePlayerControl();
    }

    /// <summary>
    /// 重置触发状态（可在代码中重新触发）
    /// </summary>
    public void ResetTrigger()
    {
        hasTriggered = false;
    }
}
