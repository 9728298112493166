/*
 * Moves a 2D swimming character through a small string-keyed state machine that advances once per
 * physics step from FixedUpdate. Awake turns input callbacks into the action and
 * lastDirectionPressed fields, registers named transitions, then states for water, dash pause,
 * dash, air and death, and chains each state's transitions by name. Every moving state adds motion
 * to the position and then calls CheckCollisions, which recomputes isInWatter and isDead and
 * handles pickups, rooms and wall push-out; the transition conditions read those flags on the
 * following step. Transitions are created before any state's AddTransition names them, because the
 * name is looked up at that call.
 */
using InputManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerController : MonoBehaviour
{
    private InputActions input;
    private StateMachine stateMachine;
    /// <summary>
    /// True while Action is held; the release callback clears it, and so does whichever dash
    /// transition fires, so one press starts at most one dash.
    /// </summary>
    private bool action;
    /// <summary>
    /// Displacement added straight to the position each physics step, so it is in units per step
    /// rather than per second.
    /// </summary>
    private Vector3 motion;
    private Vector3 acceleration;
    /// <summary>
    /// Last nonzero input direction; it drives the rotation and the sprite flip, and it keeps its
    /// value while no input is given.
    /// </summary>
    private Vector3 direction;
    /// <summary>
    /// Copied from lastDirectionPressed when a dash begins and held fixed for the whole dash.
    /// </summary>
    private Vector3 dashDirection;
    /// <summary>
    /// Changed only by Move's performed callback, so it keeps the last value that callback
    /// reported.
    /// </summary>
    private Vector3 lastDirectionPressed;

    /// <summary>
    /// Starts at the spawn point and is replaced by ResetRespawn when a new room becomes current.
    /// </summary>
    private Vector3 respawnPosition;
    /// <summary>
    /// Rebuilt on every CheckCollisions call; it is true only if some water trigger overlapped
    /// during that call.
    /// </summary>
    private bool isInWatter;
    private bool isDead;
    /// <summary>
    /// Allows one dash out of water; the water state's Initialize re-arms it.
    /// </summary>
    private bool airDash = true;
    /// <summary>
    /// Starting at -1 means that at level time t the cooldown check reads t + 1 &gt; dashCooldown.
    /// </summary>
    private float dashEndTime = -1;

    private float angle;
    /// <summary>
    /// Shared by the dash pause and the dash; each of their Initialize actions resets it, so the
    /// dash durations count from the end of the pause.
    /// </summary>
    private float dashIniTime;
    /// <summary>
    /// Level time at which the die state was entered.
    /// </summary>
    private float timeSinceChange;

    //BEERS RELACIONADAS;
    private int iniPickedObjects;

    /// <summary>
    /// Its radius sets the overlap query in CheckCollisions, and the query results skip it and
    /// triggerCollider2D.
    /// </summary>
    [SerializeField]
    private CircleCollider2D collisionCollider2D;
    [SerializeField]
    private Collider2D triggerCollider2D;

    /// <summary>
    /// The speed limits below compare against motion's magnitude, which is a per-step displacement.
    /// </summary>
    [SerializeField]
    private float maxVelocity;
    [SerializeField]
    private float maxAirVelocity;
    [SerializeField]
    private float maxGravityVelocity;
    /// <summary>
    /// Any motion shorter than this is snapped to zero in the water and air states.
    /// </summary>
    [SerializeField]
    private float minVelocity;
    [SerializeField]
    private float inputAcceleration;
    [SerializeField]
    private float inputAirAcceleration;

    [SerializeField]
    private float dashAcceleration;
    [SerializeField]
    private float dashMaxVelocity;
    [SerializeField]
    private float dashMinDuration;
    [SerializeField]
    private float dashMaxDuration;
    [SerializeField]
    private float dashCooldown;
    [SerializeField]
    private float dashDiagonalBoost;
    /// <summary>
    /// Seconds the player stays frozen between pressing dash and the dash starting to move.
    /// </summary>
    [SerializeField]
    private float dashStopTime;
    /// <summary>
    /// The dash ray starts this far ahead along dashDirection and reaches dashRaycastDistance
    /// further, hitting the Wall layer only.
    /// </summary>
    [SerializeField]
    private float dashRaycastIniDistance;
    [SerializeField]
    private float dashRaycastDistance;

    [SerializeField]
    private float watterRessistance;
    [SerializeField]
    private Vector3 airRessistance;
    /// <summary>
    /// Upward drift added in water only while there is no input.
    /// </summary>
    [SerializeField]
    private float watterFloat;
    [SerializeField]
    private Vector3 gravity;
    /// <summary>
    /// Entering or leaving water plays a sound and a splash only when motion is longer than this.
    /// </summary>
    [SerializeField]
    private float inmersionSubmersionSoundVelocity = 0.2f;

    /// <summary>
    /// All three sprites and the line renderer are flipped together in FixedUpdate according to
    /// direction.x.
    /// </summary>
    public SpriteRenderer sprite1;
    public SpriteRenderer sprite2;
    public SpriteRenderer sprite3;
    public LineRenderer line;

    private int wallLayerMask;

    [SerializeField]
    private GameObject splashPrefab;
    [SerializeField]
    private GameObject dashWaterPrefab;
    [SerializeField]
    private GameObject dashAirPrefab;

    /// <summary>
    /// The _saturation value of both materials is 1 while the air dash is available and 0 once it
    /// is spent.
    /// </summary>
    public Material HeadMaterial;
    public Material TailMaterial;

    /// <summary>
    /// The state machine is set up in Awake, before any FixedUpdate, so that it already holds a
    /// current state when the first step runs.
    /// </summary>
    void Awake()
    {
        input = new InputActions();
        // Move only updates the stored direction here; the states read the live stick value
        // through InputMovement.
        input.Player.Move.performed += ctx => {lastDirectionPressed = ctx.ReadValue<Vector2>();};
        input.Player.Action.performed += ctx => {action = true;};
        input.Player.Action.canceled += ctx => {action = false;};
        respawnPosition = gameObject.transform.position;
        input.Enable();
        stateMachine = new StateMachine();
        wallLayerMask = LayerMask.GetMask("Wall");
        // TRANSICIONES ENTRE ESTADOS ---------------------------------------
        stateMachine.CreateTransition("isInWatter", "watter", () => {return isInWatter;});
        stateMachine.CreateTransition("isOut", "out", () => {return !isInWatter;});
        stateMachine.CreateTransition("checkDead", "die", () => {return isDead;});
        // A ground dash needs the cooldown to have passed since dashEndTime and a pending press,
        // which it consumes.
        stateMachine.CreateTransition("dash", "dashStopTime", ()
            =>
        {
            if(Time.timeSinceLevelLoad - dashEndTime > dashCooldown)
            {
                if(action)
                {
                    action = false;
                    return true;
                }
            }
            return false;
        });
        // An air dash ignores the cooldown but works only once per return to water; it dims the
        // materials before consuming the press.
        stateMachine.CreateTransition("airDash", "dashStopTime", ()
            =>
        {
            if(!airDash)
            {
                return false;
            }

            if(action)
            {
                airDash = false;
                SetAirdashFeedback();
                action = false;
                return true;
            }

            return false;
        });
        // ESTADO AGUA ------------------------------------------------------
        stateMachine.CreateState("watter", () =>
        {
            // The normalized input decides facing and whether resistance applies, while the raw
            // input below scales acceleration.
            Vector3 inputMovement = InputMovement().normalized;
            // fixedDeltaTime is applied here and again on the next line, so each step adds input ×
            // inputAcceleration × dt²; for example 50 × 0.02 × 0.02 = 0.02 units at full input.
            acceleration = InputMovement() * inputAcceleration * Time.fixedDeltaTime;
            motion += acceleration * Time.fixedDeltaTime;

            float motionMagnitude = motion.magnitude;
            Vector3 normalMotion = motion.normalized;
            // Both the cap and the minimum snap below use the magnitude measured before clamping.
            if(motionMagnitude > maxVelocity)
            {
                motion = normalMotion * maxVelocity;
            }

            if(motionMagnitude < minVelocity)
            {
                motion = Vector3.zero;
            }

            // Resistance and float apply only with no input, so an active stick keeps full speed.
            if (inputMovement.sqrMagnitude <= 0)
            {
                //ressistencia
                float delta = (watterRessistance * Time.deltaTime);

                // Inside FixedUpdate, Time.deltaTime returns the fixed step, so resistance removes
                // watterRessistance × step from the speed and zeroes motion rather than reversing
                // it.
                if (delta > motionMagnitude)
                {
                    motion = Vector3.zero;
                }
                else
                {
                    motion -= normalMotion * delta;
                }

                // The float is scaled by dt², like the input acceleration.
                motion += new Vector3(0, watterFloat, 0) * Time.fixedDeltaTime * Time.fixedDeltaTime;
            }
            else
            {
                // Facing changes only with input, so the last rotation persists at rest.
                direction = inputMovement;
                angle = Mathf.Atan2(inputMovement.y, inputMovement.x) * Mathf.Rad2Deg;
                this.transform.rotation = Quaternion.Euler(0, 0, angle);
            }

            // Position moves first, so CheckCollisions can push the player out of walls at the new
            // spot and update the water flag.
            transform.position += motion;
            CheckCollisions();

            // Returning null leaves the choice to the transitions dash, isOut and checkDead, which
            // are polled in that order.
            return null;
        },
        () =>
        {
            // Entering water, including after a respawn, re-arms the air dash and restores full
            // saturation.
            airDash = true;
            SetAirdashFeedback();
        }
        ).AddTransition("dash").AddTransition("isOut").AddTransition("checkDead");
        // ESTADO DASH STOP TIME -------------------------------------
        stateMachine.CreateState("dashStopTime", ()
            =>
        {
            // The pause holds the player in place, because no motion is applied and no transitions
            // are listed, not even checkDead, until dashStopTime seconds pass.
            float delta = Time.timeSinceLevelLoad - dashIniTime;
            if(dashStopTime > delta)
            {
                return null;
            }

            return "dash";
        }, () =>
        {
            dashIniTime = Time.timeSinceLevelLoad;
        });
        // ESTADO DASH ------------------------------------------------------
        stateMachine.CreateState("dash", ()
            =>
        {
            // dashIniTime was reset when the dash began, so delta measures the dash alone, without
            // the pause.
            float delta = Time.timeSinceLevelLoad - dashIniTime;

            // A wall ahead ends the dash at once, returning to water or air according to the flag
            // from the last CheckCollisions.
            RaycastHit2D hit2D = Physics2D.Raycast(transform.position + dashDirection * dashRaycastIniDistance, dashDirection, dashRaycastDistance, wallLayerMask);

            if(hit2D.collider != null)
            {
                if(!isInWatter)
                {
                    return "out";
                }

                return "watter";
            }

            float multiplier = 1;

            // Only exact equality triggers the boost, e.g. a diagonal of (0.7071, 0.7071); a zero
            // direction also matches, but then it moves nothing.
            if(Math.Abs(dashDirection.x) == Math.Abs(dashDirection.y))
            {
                multiplier = dashDiagonalBoost;
            }

            // motion is replaced rather than accumulated, so the dash moves at a constant step,
            // e.g. 0.3 × 1.2 = 0.36 units per step with the boost.
            motion = multiplier * dashMaxVelocity * dashDirection;
            transform.position += motion;
            CheckCollisions();

            // Before dashMinDuration the dash continues even if the button is released; after it,
            // the dash ends on release or once dashMaxDuration has passed.
            if (delta > dashMinDuration)
            {
                if(!input.Player.Action.IsPressed() || Time.timeSinceLevelLoad - dashIniTime > dashMaxDuration)
                {
                    if(!isInWatter)
                    {
                        return "out";
                    }

                    return "watter";
                }
            }

            return null;
        }, () =>
        {
            // Initialize for the dash: it fixes the direction, restarts the timer, then plays the
            // sound and the particle that match the current medium.
            dashDirection = lastDirectionPressed;
            dashIniTime = Time.timeSinceLevelLoad;
            if(isInWatter)
            {
                MusicHandler.PlaySoundEffect("DashUnderwater", false, 0.8f);
            }
            else
            {
                MusicHandler.PlaySoundEffect("DashOutofWater", false, 1f);
            }
            
            DashEffect(); //ACTIVAR PARTICULA
        }, () =>
        {
            // End records when the dash finished, which the ground-dash cooldown measures from.
            dashEndTime = Time.timeSinceLevelLoad;
        }
        ).AddTransition("checkDead");
        // ESTADO FUERA DEL AGUA --------------------------------------------
        stateMachine.CreateState("out", () =>
        {
            // Horizontal input here is scaled by one dt and gravity by two once the next lines add
            // it; e.g. gravity −20 with dt 0.02 adds −0.008 to motion.y per step.
            acceleration = new Vector3(InputMovement().x, 0) * inputAirAcceleration + gravity * Time.fixedDeltaTime;
            // Stops adding any vertical acceleration once falling faster than the cap, so falling
            // speed stops growing; rising faster than it, gravity still slows the player.
            if(motion.y < -Mathf.Abs(maxGravityVelocity))
            {
                acceleration = new Vector3(acceleration.x, 0);
            }
            motion += acceleration * Time.fixedDeltaTime;

            float motionMagnitude = motion.magnitude;
            Vector3 normalMotion = motion.normalized;

            // Both checks use the magnitude from before any snap, so motion that was snapped to
            // zero is not also given resistance.
            if(motionMagnitude < minVelocity)
            {
                motion = Vector3.zero;
            }

            // Resistance works per axis: with airRessistance (1, 2) and step 0.02, delta is (0.02,
            // 0.04), and a heading of (0.6, −0.8) loses (0.012, −0.032).
            if(motionMagnitude > minVelocity)
            {
                Vector3 delta = airRessistance * Time.deltaTime;

                if(delta.magnitude < motionMagnitude)
                {
                    motion -= new Vector3(normalMotion.x * delta.x, normalMotion.y * delta.y);
                }
            }

            // Unlike the water state, facing uses the raw, unnormalized input.
            if(InputMovement().sqrMagnitude > 0)
            {
                Vector3 inputMovement = InputMovement();

                direction = inputMovement;
                angle = Mathf.Atan2(inputMovement.y, inputMovement.x) * Mathf.Rad2Deg;
                this.transform.rotation = Quaternion.Euler(0, 0, angle);
            }

            transform.position += motion;
            CheckCollisions();

            return null;
        }
        ).AddTransition("airDash").AddTransition("isInWatter").AddTransition("checkDead");
        stateMachine.CreateState("die", () =>
        {
            // Fixed 0.2 s death pause before moving to respawnPosition at rest; returning to
            // "watter" re-arms the air dash.
            if(Time.timeSinceLevelLoad - timeSinceChange > 0.2)
            {
                transform.position = respawnPosition;
                motion = Vector3.zero;
                isDead = false;
                return "watter";
            }
            return null;
        },
        () =>
        {
            // Initialize for the death state: it records the entry time and plays the death sound;
            // the state applies no motion and lists no transitions, so only its own return leaves
            // it.
            timeSinceChange = Time.timeSinceLevelLoad;
            MusicHandler.PlaySoundEffect("Death", false, 1f);
        });
        // Runs the Initialize of the state the machine starts in.
        stateMachine.Initialize();
    }

    /// <summary>
    /// Scans overlaps at the current position and sorts them by trigger tag or layer. It refreshes
    /// isInWatter, sets isDead, collects pickups, starts the ending, switches rooms and pushes the
    /// player out of solid colliders, then plays a splash when the water state changed at enough
    /// speed.
    /// </summary>
    private void CheckCollisions()
    {
        Collider2D[] collider2Ds = Physics2D.OverlapCircleAll(transform.position, collisionCollider2D.radius);
        // The previous value is kept so that entering and leaving water can be detected as a
        // change between two calls.
        bool wasInWatter = isInWatter;
        isInWatter = false;
        foreach(Collider2D collider2D in collider2Ds)
        {
            // Skips the player's own colliders, which the circle query would otherwise return.
            if (collider2D != collisionCollider2D && collider2D != triggerCollider2D)
            {
                if (collider2D.isTrigger)
                {
                    if (collider2D.gameObject.tag == "WatterCollider")
                    {
                        isInWatter = true;
                    }
                    else if (collider2D.gameObject.tag == "KillPlayer")
                    {
                        isDead = true;
                    }
                    else if (collider2D.gameObject.tag == "Pickable")
                    {
                        Pick(collider2D.gameObject);
                    }
                    else if (collider2D.gameObject.tag == "Caviar")
                    {
                        EndGame(collider2D.gameObject);
                    }
                    else if(collider2D.gameObject.tag == "Room")
                    {
                        EnterRoom(collider2D.gameObject.GetComponent<Room>());
                    }
                }
                else
                {
                    // Only non-trigger colliders on layer 3 push the player; other solids are
                    // ignored.
                    if (collider2D.gameObject.layer == 3)
                    { 
                        // pointA lies on the other collider and pointB on the player's circle, so
                        // adding A − B moves the player's surface onto the obstacle's surface;
                        // motion itself is left unchanged.
                        ColliderDistance2D colliderDistance2D = collider2D.Distance(collisionCollider2D);

                        if (colliderDistance2D.isOverlapped)
                        {
                            transform.position += new Vector3(colliderDistance2D.pointA.x - colliderDistance2D.pointB.x, colliderDistance2D.pointA.y - colliderDistance2D.pointB.y);
                        }
                    }
                }
            }
        }

        // The splash is rotated 90 degrees one way on entry and the other way on exit, relative to
        // the player's facing.
        if(motion.magnitude > inmersionSubmersionSoundVelocity)
        {
            if (isInWatter && !wasInWatter)
            {
                MusicHandler.PlaySoundEffect("WaterSubmersion", false, 1f);
                SplashEffect(90);
            }
            else if(!isInWatter & wasInWatter)
            {
                MusicHandler.PlaySoundEffect("WaterEmersion", false, 1f);
                SplashEffect(-90);
            }
        }
        
        
    }

    /// <summary>
    /// Reads Move's current value on each call and drops it into a Vector3 with z at 0.
    /// </summary>
    private Vector3 InputMovement()
    {
        Vector2 input2D = input.Player.Move.ReadValue<Vector2>();
        return new Vector3(input2D.x, input2D.y);
    }

    /// <summary>
    /// Plays the pickup sound, removes the object, adds one to the UI beer counter and counts the
    /// pickup locally.
    /// </summary>
    private void Pick(GameObject pickable)
    {
        MusicHandler.PlaySoundEffect("Beer", false, 1f);
        // Destroy waits for the frame's end; inactive, the pickable leaves the next steps' queries.
        pickable.active = false;
        Destroy(pickable);
        UIHandler.GetHandler().AddBeer();
        iniPickedObjects++;
    }

    /// <summary>
    /// Advances the state machine by exactly one step, then mirrors the visuals; direction.x of 0
    /// counts as facing right.
    /// </summary>
    void FixedUpdate()
    {
        stateMachine.Update();

        if(direction.x < 0)
        {
            sprite1.flipY = true;
            sprite2.flipY = true;
            sprite3.flipY = true;
            // The line's texture is flipped the opposite way to the sprites so that both stay
            // aligned.
            line.textureScale = new Vector3(1, 1);
        }
        else 
        {
            sprite1.flipY = false;
            sprite2.flipY = false;
            sprite3.flipY = false;
            line.textureScale = new Vector3(1, -1);
        }
    }

    private void OnDestroy()
    {
        input.Disable();
    }

    /// <summary>
    /// Room.SetActive does nothing for a room that is already current, so overlapping a room every
    /// step is harmless.
    /// </summary>
    private void EnterRoom(Room room)
    {
        room.SetActive(this);
    }

    public void ResetRespawn()
    {
        respawnPosition = transform.position;
    }

    /// <summary>
    /// The splash is parented to the player's parent, so it stays where it spawned instead of
    /// following the player.
    /// </summary>
    public void SplashEffect(float degrees)
    {
        GameObject particle = Instantiate(splashPrefab);
        particle.transform.rotation = transform.rotation;
        particle.transform.Rotate(0, 0, degrees);
        particle.transform.position = transform.position;
        particle.transform.SetParent(gameObject.transform.parent);
    }

    public void DashEffect()
    {
        // The dash particle is chosen by the current medium and parented to the player, so it
        // travels with the dash.
        GameObject particle = Instantiate(isInWatter? dashWaterPrefab : dashAirPrefab);
        particle.transform.rotation = transform.rotation;
        particle.transform.Rotate(0, 0, 90);
        particle.transform.position = transform.position;
        particle.transform.SetParent(gameObject.transform);
    }

    /// <summary>
    /// Disables this controller's input, removes the goal object, waits 100 ms of real time, then
    /// opens the end menu.
    /// </summary>
    private async void EndGame(GameObject pickable)
    {
        input.Disable();
        MusicHandler.PlaySoundEffect("Beer", false, 1f);
        pickable.active = false;
        Destroy(pickable);
        await Task.Delay(100);
        UIHandler.GetHandler().EndMenu();

       
    }

    private void SetAirdashFeedback()
    {
        HeadMaterial.SetFloat("_saturation", airDash ? 1 : 0);
        TailMaterial.SetFloat("_saturation", airDash ? 1 : 0);
    }

    /// <summary>
    /// A named state whose Update returns the name of the next state, or null to stay, with
    /// optional Initialize and End actions and an ordered list of transitions.
    /// </summary>
    class State
    {
        public StateMachine stateMachine;
        public string name;
        public Action Initialize;
        public Func<string> Update;
        public Action End;
        public List<Transition> transitions = new List<Transition>();

        /// <summary>
        /// Resolves the name right away and returns this state, so calls can be chained.
        /// </summary>
        public State AddTransition(string name)
        {
            transitions.Add(stateMachine.GetTransition(name));
            return this;
        }
    }
    class Transition
    {
        public string name;
        public string endState;
        public Func<bool> Condition;
    }

    class StateMachine
    {
        private State currentState;

        private Dictionary<string, Transition> transitions = new Dictionary<string, Transition>();
        private Dictionary<string, State> states = new Dictionary<string, State>();

        /// <summary>
        /// A name that is used again replaces the earlier transition, but states that already hold
        /// the earlier one keep it.
        /// </summary>
        public Transition CreateTransition(string name, string endState, Func<bool> Condition)
        {
            Transition transition = new Transition();
            transition.name = name;
            transition.endState = endState; 
            transition.Condition = Condition;
            transitions[name] = transition;
            return transition;
        }

        public Transition GetTransition(string name)
        {
            if(transitions.ContainsKey(name))
            {
                return transitions[name];
            }

            return null;
        }

        /// <summary>
        /// Registers the state under its name, replacing any earlier state of that name, and links
        /// it back to this machine so AddTransition can look up transitions.
        /// </summary>
        public State CreateState(string name, Func<string> Update, Action Initialize = null, Action End = null)
        {
            State newState = new State();

            newState.name = name;
            newState.Initialize = Initialize;
            newState.Update = Update;
            newState.End = End;
            newState.stateMachine= this;
            states[name] = newState;

            return newState;
        }

        public State GetState(string name)
        {
            if(states.ContainsKey(name))
            {
                return states[name];
            }

            return null;
        }

        /// <summary>
        /// With no current state it starts in the first entry that states yields, and it throws if
        /// none exist; then it runs that state's Initialize.
        /// </summary>
        public void Initialize()
        {
            if(currentState == null)
            {
                if(states.Keys.Count > 0)
                {
                    currentState = states.First().Value;
                }
                else
                {
                    throw new Exception("No hay estados creadosss!!!!!");
                }
            }

            if(currentState.Initialize != null)
            {
                currentState.Initialize.Invoke();
            }
        }

        public void Update()
        {
            //Primero, el estado decide si quiere que hagamos alguna transición explícita
            //Suponiendo que no la haya hecho, vemos si alguna de nuestras transiciones se prodece y podemos hacer el cambio
            string endStateName = currentState.Update();
            // An unknown or null name from the state's update falls through to the transition
            // checks.
            State endState = null;

            if (endStateName != null)
            {
                endState = GetState(endStateName);
            }

            if (endState == null)
            {
                foreach (Transition transition in currentState.transitions)
                {
                    // Conditions can have side effects, as the dash ones consume the press; the
                    // loop stops at the first true condition whose target exists, so later
                    // conditions are not evaluated.
                    if (transition.Condition())
                    {
                        endState = GetState(transition.endState);
                        if (endState != null)
                        {
                            break;
                        }
                    }
                }
            }

            // Naming the current state does nothing, so End and Initialize run only on a real
            // change, in that order.
            if (currentState != endState && endState != null) 
            { 
                if (currentState.End != null)
                {
                    currentState.End();
                }

                currentState = endState;
                if (currentState.Initialize != null)
                {
                    currentState.Initialize();
                }
            }
        }
    }
}
