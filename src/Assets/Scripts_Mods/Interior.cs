#region Using Directives

using UnityEngine;
using System;

#endregion

[RequireComponent(typeof(AircraftPhysics))]
[RequireComponent(typeof(Animation))]
public class Interior : ExplicitInitBehaviour
{
    #region Enums

    /// <summary>
    /// The numeric ranges matter: below 10 is the closed side, 10 to 12 the open side, and 20 and
    /// up unusable. Checks such as "&lt;= Closing" and "&gt;= JammedClosed" rely on them.
    /// </summary>
    public enum DoorState
    {
        Closed = 0,
        Closing = 1,
        Open = 10,
        Opening = 11,
        ToOpen = 12,        // for side door not closed by cockpit operation when special is active
        JammedClosed = 20,
        JammedOpen = 21,
        Removed = 30
    }

    #endregion

    #region Serialized Types

    [Serializable]
    public sealed class DoorOperation
    {
        #region Public Variables

        public string TextLabel;
        public int NumWordsSecondLine;
        public Transform Door;
        public string AnimClipName;
        public bool AnimStartsOpen;
        // Operation paired with this one. To sync, for example, entry door and stairway doors
        // Will be forced to open on this one open command, and will abort opening when this one closes before completing
        public int IdxTwinOperation;
        public int IdxReparenting;
        public int Removable;
        public float AddedDrag;
        public float SpeedLimit;
        public float SoundPitch;

        [HideInInspector]
        public AudioSource CrtAudioSource;

        #endregion

        #region Private Variables

        private Interior interior;
        private AnimationState animState;
        private ButtonGeneric bttnAttached;

        // Had to move from a Property since running from Mono213, which can only serialize Properties
        // if includes a field, but this causes a non-editable field in the Unity Inspector
        // With Mono 3.5, would just need to use an Attribute
        private DoorState crtDoorState;

        #endregion
        #region Public properties

        public int IdxOperation { get; private set; }

        public DoorState CrtDoorState
        {
            get { return crtDoorState; }
            set { crtDoorState = value; }
        }

        public bool IsOpenOrOpening
        {
            // ">= JammedOpen" also counts Removed (30) as open.
            get { return crtDoorState == DoorState.Open || crtDoorState == DoorState.Opening || crtDoorState >= DoorState.JammedOpen; }
        }

        /// <summary>
        /// Usable means any state below JammedClosed (20), ToOpen included.
        /// </summary>
        public bool IsUsableNow { get { return (crtDoorState < DoorState.JammedClosed); } }

        public bool IsInnner { get; private set; }

        private bool IsRamp { get { return AnimClipName.Contains("Ramp"); } }

        private bool IsRemovable { get { return Removable > 0; } }

        /// <summary>
        /// 999 in NumWordsSecondLine marks a door that never gets a button.
        /// </summary>
        public bool IsNotImplemented { get { return NumWordsSecondLine == 999; } }

        public GameObject BttnGameObject
        {
            get { return (bttnAttached != null) ? bttnAttached.gameObject : null; }
        }

        #endregion

        #region Methods

        public void Init(int idxOp, Interior interior, Animation animation, int animLayer)
        {
            this.interior = interior;
            IdxOperation = idxOp;
            IsInnner = AnimClipName.Contains("Cockpit");
            // Each operation plays on its own layer, from 1 upward, as ExplicitInit assigns them.
            animState = animation[AnimClipName];
            animState.layer = animLayer;
            if (AnimStartsOpen)
            {
                crtDoorState = DoorState.Open;
                // A door that starts open has its clip placed at the end, so it shows fully open.
                animState.time = animState.length;
            }
            else
                crtDoorState = DoorState.Closed;
            // Converted in place. Init must run only once per operation, or the limit would be
            // scaled again.
            SpeedLimit *= Useful.KmHToMpS;   // Internally working with m/s
        }

