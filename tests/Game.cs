using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays the example's own scenes through the stand-in's host side, as a player at the keyboard would.</summary>
static class Game
{
    public static readonly StringWriter Log = new StringWriter();

    /// <summary>A fresh run at the main menu, with PlayerPrefs in a new file unless one is named.</summary>
    public static void OpenMenu(string prefsPath = null)
    {
        Engine.Reset();
        Log.GetStringBuilder().Clear();
        Engine.Output = Log;
        Engine.PlayerPrefsPath = prefsPath ?? NewPrefsPath();
        GameScenes.Register();
        Engine.LoadScene("MainMenu");
        Engine.Frame();
    }

    public static string NewPrefsPath() => Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".txt");

    /// <summary>From the main menu through Play into Level1, the fade over.</summary>
    public static void PlayLevel1(string prefsPath = null)
    {
        OpenMenu(prefsPath);
        Engine.Click("PlayButton");
        Engine.Wait(2f);
    }

    /// <summary>Level1 sprinted to the goal, then Next into Level2 (all masks unlocked).</summary>
    public static void PlayLevel2()
    {
        PlayLevel1();
        RunToGoal();
        Engine.Click("NextButton");
        Engine.Wait(2f);
    }

    public static void RunToGoal()
    {
        Engine.Hold(KeyCode.LeftShift);
        WalkTo(70f, () => Engine.Find("LevelCompletePanel").activeSelf);
        Engine.Release(KeyCode.LeftShift);
        Engine.Wait(0.2f);
    }

    public static GameObject Player => GameObject.FindGameObjectWithTag("Player");
    public static FPSMotor Motor => Player.GetComponent<FPSMotor>();
    public static MaskManager Masks => Player.GetComponent<MaskManager>();
    public static Vector3 Position => Player.transform.position;
    public static T Get<T>(string name) => Engine.Find(name).GetComponent<T>();
    public static bool Active(string name) => Engine.Find(name).activeInHierarchy;

    /// <summary>The clips started by the sources on and under an object.</summary>
    public static List<string> Sounds(GameObject go) =>
        go.GetComponentsInChildren<AudioSource>().SelectMany(s => s.Played).Select(c => c.name).ToList();

    public static bool FrameUntil(Func<bool> done, float maxSeconds = 20f)
    {
        for (int i = 0; i < maxSeconds * 60 && !done(); i++) Engine.Frame();
        return done();
    }

    /// <summary>Holds W until the player has passed z (or until stop says so), pressing Space through dialogue; then stops.</summary>
    public static void WalkTo(float z, Func<bool> stop = null)
    {
        Engine.Hold(KeyCode.W);
        for (int i = 0; i < 1800 && Position.z < z && !(stop?.Invoke() ?? false); i++)
        {
            if (DialogueManager.Instance.IsDialogueActive) Engine.Press(KeyCode.Space);
            else Engine.Frame();
        }
        Engine.Release(KeyCode.W);
        Engine.Wait(0.4f);
    }

    /// <summary>Wears the mask of a slot (key 1–4) and waits out the wear animation and the switch cooldown.</summary>
    public static void Wear(int slot)
    {
        Engine.Press(KeyCode.Alpha1 + slot);
        Engine.Wait(1.6f);
    }
}
