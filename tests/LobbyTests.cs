/*
 * Drives the CharacterSelection scene through the host: each test starts it with Game.Start, taps
 * devices and clicks objects by name, advances time with Host.Run or Host.Frame, and then checks
 * what the lobby left behind. The checks are the control schemes in ConfigManager's player
 * configs, the texts of active objects, and the costume texture under each of Preview1 to
 * Preview4. The last test calls ModelAlternativeTextures.ClaimingSkin on its own, outside the
 * lobby.
 */
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The lobby (CharacterSelection), and the rules its joining and costumes rest on.</summary>
public class LobbyTests
{
    /// <summary>
    /// A press and then a release, with no time run between them.
    /// </summary>
    static void Tap(string device, string control)
    {
        Host.Press(device, control);
        Host.Release(device, control);
    }

    /// <summary>
    /// Fails with the object's name as the message when Host.Click reports false.
    /// </summary>
    static void Click(string name) => Assert.True(Host.Click(name), name);

    /// <summary>
    /// Only active objects count, in the order Host.Objects holds them; each one needs a
    /// TextMeshProUGUI, or the Select throws.
    /// </summary>
    static string[] Texts(string name) =>
        Host.Objects.Where(o => o.name == name && o.activeInHierarchy).Select(o => o.GetComponent<TextMeshProUGUI>().text).ToArray();

    static string[] Schemes() => ConfigManager.instance.playerConfigs.Select(c => c.playerControlScheme).ToArray();

    /// <summary>The character costume each preview holder shows, or null.</summary>
    static string[] Previews() => Enumerable.Range(1, 4)
        .Select(i => GameObject.Find("Preview" + i).GetComponentInChildren<SkinnedMeshRenderer>()?.sharedMaterial.mainTexture.name).ToArray();

    [Fact]
    public void KeyboardAndGamepadButtonsJoinPlayersAndLeavingFreesTheSlot()
    {
        // After a mouse click, an f tap and a south-button tap, there are two players: keyboard
        // first, gamepad second.
        Game.Start("CharacterSelection");
        Tap("mouse", "leftButton");
        Tap("keyboard", "f");
        Tap("gamepad1", "buttonSouth");
        Host.Run(0.1f);
        Assert.Equal(new[] { "Keyboard&Mouse", "Gamepad" }, Schemes());
        Assert.Equal(new[] { "Player1", "Player2" }, Texts("Title"));
        Assert.Equal(new[] { "HumanGuy_Costume0", "RedPanda_Costume0", null, null }, Previews());

        // After Leave#1, the gamepad player moves up to the first title and the first preview.
        Click("Leave#1");
        Host.Run(0.1f);
        Assert.Equal(new[] { "Gamepad" }, Schemes());
        Assert.Equal(new[] { "Player1" }, Texts("Title"));
        Assert.Equal(new[] { "RedPanda_Costume0", null, null, null }, Previews());
        // The first f tap after leaving joins no one, even with half a second run; the next tap
        // does, behind the gamepad player.
        Tap("keyboard", "f");
        Host.Run(0.5f);
        Assert.Single(Schemes());
        Tap("keyboard", "f");
        Assert.Equal(new[] { "Gamepad", "Keyboard&Mouse" }, Schemes());
    }

