/*
 * Plays the player's sound effects in response to events raised by the motor and the mask manager,
 * and runs a looping glide sound by checking conditions every frame. Awake creates the audio
 * sources it needs: a 2D footstep source if none is assigned, a fixed pool of 2D one-shot sources
 * and a looping glide source. OnEnable and OnDisable attach and detach the event handlers.
 * Footsteps share one source that restarts on each step, while jump, land, dash and mask sounds
 * rotate through the pool so they can overlap. Each playback picks a random clip, and most also
 * pick a random pitch between pitchMin and pitchMax.
 */
using UnityEngine;
using System.Collections.Generic;

public class FPSAudioManager : MonoBehaviour
{
    [Header("Refs")]
    public FPSMotor motor;
    public MaskManager maskManager;

    [Header("Audio Sources")]
    public AudioSource footstepSource; // Used for footsteps loop/non-spatial
    
    /// <summary>
    /// Number of extra AudioSources added in Awake. At zero the pool is empty and PlayRandomPooled
    /// skips every pooled sound.
    /// </summary>
    [Tooltip("用于可重叠播放的一次性音效池大小")]
    public int oneShotPoolSize = 5; 

    [Header("Clips")]
    public AudioClip[] footstepClips;
    public AudioClip[] jumpClips;
    public AudioClip[] landClips;
    public AudioClip[] dashClips;
    public AudioClip[] maskOffClips; // When switching to null

    [Header("Volume")]
    [Range(0f, 1f)] public float footstepVolume = 0.8f;
    [Range(0f, 1f)] public float jumpVolume = 0.9f;
    [Range(0f, 1f)] public float landVolume = 0.9f;
    [Range(0f, 1f)] public float dashVolume = 0.9f;
    [Range(0f, 1f)] public float maskSwitchVolume = 0.9f;

    [Header("Pitch Tuning")]
    public float pitchMin = 0.95f;
    public float pitchMax = 1.05f;

    [Header("重力面具滑翔音效")]
    [Tooltip("触发重力面具后，空中按住空格滑翔时循环播放；在 Inspector 中拖入滑翔音效即可")]
    public AudioClip[] gravityGlideClips;

    [Range(0f, 1f)] public float gravityGlideVolume = 0.8f;

    private List<AudioSource> oneShotPool;
    private int poolIndex;

    // 重力面具滑翔循环
    private AudioSource glideSource;
    /// <summary>
    /// Holds the previous frame's glide result, so Update starts the loop only on the frame gliding
    /// begins and stops it only on the frame it ends.
    /// </summary>
    private bool wasGravityGliding;

    void Awake()
    {
        // Awake runs before OnEnable, so a motor found here on the same object is already set when
        // the handlers subscribe. maskManager has no such lookup and must be assigned for mask
        // sounds to play.
        if (!motor) motor = GetComponent<FPSMotor>();
        
        // Setup Footstep Source (3D or 2D? Usually footsteps on player body are 2D relative to listener or attached to player)
        // For FPS, simple 2D (non-spatial) or attached spatial.
        if (!footstepSource)
        {
            footstepSource = gameObject.AddComponent<AudioSource>();
            footstepSource.spatialBlend = 0f; // 2D
        }

        // Init One Shot Pool
        oneShotPool = new List<AudioSource>(oneShotPoolSize);
        // Every pooled source is added to this same GameObject. A size of 5 gives indices 0 to 4
        // for the round-robin in PlayRandomPooled.
        for (int i = 0; i < oneShotPoolSize; i++)
        {
            AudioSource s = gameObject.AddComponent<AudioSource>();
            s.spatialBlend = 0f; // 2D for UI/Player feel
            s.playOnAwake = false;
            oneShotPool.Add(s);
        }
        poolIndex = 0;

        // 重力面具滑翔循环音源
        glideSource = gameObject.AddComponent<AudioSource>();
        glideSource.spatialBlend = 0f;
        glideSource.playOnAwake = false;
        // Looping is set only once, here. Update changes the clip and pitch only when a glide
        // starts, so the chosen clip repeats until Stop is called.
        glideSource.loop = true;
    }

    void OnEnable()
    {
        // The matching removals in OnDisable keep a disable and enable cycle from attaching each
        // handler twice.
        if (motor != null)
        {
            motor.Footstep += OnFootstep;
            motor.Jumped += OnJump;
            motor.Landed += OnLand;
            motor.Dashed += OnDash;
        }

        if (maskManager != null)
        {
            maskManager.MaskChanged += OnMaskChanged;
        }
    }

    void OnDisable()
    {
        if (motor != null)
        {
            motor.Footstep -= OnFootstep;
            motor.Jumped -= OnJump;
            motor.Landed -= OnLand;
            motor.Dashed -= OnDash;
        }

        if (maskManager != null)
        {
            maskManager.MaskChanged -= OnMaskChanged;
        }
    }

