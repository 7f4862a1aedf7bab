/*
 * Base for objects the player controls. It holds a control state and a list of auxiliary commands,
 * each bound to an input axis and an event receiver. While the state field is Active, Update polls
 * every command, reading the keyboard unless touch controls are in use. With touch controls, a
 * command fires from an InputValue set from outside. LinkAuxCommandToButton retargets a command's
 * receiver at runtime.
 */
using UnityEngine;

public abstract class Controllable : ExplicitInitBehaviour
{
#region Serialized fields

    [System.Serializable]
    public class AuxCommand
    {
        public string AxisName;
        public bool OnDownOnly;
        public Useful.EventReceivers CommandReceiver;

        [HideInInspector] public float InputValue;

        public void Process(bool useKeyboard, GameObject thisGameObject)
        {
            if (useKeyboard)
            {
                // OnDownOnly yields 1 only on the frame the button is pressed, so holding it fires
                // once.
                if (OnDownOnly)
                {
                    InputValue = Input.GetButtonDown(AxisName) ? 1 : 0;
                }
                else
                {
                    InputValue = Input.GetAxis(AxisName);
                }
            }

            // Any nonzero value fires, including negative axis readings.
            if (InputValue != 0)
            {
                CommandReceiver.SendMessage(null, thisGameObject);
            }

            // Reset after each call so an externally set value fires only once.
            InputValue = 0;
        }
    }
    public AuxCommand[] AuxiliaryCommands;

#endregion

#region Non-serialized fields

    protected ControlStatus state;

#endregion

#region Exposed properties

    public abstract ControlStatus State
    {
        get;
        set;
    }

    public virtual LimitedControl Limited
    {
        get;
        set;
    }

    public PhysSystem PhysSystem
    {
        get;
        protected set;
    }

    public ControlStatusUI StateUI
    {
        get;
        set;
    }

#endregion

#region Event processing methods

    //-----------------
    protected virtual void Update()
    {
        // Checks the field rather than the abstract property, so subclasses must keep the field in
        // step.
        if (state == ControlStatus.Active)
        {
            foreach (AuxCommand aux in AuxiliaryCommands)
            {
                aux.Process(!Useful.UseTouchControls, gameObject);
            }
        }
    }

#endregion

#region Other methods

    public bool LinkAuxCommandToButton(string axisName, GameObject button, string buttonFunc = "OnClick")
    {
        // Uses the first command whose axis name matches, and returns false when none does.
        int index = System.Array.FindIndex(AuxiliaryCommands, (AuxCommand cmd)=> (cmd.AxisName == axisName));
        if (index >= 0)
        {
            AuxiliaryCommands[index].CommandReceiver.SetObjectAndFunc(button, buttonFunc);
            return true;
        }
        else
        {
            return false;
        }
    }

    //--------------------------------------
    public virtual void DisableOnMissionEnded()
    {
        // Goes through the property so the subclass setter runs.
        this.State = ControlStatus.NoUserInput;
    }

    //-----------------------------------------------
    public abstract Useful.EventReceivers[] WarningEventReceivers
    {
        get;
    }

#endregion

}
