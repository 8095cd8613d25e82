/*
 * Drives the main menu scene through Game.Start and the Host helpers and checks what the scene
 * shows in response. It covers panel switching and wrap-around, idle fading, trivia picks and
 * their weighting, the music-synced tagline, slider sounds, saved volumes, the play transition and
 * cloud scrolling. Every test restarts the scene with Game.Start, so no state carries over between
 * tests. The helpers find objects by exact name across Host.Objects. Host.Run advances simulated
 * seconds, and each run length is picked to land just before or just after a timing threshold.
 */
using System;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The main menu's parts, then DidYouKnow's weighting and the panels' wrapping.</summary>
public class MainMenuTests
{
    /// <summary>
    /// First throws when no object has the name, and returns the earliest match when several share
    /// it.
    /// </summary>
    static GameObject Named(string name) => Host.Objects.First(o => o.name == name);
    static string TextOf(string name) => Named(name).GetComponent<TextMeshProUGUI>().text;
    /// <summary>
    /// Uses activeInHierarchy, so a panel also counts as hidden when any of its parents is
    /// inactive.
    /// </summary>
    static bool Shown(string name) => Named(name).activeInHierarchy;
    /// <summary>
    /// The ?. operator yields null when nothing is selected, so comparing it with a name fails the
    /// assertion instead of throwing.
    /// </summary>
    static string Selected => EventSystem.current.currentSelectedGameObject?.name;

    [Fact]
    public void PanelsSwitchExclusivelyAndBackWaitsForTheCloseAnimation()
    {
        Game.Start("MainMenu");
        // Both panels go through the same steps, and each pass starts from the main panel that the
        // previous pass's Back click brought back.
        foreach (string panel in new[] { "Options", "Credits" })
        {
            Host.Click(panel + "Button");
            Assert.True(Shown(panel + "Panel"));
            Assert.False(Shown("MainPanel"));
            Host.Run(0.1f);
            Host.Click(panel + "Back");
            // Back only fires the animator's Close trigger, so the panel is still up at this
            // point.
            Assert.Equal("Close", Host.LastTrigger(Named(panel + "Panel").GetComponent<Animator>()));
            // The panel is still shown 0.8 s after Back and has been replaced by the main panel by
            // 1.1 s, so the swap falls between those two times.
            Host.Run(0.8f);
            Assert.True(Shown(panel + "Panel"));
            Host.Run(0.3f);
            Assert.True(Shown("MainPanel"));
            Assert.False(Shown(panel + "Panel"));
        }
    }

    [Fact]
    public void LinkOpensAndExitQuits()
    {
        Game.Start("MainMenu");
        // Exit only records a quit request with the host, so the same scene stays usable for the
        // credits link clicked next.
        Host.Click("ExitButton");
        Assert.True(Host.QuitRequested);
        Host.Click("CreditsButton");
        Host.Click("LinkButton");
        // The link is checked through the log line that names the credits address.
        Assert.Contains("Opening URL: https://example.org/credits", Host.LogLines);
    }

    [Fact]
    public void MenuFadesOutWhenIdleAndBackOnMoveOrPoint()
    {
        Game.Start("MainMenu");
        // Both canvas groups are checked in every step below, because they fade together.
        var groups = new[] { "Menu", "Trivia" }.Select(n => Named(n).GetComponent<CanvasGroup>()).ToArray();
        // After 6.5 idle seconds both groups are partly faded (alpha strictly inside 0.1 to 0.9),
        // and one more second takes them to zero.
        Host.Run(6.5f);
        Assert.All(groups, g => Assert.InRange(g.alpha, 0.1f, 0.9f));
        Host.Run(1);
        Assert.All(groups, g => Assert.Equal(0f, g.alpha));
        // A held movement key counts as activity, and full alpha is back within 1.1 s.
        Host.Press("keyboard", "w");
        Host.Run(1.1f);
        Assert.All(groups, g => Assert.Equal(1f, g.alpha));
        Host.Release("keyboard", "w");
        // Releasing the key starts the idle wait again, so 7.2 s later the groups have faded out;
        // pointer movement then restores them just as a key did.
        Host.Run(7.2f);
        Assert.All(groups, g => Assert.Equal(0f, g.alpha));
        Host.Stick("mouse", 120, 80);
        Host.Run(1.1f);
        Assert.All(groups, g => Assert.Equal(1f, g.alpha));
    }

