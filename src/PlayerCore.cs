using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerCore : MonoBehaviour
{
    [HideInInspector] public PlayerInputReceiver input;   // Reference to the Input Receiver
    [HideInInspector] public PlayerStateHandler state;    // Reference to the State
    public AbsPlayerFunction[] playerFunctions;

    public float rayDetectRadius = 1;

    public int myId = -1;

    public float fallMultiplier = 2.5f;
    public float lowJumpMultiplier = 2f;
    private float velocityY;
    [SerializeField] PlayerStateHandler currentState;
    [SerializeField] Rigidbody myRb;

    /// <summary>
    /// LayerMask to detect the ground.
    /// </summary>
    public LayerMask groundMask;

    /// <summary>
    /// GameObject used to detect the ground.
    /// </summary>
    public GameObject feet;

    private InputAction jumpAction;

    private void Awake()
    {
        input = GetComponent<PlayerInputReceiver>();    // Get Reference to Input Receiver.
        state = GetComponent<PlayerStateHandler>();     // Get referrence to State.

        for (int i = 0; i < playerFunctions.Length; i++)    // Initialize all player functions
        {
            playerFunctions[i].InitializeFunction(state);
        }
    }
    private void Start()
    {
        myRb = GetComponent<Rigidbody>();   // Get Rigidbody Reference.

        // Subscribe to player spawner.
        PlayerSpawner.PlayerSpawnerFinished += FinalizeActionGathering;
    }

    /// <summary>
    /// Needs to wait for the Awake to have run to grab all our player actions through the receiver, can't use Start because there's
    /// no guarantee it wouldn't run at the same time as the receivers own start function.
    /// </summary>
    void FinalizeActionGathering()
    {
        jumpAction = GetComponent<PlayerInput>().actions.FindAction("Jump");  // Asks the player inputs actions for the one with the name "Jump" so we get it's value.

        GameModeManager gm = GameObject.Find("PlayerInputManager").GetComponent<GameModeManager>();

        for (int i = 0; i < playerFunctions.Length; i++)    // Send config options to each function
        {
            playerFunctions[i].SendFunctionOptions(gm.config);
        }
    }

    private void Update()
    {
        // Update runs before PlayerSpawnerFinished has been raised, and GravityCheck reads
        // jumpAction, so both checks wait until it is set.
        if (jumpAction == null) return; // Means FinalizeActionGathering hasn't yet set it. Function would break if run.
        GroundCheck();
        GravityCheck();
    }
    /// <summary>
    /// Raycasts from the players feet and if it hits something that is on the groundLayerMask set as isGrounded
    /// but if it's not hit and not on the ground layer mask set as isInAir
    /// </summary>
    public void GroundCheck()
    {
        // The ray is cast from the feet, not the body centre, so rayDetectRadius is the reach
        // below the feet; a hit within that distance on groundMask counts as grounded.
        Ray ray = new Ray(feet.transform.position, transform.TransformDirection(Vector3.down));
        if (Physics.Raycast(ray, out RaycastHit hit, rayDetectRadius, groundMask))
        {
            // CallLand fires only on the frame the state flips from air to ground, so landing
            // events are not repeated every grounded frame.
            if (currentState.isInAir) currentState.CallLand();
            currentState.isGrounded = true;
            currentState.isInAir = false;
            Debug.DrawRay(transform.position, transform.TransformDirection(Vector3.down) * hit.distance, Color.green);
        }
        else
        {
            currentState.isGrounded = false;
            currentState.isInAir = true;
            Debug.DrawRay(transform.position, transform.TransformDirection(Vector3.down) * hit.distance, Color.yellow);
        }
    }
    /// <summary>
    /// Applies extra gravity while falling, and while rising without holding jump.
    /// </summary>
    public void GravityCheck()
    {
        velocityY = myRb.velocity.y;

        if (velocityY < 0)                  // When jumping (upwards) the velocity.y is larger than 0, when falling
                                            // Velocity is less than 0. This if statment checks when the velocity is less than
                                            // zero indicating the player is falling.
        {
            // Adds (fallMultiplier - 1) times gravity, so with the default 2.5 and gravity -9.81 a
            // fall accelerates at about -24.5 in total instead of -9.81.
            myRb.velocity += Vector3.up * Physics.gravity.y * (fallMultiplier - 1) * Time.deltaTime;
        }
        else if (velocityY > 0 && !jumpAction.IsPressed())  // True when player is moving upward and is not holding jump.
        {
            myRb.velocity += Vector3.up * Physics.gravity.y * (lowJumpMultiplier - 1) * Time.deltaTime;
        }
    }
}
