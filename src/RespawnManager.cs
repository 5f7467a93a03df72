/*
 * Singleton that holds the current checkpoint and moves the player back to a spawn point when
 * asked, from the respawn key, RespawnButton or any caller of RespawnPlayer. Checkpoint calls
 * ActivateCheckpoint, which keeps only one checkpoint active at a time. A respawn either runs at
 * once or is wrapped in a ScreenFader fade-out, hold and fade-in, with the move made while the
 * screen is dark. The move also clears velocities and the FPSMotor boost, and can reset every
 * trap. Spawn data comes from the active checkpoint, else from defaultSpawnPoint, else from the
 * player's pose recorded in Start.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 重生管理器（单例）
/// 管理玩家重生点和重生逻辑
/// </summary>
public class RespawnManager : MonoBehaviour
{
    [Header("玩家引用")]
    [Tooltip("玩家Transform（如果为空会自动查找Player标签的对象）")]
    public Transform player;
    
    [Header("默认重生点")]
    [Tooltip("初始重生点位置（如果没有激活任何重生点）")]
    public Transform defaultSpawnPoint;
    
    [Header("过渡效果")]
    [Tooltip("是否启用黑屏过渡")]
    public bool enableFadeTransition = true;
    
    [Header("按键设置")]
    [Tooltip("是否启用ESC键重生")]
    public bool enableEscRespawn = true;
    
    [Tooltip("重生按键（默认为Escape）")]
    public KeyCode respawnKey = KeyCode.Escape;
    
    [Header("陷阱重置")]
    [Tooltip("玩家重生时是否重置所有陷阱")]
    public bool resetTrapsOnRespawn = true;
    
    // 单例实例
    public static RespawnManager Instance { get; private set; }
    
    // 当前激活的重生点
    public Checkpoint CurrentCheckpoint { get; private set; }
    
    // 初始位置
    private Vector3 initialPlayerPosition;
    /// <summary>
    /// Captured once in Start, and used only when there is neither a checkpoint nor a
    /// defaultSpawnPoint.
    /// </summary>
    private Quaternion initialPlayerRotation;
    
    // 重生状态
    public bool IsRespawning { get; private set; } = false;
    
    // 事件
    public event System.Action<Checkpoint> OnCheckpointActivated;
    public event System.Action OnPlayerRespawned;
    
    private void Awake()
    {
        // 单例模式
        if (Instance != null && Instance != this)
        {
            // The whole duplicate GameObject is destroyed, not just this component, so any other
            // components on it are removed too.
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }
    
    private void Start()
    {
        // 自动查找玩家
        if (player == null)
        {
            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
            if (playerObj != null)
            {
                player = playerObj.transform;
            }
        }
        
        // 记录初始位置
        if (player != null)
        {
            // If no player was found, nothing is recorded here, and every RespawnPlayer call logs
            // an error and returns.
            initialPlayerPosition = player.position;
            initialPlayerRotation = player.rotation;
        }
    }
    
    private void Update()
    {
        // 监听ESC键
        if (enableEscRespawn && Input.GetKeyDown(respawnKey))
        {
            RespawnPlayer();
        }
    }
    
    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
    
    /// <summary>
    /// 激活重生点
    /// </summary>
    public void ActivateCheckpoint(Checkpoint checkpoint)
    {
        if (checkpoint == null)
            return;
        
        // 已是当前重生点，不重复激活
        if (CurrentCheckpoint == checkpoint)
            return;
        
        // 取消之前的重生点
        if (CurrentCheckpoint != null)
        {
            // The old checkpoint is switched off before the new one is switched on, so its
            // indicators revert. Activation effects play only for the new checkpoint.
            CurrentCheckpoint.SetActive(false);
        }
        
        // 设置新的重生点
        CurrentCheckpoint = checkpoint;
        CurrentCheckpoint.SetActive(true);
        
        OnCheckpointActivated?.Invoke(checkpoint);
        Debug.Log($"[RespawnManager] 重生点已激活: {checkpoint.name}");
    }
    
    /// <summary>
    /// 玩家重生
    /// </summary>
    public void RespawnPlayer()
    {
        // Only the fade path sets IsRespawning, so this guard stops repeat requests during a fade.
        // The instant path finishes within a single call.
        if (IsRespawning)
            return;
        
        if (player == null)
        {
            Debug.LogError("[RespawnManager] 玩家引用为空！");
            return;
        }
        
        // 使用过渡效果
        if (enableFadeTransition && ScreenFader.Instance != null)
        {
            StartCoroutine(RespawnWithFade());
        }
        else
        {
            DoRespawn();
        }
    }
    
    /// <summary>
    /// 带黑屏过渡的重生
    /// </summary>
    private IEnumerator RespawnWithFade()
    {
        IsRespawning = true;
        
        // 黑屏淡出
        ScreenFader.Instance.FadeOut();
        // Realtime waits keep the fade running even when Time.timeScale is zero. The whole respawn
        // lasts fadeOutDuration plus holdDuration plus fadeInDuration.
        yield return new WaitForSecondsRealtime(ScreenFader.Instance.fadeOutDuration);
        
        // 执行重生
        DoRespawn();
        
        // 保持黑屏一会儿
        yield return new WaitForSecondsRealtime(ScreenFader.Instance.holdDuration);
        
        // 淡入
        ScreenFader.Instance.FadeIn();
        yield return new WaitForSecondsRealtime(ScreenFader.Instance.fadeInDuration);
        
        IsRespawning = false;
    }
    
    /// <summary>
    /// 执行重生逻辑
    /// </summary>
    private void DoRespawn()
    {
        // 计算位置
        Vector3 spawnPos;
        Quaternion spawnRot;
        if (CurrentCheckpoint != null)
        {
            spawnPos = CurrentCheckpoint.GetSpawnPosition();
            spawnRot = CurrentCheckpoint.GetSpawnRotation();
        }
        else if (defaultSpawnPoint != null)
        {
            spawnPos = defaultSpawnPoint.position;
            spawnRot = defaultSpawnPoint.rotation;
        }
        else
        {
            spawnPos = initialPlayerPosition;
            spawnRot = initialPlayerRotation;
        }

        // 设置位置
        player.position = spawnPos;
        player.rotation = spawnRot;

        // 清除刚体速度
        Rigidbody rb = player.GetComponent<Rigidbody>();
        if (rb != null)
        {
            // Zeroing both velocities stops momentum from before the respawn from carrying over to
            // the spawn point.
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }

        // CharacterController 需先禁用再设置位置
        CharacterController cc = player.GetComponent<CharacterController>();
        if (cc != null)
        {
            cc.enabled = false;
            // Repeats the earlier position write, this time with the controller off; rotation is
            // written only once, above.
            player.position = spawnPos;
            cc.enabled = true;
        }

        FPSMotor playerMotor = player.GetComponent<FPSMotor>();
        // Called on every respawn, whether or not a checkpoint is active.
        if (playerMotor != null) playerMotor.ClearHackBoost();
        
        // 重置所有陷阱
        if (resetTrapsOnRespawn)
        {
            ResetAllTraps();
        }
        
        OnPlayerRespawned?.Invoke();
        Debug.Log($"[RespawnManager] 玩家已重生到: {spawnPos}");
    }
    
    /// <summary>
    /// 获取当前重生位置（供其他系统使用）
    /// </summary>
    public Vector3 GetCurrentSpawnPosition()
    {
        // Uses the same priority as DoRespawn but returns only the position. Callers that need the
        // rotation must read the checkpoint or spawn point themselves.
        if (CurrentCheckpoint != null)
        {
            return CurrentCheckpoint.GetSpawnPosition();
        }
        else if (defaultSpawnPoint != null)
        {
            return defaultSpawnPoint.position;
        }
        return initialPlayerPosition;
    }
    
    /// <summary>
    /// 重置所有陷阱
    /// </summary>
    public void ResetAllTraps()
    {
        // 重置所有平台陷阱
        TrapPlatform[] platforms = FindObjectsOfType<TrapPlatform>(true);
        // Both lookups pass true, so traps on inactive objects are included too. The scene is
        // searched again on every call.
        foreach (var platform in platforms)
        {
            platform.ResetPlatform();
        }
        
        // 重置所有下落陷阱
        FallingTrapObject[] fallingTraps = FindObjectsOfType<FallingTrapObject>(true);
        foreach (var trap in fallingTraps)
        {
            trap.ResetTrap();
        }
        
        Debug.Log($"[RespawnManager] 已重置 {platforms.Length} 个平台陷阱、{fallingTraps.Length} 个下落陷阱");
    }
}
