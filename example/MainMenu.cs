/*
 * Builds the MainMenu scene: a camera, scrolling clouds, an AudioManager on Mixer, a
 * LoadingManager, a LevelTransition instance and an EventSystem on the Controls asset. On the
 * canvas, the music triggers two tagline changes, three panels switch through MenuButtonBehaviour,
 * and volume sliders play a sample. A toggle hides the clouds, and a trivia line picks from
 * weighted categories. Play starts the transition to CharacterSelection. MenuStatus rewrites a
 * one-line status each frame from the mixer, both audio sources, the clouds' material, the menu's
 * opacity and the current selection.
 */
using System.Collections.Generic;
using System.Globalization;
using GalteTra.LSAssets.Scripts.LevelManagement;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

/// <summary>
/// The main menu scene: panels (main, options, credits) behind a fading canvas, a trivia line, a
/// tagline synced to the music, volume sliders, the audio and loading managers, scrolling clouds,
/// and a Play button that goes to CharacterSelection through the level transition.
/// </summary>
public static partial class Game
{
    /// <summary>The audio mixer asset, shared by every load of the menu.</summary>
    public static readonly AudioMixer Mixer = new AudioMixer { name = "MainMixer" };

    static void BuildMainMenu()
    {
        var camera = Obj("Main Camera", null, 0, 0, -10);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        // At z 5, in front of the camera at z -10.
        var clouds = Draw<MeshRenderer>(Obj("Clouds", null, 0, 0, 5), Mat("Clouds", Color.white));
        Add<CloudCoverBGScroller>(clouds.gameObject, "scrollSpeedX", 0.02f, "scrollSpeedY", 0.01f);
        Add<AudioManager>(Obj("AudioManager"), "mixer", Mixer);
        Add<LoadingManager>(Obj("LoadingManager"), "minLoadTime", 2f);
        // An instance of the transition prefab lives in the scene, because Play calls its
        // LevelChanger; renaming it drops "(Clone)".
        var transition = Object.Instantiate(LevelTransition());
        transition.name = "LevelTransition";
        var events = Obj("EventSystem");
        events.AddComponent<EventSystem>();
        // Kept for MainMenuRenderDisplayer below.
        var module = Add<InputSystemUIInputModule>(events, "m_ActionsAsset", Controls.asset);

        var music = Add<AudioSource>(Obj("Music"), "m_Clip", Clip("MenuTheme", 60), "m_Loop", true);
        music.Play(); // the scene's music plays on awake
        // A half-second sample played whenever a volume slider's SliderOnChange fires.
        var sounds = Add<AudioSource>(Obj("Sounds"), "m_Clip", Clip("VolumeSample", 0.5f));

        var canvas = Obj("Canvas").transform;
        var tagline = Text(canvas, "Tagline", "A party brawl for up to four");
        // Option 0 is the tagline's own text; the triggers below switch to 1 and 2.
        var caller = Add<TextStringAnimationCaller>(tagline.gameObject, "textToModify", tagline,
            "allStringOptions", new[] { tagline.text, "Grab a baguette", "Bring your friends" });
        var triggers = new List<MusicSyncEffect.MusicSyncTrigger>();
        for (int i = 1; i <= 2; i++)
        {
            // i = 1 fires at 2 s with ChangeStringTo(1), and i = 2 fires at 4 s with
            // ChangeStringTo(2).
            var trigger = new MusicSyncEffect.MusicSyncTrigger { eventsToTrigger = new UnityEvent(), timeToTrigger = 2 * i };
            Host.Wire(trigger.eventsToTrigger, caller, "ChangeStringTo", i);
            triggers.Add(trigger);
        }
        var sync = Add<MusicSyncEffect>(music.gameObject, "sourceToListen", music, "triggers", triggers);
        Button(canvas, "SkipIntro", sync, "SkipAudioToLastTrigger");

        var menu = Obj("Menu", canvas);
        var menuGroup = menu.AddComponent<CanvasGroup>();
        // Only the main panel starts active; indices 0, 1 and 2 are what SetExclusiveReference and
        // CycleActiveRef work over.
        var panels = new[] { Obj("MainPanel", menu.transform), Obj("OptionsPanel", menu.transform, active: false), Obj("CreditsPanel", menu.transform, active: false) };
        // Argument 0, "Close", is the trigger SetAnimationTrigger(0) uses in Back.
        var behaviour = Add<MenuButtonBehaviour>(menu, "references", panels, "arguments", new[] { "Close" });
        Button(menu.transform, "PrevPanel", behaviour, "CycleActiveRef", -1);
        Button(menu.transform, "NextPanel", behaviour, "CycleActiveRef", 1);
        // Back plays the panel's Close animation, then switches to the main panel.
        void Back(Transform panel, int index)
        {
            panel.gameObject.AddComponent<Animator>();
            // "OptionsPanel" gives "OptionsBack" and "CreditsPanel" gives "CreditsBack"; the three
            // listeners are wired in the order they are added.
            var back = Button(panel, panel.name.Replace("Panel", "Back"), behaviour, "WaitForAnimationOn", index);
            Host.Wire(back.onClick, behaviour, "SetAnimationTrigger", 0);
            Host.Wire(back.onClick, behaviour, "SetExclusiveReference", 0);
        }

        var main = panels[0].transform;
        Text(main, "MainTitle", "Main menu");
        // Play passes the scene name "CharacterSelection" to StartTransition.
        var play = Button(main, "PlayButton", transition.GetComponent<LevelChanger>(), "StartTransition", "CharacterSelection");
        Button(main, "OptionsButton", behaviour, "SetExclusiveReference", 1);
        Button(main, "CreditsButton", behaviour, "SetExclusiveReference", 2);
        Button(main, "ExitButton", behaviour, "ExitGame");

        var options = panels[1].transform;
        Text(options, "OptionsTitle", "Options");
        Slider VolumeSlider(string name)
        {
            var slider = Obj(name, options).AddComponent<Slider>();
            var onChange = Add<SliderOnChange>(slider.gameObject, "slider", slider, "toDo", new UnityEvent());
            Host.Wire(onChange.toDo, sounds, "Play");
            Host.Wire(slider.onValueChanged, onChange, "CheckManual", null, true);
            return slider;
        }
        // Kept as the clouds toggle's ButtonAuto parent; the SFX slider needs no reference.
        var musicSlider = VolumeSlider("MusicSlider");
        VolumeSlider("SFXSlider");
        var cloudsToggle = Add<Toggle>(Obj("CloudsToggle", options), "m_IsOn", true);
        // The toggle's value turns the clouds object on and off; it starts on.
        Host.Wire(cloudsToggle.onValueChanged, clouds.gameObject, "SetActive", null, true);
        Add<ButtonAuto>(cloudsToggle.gameObject, "autoToggle", true, "parent", musicSlider);
        Back(options, 1);

        var credits = panels[2].transform;
        Text(credits, "CreditsText", "Made by a small team. Thanks for playing!");
        Button(credits, "LinkButton", behaviour, "OpenLink", "https://example.org/credits");
        Back(credits, 2);

        var trivia = Obj("Trivia", canvas);
        var triviaGroup = trivia.AddComponent<CanvasGroup>();
        var line = Text(trivia.transform, "TriviaText");
        // The weights are passed as given: Tips 20, Modes 10 and Lore 10.
        DidYouKnow.TriviaCategory Category(string name, int weight, params string[] lines) =>
            new DidYouKnow.TriviaCategory { categoryName = name, categoryWeight = weight, categoryLines = lines };
        var didYouKnow = Add<DidYouKnow>(trivia, "displayText", line, "categories", new[]
        {
            Category("Tips", 20, "Hold attack to charge a swing.", "Land on a head to stun its owner."),
            Category("Modes", 10, "In Floor is Lava, stone platforms cool you down.", "Four-Ball goals cost their owner points."),
            Category("Lore", 10, "The baguette was the first weapon.")
        });
        var next = Button(trivia.transform, "NextTrivia", didYouKnow, "DisplayRandomLine");
        // Play is the NextTrivia button's ButtonAuto parent.
        Add<ButtonAuto>(next.gameObject, "parent", play);
        // Both the menu group and the trivia group are handed over to be faded.
        Add<MainMenuRenderDisplayer>(canvas.gameObject, "inputSystem", module, "groupsToFade", new[] { menuGroup, triviaGroup });

        // The text has no parent, and MenuStatus sits on the same object, so LateUpdate writes
        // into it.
        Add<MenuStatus>(Text(null, "MenuStatus").gameObject, "music", music, "sounds", sounds, "clouds", clouds, "menu", menuGroup);
    }
}

