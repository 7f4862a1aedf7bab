using UnityEngine;

[ExecuteInEditMode]
public class EasySuspension:MonoBehaviour
{
    [Range(0,20)]
    public float naturalFrequency=10;
    [Range(0, 3)]
    public float dampingRatio=0.8f;
    [Range(-1,1)]
    public float forceShift=0.03f;
    public bool setSuspensionDistance=true;

    void Update()
    {   
        // Runs every frame in the editor too, so wheels are fetched each time and added wheels are
        // picked up.
        WheelCollider[] wheels = GetComponentsInChildren<WheelCollider>();
        int wheelNum=wheels.Length;

        for(int wi=0;wi<wheelNum;wi++)
        {
            WheelCollider wheel=wheels[wi];

            JointSpring sp=wheel.suspensionSpring;
            // k = m·ω². sprungMass 400 and naturalFrequency 10 give 40000; the damper 2ζ√(k·m) at
            // ζ 0.8 is 6400.
            sp.spring=Mathf.Pow(Mathf.Sqrt(wheel.sprungMass)*naturalFrequency,2);
            sp.damper=2*dampingRatio*Mathf.Sqrt(sp.spring*wheel.sprungMass);
            wheel.suspensionSpring=sp;


            //forceAppPointDistance/suspensionDistance are strange fields.
            //the first is the distance under wheel center in the world space.
            //the second is a multiplier of the first.
            //(btw, this second value is really stored in local space!)
            //so a second multiplier works to obtain the fraction of effect
            
            Vector3 centreWheelLocal=transform.InverseTransformPoint(wheel.transform.position);
            float deltaToGround=GetComponent<Rigidbody>().centerOfMass.y-centreWheelLocal.y+wheel.radius;
            wheel.forceAppPointDistance=deltaToGround-forceShift;

            //set suspensionDistance too, based on wheels,mass,gravity and target spring
            if(sp.targetPosition>0 && setSuspensionDistance)
            {
                // Chooses the travel so the static sag m·g/k equals targetPosition of it:
                // 400·9.81/(0.5·40000) ≈ 0.196.
                wheel.suspensionDistance=wheel.sprungMass * Physics.gravity.magnitude / (sp.targetPosition * sp.spring);
            }
        }

    }
}
