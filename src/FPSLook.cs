/*
 * Turns look input into body yaw and camera pitch every frame and adds procedural camera shake on
 * top. Yaw rotates yawRoot around its own up axis. Pitch is kept in a clamped field and written,
 * together with the shake offset, into pitchRoot's local Euler angles. Motor events drive the
 * shake: a dash or an air jump starts a short decaying burst through TriggerShake, and sprint
 * changes switch a continuous sine wobble on or off. All look handling stops while the mask
 * manager reports inspecting.
 */
using UnityEngine;

public class FPSLook : MonoBehaviour
{
    [Header("Look")]
    public float sensitivity = 2f;            // 普通灵敏度
    /// <summary>
    /// In Unity a positive X rotation tilts the view down, so minPitch limits looking up to 40
    /// degrees and maxPitch limits looking down to 30.
    /// </summary>
    public float minPitch = -40f;
    public float maxPitch = 30f;

    [Header("Sprint Shake")]
    public float sprintShakeFrequency = 12f;  // 疾跑颤抖频率
    public float sprintShakeAmplitude = 0.35f; // 疾跑颤抖幅度

    [Header("Dash Shake")]
    public float dashShakeIntensity = 2.5f;   // 冲刺震屏强度
    public float dashShakeDuration = 0.15f;   // 冲刺震屏持续时间

    [Header("Air Jump Shake")]
    public float airJumpShakeIntensity = 1.8f;  // 二段跳震屏强度
    public float airJumpShakeDuration = 0.12f;  // 二段跳震屏持续时间

    public Transform yawRoot;           // 玩家身体
    public Transform pitchRoot;         // 摄像机（上下看）
    [Header("Camera Shake")]
    public FPSMotor motor;              // 引用 Motor 获取事件

    [Header("检视")]
    [Tooltip("检视面具时锁定视角，不填则自动从同物体或父级查找")]
    public MaskManager maskManager;

    public MonoBehaviour inputSourceBehaviour;
    IFpsInput input;
    
    /// <summary>
    /// The pitch is stored here rather than read back from the transform. This lets the clamp work
    /// on a signed value, since localEulerAngles reports angles in 0..360.
    /// </summary>
    float pitch;
    
    // 震屏自定义实现
    private float shakeTimer;
    private float shakeDuration;
    private float shakeIntensity;
    
    // 疾跑颤抖自定义实现
    private bool isSprinting;
    private float sprintShakeTime;

    void Awake()
    {
        input = inputSourceBehaviour as IFpsInput;
        if (input == null) Debug.LogError("FPSLook: inputSourceBehaviour must implement IFpsInput.");
        if (!yawRoot) yawRoot = transform;
        // If no child Camera exists, pitchRoot stays null. Motor and mask manager lookups here
        // finish before OnEnable subscribes to the motor's events.
        if (!pitchRoot) pitchRoot = GetComponentInChildren<Camera>()?.transform;
        if (!motor) motor = GetComponentInParent<FPSMotor>();
        if (!maskManager) maskManager = GetComponentInParent<MaskManager>();
    }

    void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }
    
    void OnEnable()
    {
        if (motor != null)
        {
            motor.Dashed += OnDash;
            motor.AirJumped += OnAirJump;
            motor.SprintChanged += OnSprintChanged;
        }
    }

    void OnDisable()
    {
        if (motor != null)
        {
            motor.Dashed -= OnDash;
            motor.AirJumped -= OnAirJump;
            motor.SprintChanged -= OnSprintChanged;
        }
    }

    /// <summary>
    /// The early return while inspecting also skips CalculateShakeOffset, so shake timers and the
    /// sprint wobble pause during inspection and resume afterward.
    /// </summary>
    void Update()
    {
        // 检视面具时禁用角色视角转动
        if (maskManager != null && maskManager.IsInspecting) return;
        // 应用普通灵敏度
        Vector2 look = input.Look * sensitivity;

        // yaw：水平旋转
        yawRoot.Rotate(Vector3.up, look.x, Space.Self);

        // pitch：垂直旋转
        pitch -= look.y;
        // For example, a pitch of 28 with a look delta of -5 becomes 33, which the clamp lowers to
        // 30.
        pitch = Mathf.Clamp(pitch, minPitch, maxPitch);
        
        // 计算震屏偏移
        Vector3 shakeOffset = CalculateShakeOffset();
        
        // 应用pitch（基础旋转 + 震屏）
        pitchRoot.localEulerAngles = new Vector3(pitch + shakeOffset.x, shakeOffset.y, shakeOffset.z);
    }
    
    // ========== 自定义震屏系统 ==========
    
    private Vector3 CalculateShakeOffset()
    {
        Vector3 offset = Vector3.zero;
        
        // 冲刺/二段跳 震屏效果
        if (shakeTimer > 0f)
        {
            shakeTimer -= Time.deltaTime;
            // For example, a 0.15 s dash shake with 0.075 s left gives t = 0.5 and an intensity of
            // 0.25, a quarter of full strength.
            float t = shakeTimer / shakeDuration; // 剩余时间比例
            float intensity = t * t; // 平方衰减
            
            // 随机抖动
            float shakeX = (Mathf.PerlinNoise(Time.time * 50f, 0f) - 0.5f) * 2f;
            float shakeY = (Mathf.PerlinNoise(0f, Time.time * 50f) - 0.5f) * 2f;
            
            offset.x += shakeX * shakeIntensity * intensity;
            offset.y += shakeY * shakeIntensity * intensity * 0.5f; // Y轴旋转减弱
        }
        
        // 疾跑左右颤抖效果（正弦震荡）
        if (isSprinting)
        {
            // The phase grows by frequency times dt. At 12 radians per second the side-to-side
            // wobble completes a cycle about every 0.52 s, and the roll runs at twice that rate.
            sprintShakeTime += Time.deltaTime * sprintShakeFrequency;
            float sprintShake = Mathf.Sin(sprintShakeTime) * sprintShakeAmplitude;
            float sprintTilt = Mathf.Sin(sprintShakeTime * 2f) * sprintShakeAmplitude * 0.3f; // 细微的垂直抖动
            
            offset.x += sprintShake; // 左右颤抖
            offset.z += sprintTilt; // 细微的倾斜
        }
        
        return offset;
    }
    
    /// <summary>
    /// A new trigger replaces any shake already running rather than adding to it, and the decay
    /// restarts at full strength.
    /// </summary>
    private void TriggerShake(float intensity, float duration)
    {
        shakeIntensity = intensity;
        shakeDuration = duration;
        shakeTimer = duration;
    }
    
    private void OnDash()
    {
        TriggerShake(dashShakeIntensity, dashShakeDuration);
    }

    private void OnAirJump()
    {
        TriggerShake(airJumpShakeIntensity, airJumpShakeDuration);
    }
    
    private void OnSprintChanged(bool sprinting)
    {
        isSprinting = sprinting;
        if (!sprinting)
        {
            sprintShakeTime = 0f; // 停止疾跑时重置
        }
    }
}
