/*
 * Spins its parent around local up at rotSpeed degrees per second. The spin accelerates in its
 * current direction through rotationLogic stages, and each stage change raises game difficulty by
 * 0.5. Hits reverse or speed the spin, and a global respawn resets orientation. StartBeam runs 1.5
 * s after spawning finishes or a reset.
 */
using UnityEngine;

public class WaterWhirlBeam : MonoBehaviour, IAttackable
{
    [System.Serializable]
    public class RotationAccelerationThresholds
    {
        public float activeOnSpeed;
        public float accelerationDuring;
    }

    private Quaternion defaultrot;
    public RotationAccelerationThresholds[] rotationLogic = new RotationAccelerationThresholds[1];

    public Quaternion[] defaultAngles;

    public float rotSpeed;
    public float addSpeedOnChargedHit = 2f;

    private RotationAccelerationThresholds currentRot;
    private bool isRotating = false;
    private int index;

    private const float STARTTIME = 1.5f;
    public float GotHit(Vector3 hitDirection, float hitStrength, bool charged = false)
    {
        float dot = Vector3.Dot(hitDirection, transform.parent.forward);
        // Reverses when the hit pushes against the spin: rotSpeed 10 with dot -0.7 becomes -10,
        // and a charged hit then makes it -12.
        if(rotSpeed < 0 ? dot > 0 : dot < 0)
        {
            ReverseDirection();
        }
        if (charged)
        {
            ChargedAttacked();
        }

        return rotSpeed;
    }

    public float GotHit(float hitStrength, bool charged = false)
    {
        ReverseDirection();
        if (charged)
        {
            ChargedAttacked();
        }

        return rotSpeed;
    }

    private void ReverseDirection()
    {
        rotSpeed *= -1f;
    }

    /// <summary>
    /// Adds magnitude in the current direction; a speed of exactly 0 becomes +2.
    /// </summary>
    private void ChargedAttacked()
    {
        if (rotSpeed < 0)
        {
            rotSpeed -= addSpeedOnChargedHit;
        }
        else
        {
            rotSpeed += addSpeedOnChargedHit;
        }
    }

    public void HaltBeam()
    {
        rotSpeed = 0f;
        isRotating = false;
    }

    public void ResetBeam()
    {
        HaltBeam();

        transform.parent.localRotation = defaultrot;
        // defaultAngles must be non-empty; the grandparent takes one of its rotations at random.
        transform.parent.parent.rotation = defaultAngles[Random.Range(0, defaultAngles.Length)];

        BeginTask();
    }

    public void StartBeam()
    {
        rotSpeed = 0f;
        currentRot = null;
        GameModeManager.gameDifficulty = 1f;

        // Values 6 to 9 out of 0 to 9, a 40% chance, seed a tiny negative speed so that Update
        // accelerates the other way. Otherwise it accelerates positively from 0.
        int randomNumber = Random.Range(0, 10);

        if (randomNumber > 5)
        {
            rotSpeed = -0.001f;
        }

        isRotating = true;
    }

    private void Start()
    {
        defaultrot = transform.parent.localRotation;
        PlayerSpawner.PlayerSpawnerFinished += BeginTask;
        PlayerFunction_Respawn.RespawnGlobal += ResetBeam;
    }

    private void OnDestroy()
    {
        PlayerFunction_Respawn.RespawnGlobal -= ResetBeam;
    }

    private void BeginTask()
    {
        Invoke(nameof(StartBeam), STARTTIME);
    }

    private void Update()
    {
        if(!Timer.gameActive)
        {
            return;
        }

        if (!isRotating)
        {
            return;
        }

        // currentRot is null after StartBeam, so acceleration restarts at the first stage;
        // rotationLogic needs at least one entry.
        if (currentRot == null)
        {
            currentRot = rotationLogic[0];
            index = 0;
        }

        if (rotSpeed < 0)
        {
            rotSpeed -= currentRot.accelerationDuring * Time.deltaTime; //for negative rotation speed use Substract
        }
        else
        {
            rotSpeed += currentRot.accelerationDuring * Time.deltaTime; //for positive rotation speed use Add
        }

        // Advances only while a later stage exists. For example, activeOnSpeed 20 with
        // acceleration 5 advances after about 4 s, and the last stage keeps accelerating without a
        // cap.
        if(Mathf.Abs(currentRot.activeOnSpeed) < Mathf.Abs(rotSpeed) && index < rotationLogic.Length - 1)
        {
            index += 1;
            GameModeManager.gameDifficulty += 0.5f;
            currentRot = rotationLogic[index];
        }

        transform.parent.Rotate(Vector3.up, rotSpeed * Time.deltaTime, Space.Self);
    }
}