/// <summary>
/// The example's status line for the main menu, printed by show: the music's time, the mixer's
/// volumes, whether the sample sound plays, the clouds' offset, the menu's opacity and the selection.
/// </summary>
public class MenuStatus : MonoBehaviour
{
    public AudioSource music, sounds;
    public Renderer clouds;
    public CanvasGroup menu;

    void LateUpdate()
    {
        Game.Mixer.GetFloat(AudioManager.MUSIC_KEY, out float musicDb);
        Game.Mixer.GetFloat(AudioManager.SFX_KEY, out float sfxDb);
        // The offset read here is the clouds' "_BaseMap" texture offset on the shared material.
        Vector2 offset = clouds.sharedMaterial.GetTextureOffset("_BaseMap");
        // With no current EventSystem, selected is null and shows as "none".
        GameObject selected = EventSystem.current?.currentSelectedGameObject;
        // InvariantCulture keeps a decimal point in every locale; for example, a music time of 1.5
        // prints as "1.50 s".
        GetComponent<TextMeshProUGUI>().text = string.Format(CultureInfo.InvariantCulture,
            "music {0:F2} s at {1:F1} dB | sfx {2:F1} dB{3} | clouds ({4:F2}, {5:F2}) | menu alpha {6:F2} | selected {7}",
            music.time, musicDb, sfxDb, sounds.isPlaying ? " playing" : "", offset.x, offset.y, menu.alpha, selected != null ? selected.name : "none");
    }
}
