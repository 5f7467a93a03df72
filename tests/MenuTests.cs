using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    [Fact]
    public void PlayLoadsLevel1ThroughTheLoadingBarAndFade()
    {
        Game.OpenMenu();
        Engine.Click("PlayButton");
        Engine.Wait(0.5f);
        Assert.False(Engine.Find("MenuPanel").activeSelf);
        Assert.True(Engine.Find("LoadingPanel").activeSelf);
        string shown = "";
        for (int i = 0; i < 30 && SceneManager.GetActiveScene().name == "MainMenu"; i++)
        {
            shown += Game.Get<Text>("LoadingText").text + " ";
            Engine.Frame();
        }
        Assert.Contains("100%", shown);
        Assert.Equal("Level1", SceneManager.GetActiveScene().name);
        Assert.True(ScreenFader.Instance.canvasGroup.alpha > 0.5f);
        Engine.Wait(1f);
        Assert.Equal(0f, ScreenFader.Instance.canvasGroup.alpha);
        Assert.Equal("GameTheme", BGMManager.Instance.GetComponent<AudioSource>().clip.name);
    }
}
