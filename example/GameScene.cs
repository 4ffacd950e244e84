// The one scene, built in code as loading it does in Unity: the ground, houses, waypoints,
// the GameController with its texts, menus and materials, and the prefabs.
using System.Collections.Generic;
using Unity.MLAgents;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public static class GameScene
{
    public const string Name = "Town";

    /// <summary>
    /// Sets the ground to run from -530 to 530 in x and -715 to 715 in z at height 45, the same
    /// edges on which Build places its houses.
    /// </summary>
    public static void Register()
    {
        Engine.groundMin = new Vector3(-530, 45, -715);
        Engine.groundMax = new Vector3(530, 45, 715);
        Engine.AddScene(Name, Build);
    }

    static void Build()
    {
        var normal = new Material("Normal");
        // There are two houses per side, at along = -250 and 250, so eight in all; for -250 they
        // stand at (-530, -250), (530, -250), (-250, 715) and (-250, -715).
        foreach (float along in new[] { -250f, 250f })
        {
            House(-530, along, normal);
            House(530, along, normal);
            House(along, 715, normal);
            House(along, -715, normal);
        }
        var waypoints = new List<Waypoint>();
        // Nine waypoints lie on a 3 by 3 grid, with x in -350, 0 and 350 and z in -475, 0 and 475,
        // all inside the ground; the infected and nurse controllers share this one list.
        foreach (float x in new[] { -350f, 0f, 350f })
            foreach (float z in new[] { -475f, 0f, 475f })
            {
                var waypoint = new GameObject("Waypoint").AddComponent<Waypoint>();
                waypoint.transform.position = new Vector3(x, 45, z);
                waypoints.Add(waypoint);
            }

        var game = new GameObject("GameController").AddComponent<GameController>();
        game.inputMenu = new GameObject("Input menu");
        game.controlMenu = new GameObject("Control menu");
        game.gameOver = new GameObject("Game over");
        // Only the input menu stays active, so it is the one shown when the scene starts.
        game.controlMenu.SetActive(false);
        game.gameOver.SetActive(false);
        game.visibilityOption = Text("Menu button", "HIDE");
        game.infectionRatio = Text("Infection ratio", "0.00");
        game.nurseCurrentCount = Text("Nurses", "0");
        game.patientCurrentCount = Text("Patients", "0");
        game.infectedCurrentCount = Text("Infected", "0");
        game.ptInfectedCurrentCount = Text("Potentially infected", "0");
        game.MaskedCurrentCount = Text("Masked", "0");
        game.totalTime = Text("Total time", "");
        game.totalInfected = Text("Total infected", "");
        game.redHouse = new Material("Red");
        // This is the same material object the houses were given, so a house's material can be
        // told apart from redHouse by reference.
        game.normalHouse = normal;

        // Patients go on layer 9 and infected people on layer 10, the bits that patientMask and
        // infectedMask select below; nurses walk at 120, twice the speed of either.
        var patient = Person("Patient", 9, 60);
        var patientController = patient.AddComponent<PatientController>();
        patientController.gameController = game;
        patientController.patientAgent = patient.GetComponent<NavMeshAgent>();
        // Both children start inactive, because Child switches them off; the outline is kept only
        // as a child of the patient.
        patientController.Mask = Child(patient, "Mask");
        Child(patient, "Outline");
        game.patient = patient;

        var infected = Person("Infected", 10, 60);
        var infectedController = infected.AddComponent<InfectedController>();
        infectedController.infectedAgent = infected.GetComponent<NavMeshAgent>();
        infectedController.gameController = game;
        infectedController.waypointsList = waypoints;
        infectedController.Mask = Child(infected, "Mask");
        game.infected = infected;

        var nurse = Person("Nurse", 0, 120);
        var nurseController = nurse.AddComponent<NurseController>();
        nurseController.nurseAgent = nurse.GetComponent<NavMeshAgent>();
        nurseController.waypointsList = waypoints;
        var view = nurse.AddComponent<NurseFieldOfView>();
        view.viewRadius = 200;
        view.viewAngle = 120;
        view.patientMask = 1 << 9;
        view.infectedMask = 1 << 10;
        // No object built here is put on layer 12; houses are on layer 8, the bit that
        // obstacleMask selects.
        view.ptInfectedMask = 1 << 12;
        view.obstacleMask = 1 << 8;
        view.gameController = game;
        game.nurse = nurse;

        // Player.Screen counts agents and reads their rewards by the Agent tag; the two branches,
        // of sizes 2 and 3, give the agent two action values each step.
        var nurseRL = new GameObject("NurseRL") { tag = "Agent" };
        var agent = nurseRL.AddComponent<NurseRL>();
        agent.patient = patient;
        agent.infected = infected;
        agent.actionBranches = new[] { 2, 3 };
        nurseRL.AddComponent<Rigidbody>();
        Sphere(nurseRL, 10).isTrigger = true;
        game.nurseRL = nurseRL;

        game.switchInfected = new GameObject("SwitchInfected");

        // Every template stands at (0, 45, 0), the centre of the ground, before Engine.Prefab
        // takes it.
        foreach (var prefab in new[] { patient, infected, nurse, nurseRL, game.switchInfected })
        {
            prefab.transform.position = new Vector3(0, 45, 0);
            Engine.Prefab(prefab);
        }
    }

    /// <summary>
    /// Layer 8 puts each house under the nurse's obstacleMask, and its collider radius is 20.
    /// </summary>
    static void House(float x, float z, Material normal)
    {
        var house = new GameObject("House") { tag = "House", layer = 8 };
        house.transform.position = new Vector3(x, 45, z);
        house.AddComponent<MeshRenderer>().material = normal;
        Sphere(house, 20);
    }

    static GameObject Person(string tag, int layer, float speed)
    {
        var person = new GameObject(tag) { tag = tag, layer = layer };
        person.AddComponent<NavMeshAgent>().speed = speed;
        Sphere(person, 10);
        return person;
    }

    /// <summary>
    /// The child starts inactive, so it stays hidden until something calls SetActive(true) on it.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        child.SetActive(false);
        return child;
    }

    static Collider Sphere(GameObject g, float radius)
    {
        var sphere = g.AddComponent<Collider>();
        sphere.radius = radius;
        return sphere;
    }

    /// <summary>
    /// Player.Screen prints the label's object name before its text, as in "Nurses: 0".
    /// </summary>
    static Text Text(string name, string text)
    {
        var label = new GameObject(name).AddComponent<Text>();
        label.text = text;
        return label;
    }
}