        /// <summary>
        /// temporary: 0 assigns and relabels the button. -1 detaches it, but only if it is the one
        /// attached. Any other value attaches it without relabelling.
        /// </summary>
        public void AssignButton(ButtonGeneric button, int temporary = 0)
        {
            if (temporary == 0)
            {
                // The last NumWordsSecondLine words go on a second line: "CARGO BAY DOOR" with 1
                // gives "CARGO BAY\nDOOR". The label needs more words than NumWordsSecondLine.
                String[] words = TextLabel.Split(Useful.SeparatorSpace, StringSplitOptions.RemoveEmptyEntries);
                String textLabel = words[0];  // words will be at least 1
                int islw;
                for (islw = 1; islw < words.Length - NumWordsSecondLine; islw++)
                    textLabel = string.Format("{0} {1}", textLabel, words[islw]);
                if (NumWordsSecondLine > 0)
                {
                    textLabel += "\n" + words[islw];
                    islw++;
                    for (; islw < words.Length; islw++)
                        textLabel = string.Format("{0} {1}", textLabel, words[islw]);
                }
                button.gameObject.SetActive(true);
                bttnAttached = button;
                bttnAttached.Label.text = textLabel;
            }
            else if (temporary == -1)
            {
                if (bttnAttached == button)
                    bttnAttached = null;
            }
            else
                bttnAttached = button;
            // Front sprites are lit only when the door is fully open, jammed open or removed.
            EnableDisableButtonSprites(crtDoorState == DoorState.Open || crtDoorState >= DoorState.JammedOpen);
        }

        // Returns null is this door operation is not paired with another one
        private DoorOperation GetTwinOperation()
        {
            // A negative IdxTwinOperation means no twin.
            return (IdxTwinOperation < 0) ? null : interior.DoorsOperations[IdxTwinOperation];
        }

        private bool IsOverSpeeding()
        {
            // A SpeedLimit of zero or less disables the check. Both values are in m/s after Init.
            return SpeedLimit > 0 && interior.physSystem.ForwardSpeed > SpeedLimit;
        }

        private void SendOverSpeedWarning()
        {
            interior.physSystem.SendWarningEventMessage(IsRamp ? WarningsDisplay.WarnType.OverSpeedRamp :
                WarningsDisplay.WarnType.OverSpeedDoor);
        }

        private void EnableDisableButtonSprites(bool enable)
        {
            // Only buttons whose message targets this interior are touched, so a button reused
            // elsewhere is left alone.
            if (bttnAttached != null && bttnAttached.BttnMessage.target == interior.gameObject)
                bttnAttached.EnableDisableFrontSprites(enable);
        }

        public void ForceSetOpen()
        {
            crtDoorState = DoorState.Opening;
            animState.speed = 1;
            // The state is Opening with speed 1, so Update moves it to Open once the remaining 20%
            // of the clip has played.
            animState.time = animState.length * 0.8f;   // To place itself in an open position but not completely
            if (!IsInnner) interior.ChangeInnerObjectsVisibility(true, 2);
            interior.ChangePartParent(IdxReparenting);
            interior.ownAnimation.Play(AnimClipName);
        }

        /// <summary>
        /// Returns whether the request was accepted; callers play the click sound only then.
        /// </summary>
        public bool Toggle()
        {
            // If operation is Jammed, Removed, or on the way to be Removed; do nothing
            if (crtDoorState >= DoorState.JammedClosed)
                return false;

            // If the other side of the door control is on the way to be removed; do nothing
            DoorOperation twin = GetTwinOperation();
            if (twin != null && twin.crtDoorState >= DoorState.JammedClosed)
                return false;

            // If this Door Operation is on the way to Open but trying to stop it; stop it by forcing closing
            if (crtDoorState == DoorState.ToOpen)
            {
                crtDoorState = DoorState.Closed;
                EnableDisableButtonSprites(false);
                return true;
            }

            // To avoid getting stuck in endless loop if twin ToOpen and this one "Closing"
            if (crtDoorState == DoorState.Closing && twin != null && twin.crtDoorState == DoorState.ToOpen)
                return false;

            // A closed or closing door opens; anything else closes.
            return OpenClose(crtDoorState <= DoorState.Closing);
        }

