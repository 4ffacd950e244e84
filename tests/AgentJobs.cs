// The people on the field, and the rules they rest on.
using System.Linq;
using Unity.MLAgents;
using UnityEngine;
using Xunit;

public class AgentJobs : Play
{
    // Play on an empty field; a count of patients still to mask keeps the game from ending.
    static void Stage(params string[] settings) => Run(settings.Append("press Z").Append("patients 100").ToArray());

    static PatientController Patient(GameObject g) => g.GetComponent<PatientController>();

    [Fact]
    public void PatientsWanderAndAnInfectedOneInfectsOnContact()
    {
        Stage("infection 1");
        var wanderer = Spawn(Game.patient, 0, 300, walks: true);
        var source = Spawn(Game.patient, -100, 0);
        var target = Spawn(Game.patient, 100, 0);
        Run("wait 1.5");
        Assert.NotEqual(new Vector3(0, 45, 300), wanderer.transform.position);

        Patient(source).isInfected = true;
        source.transform.position = new Vector3(85, 45, 0);
        Run("wait 0.1");
        Assert.True(Patient(target).isInfected);
        Assert.Equal(1, Game.numberOfInfectedPatients);

        // Past one masked during the contact, the next contact infects again.
        var next = Spawn(Game.patient, 100, 300);
        Patient(target).receiveMask();
        source.transform.position = new Vector3(0, 45, -300);
        Run("wait 0.1");
        source.transform.position = new Vector3(100, 45, 285);
        Run("wait 0.1");
        Assert.True(Patient(next).isInfected);
    }

    [Fact]
    public void InfectedWalkToWaypointsAndInfectOnContact()
    {
        Stage("infection 1");
        var infected = Spawn(Game.infected, 0, -300, walks: true);
        var patient = Spawn(Game.patient, 300, 300);
        Run("wait 1.5");
        var from = infected.transform.position;
        Run("wait 1");
        var heading = (infected.transform.position - from).normalized;
        Assert.Contains(Waypoints, w => Vector3.Angle(heading, w - from) < 1);

        infected.transform.position = new Vector3(300, 45, 285);
        Run("wait 0.1");
        Assert.True(Patient(patient).isInfected);
        Assert.Equal(1, Game.numberOfInfectedPatients);

        // Past a masked patient, the next contact infects again.
        var masked = Spawn(Game.patient, -300, 300);
        var next = Spawn(Game.patient, 300, -300);
        Patient(masked).receiveMask();
        foreach (var (x, z) in new[] { (0, 0), (-300, 285), (0, 0), (300, -285) })
        {
            infected.transform.position = new Vector3(x, 45, z);
            Run("wait 0.1");
        }
        Assert.True(Patient(next).isInfected);
    }

    // Pairs that touch once each: an infected and a masked patient, a masked infected patient and a patient.
    [Fact]
    public void AMaskCutsTheChanceToATenth()
    {
        Stage("infection 1");
        var pairs = Enumerable.Range(0, 30).Select(i => -480 + 33f * i).Select(x => new
        {
            infected = Spawn(Game.infected, x, -600), masked = Spawn(Game.patient, x, -300),
            maskedSource = Spawn(Game.patient, x, 300), target = Spawn(Game.patient, x, 600),
        }).ToList();
        Run("wait 0.1");
        foreach (var p in pairs)
        {
            Patient(p.masked).receiveMask();
            Patient(p.maskedSource).receiveMask();
            Patient(p.maskedSource).isInfected = true;
            p.infected.transform.position = new Vector3(p.masked.transform.position.x, 45, -315);
            p.maskedSource.transform.position = new Vector3(p.target.transform.position.x, 45, 585);
        }
        Run("wait 0.1");
        Assert.InRange(pairs.Count(p => Patient(p.masked).isInfected), 1, 9);
        Assert.InRange(pairs.Count(p => Patient(p.target).isInfected), 1, 9);
    }

    [Fact]
    public void NurseSeesAndMasksWhomItTouches()
    {
        Stage();
        Spawn(Game.nurse, 0, -300, walks: true);
        var patient = Spawn(Game.patient, 50, -150);
        var infected = Spawn(Game.infected, -80, -120);
        Run("wait 8");
        Assert.Equal("Masked", patient.tag);
        Assert.Equal("Masked", infected.tag);
        Assert.True(infected.transform.Cast<Transform>().Single().gameObject.activeSelf);
        Assert.Equal(2, Game.maskedCount);
    }

