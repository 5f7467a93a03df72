/*
 * Drives the game from the console. Main registers and opens the main menu, then reads standard
 * input line by line, skips blank lines and lines starting with #, and hands each command to Run,
 * which maps it to Engine input, waits or frame steps. Screen prints the visible UI, the player's
 * state and the course objects. It uses soundsSeen and soundsAtPointSeen to list only sounds
 * played since the previous screen command.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The start: does the host's part. It registers the scenes, opens the main menu and plays it from commands
/// typed on standard input, one a line, until quit, end of input or the game's Exit button.
/// </summary>
public static class Program
{
    /// <summary>
    /// Per AudioSource, how many of its Played clips have already been printed.
    /// </summary>
    static readonly Dictionary<AudioSource, int> soundsSeen = new Dictionary<AudioSource, int>();
    static int soundsAtPointSeen;

    public static void Main()
    {
        // UTF-8 so the Chinese UI and dialogue text print correctly.
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        GameScenes.Register();
        Engine.LoadScene("MainMenu");
        Engine.Frame();
        Console.WriteLine("MainMenu is open. Commands: hold/release/press KEY..., mouse DX DY, click NAME, wait SECONDS, screen, gizmos NAME, volume V, quit");

        string line;
        // QuitRequested is checked before each read, so after the Exit button no further line is
        // read; null means end of input.
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            // A null separator array splits on any whitespace and empty entries are dropped, so "
            // hold   W " gives hold and W.
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            if (words[0] == "quit") break;
            try
            {
                // Only three kinds of error are caught: a missing argument throws
                // IndexOutOfRangeException, an unknown key or object ArgumentException, and a bad
                // number FormatException. Each is printed and the loop goes on; other exceptions
                // still end the program.
                Run(words[0], words.Skip(1).ToArray());
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                Console.WriteLine($"? {line.Trim()}: {e.Message}");
            }
        }
        if (Engine.QuitRequested) Console.WriteLine("The game quit.");
    }

    static void Run(string command, string[] args)
    {
        switch (command)
        {
            // hold, release, mouse and click step one frame after acting; press and wait add no
            // frame here.
            case "hold": Engine.Hold(Keys(args)); Engine.Frame(); break;
            case "release": Engine.Release(Keys(args)); Engine.Frame(); break;
            case "press": Engine.Press(Keys(args)); break;
            case "mouse": Engine.MoveMouse(Number(args[0]), Number(args[1])); Engine.Frame(); break;
            case "click":
                if (!Engine.Click(args[0])) Console.WriteLine($"no active, interactable button named {args[0]}");
                Engine.Frame();
                break;
            case "wait": Engine.Wait(Number(args[0])); break;
            case "screen": Screen(); break;
            case "gizmos":
                // ?? throw turns a missing object into an ArgumentException, which Main's handler
                // prints.
                GameObject target = Engine.Find(args[0]) ?? throw new ArgumentException("no object of that name");
                foreach (string drawn in Engine.DrawGizmos(target)) Console.WriteLine("  " + drawn);
                break;
            case "volume":
                // Ignored when no BGMManager exists, but a frame still passes.
                if (BGMManager.Instance != null) BGMManager.Instance.SetVolume(Number(args[0]));
                Engine.Frame();
                break;
            default: Console.WriteLine($"? unknown command {command}"); break;
        }
    }

    /// <summary>
    /// Case-insensitive, so "w" and "W" both give KeyCode.W; a bare number is read by Enum.Parse as
    /// an enum value, not a key name.
    /// </summary>
    static KeyCode[] Keys(string[] names) => names.Select(n => (KeyCode)Enum.Parse(typeof(KeyCode), n, true)).ToArray();
    /// <summary>
    /// Invariant culture, so the decimal point is always ".".
    /// </summary>
    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    /// <summary>
    /// Two decimals: 3.14159 prints as 3.14.
    /// </summary>
    static string F(float f) => f.ToString("0.00", CultureInfo.InvariantCulture);

    /// <summary>Prints what the screen shows.</summary>
    static void Screen()
    {
        // One snapshot of active objects, reused by the loops below.
        var objects = Engine.Objects.Where(g => g.activeInHierarchy).ToList();
        Console.WriteLine($"== scene {SceneManager.GetActiveScene().name}   time {F(Time.time)} s   timeScale {F(Time.timeScale)}   cursor {Cursor.lockState}");
        if (ScreenFader.Instance != null)
            Console.WriteLine($"fade (black) {F(ScreenFader.Instance.canvasGroup.alpha)}");
        foreach (GameObject g in objects)
        {
            var group = g.GetComponent<CanvasGroup>();
            // The fader's own CanvasGroup is skipped here because it is printed above as the fade.
            if (group != null && g.GetComponent<ScreenFader>() == null) Console.WriteLine($"panel {g.name} alpha {F(group.alpha)}");
            var text = g.GetComponent<Text>();
            if (text != null && text.enabled) Console.WriteLine($"text {g.name}: {text.text}");
            var image = g.GetComponent<Image>();
            if (image != null && image.enabled) Console.WriteLine($"image {g.name}: {(image.sprite != null ? image.sprite.name : "none")} {image.color}");
            var slider = g.GetComponent<Slider>();
            if (slider != null) Console.WriteLine($"slider {g.name}: {F(slider.value)}");
        }
        foreach (string label in Engine.Labels) Console.WriteLine($"gui: {label}");

        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null)
        {
            var motor = player.GetComponent<FPSMotor>();
            var masks = player.GetComponent<MaskManager>();
            float pitch = motor.cam.transform.localEulerAngles.x;
            // Euler x lies in 0..360; values over 180 are shifted, so 350 prints as -10.
            if (pitch > 180f) pitch -= 360f;
            // 1-based to match the 1-4 keys: index 0 prints as 1 followed by the display name.
            string mask = masks.CurrentMask != null ? $"{masks.CurrentMaskIndex + 1} {masks.CurrentMask.displayName}" : "none";
            var unlocks = player.GetComponent<MaskUnlockManager>();
            // Unlocked slot indices 0..3 printed 1-based, e.g. 1,3.
            string unlocked = string.Join(",", Enumerable.Range(0, 4).Where(unlocks.IsMaskUnlocked).Select(i => i + 1));
            Console.WriteLine($"player at {player.transform.position}   yaw {F(player.transform.eulerAngles.y)}   pitch {F(pitch)}   grounded {motor.IsGrounded}   speed {F(motor.Velocity.magnitude)}");
            Console.WriteLine($"mask {mask}   unlocked [{unlocked}]   switch cooldown {masks.IsOnCooldown}   inspecting {masks.IsInspecting}   boost {motor.currentBoostType}");
            string hands = string.Join(" ", objects.Where(g => g.name.StartsWith("HandMask") || g.name.StartsWith("InspectHandMask") || g.name == "Hands").Select(g => g.name));
            Console.WriteLine($"in hand: {(hands.Length > 0 ? hands : "nothing")}");
        }

        foreach (GameObject g in objects)
        {
            if (g.GetComponent<Mask>() != null) Console.WriteLine($"floating {g.name} at {g.transform.position} tilt {F(g.transform.localEulerAngles.z)}");
            if (g.GetComponent<Compass>() != null) Console.WriteLine($"compass turned {F(g.transform.localEulerAngles.y)}");
            if (g.GetComponent<Halo_Trigger>() != null)
            {
                bool shown = g.GetComponentsInChildren<Renderer>().Any(r => r.enabled);
                Console.WriteLine($"halo {(shown ? "shown" : "hidden")}   animator triggers [{string.Join(" ", g.GetComponent<Animator>().TriggersSet)}]");
            }
            var wheel = g.GetComponent<ExampleWheelController>();
            if (wheel != null)
                Console.WriteLine($"wheel spin {F(g.GetComponent<Rigidbody>().angularVelocity.x)} rad/s   motion amount {F(wheel.motionVectorRenderer.material.GetFloat(Shader.PropertyToID("_MotionAmount")))}");
            if (g.GetComponent<HackableBoost>() is HackableBoost device)
            {
                Color c = g.GetComponent<Renderer>().material.color;
                // Exact colour equality against the device's highlight and hacked colours; any
                // other colour counts as normal.
                Console.WriteLine($"device {g.name}: {(c == device.highlightColor ? "highlighted" : c == device.hackedColor ? "hacked" : "normal")}");
            }
            if (g.GetComponent<FallingTrapObject>() != null) Console.WriteLine($"falling block at {g.transform.position}");
            if (g.GetComponent<Checkpoint>() is Checkpoint cp && cp.IsActive) Console.WriteLine($"checkpoint {g.name} active");
        }
        // The platform hides itself with SetActive(false), so activeSelf tells whether it has
        // dropped.
        if (Engine.Find("TrapPlatform") is GameObject platform) Console.WriteLine($"trap platform {(platform.activeSelf ? "in place" : "gone")}");

        // Sources under inactive roots are skipped and keep their old count, so their clips are
        // printed once they become active.
        foreach (GameObject root in Engine.Objects.Where(o => o.activeInHierarchy && o.transform.parent == null))
            foreach (AudioSource source in root.GetComponentsInChildren<AudioSource>())
            {
                // TryGetValue leaves seen at 0 for a new source, so all of its clips print the
                // first time.
                soundsSeen.TryGetValue(source, out int seen);
                soundsSeen[source] = source.Played.Count;
                if (source.Played.Count > seen)
                    Console.WriteLine($"sounds from {source.gameObject.name}: {string.Join(" ", source.Played.Skip(seen).Select(c => c.name))}");
            }
        // Same scheme for clips played at a point: entries past the last count are printed, then
        // the count moves up.
        if (AudioSource.ClipsPlayedAtPoint.Count > soundsAtPointSeen)
            Console.WriteLine($"sounds in the world: {string.Join(" ", AudioSource.ClipsPlayedAtPoint.Skip(soundsAtPointSeen).Select(c => c.name))}");
        soundsAtPointSeen = AudioSource.ClipsPlayedAtPoint.Count;
        if (BGMManager.Instance != null && BGMManager.Instance.GetComponent<AudioSource>() is AudioSource music && music.clip != null)
            Console.WriteLine($"music {music.clip.name} {(music.isPlaying ? "playing" : "stopped")} at {F(music.time)} s volume {F(music.volume)}");
    }
}