        /// <summary>
        /// forced skips the state, speed and twin checks. Returns false only when an open is
        /// refused for overspeed.
        /// </summary>
        public bool OpenClose(bool open, bool forced = false)
        {
            float direction = 0f;
            if (!forced)   // Needs to check prior conditions. If forced, do it now!
            {
                if (open)
                {
                    if (crtDoorState <= DoorState.Closing)
                    {
                        if (!IsOverSpeeding())
                        {
                            // If door is paired to another one, open that other door as well.
                            DoorOperation twin = GetTwinOperation();
                            if (twin == null || twin.crtDoorState == DoorState.Closed)
                                direction = 1;
                            else
                            {
                                // The twin is closed first. Update starts opening this door once
                                // the twin reaches Closed.
                                crtDoorState = DoorState.ToOpen;
                                twin.OpenClose(false);
                            }
                        }
                        else
                        {
                            SendOverSpeedWarning();
                            return false;
                        }
                    }
                }
                else if (crtDoorState >= DoorState.Open)
                    direction = -1;
            }
            else
                direction = (open) ? 1 : -1;

            if (direction != 0)
            {
                var crtT = animState.time;
                animState.speed = direction;
                animState.time = crtT;    // Needs to perform reset it since animState.speed can only be set at... Unity!
                if (direction > 0)
                {
                    crtDoorState = DoorState.Opening;
                    if (!IsInnner) interior.ChangeInnerObjectsVisibility(true, 2);
                    interior.ChangePartParent(IdxReparenting);
                }
                else
                {
                    // Playing backwards from time 0 would end at once, so closing starts from the
                    // clip's end.
                    if (crtT == 0) animState.time = animState.length;  // If was previously ToOpen will not be 0
                    crtDoorState = DoorState.Closing;
                }
                interior.ownAnimation.Play(AnimClipName);
                // Removable 1 doors play no sound.
                if (Removable != 1) interior.PlayDoorSound(this);
            }
            return true;
        }

        /// <summary>
        /// Removable 0 never ejects. Removable 2 ejects only while Closed. Other values eject in
        /// any state except Removed.
        /// </summary>
        public bool RemoveEject()
        {
            // If this is non ejectable or was ejected, ignore
            // If can only be ejected while closed and is open, ignore
            if (Removable == 0 || crtDoorState == DoorState.Removed ||
                (Removable == 2 && crtDoorState != DoorState.Closed))
                return false;

            crtDoorState = DoorState.Removed;
            interior.ChangeInnerObjectsVisibility(true, 2);
            // This only subtracts if the drag is currently added (stored negative). Otherwise it
            // does nothing.
            interior.AddSubtractDrag(false, ref AddedDrag);
            var proxyView = interior.physSystem.ProxyColl;
            if (proxyView != null)
                proxyView.FindProxyLink(Door, true);
            var dmgable = interior.GetComponent<Damageable>();
            if (dmgable != null)
                dmgable.ApplyDamage(Damageable.DamageType.Door1 + IdxOperation, Damageable.DamageMsgParam.______);
            else
                Door.gameObject.SetActive(false);
            return true;
        }