    static NurseController StillNurse(float x, float z, float facing = 0)
    {
        var nurse = Spawn(Game.nurse, x, z, facing).GetComponent<NurseController>();
        nurse.hasState = true;
        return nurse;
    }

    static void AssertGoesFor(NurseController nurse, GameObject target) =>
        Assert.Equal(target.transform.position + target.transform.forward, nurse.lastViewedPosition);

    [Fact]
    public void NurseGoesForInfectedThenPotentiallyInfectedThenPatients()
    {
        Stage();
        var nurse = StillNurse(0, -300);
        var infected = Spawn(Game.infected, 0, -120);
        var potentially = Spawn(Game.patient, -100, -180);
        potentially.layer = 12;
        var patient = Spawn(Game.patient, 100, -200);
        Run("wait 1.1");
        AssertGoesFor(nurse, infected);
        infected.GetComponent<InfectedController>().receiveMask();
        Run("wait 0.3");
        AssertGoesFor(nurse, potentially);
        Patient(potentially).receiveMask();
        Run("wait 0.3");
        AssertGoesFor(nurse, patient);
    }

    [Fact]
    public void NurseTakesASightingFromAnotherWithin100AndNotBeyond()
    {
        Stage();
        var first = StillNurse(0, -300);
        var patient = Spawn(Game.patient, 0, -200);
        var near = StillNurse(80, -200);
        var far = StillNurse(150, -200);
        Run("wait 1.5");
        AssertGoesFor(near, patient);
        Assert.False(far.lastViewedStatus);

        // Once it goes for an infected, it hands on no earlier sighting.
        Patient(patient).receiveMask();
        Spawn(Game.infected, -100, -150);
        Run("wait 0.6");
        Assert.Null(first.getNearbyPatients(patient.transform.position));
    }

    [Fact]
    public void HouseBlocksTheView()
    {
        Stage();
        var view = StillNurse(-530, -350).GetComponent<NurseFieldOfView>();
        var seen = Spawn(Game.patient, -450, -200);
        Spawn(Game.patient, -530, -160);
        Run("wait 0.6");
        Assert.Equal(seen.transform, view.patientTargets.Single());
    }

    [Fact]
    public void PatientSeenNearInfectedOftenEnoughBecomesPotentiallyInfected()
    {
        Stage("infection 0.5");
        StillNurse(0, -300);
        Spawn(Game.infected, 0, -150);
        var patient = Spawn(Game.patient, 50, -150);
        Run("wait 0.6");
        Assert.Equal(9, patient.layer);
        Run("wait 0.5");
        Assert.Equal(12, patient.layer);
        Assert.True(patient.transform.Cast<Transform>().Single(c => c.gameObject.name == "Outline").gameObject.activeSelf);
        Assert.Equal(new[] { "99", "1" }, new[] { Game.patientCurrentCount.text, Game.ptInfectedCurrentCount.text });
    }

    [Fact]
    public void RLNurseMovesAndTurnsOnItsDecisions()
    {
        Run("rl on", "nurses 1", "patients 1", "press Z");
        var nurse = Tagged("Agent").Single().transform;
        var start = nurse.position;
        var ahead = nurse.forward;
        Run("wait 0.2 W");
        Assert.Equal(start + ahead * 180, nurse.position);
        Run("wait 0.2 A");
        Assert.Equal(-160, nurse.eulerAngles.y, 2);
    }

    [Fact]
    public void RLNurseEarnsFiveForAMaskAndLosesOneForHousesAndTheMasked()
    {
        Stage();
        var nurse = Spawn(Game.nurseRL, -530, -450);
        var patient = Spawn(Game.patient, -530, -420);
        var infected = Spawn(Game.infected, -530, -370);
        var masked = Spawn(Game.patient, -530, -320);
        Run("wait 0.1");
        Patient(masked).receiveMask();
        Run("wait 0.3 W");
        Assert.Equal(new[] { "Masked", "Masked" }, new[] { patient.tag, infected.tag });
        Assert.Equal(5 + 5 - 1 - 1, nurse.GetComponent<Agent>().GetCumulativeReward());
    }
}