    [Fact]
    public void ChoicesGoToTheConfigAndEveryoneReadyMovesToModeSelection()
    {
        Game.Start("CharacterSelection");
        Tap("keyboard", "f");
        Click("Duplicate");
        Host.Run(0.1f);
        var config = ConfigManager.instance.playerConfigs[0];
        // One NextModel click turns the model to Panda and leaves the weapon at PaintBrush.
        Click("NextModel");
        Assert.Equal((PlayerModelChoice.Panda, PlayerWeaponChoice.PaintBrush), (config.model, config.weapon));
        // Between the two SwapMode clicks, NextModel changes the weapon to Hammer; after the
        // second one it moves the model on to Cat.
        Click("SwapMode");
        Click("NextModel");
        Click("SwapMode");
        Click("NextModel");
        Assert.Equal((PlayerModelChoice.Cat, PlayerWeaponChoice.Hammer), (config.model, config.weapon));
        Assert.Equal("Cat", Texts("ModelChosen")[0]);
        Host.Run(0.1f);
        Assert.Equal("KittyCat_Costume0", Previews()[0]);

        // After LockIn#1, the name field holds the model name, Cat, and NextSkin#1 moves to
        // costume 1 with a green and yellow palette.
        Click("LockIn#1");
        Assert.Equal("Cat", GameObject.Find("NameInput").GetComponent<TMP_InputField>().text);
        Click("NextSkin#1");
        Assert.Equal("KittyCat_Costume1", Previews()[0]);
        Assert.Equal((Color.green, Color.yellow), (GameObject.Find("PaletteOne").GetComponent<Image>().color, GameObject.Find("PaletteTwo").GetComponent<Image>().color));
        // A Ready#1 click before 1.5 seconds have run leaves the player not ready; after that time
        // it takes effect.
        Assert.True(Host.SetValue("NameInput", "Bob"));
        Click("Ready#1");
        Assert.False(config.IsReady);

        Host.Run(1.5f);
        Click("Ready#1");
        Assert.True(config.IsReady);
        Click("Unready#1");
        Assert.False(config.IsReady);
        Click("Ready#1");
        Click("LockIn#2");
        Click("Ready#2");
        Host.Run(1.1f);
        Assert.Equal("GameModeSelection", SceneManager.GetActiveScene().name);
        // After the scene change, config is read again from the list, and it still holds Cat,
        // Hammer, skin 1 and the name Bob typed into NameInput.
        config = ConfigManager.instance.playerConfigs[0];
        Assert.Equal((PlayerModelChoice.Cat, PlayerWeaponChoice.Hammer, 1, "Bob"), (config.model, config.weapon, config.playerSkin, config.playerName));
        Assert.Equal(2, ConfigManager.instance.playerConfigs.Count(c => c.IsReady));
    }

    [Fact]
    public void RebindTakesEachNextKeyAndTheStoredAssetCarriesThem()
    {
        Game.Start("CharacterSelection");
        Tap("keyboard", "f");
        // Rebinding starts at Movement with W; the gamepad's west button is not taken, t, g, v and
        // b fill Move, r takes Attack, and then Jump waits.
        Click("Rebind");
        Assert.Equal(("Movement", "W"), (Texts("RebindAction")[0], Texts("RebindControl")[0]));
        Tap("gamepad1", "buttonWest");
        foreach (char key in "tgvbr") Tap("keyboard", key.ToString());
        Assert.Equal(("Jump", "Space"), (Texts("RebindAction")[0], Texts("RebindControl")[0]));
        // E completes the last action: Controls lists the new keys, the rebind panel is gone, and
        // the player's own input asset shows R for Attack under Keyboard&Mouse.
        Tap("keyboard", "e");
        Assert.Equal("Move: T, G, V, B \n Attack: R \n Jump: E", Texts("Controls")[0]);
        Assert.Null(GameObject.Find("RebindPanel"));
        var asset = ConfigManager.instance.playerConfigs[0].asset;
        Assert.Equal("R", asset.FindAction("Attack").GetBindingDisplayString(InputBinding.MaskByGroup("Keyboard&Mouse")));
    }