    [Fact]
    public void TriviaShowsALineOfItsCategoriesAtStart()
    {
        Game.Start("MainMenu");
        // The trivia text is empty until the first frame runs, which shows the line is picked
        // during a frame rather than on scene load.
        Assert.Equal("", TextOf("TriviaText"));
        Host.Frame();
        // Host.Get reads the non-public "categories" field by name, so renaming that field breaks
        // this lookup.
        var categories = Host.Get<DidYouKnow.TriviaCategory[]>(Named("Trivia").GetComponent<DidYouKnow>(), "categories");
        // The pick is random, so the test only checks that the line belongs to some category.
        Assert.Contains(TextOf("TriviaText"), categories.SelectMany(c => c.categoryLines));
    }

    [Fact]
    public void MusicSyncedEventsSetTheTaglineByIndexAndSkipJumpsToTheLast()
    {
        Game.Start("MainMenu");
        // The tagline follows the music's time: the first line is showing at 1.9 s and the second
        // by 2.1 s.
        Host.Run(1.9f);
        Assert.Equal("A party brawl for up to four", TextOf("Tagline"));
        Host.Run(0.2f);
        Assert.Equal("Grab a baguette", TextOf("Tagline"));
        // Skip sets the music's time to 4 s at once, but the tagline only changes on the next
        // frame, to the last line.
        Host.Click("SkipIntro");
        Assert.Equal(4f, Named("Music").GetComponent<AudioSource>().time);
        Host.Frame();
        Assert.Equal("Bring your friends", TextOf("Tagline"));
    }

    [Fact]
    public void ButtonAutoClicksOnNavigationTogglesOnPointerAndReturnsToItsParent()
    {
        Game.Start("MainMenu");
        Host.Frame();
        // Clearing the text makes any new pick visible.
        Named("TriviaText").GetComponent<TextMeshProUGUI>().text = "";
        // A pointer selection does not click the button, so the text stays empty; the later
        // selection without the pointer flag clicks it and fills the text.
        Host.Select("NextTrivia", pointer: true);
        Assert.Equal("", TextOf("TriviaText"));
        Host.Run(2f / 60);
        Host.Select("NextTrivia");
        Assert.NotEqual("", TextOf("TriviaText"));
        Host.Run(2f / 60);
        // Two frames (2/60 s) after the auto-click, selection has moved to PlayButton.
        Assert.Equal("PlayButton", Selected);

        Host.Click("OptionsButton");
        Host.Frame();
        // A pointer selection does flip a toggle: the Clouds object is switched off, and two
        // frames later selection sits on MusicSlider.
        Host.Select("CloudsToggle", pointer: true);
        Assert.False(Named("Clouds").activeSelf);
        Host.Run(2f / 60);
        Assert.Equal("MusicSlider", Selected);
    }

    [Fact]
    public void SlidersActOnReleaseOrAtOnceWhenSelected()
    {
        Game.Start("MainMenu");
        Host.Click("OptionsButton");
        Host.Frame();
        var sounds = Named("Sounds").GetComponent<AudioSource>();
        var slider = Named("SFXSlider").GetComponent<Slider>();
        var onChange = slider.GetComponent<SliderOnChange>();
        // Changing the value while the slider is not selected plays nothing.
        slider.value = 0.2f;
        Assert.False(sounds.isPlaying);
        Host.Select("SFXSlider");
        // Between pointer down and pointer up a value change stays silent; releasing the pointer
        // plays the sound once.
        onChange.OnPointerDown(null);
        slider.value = 0.3f;
        Assert.False(sounds.isPlaying);
        onChange.OnPointerUp(null);
        Assert.True(sounds.isPlaying);
        // The sound has ended within 0.6 s.
        Host.Run(0.6f);
        Assert.False(sounds.isPlaying);
        // When the slider is selected and not held, a change plays the sound at once.
        slider.value = 0.6f;
        Assert.True(sounds.isPlaying);
    }

