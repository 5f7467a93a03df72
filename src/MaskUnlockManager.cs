/*
 * Tracks which of four mask slots are unlocked in the current scene. Awake seeds the state from
 * initiallyUnlocked and can unlock every slot. OnMaskUnlocked is raised once for each slot that
 * goes from locked to unlocked. ResetUnlocks restores the seeded state without raising any events.
 */
using System;
using UnityEngine;

public class MaskUnlockManager : MonoBehaviour
{
    [Header("关卡设置")]
    [Tooltip("勾选后，进入本场景时直接解锁全部 4 个面具（用于第二关等）")]
    public bool unlockAllOnStart = false;

    [Header("初始状态（按关卡配置）")]
    [Tooltip("本场景开始时已解锁的面具。第一关：全部不勾选；第二关可勾选下方「进入时解锁全部」")]
    public bool[] initiallyUnlocked = new bool[4] { false, false, false, false };

    [Header("引用")]
    public MaskManager maskManager;

    /// <summary>
    /// Always four slots, whatever size the Inspector array has; every index check uses this
    /// length.
    /// </summary>
    private bool[] unlockedMasks = new bool[4] { false, false, false, false };

    // 面具解锁事件
    public event Action<int> OnMaskUnlocked;

    /// <summary>当前场景内某面具是否已解锁</summary>
    public bool IsMaskUnlocked(int index)
    {
        if (index < 0 || index >= unlockedMasks.Length)
            return false;
        return unlockedMasks[index];
    }

    void Awake()
    {
        if (!maskManager)
        {
            maskManager = GetComponent<MaskManager>();
        }

        for (int i = 0; i < unlockedMasks.Length; i++)
        {
            // A shorter initiallyUnlocked array leaves the missing slots locked. With two entries,
            // slots 2 and 3 start as false.
            unlockedMasks[i] = i < initiallyUnlocked.Length && initiallyUnlocked[i];
        }

        if (unlockAllOnStart)
        {
            // These events are raised from Awake, so they reach only handlers that were attached
            // before this point.
            UnlockAllMasks();
        }
    }
    
    public void UnlockMask(int index)
    {
        if (index < 0 || index >= unlockedMasks.Length)
            return;
            
        // A repeat unlock returns early, so the log line and the event fire once per slot.
        if (unlockedMasks[index])
            return;
            
        unlockedMasks[index] = true;
        Debug.Log($"面具 {index} 已解锁！");
        OnMaskUnlocked?.Invoke(index);
    }
    
    public void UnlockAllMasks()
    {
        for (int i = 0; i < unlockedMasks.Length; i++)
        {
            if (!unlockedMasks[i])
            {
                unlockedMasks[i] = true;
                OnMaskUnlocked?.Invoke(i);
            }
        }
    }
    
    public void ResetUnlocks()
    {
        for (int i = 0; i < unlockedMasks.Length; i++)
        {
            unlockedMasks[i] = i < initiallyUnlocked.Length && initiallyUnlocked[i];
        }
    }
    
    public int GetUnlockedCount()
    {
        int count = 0;
        foreach (bool unlocked in unlockedMasks)
        {
            if (unlocked) count++;
        }
        return count;
    }
}
