/*
 * Switches a light source together with particle bulbs. Start emits one motionless, long-lived
 * particle per bulb at its location, size and colour, and SetLights later reads the particles back
 * and gives particle i the colour of Bulbs[i], transparent when off. A panel button set through
 * AssignButton toggles the lights via OnToggleLights, and its front sprites follow the light
 * state.
 */
using UnityEngine;
using System;

// Lights of an aircraft or vehicle: the light source, the bulbs (particles) lit with it, and its button.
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
            // Off: Color with its A element set to 0, so the bulb vanishes while its particle
            // stays.
            return lightsOn ? Color : Useful.ChangeColorElements(Color, Useful.ColorElemName.A, 0.0f);
        }
    }

    public Light LightSource;
    public ParticleSystem BulbsParticles;
    public BulbLight[] Bulbs;
    public string ButtonLabel = "LIGHTS";

    /// <summary>
    /// True before Start so the bulbs are emitted lit, unless SetBulbsOffBeforeStart cleared it
    /// first.
    /// </summary>
    private bool bulbsOn = true;
    private ButtonGeneric button;
    private ParticleSystem.Particle[] bufferParticles;


    void Start()
    {
        // One slot per bulb, which is the most particles SetLights reads back.
        bufferParticles = new ParticleSystem.Particle[Bulbs.Length];
        foreach (BulbLight bl in Bulbs)
            BulbsParticles.Emit(bl.Location, Vector3.zero, bl.Size, 1000000.0f, bl.CurrentColor(bulbsOn));
    }

    public void AssignButton(ButtonGeneric button)
    {
        this.button = button;
        button.BttnMessage.target = gameObject;
        button.BttnMessage.functionName = "OnToggleLights";
        button.EnableDisableFrontSprites(LightSource.enabled);
    }

    // same contract as Interior.AssignButtons
    public void AssignButtons(ButtonGeneric[] buttons, ref int idxStart, ref float x, float y, float xDist)
    {
        ButtonGeneric bttn = buttons[idxStart];
        bttn.SetNewPosAndHeight(x, y);
        bttn.Label.text = ButtonLabel;
        AssignButton(bttn);
        idxStart++;
        x += xDist;
    }

    public void TurnLightOff()
    {
        SetLights(false);
    }

    // the aircraft stays dark until its lights are switched on
    public void SetBulbsOffBeforeStart()
    {
        LightSource.enabled = false;
        bulbsOn = false;
    }

    private void OnToggleLights()
    {
        SetLights(!LightSource.enabled);
        Useful.PlayClickButtonSound();
    }

    private void SetLights(bool on)
    {
        LightSource.enabled = on;
        bulbsOn = on;
        int numP = BulbsParticles.GetParticles(bufferParticles);
        for (int i = 0; i < numP; i++)
            bufferParticles[i].color = Bulbs[i].CurrentColor(on);
        BulbsParticles.SetParticles(bufferParticles, numP);
        // A button since given to another object keeps that object's sprites.
        if (button != null && button.BttnMessage.target == gameObject)
            button.EnableDisableFrontSprites(on);
    }
}