        /// <summary>
        /// Per-frame state step. flickerStatus: -1 leaves the sprites alone, 0 turns them off, 1
        /// turns them on, 2 flickers them.
        /// </summary>
        public void Update()
        {
            int flickerStatus = -1;
            if (crtDoorState == DoorState.ToOpen)
            {
                flickerStatus = 2;
                // The twin is non-null here, since ToOpen is set only when a twin exists.
                if (GetTwinOperation().crtDoorState == DoorState.Closed)   // If the twin operation is complete, can now start to open
                {
                    if (IsOverSpeeding())   // set door back to close and return
                    {
                        crtDoorState = DoorState.Closed;
                        SendOverSpeedWarning();
                        flickerStatus = 0;
                    }
                    else OpenClose(true, true);   // Forced open
                }
            }
            else if (crtDoorState == DoorState.Closing)
            {
                // The reversed clip stops at time 0, which marks closing complete.
                if (animState.time == 0)
                {
                    crtDoorState = DoorState.Closed;
                    if (!IsInnner) interior.ChangeInnerObjectsVisibility(false, 2);
                    interior.AddSubtractDrag(false, ref AddedDrag);
                    interior.StopDoorSound(this);
                    flickerStatus = 0;
                }
                else
                    flickerStatus = 2;
            }
            else if (crtDoorState == DoorState.Opening)
            {
                if (!interior.ownAnimation.IsPlaying(AnimClipName))
                {
                    // Removable 1 doors eject as soon as their opening animation finishes, instead
                    // of staying Open.
                    if (Removable != 1)
                    {
                        crtDoorState = DoorState.Open;
                        interior.AddSubtractDrag(true, ref AddedDrag);
                    }
                    else
                        RemoveEject();
                    interior.StopDoorSound(this);
                    flickerStatus = 1;
                }
                else
                    flickerStatus = 2;
            }
            // Check speed at all times to close doors before loosing control
            else if (crtDoorState == DoorState.Open && IsOverSpeeding())
                OpenClose(false);

            if (flickerStatus >= 0)
            {
                if (flickerStatus == 2)
                    EnableDisableButtonSprites(Useful.FlickerOn);
                else
                    EnableDisableButtonSprites(flickerStatus == 1);
            }
        }

        #endregion
    }

    [Serializable]
    public struct Reparenting
    {
        public Transform Child;
        public Transform Parent;

        /// <summary>
        /// Setting Transform.parent keeps the child's world position.
        /// </summary>
        public void ExecuteReparenting() { Child.parent = Parent; }
    }

    #endregion

    #region Constants

    public static readonly string StandardFlatDoorName = "FLAT";
    public static readonly string StandardRampDoorName = "RAMP";
    public static readonly string StandardHookDoorName = "HOOK";

    #endregion

    #region Serialized Variables

    [Space(4)]
    public GameObject[] InnerObjects;
    [Space(4)]
    public Light[] InteriorLights;
    [Space(4)]
    public AudioClip DoorSoundAudioClip;
    public DoorOperation[] DoorsOperations;
    [Space(4)]
    public Reparenting[] Reparentings;

    #endregion

    #region Private Variables

    private PhysSystem physSystem;
    private Animation ownAnimation;
    private bool interiorVisibleByCam;
    private bool interiorVisibleByDoors;
    private bool interiorVisibleByPerson;

    #endregion

    #region Public Variables

    public int IdxLastInnerUseChildren = -1;
    // NOTE: Intensity is supposed to go from 0 (dark) to 8 (bright) in Unity, but it does not seem so...
    public float LightsDayIntens = 0.5f;
    public float LightsNightIntens = 1.5f;
    public float DoorSoundVolume = 0.5f;

    #endregion

    #region Public Properties

    /// <summary>
    /// The interior is visible while any of camera, doors or person asks for it.
    /// </summary>
    public bool IsInteriorVisible
    {
        get { return interiorVisibleByCam || interiorVisibleByDoors || interiorVisibleByPerson; }
    }

    #endregion

    #region Behaviour Methods

    public override void ExplicitInit()
    {
        // ExplicitInit may be called both from Awake and from outside. Running Init twice would
        // convert SpeedLimit twice.
        if (initialized) return;

        physSystem = GetComponent<PhysSystem>();
        ownAnimation = GetComponent<Animation>();

        // Start at 1 so initial base state belongs to 0 and will never be overriden
        int animLayer = 1;
        for (int iDoor = 0; iDoor < DoorsOperations.Length; iDoor++)
            DoorsOperations[iDoor].Init(iDoor, this, ownAnimation, animLayer++);

        // Set the lights intensity
        var twm = Useful.UseTimeWeatherMng;
        if (twm != null)
        {
            // PerceivedLightIntens 0 gives the night intensity and 1 the day intensity; Lerp
            // clamps values outside that range.
            float newIntens = Mathf.Lerp(LightsNightIntens, LightsDayIntens, twm.PerceivedLightIntens);
            foreach (var light in InteriorLights)
                light.intensity = newIntens;
        }

        initialized = true;
    }

