/*
 * Ends the level when an object carrying playerTag enters this object's trigger. It reads the
 * elapsed time from GameTimer, plays the optional particle and sound effects, and passes the time
 * to LevelManager.CompleteLevel. Start forces the collider into trigger mode, and OnDrawGizmos
 * outlines the trigger area in the Scene view.
 */
using UnityEngine;

/// <summary>
/// 关卡终点触发器
/// 挂载在终点区域（需要有Collider组件，设置为Trigger）
/// 当玩家进入触发区域时，判定为通关并触发LevelManager的通关流程
/// </summary>
[RequireComponent(typeof(Collider))]
public class LevelGoal : MonoBehaviour
{
    [Header("配置")]
    [Tooltip("可以触发终点的物体标签")]
    public string playerTag = "Player";
    
    [Tooltip("是否只能触发一次")]
    public bool triggerOnce = true;
    
    [Header("可选特效")]
    [Tooltip("到达终点时播放的粒子特效")]
    public ParticleSystem completionEffect;
    
    [Tooltip("到达终点时播放的音效")]
    public AudioClip completionSound;
    
    /// <summary>
    /// Set only after a successful completion; ResetGoal clears it.
    /// </summary>
    private bool hasTriggered = false;
    
    private void Start()
    {
        // 确保Collider是Trigger模式
        Collider col = GetComponent<Collider>();
        // A non-trigger collider would physically block the player instead of reporting the
        // overlap through OnTriggerEnter.
        if (col != null && !col.isTrigger)
        {
            col.isTrigger = true;
            Debug.LogWarning("[LevelGoal] Collider已自动设置为Trigger模式");
        }
    }
    
    /// <summary>
    /// 玩家进入触发区域
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        // 如果配置了只触发一次且已经触发过，直接返回
        if (triggerOnce && hasTriggered)
        {
            return;
        }
        
        // 检查是否是玩家
        if (!other.CompareTag(playerTag))
        {
            return;
        }
        
        // 检查LevelManager是否存在
        if (LevelManager.Instance == null)
        {
            Debug.LogError("[LevelGoal] LevelManager.Instance 未找到！");
            return;
        }
        
        // 检查GameTimer是否存在
        if (GameTimer.Instance == null)
        {
            Debug.LogError("[LevelGoal] GameTimer.Instance 未找到！");
            return;
        }
        
        // 标记已触发
        hasTriggered = true;
        
        // 获取最终时间
        float finalTime = GameTimer.Instance.CurrentTime;
        
        // 播放可选特效
        PlayCompletionEffects();
        
        // 触发通关流程
        LevelManager.Instance.CompleteLevel(finalTime);
        
        Debug.Log($"[LevelGoal] 玩家到达终点！用时: {finalTime:F2}秒");
    }
    
    /// <summary>
    /// 播放完成特效和音效
    /// </summary>
    private void PlayCompletionEffects()
    {
        // 播放粒子特效
        if (completionEffect != null)
        {
            completionEffect.Play();
        }
        
        // 播放音效
        if (completionSound != null)
        {
            // PlayClipAtPoint plays from a temporary source at the goal's position, so this object
            // needs no AudioSource.
            AudioSource.PlayClipAtPoint(completionSound, transform.position);
        }
    }
    
    /// <summary>
    /// 重置触发器（用于调试或重试）
    /// </summary>
    public void ResetGoal()
    {
        hasTriggered = false;
    }
    
    private void OnDrawGizmos()
    {
        // 在Scene视图中绘制触发器范围
        Gizmos.color = new Color(0, 1, 0, 0.5f);
        
        Collider col = GetComponent<Collider>();
        if (col is BoxCollider box)
        {
            // The box is drawn in local space so its rotation and scale match the collider. The
            // sphere branch uses world position plus center, without the object's rotation or
            // scale.
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawCube(box.center, box.size);
            Gizmos.DrawWireCube(box.center, box.size);
        }
        else if (col is SphereCollider sphere)
        {
            Gizmos.DrawSphere (transform.position + sphere.center, sphere.radius);
            Gizmos.DrawWireSphere(transform.position + sphere.center, sphere.radius);
        }
        else
        {
            // 默认绘制球形Gizmo
            Gizmos.DrawSphere(transform.position, 1f);
        }
    }
}
