/*
 * Holds an object kinematic until Release switches on physics, then adds its own scaled gravity
 * each physics step and optionally caps downward speed. Built-in gravity is turned off in Awake
 * and this class never turns it back on, so FixedUpdate is its only gravity. Touching an object
 * with the player tag asks RespawnManager to respawn the player. ResetTrap restores the pose
 * captured in Awake, resets the linked trigger and deactivates the object.
 */
using UnityEngine;

/// <summary>
/// 可下落的陷阱物体（方块/砖块等）
/// 挂在悬挂在天花板上的带 Rigidbody + Collider 的物体上
/// 默认保持 kinematic（悬挂），收到 Release() 后开启物理下落
/// 碰到 Player 直接让 RespawnManager 重生
/// </summary>
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(Collider))]
public class FallingTrapObject : MonoBehaviour
{
    [Header("配置")]
    [Tooltip("可触发死亡的物体标签")]
    public string playerTag = "Player";
    [Tooltip("最大下落速度（米/秒），0 表示不限制")]
    [Min(0f)]
    public float maxFallSpeed = 0f;

    [Header("下落速度")]
    [Tooltip("重力倍率，1=默认重力，越大落得越快")]
    [Min(0.01f)]
    public float gravityScale = 1f;

    [Header("随机扰动（模拟真实下落）")]
    [Tooltip("释放时附加的水平方向随机速度大小")]
    [Min(0f)]
    public float randomVelocityStrength = 0.5f;
    [Tooltip("释放时随机角速度大小")]
    [Min(0f)]
    public float randomAngularStrength = 1f;

    [Header("关联（可选）")]
    [Tooltip("对应的地面触发器，重生时会一并重置")]
    public FallingTrapTrigger linkedTrigger;

    // 缓存
    private Rigidbody rb;
    private Vector3 initialPosition;
    private Quaternion initialRotation;
    private bool hasBeenReleased;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();

        // 初始保持悬挂（kinematic），等触发器通知再掉落
        if (rb != null)
        {
            rb.isKinematic = true;
            rb.useGravity = false;
        }

        // Pose is captured once here and reused by every ResetTrap.
        initialPosition = transform.position;
        initialRotation = transform.rotation;
    }

    private void FixedUpdate()
    {
        // Before Release, and after ResetTrap makes the body kinematic again, no gravity is added.
        if (!hasBeenReleased || rb == null || rb.isKinematic) return;

        // 应用自定义重力倍率（内置重力已关闭）
        rb.velocity += Physics.gravity * gravityScale * Time.fixedDeltaTime;

        // 处理最大下落速度限制
        if (maxFallSpeed > 0f)
        {
            Vector3 v = rb.velocity;
            // Only the vertical part is clamped: with maxFallSpeed 10 and v = (1, -12, 0), v
            // becomes (1, -10, 0).
            if (v.y < -maxFallSpeed)
            {
                v.y = -maxFallSpeed;
                rb.velocity = v;
            }
        }
    }

    /// <summary>
    /// 由 FallingTrapTrigger 调用，开启物理下落
    /// </summary>
    public void Release()
    {
        if (rb == null) return;

        hasBeenReleased = true;

        // 开启物理
        rb.isKinematic = false;

        // 注入随机初速度与随机角速度：
        // 给一点水平方向的随机初速度让下落看起来自然
        if (randomVelocityStrength > 0f)
        {
            // insideUnitCircle gives a point of length at most 1, so horizontal speed never
            // exceeds randomVelocityStrength; its y maps to world Z, leaving vertical velocity
            // unchanged.
            Vector2 rand2D = Random.insideUnitCircle * randomVelocityStrength;
            rb.velocity += new Vector3(rand2D.x, 0f, rand2D.y);
        }

        if (randomAngularStrength > 0f)
        {
            rb.angularVelocity = Random.insideUnitSphere * randomAngularStrength;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!collision.gameObject.CompareTag(playerTag)) return;

        KillPlayer();
    }

    private void KillPlayer()
    {
        // 交给 RespawnManager 处理重生（回起点 + 重置机关）
        if (RespawnManager.Instance != null)
        {
            RespawnManager.Instance.RespawnPlayer();
        }
    }

    /// <summary>
    /// 重置该陷阱（被 RespawnManager 调用），含物体与触发器
    /// </summary>
    public void ResetTrap()
    {
        // Clearing the flag stops FixedUpdate from applying gravity.
        hasBeenReleased = false;

        if (rb != null)
        {
            rb.isKinematic = true;
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }

        transform.position = initialPosition;
        transform.rotation = initialRotation;

        if (linkedTrigger != null)
        {
            linkedTrigger.ResetTrigger();
        }

        // The trap ends hidden and stays inactive until something calls SetActive(true).
        gameObject.SetActive(false);
    }

    private void OnDrawGizmosSelected()
    {
        // 可视化：物体位置预览
        Gizmos.color = new Color(1f, 0.3f, 0f, 0.6f);
        Gizmos.DrawWireSphere(transform.position, 0.5f);
    }
}
