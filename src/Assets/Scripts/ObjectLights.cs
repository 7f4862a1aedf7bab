using UnityEngine;
using System;

// Lights of an aircraft or vehicle: the light source, the bulbs and their button.
public class ObjectLights : MonoBehaviour
{
    [Serializable]
    public class BulbLight
    {
        public Color Color;
        public Vector3 Location;
        public float Size;

        public Color CurrentColor(bool lightsOn)
        {
            return lightsOn ? Color : Useful.ChangeColorElements(Color, Useful.ColorElemName.A, 0.0f);
        }
    }

    public Light LightSource;

    public void AssignButton(ButtonGeneric button)
    {
        throw new NotImplementedException();
    }

    // same contract as Interior.AssignButtons
    public void AssignButtons(ButtonGeneric[] buttons, ref int idxStart, ref float x, float y, float xDist)
    {
        throw new NotImplementedException();
    }

    public void TurnLightOff()
    {
        throw new NotImplementedException();
    }

    public void SetBulbsOffBeforeStart()
    {
        throw new NotImplementedException();
    }
}