    [Fact]
    public void AudioManagerAppliesSavedVolumesInDecibelsOnEveryLoad()
    {
        Game.Start("MainMenu");
        // With nothing saved, both mixer parameters read 0 dB.
        Game.Mixer.GetFloat(AudioManager.MUSIC_KEY, out float music);
        Game.Mixer.GetFloat(AudioManager.SFX_KEY, out float sfx);
        Assert.Equal(0f, music, 2);
        Assert.Equal(0f, sfx, 2);
        var kept = AudioManager.instance;
        // Saving 0.1 should give 20 × log10(0.1) = −20 dB, which is the value checked after the
        // reload.
        PlayerPrefs.SetFloat(AudioManager.MUSIC_KEY, 0.1f);
        // After the reload there is exactly one AudioManager, the same instance as before, and it
        // still applies the newly saved value within a frame.
        Host.LoadScene("MainMenu");
        Host.Frame();
        Game.Mixer.GetFloat(AudioManager.MUSIC_KEY, out music);
        Assert.Equal(-20f, music, 2);
        Assert.Same(kept, AudioManager.instance);
        Assert.Single(Host.Objects, o => o.GetComponent<AudioManager>() != null);
    }

    [Fact]
    public void PlayGoesToCharacterSelectionThroughTheTransitionAndLoadingManager()
    {
        Game.Start("MainMenu");
        // Kept so the test can check that the same loading manager survives the scene change.
        var loading = LoadingManager.instance;
        Host.Click("PlayButton");
        // The menu scene is still active 2.9 s after Play, and CharacterSelection is active by 3.1
        // s.
        Host.Run(2.9f);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Host.Run(0.2f);
        Assert.Equal("CharacterSelection", SceneManager.GetActiveScene().name);
        Assert.Same(loading, LoadingManager.instance);
        // The LevelTransition object carries into the new scene and is gone one second later.
        Assert.True(Shown("LevelTransition"));
        Host.Run(1);
        Assert.DoesNotContain(Host.Objects, o => o.name == "LevelTransition");
    }

    [Fact]
    public void CloudsScrollTheirOffset()
    {
        Game.Start("MainMenu");
        // After one second the "_BaseMap" offset reads (0.02, 0.01), which is the scroll per
        // second on each axis.
        Host.Run(1);
        var offset = Named("Clouds").GetComponent<Renderer>().sharedMaterial.GetTextureOffset("_BaseMap");
        Assert.Equal(0.02f, offset.x, 3);
        Assert.Equal(0.01f, offset.y, 3);
    }

    [Theory]
    [InlineData(20, 10, 10)]
    [InlineData(0, 30, 10)]
    public void TriviaPicksCategoriesInProportionToTheirWeights(int tips, int modes, int lore)
    {
        Game.Start("MainMenu");
        var categories = Host.Get<DidYouKnow.TriviaCategory[]>(Named("Trivia").GetComponent<DidYouKnow>(), "categories");
        int[] weights = { tips, modes, lore };
        // Index i gets the i-th parameter, so the first three categories take the tips, modes and
        // lore weights in that order.
        for (int i = 0; i < 3; i++) categories[i].categoryWeight = weights[i];
        Host.Frame();
        var counts = new int[3];
        for (int n = 0; n < 400; n++)
        {
            Host.Click("NextTrivia");
            // Each shown line is credited to the first category that contains it; FindIndex
            // returns −1 when no category does, and indexing with −1 then throws.
            counts[Array.FindIndex(categories, c => c.categoryLines.Contains(TextOf("TriviaText")))]++;
        }
        // Non-zero weights allow ±40 around weight × 10, so weight 30 accepts 260 to 340, while
        // weight 0 must produce exactly zero picks.
        for (int i = 0; i < 3; i++)
            Assert.InRange(counts[i], weights[i] * 10 - (weights[i] > 0 ? 40 : 0), weights[i] * 10 + (weights[i] > 0 ? 40 : 0));
    }

    /// <summary>
    /// Three NextPanel clicks return to the main panel and one PrevPanel click reaches credits,
    /// which shows the cycle main, options, credits wrapping in both directions.
    /// </summary>
    [Theory]
    [InlineData("NextPanel", "OptionsPanel")]
    [InlineData("NextPanel NextPanel NextPanel", "MainPanel")]
    [InlineData("PrevPanel", "CreditsPanel")]
    [InlineData("CreditsButton NextPanel", "MainPanel")]
    public void PanelArrowsWrapAroundAndShowOnePanel(string clicks, string shown)
    {
        Game.Start("MainMenu");
        foreach (string button in clicks.Split(' ')) Host.Click(button);
        // Exactly the expected panel is active and the other two are hidden.
        foreach (string panel in new[] { "MainPanel", "OptionsPanel", "CreditsPanel" }) Assert.Equal(panel == shown, Shown(panel));
    }
}
