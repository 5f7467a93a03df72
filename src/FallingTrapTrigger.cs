using UnityEngine;

/// <summary>
/// 下落陷阱的地面触发器
/// 挂在带 Trigger Collider 的物体上，玩家进入时激活并释放关联的 FallingTrapObject
/// 只触发一次，直到 ResetTrigger（由 FallingTrapObject.ResetTrap 调用）
/// </summary>
[RequireComponent(typeof(Collider))]
public class FallingTrapTrigger : MonoBehaviour
{
    [Header("关联")]
    [Tooltip("玩家进入时释放的下落陷阱")]
    public FallingTrapObject trap;

    [Header("配置")]
    [Tooltip("可触发陷阱的物体标签")]
    public string playerTag = "Player";

    private bool hasTriggered;

    private void OnTriggerEnter(Collider other)
    {
        if (hasTriggered || trap == null) return;
        if (!other.CompareTag(playerTag)) return;

        hasTriggered = true;

        // ResetTrap 会让陷阱保持未激活，释放前先激活
        trap.gameObject.SetActive(true);
        trap.Release();
    }

    /// <summary>
    /// 重新布置触发器
    /// </summary>
    public void ResetTrigger()
    {
        hasTriggered = false;
    }
}
