/*
 * Trigger starts one countdown guarded by isTriggered; ResetPlatform stops any running countdown,
 * clears the flag and shows the platform again.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 陷阱平台
/// 玩家踩上后（FPSMotor.OnControllerColliderHit 调用 Trigger）延迟一段时间掉落（隐藏自身）
/// 玩家重生时由 RespawnManager 调用 ResetPlatform 恢复
/// </summary>
public class TrapPlatform : MonoBehaviour
{
    [Header("配置")]
    [Tooltip("踩上后多久掉落（秒）")]
    public float dropDelay = 0.5f;

    private bool isTriggered;
    private Coroutine dropCoroutine;

    /// <summary>
    /// 玩家踩上平台：开始倒计时，倒计时中或掉落后再次调用不做任何事
    /// </summary>
    public void Trigger()
    {
        if (isTriggered) return;

        isTriggered = true;
        dropCoroutine = StartCoroutine(DropAfterDelay());
    }

    private IEnumerator DropAfterDelay()
    {
        // WaitForSeconds uses scaled time, so the drop pauses while timeScale is 0.
        yield return new WaitForSeconds(dropDelay);

        // Cleared before hiding, so ResetPlatform finds no finished coroutine to stop.
        dropCoroutine = null;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// 重置平台（也会在平台已隐藏时调用）：停止倒计时并恢复显示
    /// </summary>
    public void ResetPlatform()
    {
        if (dropCoroutine != null)
        {
            StopCoroutine(dropCoroutine);
            dropCoroutine = null;
        }

        isTriggered = false;
        gameObject.SetActive(true);
    }
}
