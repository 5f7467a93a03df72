/*
 * Connects a UI Button to RespawnManager.RespawnPlayer and plays an optional click sound first.
 * The button comes from the Inspector or, failing that, from a Button on the same object. The
 * listener is removed again in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 重置按钮组件
/// 用于UI按钮事件绑定
/// </summary>
public class RespawnButton : MonoBehaviour
{
    [Header("UI引用")]
    [Tooltip("重置按钮")]
    public Button respawnButton;
    
    [Header("音效")]
    [Tooltip("点击按钮时的音效")]
    public AudioClip clickSound;
    
    private AudioSource audioSource;
    
    private void Start()
    {
        // 获取或创建AudioSource
        audioSource = GetComponent<AudioSource>();
        // An AudioSource is added only when a click sound is assigned and none exists yet. Without
        // a clip, no source is created and clicks stay silent.
        if (audioSource == null && clickSound != null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
        }
        
        // 绑定按钮事件
        if (respawnButton != null)
        {
            respawnButton.onClick.AddListener(OnRespawnClicked);
        }
        else
        {
            // 尝试在同一GameObject上查找Button组件
            respawnButton = GetComponent<Button>();
            // The button found here is stored in the field, so OnDestroy removes the listener from
            // it as well.
            if (respawnButton != null)
            {
                respawnButton.onClick.AddListener(OnRespawnClicked);
            }
        }
    }
    
    private void OnDestroy()
    {
        // 移除事件监听
        if (respawnButton != null)
        {
            respawnButton.onClick.RemoveListener(OnRespawnClicked);
        }
    }
    
    /// <summary>
    /// 重置按钮点击回调
    /// </summary>
    private void OnRespawnClicked()
    {
        // 播放点击音效
        if (clickSound != null && audioSource != null)
        {
            audioSource.PlayOneShot(clickSound);
        }
        
        // 触发玩家重生
        if (RespawnManager.Instance != null)
        {
            RespawnManager.Instance.RespawnPlayer();
        }
        else
        {
            Debug.LogWarning("[RespawnButton] RespawnManager.Instance 未找到！");
        }
    }
    
    private void Update()
    {
    }
}
