/*
 * Lets players claim a surface in their colour and scores it over time. Once the timer is active,
 * every TimeScoreInterval seconds the owner gains ScorePerInterval points through
 * GameModeManager.AddScore, and the paint clears after DecayOnTickCount ticks. The static settings
 * are shared by all surfaces. The first surface to awake, guarded by lockCalls, subscribes
 * SetRules to spawner completion; SetRules takes the interval from the stored extra value and
 * stops clearing under PaintTheTown_NoClear. GameEnd stops the scoring loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PaintableSurface : MonoBehaviour, IPaintable
{
    public Material[] paints = new Material[4];
    Material defMat;
    int owner = -1;
    MeshRenderer paintable;
    bool locked = false;
    static float TimeScoreInterval = 10f; 
    static int ScorePerInterval = 1;
    static int DecayOnTickCount = 1;
    /// <summary>
    /// At 0, LockPaint returns at once, so paint is never locked.
    /// </summary>
    static int LockedForCount = 0;

    bool stop = false;
    int tickCount = 0; 

    int lockedFor = 0;
    static bool lockCalls = false;
    void Awake(){
        paintable = GetComponent<MeshRenderer>();
        GameModeManager.GameEnd += Stop;
        defMat = paintable.material;
        StartCoroutine(RunningScore());
        if(lockCalls == true){
            return;
        }
        lockCalls = true;
        PlayerSpawner.PlayerSpawnerFinished += SetRules;
    }

    static void SetRules(){
        bool gameStatePainting = false; 
        if(ConfigManager.instance != null){
            foreach(var rule in ConfigManager.instance.gameRules.rulesForGamemodes)
            {
                if(rule == GameModeConfiguration.AdditionalGameModeSpecificRules.PaintTheTown_NoClear){
                    gameStatePainting = true;
                }
            }
            TimeScoreInterval = ConfigManager.instance.gameRules.extra;
        }
        DecayOnTickCount = gameStatePainting ? -1 : 1;
    }

    void Stop(){
        stop = true;
    }

    public void LockPaint(){
        if(LockedForCount <= 0){
            return;
        }
        locked = true;        
        lockedFor = LockedForCount;
    }

    public void Paint(int colorId){
        if(locked){
            return;
        }
        owner = colorId;
        // Colour id -1 returns the surface to its original material and leaves it without an
        // owner.
        if(colorId == -1){
            paintable.material = defMat;
            return;
        }
        paintable.material = paints[colorId];
        tickCount = 0;
        LockPaint();
    }
    public int GetOwner(){
        return owner;
    }

    public void Score(){
        lockedFor = Mathf.Clamp(lockedFor - 1, 0, LockedForCount);
        if(lockedFor == 0){
            locked = false;
        }
        if(owner == -1){ //No Score.
            return;
        }
        GameModeManager.AddScore(owner, ScorePerInterval);  
        tickCount++;      
        // With DecayOnTickCount at 1 the paint clears after its first scoring tick; at -1 it never
        // clears.
        if((tickCount >= DecayOnTickCount) && (DecayOnTickCount > 0)){
           Paint(-1);
        }
    }
    IEnumerator RunningScore(){
        yield return new WaitUntil(()=> Timer.gameActive == true);
        while((gameObject != null) && (stop == false)){
            // The interval is read on each wait, so a change from SetRules applies from the next
            // tick.
            yield return new WaitForSeconds(TimeScoreInterval);
            Score();
        }
    }
    void OnDestroy(){
        GameModeManager.GameEnd -= Stop;
        // Lets the next surface to awake subscribe SetRules again.
        lockCalls = false;
    }
}
