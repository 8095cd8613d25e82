/*
 * Paints any IPaintable trigger the player touches with the player's id. When the Paint the Town
 * stun rule is on, touching something another player owns first stuns this player, passing the
 * owner's id.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class PlayerFunction_Paint : AbsPlayerFunction
{
    private bool useStunRule;

    public override void HandleFunction(int myId, int initiatorId)
    {
    }

    public override void InitializeFunction(PlayerStateHandler handler)
    {
        base.InitializeFunction(handler);
    }

    public override void SendFunctionOptions(GameModeManager.GameModeConfiguration config)
    {
        // The passed config is not read here. The rule comes from ConfigManager's game rules, and
        // with no ConfigManager instance useStunRule stays false.
        if(ConfigManager.instance != null)
        {
            if(ConfigManager.instance.gameRules.rulesForGamemodes.Contains(GameModeConfiguration.AdditionalGameModeSpecificRules.PaintTheTown_StunOnHittingAnotherColor)) useStunRule = true;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<IPaintable>() is not { } paintable)
        {
            return;
        }
        if (useStunRule && paintable.GetOwner() != myState.myId && paintable.GetOwner() != -1)  // Stun unless it's yours or it's unowned.
        {
            myState.Stunned(paintable.GetOwner());
        }
        paintable.Paint(myState.myId);
    }
}