    void Update()
    {
        // 无方向输入时立即停止脚步声（避免惯性/延迟继续播放）
        float inputX = Input.GetAxisRaw("Horizontal");
        float inputZ = Input.GetAxisRaw("Vertical");
        // The 0.01 threshold counts almost any raw axis value as movement. Releasing all movement
        // keys cuts the current step sound that same frame, even while the motor is still sliding
        // to a stop.
        bool movingInput = Mathf.Abs(inputX) > 0.01f || Mathf.Abs(inputZ) > 0.01f;
        if (!movingInput && footstepSource != null && footstepSource.isPlaying)
        {
            footstepSource.Stop();
        }

        // 重力面具滑翔：空中按住空格 + 当前是重力面具 时循环播放，松开/落地停止
        bool gravityGliding = maskManager != null
            && maskManager.CurrentMask is GravMaskAsset
            && motor != null
            && !motor.IsGrounded
            && motor.Velocity.y < 0f
            && Input.GetKey(KeyCode.Space);

        // Beyond the mask and the Space key, the player must also be airborne and falling
        // (negative vertical velocity), so the rising part of a jump never starts the glide sound.
        if (gravityGliding)
        {
            // Play is reached only on the first gliding frame. Calling it every frame would
            // restart the clip from its beginning each frame.
            if (!wasGravityGliding && glideSource != null && gravityGlideClips != null && gravityGlideClips.Length > 0)
            {
                glideSource.clip = gravityGlideClips[Random.Range(0, gravityGlideClips.Length)];
                glideSource.volume = gravityGlideVolume;
                glideSource.pitch = Random.Range(pitchMin, pitchMax);
                glideSource.Play();
            }
        }
        else if (wasGravityGliding && glideSource != null && glideSource.isPlaying)
        {
            // Runs once when any condition drops, such as Space being released, landing, rising
            // again or changing mask.
            glideSource.Stop();
        }
        wasGravityGliding = gravityGliding;
    }

    void OnFootstep()
    {
        // Footsteps are frequent, usually only one at a time should play or restart.
        // Using the dedicated footstepSource.
        if (footstepSource.isPlaying) footstepSource.Stop();
        
        // 疾跑时脚步声播放得更快、更高
        bool sprinting = motor != null && motor.IsSprinting;
        // With the default 0.95–1.05 range and a multiplier of 1.25, a sprint step plays at a
        // pitch of about 1.19 to 1.31. Because pitch also sets playback speed, the step sounds
        // shorter.
        float basePitch = Random.Range(pitchMin, pitchMax);
        float sprintPitch = sprinting ? (basePitch * sprintPitchMultiplier) : basePitch;
        PlayRandomFootstep(footstepClips, footstepVolume, sprintPitch);
    }
    
    [Header("Footstep Sprint")]
    [Tooltip("疾跑时脚步声的音调倍率（>1 更快更高）")]
    public float sprintPitchMultiplier = 1.25f;

    void OnJump()
    {
        PlayRandomPooled(jumpClips, jumpVolume);
    }

    void OnLand()
    {
        PlayRandomPooled(landClips, landVolume);
    }

    void OnDash()
    {
        PlayRandomPooled(dashClips, dashVolume);
    }

    /// <summary>
    /// A mask with its own switchClips always plays them, including on removal. With no clips, only
    /// a negative index (no mask) falls back to maskOffClips, so equipping a mask that has no clips
    /// is silent.
    /// </summary>
    void OnMaskChanged(int idx, MaskAsset asset)
    {
        // 切换时播放面具切换音效（包括取下面具）
        if (asset != null && asset.switchClips != null && asset.switchClips.Length > 0)
        {
            PlayRandomPooled(asset.switchClips, maskSwitchVolume);
        }
        else
        {
            // 如果面具没有切换音效，播放默认的取下面具音效
            if (idx < 0)
            {
                PlayRandomPooled(maskOffClips, maskSwitchVolume);
            }
        }
    }

    void PlayRandomFootstep(AudioClip[] clips, float volume, float pitch)
    {
        if (clips == null || clips.Length == 0 || footstepSource == null) return;
        
        // The integer overload of Random.Range excludes its upper bound, so the index stays within
        // 0 to Length-1.
        int index = Random.Range(0, clips.Length);
        AudioClip clip = clips[index];

        footstepSource.clip = clip;
        footstepSource.pitch = pitch;
        footstepSource.volume = volume;
        footstepSource.Play();
    }

    void PlayRandomPooled(AudioClip[] clips, float volume)
    {
        if (clips == null || clips.Length == 0 || oneShotPool == null || oneShotPool.Count == 0) return;

        int index = Random.Range(0, clips.Length);
        AudioClip clip = clips[index];

        // Round-Robin from pool
        AudioSource s = oneShotPool[poolIndex];
        // The cursor advances whether or not the chosen source is still sounding. With 5 sources,
        // index 4 wraps to (4+1)%5 = 0, and PlayOneShot layers the new clip over whatever that
        // source is still playing.
        poolIndex = (poolIndex + 1) % oneShotPool.Count;

        s.pitch = Random.Range(pitchMin, pitchMax);
        s.PlayOneShot(clip, volume);
    }
}
