/*
 * A physics die that registers with the DieManager singleton while it is enabled, is thrown with a
 * random impulse and spin, and reports the face it lands on. Launch queues the forces for the next
 * FixedUpdate. Once the rigidbody sleeps, ShortWaitForSettle takes the face either from DieGlow's
 * tracked top face or from the sensor triggers. If no sensor reports in time, it relaunches with
 * weaker force. Landed freezes the body and reports the face. SetDefaultLocation then eases the
 * die to a rest slot and calls ImHome. RollReset clears landed so the die can be thrown again.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

namespace DiceSuite
{
    [RequireComponent(typeof(Rigidbody))]
    public class Die : MonoBehaviour
    {
        [NonSerializedAttribute] public Transform t;
        [NonSerializedAttribute] public Guid id;
        [SerializeField] List<DieTrigger> Sensors;

        Rigidbody _rb;
        public Rigidbody rb { get { return _rb; } private set { _rb = value; } }

        public DieColor color;

        /// <summary>
        /// Starting with empty delegates means invoking these never finds a null list. Register
        /// adds DieGlow handlers to both.
        /// </summary>
        public Action RollStarted = delegate { };
        public Action RollFinished = delegate { };

        public DieGlow dieGlow;

        public bool registered { get; private set; }
        public bool Rolled { get; private set; }
        public bool landed { get; private set; }
        /// <summary>
        /// This is the key into DieAudio's pool, which is keyed by sound prefab names. A name that
        /// is not in the pool plays nothing.
        /// </summary>
        public string PlaySound = "";

        /// <summary>
        /// Cached so that every settle check reuses one 0.15 s wait object.
        /// </summary>
        readonly WaitForSeconds wait = new WaitForSeconds(0.15f);
        bool inCoroutine;
        Coroutine routine;

        /// <summary>
        /// Launch sets this flag and FixedUpdate consumes it, so the impulses are applied in the
        /// physics step rather than wherever Launch was called from.
        /// </summary>
        bool ApplyForces;
        Vector3 Force;
        Vector3 Torque;

        public bool UseTriggers;
        /// <summary>
        /// When the manager forces trigger landings and a DieGlow is present, reads always return
        /// true and writes are turned into true. Otherwise it passes through the public UseTriggers
        /// field.
        /// </summary>
        bool useTriggers
        {
            get
            {
                if (DieManager.Instance && DieManager.Instance.ForceUseTriggersForLanding && dieGlow)
                {
                    return true;
                }
                return UseTriggers;
            }
            set
            {
                if (DieManager.Instance && DieManager.Instance.ForceUseTriggersForLanding && dieGlow)
                {
                    UseTriggers = true;
                }
                else
                {
                    UseTriggers = value;
                }
            }
        }

        #region Placement
        bool doingMovement;
        bool inMovementRoutine;
        Coroutine movementRoutine;
        Vector3 locationDefault;

        Quaternion rotation;
        float angle;

        float vectorTime;
        float quaternionTime;
        /// <summary>
        /// Tolerance used both for distance, in world units, and for angle, in degrees, while
        /// easing home. Awake sets it to 0.05, replacing any inspector value.
        /// </summary>
        public float accuracy;

        bool posDone;
        bool rotDone;
        #endregion

        /// <summary>
        /// Launch sets this to -1 while the die is in the air. SetDefaultLocation uses it to pick
        /// the resting rotation.
        /// </summary>
        public int LandedOn = 6;

        void Awake()
        {
            accuracy = 0.05f;
            id = Guid.NewGuid();
            _rb = GetComponent<Rigidbody>();
            t = transform;
        }

        void OnEnable()
        {
            // Register does nothing, and leaves registered false, when no DieManager exists yet.
            Register();

            for (int i = 0; i < Sensors.Count; i++)
            {
                Sensors[i].Landed += Landed;
            }

            Rolled = false;
            landed = false;
        }

        void OnDisable()
        {
            UnRegister();

            // The manager may already be gone when the scene unloads or the app quits.
            if (DieManager.Instance != null)
            {
                // Puts the die back at the manager's entry point. OnEnable doesn't move it, so
                // this is where it reappears.
                transform.position = DieManager.Instance.DieEnterTransform.position;
            }
            for (int i = 0; i < Sensors.Count; i++)
            {
                Sensors[i].Landed -= Landed;
            }
        }

        void FixedUpdate()
        {
            // A thrown die that has gone to sleep is treated as settled. Rolled is cleared first
            // so that the settle routine isn't started again on every later sleeping step.
            if (Rolled && rb.IsSleeping())
            {
                Rolled = false;
                if (inCoroutine)
                {
                    StopCoroutine(routine);
                }
                routine = StartCoroutine(ShortWaitForSettle());
            }

            if (ApplyForces)
            {
                rb.AddForce(Force, ForceMode.Impulse);
                rb.AddTorque(Torque, ForceMode.Impulse);
                ApplyForces = false;
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (DieAudio.Instance)
            {
                DieAudio.Instance.PlaySound(PlaySound);
            }
        }

        public void SetDefaultLocation(Vector3 locationDefault)
        {
            // The target rotation is looked up in the color's rotation table using the face
            // recorded by Landed.
            rotation = color.RotationVectors.GetFinishedRotation(LandedOn);

            this.locationDefault = locationDefault;
            if (inMovementRoutine)
            {
                StopCoroutine(movementRoutine);
            }
            movementRoutine = StartCoroutine(StartMovementWatch());
        }

        /// <summary>
        /// Required for the single dice throw. <paramref name="wiggle"/> will decrease the initial strength provided to the Rigidbody by DieManager.WiggleDivisor. 
        /// </summary>
        public void Launch(bool wiggle = false)
        {
            // Ignored while a throw is in flight, and after a landing until ResetLanding clears
            // landed.
            if (Rolled)
            {
                return;
            }

            if (landed)
            {
                return;
            }

            // Sensors are turned off during the flight and turned back on only once the die
            // sleeps, so they can't report a face mid-roll.
            for (int i = 0; i < Sensors.Count; i++)
            {
                Sensors[i].trigger.enabled = false;
            }

            Rolled = true;
            RollStarted?.Invoke();

            LandedOn = -1;
            rb.isKinematic = false;

            // Random.Range with int arguments returns 0 to 399, so each torque axis is a whole
            // number in that range before TorqueMulti scales it.
            float RandomX = UnityEngine.Random.Range(0, 400);
            float RandomY = UnityEngine.Random.Range(0, 400);
            float RandomZ = UnityEngine.Random.Range(0, 400);

            Vector3 newForce = UnityEngine.Random.onUnitSphere;
            // Making y positive ensures the impulse never has a downward component.
            newForce.y = Mathf.Abs(newForce.y);

            if (!wiggle)
            {
                //This makes it move..
                Force = newForce * DieManager.Instance.ForceMulti;
            }
            else
            {
                // A relaunch divides the force. For example, a ForceMulti of 20 and a
                // WiggleDivisor of 4 give an impulse of length 5.
                Force = newForce * (DieManager.Instance.ForceMulti / DieManager.Instance.WiggleDivisor);
            }

            //this makes it spin.
            Torque = new Vector3(RandomX, RandomY, RandomZ) * DieManager.Instance.TorqueMulti;
            ApplyForces = true;
        }

        void UnRegister()
        {
            if (DieManager.Instance != null)
            {
                DieManager.Instance.UnregisterDie(this, color);
                DieManager.Instance.RollReset -= ResetLanding;
                if (dieGlow)
                {
                    if (DieManager.Instance.dieGather.enabled)
                    {
                        DieManager.Instance.dieGather.GatherStarted -= dieGlow.RollStarted;
                    }
                    if (DieManager.Instance.dieClicker.enabled)
                    {
                        RollStarted -= dieGlow.RollStarted;
                    }
                    RollFinished -= dieGlow.RollFinished;
                }
            }
            // Cleared even when no manager exists, which keeps it false after any disable.
            registered = false;
        }

        void Register()
        {
            if (DieManager.Instance != null)
            {
                DieManager.Instance.RegisterDie(this, color);
                DieManager.Instance.RollReset += ResetLanding;
                if (dieGlow)
                {
                    if (DieManager.Instance.dieGather.enabled)
                    {
                        DieManager.Instance.dieGather.GatherStarted += dieGlow.RollStarted;
                    }
                    if (DieManager.Instance.dieClicker.enabled)
                    {
                        RollStarted += dieGlow.RollStarted;
                    }
                    RollFinished += dieGlow.RollFinished;
                }

                registered = true;
            }
        }

        IEnumerator ShortWaitForSettle()
        {
            inCoroutine = true;
            // With a DieGlow and triggers not required, the glow's highest face is taken at once.
            // Otherwise the sensors are armed and must report through their Landed event.
            if (dieGlow && !useTriggers)
            {
                Landed(dieGlow.GoingToLandOn);                
            }
            else
            {
                for (int i = 0; i < Sensors.Count; i++)
                {
                    Sensors[i].trigger.enabled = true;
                }
            }
            
            yield return wait;

            // After 0.15 s, a trigger-based die with no report is relaunched with reduced force.
            // Rolled and landed are both false at this point, so Launch proceeds and the
            // roll-and-settle cycle restarts.
            if ((!dieGlow || (dieGlow && useTriggers)))
            {
                if (!landed)
                {
                    Launch(true);
                }
            }

            inCoroutine = false;
        }

        IEnumerator StartMovementWatch()
        {
            inMovementRoutine = true;
            vectorTime = 0;
            quaternionTime = 0;
            angle = Mathf.Round(Quaternion.Angle(t.rotation, rotation));
            float timeStamp = 0f;

            // tick runs at most about 60 times per second of real time, however fast frames
            // arrive. The frames in between only yield.
            float refreshRate = 60f;
            float maximumTimePerFrame = 1f / refreshRate;

            doingMovement = true;
            timeStamp = Time.realtimeSinceStartup;

            posDone = false;
            rotDone = false;

            while (doingMovement)
            {
                if (Time.realtimeSinceStartup > timeStamp + maximumTimePerFrame)
                {
                    tick(1f);
                    timeStamp = Time.realtimeSinceStartup;
                }
                yield return null;
            }
            inMovementRoutine = false;
        }

        void tick(float time)
        {
            Vector3 pos = t.position;
            Quaternion quaternion = t.rotation;
            // vectorTime accumulates frame time and serves as the Lerp fraction, so each step
            // covers a growing share of the remaining gap. Lerp clamps the fraction at 1.
            vectorTime += Time.deltaTime / time;
            // The remaining angle in degrees also drives how fast quaternionTime grows. For
            // example, a 90 degree gap with a 0.016 s frame adds 1.44 degrees to the step limit.
            angle = Quaternion.Angle(quaternion, rotation) / time;
            quaternionTime += Time.deltaTime * angle;

            // Each done flag stays set once its check passes, so position and rotation finish
            // independently of each other.
            if (!posDone && Vector3.Distance(pos, locationDefault) > accuracy)
            {
                pos = Vector3.Lerp(pos, locationDefault, vectorTime);
            }
            else
            {
                posDone = true;
            }

            if (!rotDone && angle > accuracy)
            {
                quaternion = Quaternion.RotateTowards(quaternion, rotation, quaternionTime);
            }
            else
            {
                rotDone = true;
            }


            // Snaps exactly onto the target before notifying, so the die ends at locationDefault
            // and rotation rather than merely within accuracy of them. RollFinished stops DieGlow
            // tracking before ImHome is called.
            if (posDone && rotDone)
            {
                t.SetPositionAndRotation(locationDefault, rotation);
                doingMovement = false;
                RollFinished?.Invoke();
                DieManager.Instance.ImHome(this);
            }
            else
            {
                t.SetPositionAndRotation(pos, quaternion);

            }
        }

        void Landed(int face)
        {
            // Making the body kinematic stops physics from moving the die after its face has been
            // read.
            rb.isKinematic = true;

            landed = true;
            
            // The sensors are turned off again in the trigger case. In the glow case they were
            // never turned on.
            if (!dieGlow || (dieGlow && useTriggers))
            {
                for (int i = 0; i < Sensors.Count; i++)
                {
                    Sensors[i].trigger.enabled = false;
                }
            }

            LandedOn = face;
            DieManager.Instance.LandedOn(this, LandedOn);
        }

        void ResetLanding()
        {
            // Lets Launch run again. It is subscribed to the manager's RollReset in Register.
            landed = false;
        }
    }
}