    private void Awake()
    {
        ExplicitInit();
    }

    private void OnDestroy()
    {
        foreach (var doorOp in DoorsOperations)
            StopDoorSound(doorOp);  // To set to null the AudioSource property for anyone else consulting 
    }

    private void Update()
    {
        for (int iDoor = 0; iDoor < DoorsOperations.Length; iDoor++)
            DoorsOperations[iDoor].Update();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Takes consecutive buttons starting at idxStart, advancing idxStart and x by one button per
    /// door that gets one. buttons must hold enough entries.
    /// </summary>
    public void AssignButtons(ButtonGeneric[] buttons, ref int idxStart, ref float x, float y, float xDist)
    {
        for (int iDoor = 0; iDoor < DoorsOperations.Length; iDoor++)
        {
            // Inner doors will never get buttons
            // Not impolemented doors, does not get a button
            if (DoorsOperations[iDoor].Removable == 1 || DoorsOperations[iDoor].IsInnner ||
                DoorsOperations[iDoor].IsNotImplemented)
                continue;

            ButtonGeneric button = buttons[idxStart];
            button.SetNewPosAndHeight(x, y);
            button.BttnMessage.target = this.gameObject;
            // OnDoorOperation finds the door by matching the sender against each door's button.
            button.BttnMessage.functionName = "OnDoorOperation";   // I could have used "SendMessage" inline if passed the door operation index
            DoorsOperations[iDoor].AssignButton(button);
            idxStart++;
            x += xDist;
        }
    }

    // Cam1Doors2Person3 => By default hide/show inner objects when there is a camera sliding in; otherwise by door status
    public void ChangeInnerObjectsVisibility(bool visible, int cam1Doors2Person3 = 1)
    {
        if (cam1Doors2Person3 == 1)
        {
            if (interiorVisibleByCam != visible)
            {
                interiorVisibleByCam = visible;
                if (interiorVisibleByDoors || interiorVisibleByPerson)
                    return; // As interior remains visible, no need to do anything further
            }
            else
                return; // As nothing changed, no need to do anything further
        }
        else if (cam1Doors2Person3 == 2)
        {
            // Check if any non Inner door is open and was forcesd to visible, none of them used children hierarchy yet, so simply, switch levels
            if (!visible)  // Not forced on by cam, check if any non-inner door is open
            {
                foreach (var doorOp in DoorsOperations)
                    if (!doorOp.IsInnner && doorOp.CrtDoorState != DoorState.Closed && doorOp.CrtDoorState != DoorState.JammedClosed)
                    {
                        if (interiorVisibleByDoors) return;
                        visible = true;
                        break;
                    }
            }

            if (interiorVisibleByDoors != visible)
            {
                interiorVisibleByDoors = visible;
                if (interiorVisibleByCam || interiorVisibleByPerson)
                    return; // As interior remains visible, no need to do anything further
            }
            else
                return; // As nothing changed, no need to do anything further
        }
        else // 3rd person character
        {
            if (interiorVisibleByPerson != visible)
            {
                interiorVisibleByPerson = visible;
                if (interiorVisibleByCam || interiorVisibleByDoors)
                    return; // As interior remains visible, no need to do anything further
            }
            else
                return; // As nothing changed, no need to do anything further
        }

        // Enable/unenable elements
        foreach (var innerObj in InnerObjects)
            innerObj.SetActive(visible);
        // Lights will only be shown inside if on
        foreach (var light in InteriorLights)
            light.enabled = visible;
    }

    public void ChangePartParent(int idxReparenting)
    {
        if (idxReparenting >= 0)
            Reparentings[idxReparenting].ExecuteReparenting();
    }

    // Only called from several DoorOperation objects of this instance
    // It works since sign for additional drag always distinguishes between an added drag from a subtrated drag
    // Adding a negative drag will only happen if one subtracts without having added...
    public void AddSubtractDrag(bool add, ref float drag)
    {
        if (add)
        {
            if (drag > 0)
            {
                physSystem.AdditionalDragFactor += drag;
                drag = -drag;  // Flags added drag to easily know whether it has been added or not
            }
        }
        else  // Subtract
        {
            if (drag < 0)   // This flags a positive drag was added
            {
                drag = -drag; // Converts again into a positive drag and resets to avoid further subtractions
                physSystem.AdditionalDragFactor -= drag;
            }
        }
    }

    // Only called from several DoorOperation objects of this instance
    public void PlayDoorSound(DoorOperation doorOp)
    {
        // There is no sound without a clip or with a pitch of zero or less.
        if (DoorSoundAudioClip == null || doorOp.SoundPitch <= 0)
            return;

        // This is to avoid having multiple sounds overlap for the same door
        // If player closes one and opens again starts playing new sound from start
        StopDoorSound(doorOp);

        AudioSource audioSrc = Useful.AddSoundEffect(doorOp.Door.gameObject, DoorSoundAudioClip, true, DoorSoundVolume,
            doorOp.SoundPitch, false, -99, 0, 5, 20);
        audioSrc.Play();
        doorOp.CrtAudioSource = audioSrc;
    }

    public void StopDoorSound(DoorOperation doorOp)
    {
        var audioSrc = doorOp.CrtAudioSource;
        if (audioSrc != null)
        {
            audioSrc.Stop();  // Just in case, should be already stopped
            Useful.RemoveSoundSource(audioSrc, null);
            doorOp.CrtAudioSource = null;
        }
    }

    /// <summary>
    /// IsOpenOrOpening also counts jammed-open and removed doors. ignoreEjected drops Removed doors
    /// and Removable 1 doors.
    /// </summary>
    public bool CheckAnyDoorOpen(bool ignoreEjected = false)
    {
        foreach (var doorOp in DoorsOperations)
            if (doorOp.IsOpenOrOpening)
            {
                // Ignores the PRE ACC door that is always considered open
                if (!doorOp.IsInnner)
                {
                    // If we need to ignore ejected doors, double check here
                    if (!ignoreEjected || (doorOp.Removable != 1 && doorOp.CrtDoorState != DoorState.Removed))
                        return true;
                }
            }
        return false;
    }

    /// <summary>
    /// Closing counts as closed here. ToOpen does not, so a door waiting on its twin makes this
    /// false.
    /// </summary>
    public bool CheckAllDoorsClosed(bool ignoreEjected = false)
    {
        foreach (var doorOp in DoorsOperations)
            if (!doorOp.IsInnner && doorOp.CrtDoorState != DoorState.Closed && doorOp.CrtDoorState != DoorState.Closing
                && doorOp.CrtDoorState != DoorState.JammedClosed)
                // Ignores the PRE ACC door that is always considered open
            {
                // If we need to ignore ejected doors, double check here
                if (!ignoreEjected || doorOp.CrtDoorState != DoorState.Removed)
                    return false;
            }
        return true;
    }

    public Interior.DoorOperation FindDoor(String identifier)
    {
        // Returns the first door whose label contains identifier as a substring, or null.
        return Array.Find(DoorsOperations, (dOp) => dOp.TextLabel.Contains(identifier));
    }

    public void DoorOperationToggle(int idxDoorOp, bool playSound = true)
    {
        // Sound will automatically be postponed until completion
        if (DoorsOperations[idxDoorOp].Toggle() && playSound)
            Useful.PlayClickButtonSound();
    }

    #endregion

    #region Own Methods

    /// <summary>
    /// Called through the button message with the pressed button's GameObject.
    /// </summary>
    private void OnDoorOperation(GameObject buttonSender)
    {
        // Using Predicate, sending a new class maintaining ref to bttn GameObject
        var doorOp = Array.Find(DoorsOperations, (dOp) => dOp.BttnGameObject == buttonSender);
        if (doorOp != null)
        {
            if (doorOp.Toggle())
                Useful.PlayClickButtonSound();
        }
    }

    #endregion
}
