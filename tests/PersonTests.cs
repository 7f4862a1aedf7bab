using System.IO;
using UnityEngine;
using Xunit;

public class PersonTests
{
    static void Do(params string[] lines)
    {
        StringWriter output = new StringWriter();
        foreach (string line in lines)
            Host.Do(line, output);
        Assert.Equal("", output.ToString());
    }

    // free flight started with the turboprop, the person switched to from the aircraft
    static PersonPhysics InPerson()
    {
        Scene.Build();
        Do("frames 2", "click UI/Menus/Tabs/FreeFlight", "click UI/Menus/FreeFlight/Fly", "frames 60", "click UI/Game/Aircraft/Common/InPerson", "frames 30");
        return GameObject.Find("Person").GetComponent<PersonPhysics>();
    }

    [Fact]
    public void Debug()
    {
        PersonPhysics person = InPerson();
        GameObject ac = GameObject.Find("Turboprop");
        Transform step = ac.transform.Find("ProxyFloor/Step10");
        person.transform.position = step.position + new Vector3(-2.5f, -1.1f, 0f);
        Do("axis Pitch 1");
        for (int i = 0; i < 40; i++)
        {
            EngineLoop.Frame();
            System.Console.WriteLine(person.transform.position + " " + step.position + " " + step.gameObject.layer + " " + step.GetComponent<BoxCollider>().attachedRigidbody + " " + person.GetComponent<Rigidbody>().isKinematic+" "+ac.GetComponent<Rigidbody>().isKinematic);
        }
    }
}
