/*
 * Drives the game with scripted clicks, waits and frames, then checks the menu, level loading, the
 * completion screen, best-time storage, the clock and the background music. Each test starts from
 * Game.OpenMenu or Game.PlayLevel1/2 and moves time forward only through Engine.Wait, Engine.Frame
 * or Game.FrameUntil, so each assertion reads state at a known point in that timeline. The
 * best-time tests give the same prefs path from Game.NewPrefsPath to the level run and to the
 * later menu load, so the second load must find what the first saved.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>J1 menu and loading, J14 goal and best times, J15 timer, J17 music.</summary>
public class MenuTests
{
    /// <summary>
    /// Read fresh on each access, so loops and assertions see a scene change as soon as it happens.
    /// </summary>
    static string Scene => SceneManager.GetActiveScene().name;

    [Fact]
    public void PlayLoadsLevel1ThroughTheLoadingBarAndFade()
    {
        Game.OpenMenu();
        Assert.Equal("MenuTheme", BGMManager.Instance.GetComponent<AudioSource>().clip.name);
        Engine.Click("PlayButton");
        Engine.Wait(0.5f);
        Assert.False(Engine.Find("MenuPanel").activeSelf);
        Assert.True(Engine.Find("LoadingPanel").activeSelf);
        // Records the loading text once per frame until the scene leaves MainMenu, with a cap of
        // 30 frames so a stalled load cannot loop forever.
        string shown = "";
        for (int i = 0; i < 30 && Scene == "MainMenu"; i++)
        {
            shown += Game.Get<Text>("LoadingText").text + " ";
            Engine.Frame();
        }
        // Distinct keeps first-seen order, so "0% 0% 33% 67% 67% 100%" collapses to "0% 33% 67%
        // 100%", while a skipped or out-of-order step still fails.
        Assert.Equal("0% 33% 67% 100%", shown.Trim().Split(' ').Distinct().Aggregate((a, b) => a + " " + b));
        Assert.Equal("Level1", Scene);
        // Just after the switch the fader must still be mostly opaque, and one more second must
        // leave it fully clear.
        Assert.True(ScreenFader.Instance.canvasGroup.alpha > 0.5f);
        Engine.Wait(1f);
        Assert.Equal(0f, ScreenFader.Instance.canvasGroup.alpha);
        Assert.Equal("GameTheme", BGMManager.Instance.GetComponent<AudioSource>().clip.name);
    }

    [Fact]
    public void ExitQuitsTheGame()
    {
        Game.OpenMenu();
        Engine.Click("ExitButton");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void GoalStopsTheClockPausesAndShowsTheTimeAmongTheFiveBestKeptAcrossRuns()
    {
        // A fresh prefs path keeps times saved by other tests out of this run, which is why
        // exactly one time is expected after the menu reloads.
        string prefs = Game.NewPrefsPath();
        Game.PlayLevel1(prefs);
        Game.RunToGoal();

        float time = GameTimer.Instance.CurrentTime;
        Assert.False(GameTimer.Instance.IsRunning);
        // A time scale of 0 pauses play, and the cursor must be free and visible so the completion
        // buttons can be clicked.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
        Assert.Equal(1f, Engine.Find("LevelCompletePanel").GetComponent<CanvasGroup>().alpha);
        Assert.Equal(GameTimer.FormatTime(time), Game.Get<Text>("CompleteTime").text);
        Assert.Equal("1. " + GameTimer.FormatTime(time), Game.Get<Text>("Rank1").text);
        // With only one saved time, the lower ranks show the placeholder.
        Assert.Equal("5. --:--.--", Game.Get<Text>("Rank5").text);

        Game.OpenMenu(prefs);
        Assert.Equal(new[] { time }, LevelManager.Instance.GetBestTimes(0));
    }

    [Theory]
    [InlineData("NextButton", "Level2")]
    [InlineData("RestartButton", "Level1")]
    [InlineData("MainMenuButton", "MainMenu")]
    public void CompletionButtonsLoadTheirSceneAndFadeBackIn(string button, string scene)
    {
        Game.PlayLevel1();
        Game.RunToGoal();
        Assert.True(Engine.Click(button));
        Engine.Wait(2f);
        Assert.Equal(scene, Scene);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0f, ScreenFader.Instance.canvasGroup.alpha);
        // The timer must run again in either level but stay stopped in the menu.
        Assert.Equal(scene != "MainMenu", GameTimer.Instance.IsRunning);
    }

    [Fact]
    public void AfterARestartNextStillTakesThePreloadedNextLevel()
    {
        Game.PlayLevel1();
        Game.RunToGoal();
        // Restart reloads Level1, and the second completion's Next must still lead to Level2.
        Engine.Click("RestartButton");
        Engine.Wait(2f);
        Game.RunToGoal();
        Engine.Click("NextButton");
        Engine.Wait(2f);
        Assert.Equal("Level2", Scene);
    }

    [Fact]
    public void NextAfterTheLastLevelReturnsToTheMenu()
    {
        Game.PlayLevel2();
        Game.RunToGoal();
        // Level2 counts as the last level here, so Next must fall back to the menu with its panel
        // shown.
        Engine.Click("NextButton");
        Engine.Wait(2f);
        Assert.Equal("MainMenu", Scene);
        Assert.True(Engine.Find("MenuPanel").activeSelf);
    }

    [Fact]
    public void TimerStartsWithTheLevelAndShowsMinutesSecondsHundredths()
    {
        Game.OpenMenu();
        Assert.False(GameTimer.Instance.IsRunning);
        Engine.Click("PlayButton");
        Engine.Wait(2f);
        float first = GameTimer.Instance.CurrentTime;
        // Two seconds after Play include loading and the fade, so the clock must have counted
        // between 1 and 2 of them.
        Assert.InRange(first, 1f, 2f);
        Engine.Wait(1f);
        Assert.Equal(GameTimer.FormatTime(GameTimer.Instance.CurrentTime), Game.Get<Text>("TimerText").text);
        // One more second of waiting must add one second to the clock, within 0.05 s.
        Assert.InRange(GameTimer.Instance.CurrentTime - first, 0.95f, 1.05f);
    }

    [Theory]
    [InlineData(75.456f, "01:15.45")]
    [InlineData(0f, "00:00.00")]
    [InlineData(6001.5f, "100:01.50")]
    public void FormatTimeGivesMinutesSecondsAndHundredths(float seconds, string shown)
    {
        Assert.Equal(shown, GameTimer.FormatTime(seconds));
    }

    [Fact]
    public void BestTimesKeepTheFiveFastestInOrderAndRanksWithoutATimeShowAPlaceholder()
    {
        string prefs = Game.NewPrefsPath();
        Game.PlayLevel1(prefs);
        // Six times go to level 0, so the slowest, 20, must drop out; the time for level 1 is kept
        // in its own list.
        foreach (float t in new[] { 20f, 12f, 18f, 10f, 15f, 11f })
            LevelManager.Instance.SaveBestTime(0, t);
        LevelManager.Instance.SaveBestTime(1, 30f);
        Assert.Equal(new[] { 10f, 11f, 12f, 15f, 18f }, LevelManager.Instance.GetBestTimes(0));

        Game.OpenMenu(prefs);
        Assert.Equal(new[] { 10f, 11f, 12f, 15f, 18f }, LevelManager.Instance.GetBestTimes(0));
        Assert.Equal(new[] { 30f }, LevelManager.Instance.GetBestTimes(1));

        Engine.Click("PlayButton");
        Engine.Wait(2f);
        // Showing completion for level index 1 must fill the ranks from that level's single saved
        // time.
        Game.Get<LevelCompleteUI>("HUD").ShowCompletionUI(1, 30f);
        Assert.Equal("1. 00:30.00", Game.Get<Text>("Rank1").text);
        Assert.Equal("2. --:--.--", Game.Get<Text>("Rank2").text);
    }

    [Fact]
    public void MusicLoopsWithAFadeOutAndInAndTakesANewVolume()
    {
        Game.OpenMenu();
        var music = BGMManager.Instance.GetComponent<AudioSource>();
        // At 0.75 s the music is still fading in, and by about 9.75 s it has reached its full 0.6.
        Engine.Wait(0.75f);
        Assert.InRange(music.volume, 0.2f, 0.4f);
        Engine.Wait(9f);
        Assert.Equal(0.6f, music.volume, 3);

        // SetVolume takes effect on the same call, with no fade.
        BGMManager.Instance.SetVolume(0.3f);
        Assert.Equal(0.3f, music.volume, 3);
        // Near the clip's end at 19.25 s, the volume must have fallen to between 0.1 and 0.2,
        // below the 0.3 that was set.
        Assert.True(Game.FrameUntil(() => music.time >= 19.25f));
        Assert.InRange(music.volume, 0.1f, 0.2f);
        // Shortly after the wrap, the clip is playing a second time and fading back in from a low
        // volume.
        Assert.True(Game.FrameUntil(() => music.time < 0.5f && music.time > 0.2f));
        Assert.True(music.isPlaying);
        Assert.InRange(music.volume, 0.02f, 0.12f);
        Assert.Equal(2, music.Played.Count);

        // A 0.2 s step past 19.9 s must start a third play without stopping the music.
        Assert.True(Game.FrameUntil(() => music.time >= 19.9f));
        Engine.Frame(0.2f);
        Engine.Frame();
        Assert.True(music.isPlaying);
        Assert.Equal(3, music.Played.Count);
    }
}