    [Fact]
    public void KeyboardSchemesAreHandedOutInOrderUpToFourAndIndexesFollowALeaver()
    {
        Game.Start("CharacterSelection");
        Tap("keyboard", "f");
        Click("Duplicate");
        Tap("gamepad1", "buttonSouth");
        Click("Duplicate");
        Tap("gamepad2", "buttonSouth");
        Click("Duplicate");
        // There are four players at most: after gamepad2 and the third Duplicate there are still
        // only four schemes.
        Host.Run(0.1f);
        Assert.Equal(new[] { "Keyboard&Mouse", "Keyboard&MouseRight", "Gamepad", "Keyboard&MouseLeft2" }, Schemes());

        Click("Leave#2");
        Host.Run(0.1f);
        // Reads NewControlFound's private static PlayerIndexesChanged delegate and fails on any
        // handler whose target is a destroyed Unity object, which compares equal to null.
        var indexesChanged = (System.Delegate)typeof(NewControlFound).GetField("PlayerIndexesChanged", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
        Assert.DoesNotContain(indexesChanged.GetInvocationList(), d => d.Target is Object o && o == null);
        // The others keep their order, and their PlayerIndex, titles and previews close the gap.
        Assert.Equal(new[] { "Keyboard&Mouse", "Gamepad", "Keyboard&MouseLeft2" }, Schemes());
        Assert.Equal(new[] { 0, 1, 2 }, ConfigManager.instance.playerConfigs.Select(c => c.PlayerIndex));
        Assert.Equal(new[] { "Player1", "Player2", "Player3" }, Texts("Title"));
        Assert.Equal(new[] { "HumanGuy_Costume0", "KittyCat_Costume0", "GirlDoll_Costume0", null }, Previews());
        // The freed Keyboard&MouseRight is handed out again to the next Duplicate.
        Click("Duplicate");
        Assert.Equal("Keyboard&MouseRight", Schemes()[3]);
    }

    [Fact]
    public void CostumesAreClaimedByEasterEggNameThenSlotThenFromTheReservePool()
    {
        Game.Start("CharacterSelection");
        // Instantiates a character prefab from Resources and asks its ModelAlternativeTextures for
        // a costume, giving a slot and a player name.
        ModelAlternativeTextures Claim(string model, int slot, string name)
        {
            var skin = Object.Instantiate(Resources.Load<GameObject>("Char/" + model)).GetComponent<ModelAlternativeTextures>();
            skin.ClaimingSkin(slot, name);
            return skin;
        }
        // The name of the main texture on the renderer's shared material, or null when none is
        // set.
        string Costume(ModelAlternativeTextures skin) => skin.GetComponent<Renderer>().sharedMaterial.mainTexture?.name;

        var ann = Claim("HumanGuy", 1, "Ann");
        Assert.Equal("HumanGuy_Costume1", Costume(ann));
        // Bob asks for slot 1, which Ann has taken, and gets costume 0 instead.
        Assert.Equal("HumanGuy_Costume0", Costume(Claim("HumanGuy", 1, "Bob")));
        // The easter-egg name in upper case gets costume 3, though slot 0 was asked for.
        Assert.Equal("HumanGuy_Costume3", Costume(Claim("HumanGuy", 0, Game.EasterEggName.ToUpper())));
        // Claims are kept per model, and an empty name still gets the slot it asks for.
        Assert.Equal("RedPanda_Costume1", Costume(Claim("RedPanda", 1, "Cy")));
        Assert.Equal("RedPanda_Costume0", Costume(Claim("RedPanda", 0, "")));
        Assert.Equal("HumanGuy_Costume2", Costume(Claim("HumanGuy", 1, "Dee")));
        // With HumanGuy's costumes 0 to 3 all claimed, the easter-egg name gets no texture at all.
        Assert.Null(Costume(Claim("HumanGuy", 0, Game.EasterEggName)));
        // Destroying Ann and running a frame frees costume 1, which Eve gets even though she asked
        // for 0.
        Object.Destroy(ann.gameObject);
        Host.Frame();
        var eve = Claim("HumanGuy", 0, "Eve");
        Assert.Equal("HumanGuy_Costume1", Costume(eve));
        // Even after a second claim under Eve's name, destroying her object still frees costume 1
        // for Fay.
        eve.ClaimingSkin(0, "Eve");
        Object.Destroy(eve.gameObject);
        Host.Frame();
        Assert.Equal("HumanGuy_Costume1", Costume(Claim("HumanGuy", 0, "Fay")));
    }
}
