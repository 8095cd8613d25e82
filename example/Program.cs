/*
 * Runs the game without a screen from a script. Main starts the chosen scene, steps one frame,
 * then passes each standard input line to Run until the host reports a quit or input ends. Run
 * splits the line into words and maps the first word to a Host call. Show prints the state of the
 * active objects so a script can check what the commands did. Malformed commands print a line
 * starting with a question mark, the same prefix Run uses for unknown names, while other
 * exceptions are logged and reading goes on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Starts the game in a scene (MainMenu by default) and reads commands from standard input, one a
/// line: wait, press, release, stick, unplug, plug, click, select, set, show, quit, and # comments.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        Game.Start(args.Length > 0 ? args[0] : "MainMenu");
        // One frame runs before the first command is read, so the start scene has had a frame
        // before the script acts on it.
        Host.Frame();
        string line;
        // Console.ReadLine returns null at end of input, which ends the loop just as a quit
        // request does.
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            try
            {
                Run(line, Console.Out);
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
            {
                // These three exception types cover bad input: a missing word makes w[1] or a
                // later index throw IndexOutOfRangeException, and a word that is not a number
                // makes Number throw FormatException.
                Console.WriteLine("? " + e.Message);
            }
            catch (Exception e)
            {
                // A script's exception in a click or selection is logged and play goes on, as Unity's event system does.
                Debug.LogException(e);
            }
        }
        // Returns 0 in every case, whether input ended or a quit was requested.
        return 0;
    }

    /// <summary>
    /// Invariant culture makes 0.5 parse the same under every machine locale, whatever that
    /// locale's decimal separator is.
    /// </summary>
    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>Runs one command line and writes what it shows.</summary>
    public static void Run(string line, TextWriter output)
    {
        // A null separator splits on any whitespace, and RemoveEmptyEntries drops the gaps, so "
        // stick 1 0.5 -1 " gives four words.
        string[] w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // Blank lines, and lines whose first word starts with #, do nothing.
        if (w.Length == 0 || w[0].StartsWith("#")) return;
        switch (w[0])
        {
            case "wait": Host.Run(Number(w[1])); break;
            case "press": Host.Press(w[1], w[2]); break;
            case "release": Host.Release(w[1], w[2]); break;
            // Tracing "stick 1 0.5 -1": w has four words, so the fifth argument is null; a fifth
            // word, when present, is passed as given.
            case "stick": Host.Stick(w[1], Number(w[2]), Number(w[3]), w.Length > 4 ? w[4] : null); break;
            case "unplug": Host.Unplug(w[1]); break;
            case "plug": Host.Plug(w[1]); break;
            case "click":
                // All words after click are joined with single spaces, so names containing spaces
                // can be clicked; with no name, the empty string is tried.
                if (!Host.Click(string.Join(" ", w.Skip(1)))) output.WriteLine("? no active button or toggle named " + string.Join(" ", w.Skip(1)));
                break;
            case "select":
                // Only the literal word pointer as the third word sets the flag; any other third
                // word is ignored.
                if (!Host.Select(w[1], w.Length > 2 && w[2] == "pointer")) output.WriteLine("? nothing to select named " + w[1]);
                break;
            case "set":
                // The value is everything from the third word on, so "set ScoreLimit 3" passes
                // "3", and a value of several words keeps single spaces between them.
                if (!Host.SetValue(w[1], string.Join(" ", w.Skip(2)))) output.WriteLine("? nothing to set named " + w[1]);
                break;
            case "show": Show(output); break;
            case "quit": Application.Quit(); break;
            default: output.WriteLine("? unknown command " + w[0]); break;
        }
    }

    /// <summary>
    /// Two decimals in invariant culture, for example (1.00, -0.66, 0.00).
    /// </summary>
    static string At(GameObject go) => FormattableString.Invariant($"({go.transform.position.x:F2}, {go.transform.position.y:F2}, {go.transform.position.z:F2})");

    /// <summary>
    /// The active scene; every active text (a marker's with its position), slider, button, toggle, dropdown, input field, image and camera;
    /// each player's position, control state, last animator trigger and footstep; the sounds playing.
    /// </summary>
    public static void Show(TextWriter output)
    {
        output.WriteLine("scene: " + SceneManager.GetActiveScene().name + string.Format(CultureInfo.InvariantCulture, "  (time {0:F2}, timeScale {1})", Time.time, Time.timeScale));
        // An object can print several lines, one for each kind of component it carries, in the
        // fixed order of the checks below.
        foreach (var go in Host.Objects.Where(o => o.activeInHierarchy))
        {
            var text = go.GetComponent<TMP_Text>();
            var slider = go.GetComponent<Slider>();
            var image = go.GetComponent<Image>();
            var camera = go.GetComponent<Camera>();
            if (text != null) output.WriteLine("  " + go.name + ": " + text.text.Replace("\n", " | ") + (go.GetComponent<LookAtMeAllwaysSenpai>() != null ? " at " + At(go) : ""));
            if (slider != null) output.WriteLine(FormattableString.Invariant($"  {go.name}: slider {slider.value:F2}"));
            if (image != null) output.WriteLine("  " + go.name + ": image " + (image.sprite != null ? image.sprite.name : "none"));
            if (camera != null) output.WriteLine(FormattableString.Invariant($"  {go.name}: at {At(go)}, field of view {camera.fieldOfView:F1}"));
            if (go.GetComponent<Button>() != null) output.WriteLine("  " + go.name + ": button");
            if (go.GetComponent<Toggle>() is Toggle toggle) output.WriteLine("  " + go.name + ": toggle " + (toggle.isOn ? "on" : "off"));
            if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown)
                output.WriteLine("  " + go.name + ": dropdown " + dropdown.value + " (" + Host.Get<List<TMP_Dropdown.OptionData>>(dropdown, "m_Options").ElementAtOrDefault(dropdown.value)?.text + ")");
            if (go.GetComponent<TMP_InputField>() is TMP_InputField input) output.WriteLine("  " + go.name + ": input " + input.text);
        }
        foreach (var go in Host.Objects.Where(o => o.activeInHierarchy))
        {
            var state = go.GetComponent<PlayerStateHandler>();
            // Only objects listed in PlayerSpawner.players are reported, so any other object
            // carrying a PlayerStateHandler is skipped.
            if (state == null || Array.IndexOf(PlayerSpawner.players, go) < 0) continue;
            Vector3 p = go.transform.position;
            var animator = go.GetComponentInChildren<Animator>();
            var mesh = go.GetComponentInChildren<SkinnedMeshRenderer>();
            var step = go.GetComponentInChildren<PlayerAnimations>()?.GetComponent<AudioSource>();
            // Players are numbered from 1 by adding one to myId. Each flag appears only when set,
            // and a null shared material on the skinned mesh is reported as flashing.
            output.WriteLine(string.Format(CultureInfo.InvariantCulture, "  player {0}: position ({1:F2}, {2:F2}, {3:F2}) {4}{5}{6}{7}{8}{9}",
                state.myId + 1, p.x, p.y, p.z, state.controlState, state.isGrounded ? " grounded" : "", state.isAttacking ? " attacking" : "",
                animator != null && Host.LastTrigger(animator) != null ? " anim " + Host.LastTrigger(animator) : "",
                mesh != null && mesh.sharedMaterials.Any(m => m is null) ? " flashing" : "",
                step != null && Host.LastOneShot(step) != null ? " step " + Host.LastOneShot(step).name : ""));
        }
        // Collects the clip names of every object named SoundEffect, active or not, in
        // Host.Objects order with repeats kept; nothing is printed when there are none.
        var sounds = Host.Objects.Where(o => o.name == "SoundEffect").Select(o => o.GetComponent<AudioSource>().clip.name).ToList();
        if (sounds.Count > 0) output.WriteLine("  sounds: " + string.Join(", ", sounds));
    }
}
