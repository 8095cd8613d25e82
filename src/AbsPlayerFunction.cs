/*
 * Base for player functions: InitializeFunction stores the shared PlayerStateHandler, while
 * subclasses read mode configuration and handle a function between two player ids.
 */
using UnityEngine;


public abstract class AbsPlayerFunction:MonoBehaviour{
	[HideInInspector]public PlayerStateHandler myState;
	public bool functionEnabled=true;
	public abstract void SendFunctionOptions(GameModeManager.GameModeConfiguration config);
	public abstract void HandleFunction(int myId,int initiatorId);
	
	public virtual void InitializeFunction(PlayerStateHandler handler){
		myState = handler;
	}
}
