/*
 * Marks a respawn point that the player activates by walking into its trigger volume. Entering
 * does not change state directly: OnTriggerEnter asks RespawnManager to activate the checkpoint,
 * and the manager then calls SetActive, which plays the effects and swaps the indicator objects.
 * The manager reads GetSpawnPosition and GetSpawnRotation when it respawns the player, and
 * OnDrawGizmos draws those same points in the editor.
 */
using UnityEngine;

/// <summary>
/// 重生点标记脚本
/// 挂载在场景中的重生点对象上
/// </summary>
[RequireComponent(typeof(Collider))]
public class Checkpoint : MonoBehaviour
{
    [Header("配置")]
    [Tooltip("可以触发重生点的物体标签")]
    public string playerTag = "Player";
    
    [Tooltip("重生位置偏移（相对于此对象）")]
    public Vector3 spawnOffset = Vector3.zero;
    
    [Header("音效")]
    [Tooltip("激活时播放的音效")]
    public AudioClip activateSound;
    
    [Tooltip("音效音量")]
    [Range(0f, 1f)]
    public float soundVolume = 1f;
    
    [Header("视觉效果")]
    [Tooltip("激活时的粒子特效")]
    public ParticleSystem activateEffect;
    
    [Tooltip("激活状态指示器（如发光效果）")]
    public GameObject activeIndicator;
    
    [Tooltip("未激活状态指示器")]
    public GameObject inactiveIndicator;
    
    /// <summary>
    /// 是否已激活
    /// </summary>
    public bool IsActive { get; private set; } = false;
    
    /// <summary>
    /// Runs once before the first frame. It forces trigger mode, because a solid collider would
    /// block the player instead of raising OnTriggerEnter. It then sets both indicators to the
    /// starting inactive state.
    /// </summary>
    private void Start()
    {
        // 确保碰撞体是触发器
        Collider col = GetComponent<Collider>();
        if (col != null && !col.isTrigger)
        {
            col.isTrigger = true;
        }
        
        // 初始化视觉状态
        UpdateVisuals();
    }
    
    /// <summary>
    /// 触发器进入事件
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        // 检查是否为玩家
        if (!other.CompareTag(playerTag))
            return;
        
        // 已经激活过，不重复激活
        if (IsActive)
            return;
        
        // 激活重生点
        if (RespawnManager.Instance != null)
        {
            // The manager does the activation so it can switch off the previous checkpoint first.
            // If no manager exists, touching the checkpoint does nothing.
            RespawnManager.Instance.ActivateCheckpoint(this);
        }
    }
    
    /// <summary>
    /// 播放激活效果
    /// </summary>
    private void PlayActivateEffects()
    {
        // 播放音效
        if (activateSound != null)
        {
            AudioSource.PlayClipAtPoint(activateSound, transform.position, soundVolume);
        }
        
        // 播放粒子特效
        if (activateEffect != null)
        {
            activateEffect.Play();
        }
    }
    
    /// <summary>
    /// 设置激活状态（由RespawnManager调用）
    /// </summary>
    public void SetActive(bool active)
    {
        // Effects fire only on the change from false to true. When the manager switches this point
        // off, or sets it active a second time, nothing plays.
        bool wasActive = IsActive;
        IsActive = active;
        
        // 如果从未激活变为激活，播放音效和视觉效果
        if (active && !wasActive)
        {
            PlayActivateEffects();
        }
        
        UpdateVisuals();
    }
    
    /// <summary>
    /// 更新视觉状态
    /// </summary>
    private void UpdateVisuals()
    {
        if (activeIndicator != null)
        {
            activeIndicator.SetActive(IsActive);
        }
        
        if (inactiveIndicator != null)
        {
            inactiveIndicator.SetActive(!IsActive);
        }
    }
    
    /// <summary>
    /// 获取重生位置
    /// </summary>
    public Vector3 GetSpawnPosition()
    {
        // The offset is rotated by the object's rotation but not scaled. With the checkpoint
        // turned 90° about Y, an offset of (0,0,1) lands one unit along world +X.
        return transform.position + transform.TransformDirection(spawnOffset);
    }
    
    /// <summary>
    /// 获取重生朝向
    /// </summary>
    public Quaternion GetSpawnRotation()
    {
        return transform.rotation;
    }
    
    // 调试可视化
    private void OnDrawGizmos()
    {
        // 重生点标记
        Gizmos.color = IsActive ? Color.green : Color.yellow;
        // The colour follows IsActive, which changes only during play, so in edit mode the sphere
        // is always yellow.
        Gizmos.DrawWireSphere(transform.position, 0.5f);
        
        // 显示重生位置
        Vector3 spawnPos = GetSpawnPosition();
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(spawnPos, 0.3f);
        Gizmos.DrawLine(transform.position, spawnPos);
        
        // 显示朝向
        Gizmos.color = Color.blue;
        Gizmos.DrawRay(spawnPos, transform.forward * 1f);
    }
}
