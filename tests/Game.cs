using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the example's own scenes through the stand-in's host side, as the program does.</summary>
static class Game
{
    public static readonly StringWriter Log = new StringWriter();

    /// <summary>A fresh run at the main menu, with PlayerPrefs in a new file.</summary>
    public static void OpenMenu(string prefsPath = null)
    {
        Engine.Reset();
        Log.GetStringBuilder().Clear();
        Engine.Output = Log;
        Engine.PlayerPrefsPath = prefsPath ?? Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".txt");
        GameScenes.Register();
        Engine.LoadScene("MainMenu");
        Engine.Frame();
    }

    /// <summary>From the main menu through Play into Level1, the fade over.</summary>
    public static GameObject PlayLevel1(string prefsPath = null)
    {
        OpenMenu(prefsPath);
        Engine.Click("PlayButton");
        Engine.Wait(2f);
        return Player;
    }

    public static GameObject Player => GameObject.FindGameObjectWithTag("Player");
    public static T Get<T>(string name) => Engine.Find(name).GetComponent<T>();

    /// <summary>Holds W until the player has walked past z.</summary>
    public static void WalkTo(float z)
    {
        Engine.Hold(KeyCode.W);
        for (int i = 0; i < 1200 && Player.transform.position.z < z; i++) Engine.Frame();
        Engine.Release(KeyCode.W);
        Engine.Wait(0.3f);
    }
}
