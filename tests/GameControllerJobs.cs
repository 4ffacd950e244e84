// The GameController's jobs, driven as the player drives them.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class GameControllerJobs : Play
{
    [Fact]
    public void CountsShowAndAnEmptyEntryKeepsThem()
    {
        Run("nurses 3", "patients 10", "infected 2", "nurses");
        Assert.Equal(new[] { "3", "10", "2" }, new[] { Game.nurseCurrentCount.text, Game.patientCurrentCount.text, Game.infectedCurrentCount.text });
    }

    [Fact]
    public void InfectionRatioShowsAndPatientsTakeIt()
    {
        Run("infection 0.5", "patients 6", "press Z", "wait 0.1");
        Assert.Equal("0.50", Game.infectionRatio.text);
        Assert.All(Tagged("Patient"), p => Assert.Equal(0.5f, p.GetComponent<PatientController>().infectionProb));
    }

    [Fact]
    public void NursesWithStatePatrolWaypointsAndWithoutWalkAtRandom()
    {
        Run("nurses 1", "patients 2", "state on", "press Z");
        var nurse = Tagged("Nurse").Single();
        Assert.True(nurse.GetComponent<NurseController>().hasState);
        bool reached = false;
        for (int i = 0; i < 1500 && !reached; i++)
        {
            Engine.Frame();
            reached = Waypoints.Any(w => Vector3.Distance(w, nurse.transform.position) < 50);
        }
        Assert.True(reached);

        Run("press C", "nurses 1", "patients 2", "state off", "press Z");
        nurse = Tagged("Nurse").Single();
        var start = nurse.transform.position;
        for (int i = 0; i < 500; i++)
        {
            Engine.Frame();
            float facing = ((nurse.transform.eulerAngles.y % 90) + 90) % 90;
            Assert.True(facing < 0.01f || facing > 89.99f, "turns only by quarters: " + facing);
        }
        Assert.False(nurse.GetComponent<NurseController>().hasState);
        Assert.True(Vector3.Distance(start, nurse.transform.position) > 20);
    }

    [Fact]
    public void RLNursesSpawnInsteadOfScriptedOnes()
    {
        Run("rl on", "nurses 2", "press Z");
        Assert.Equal(2, Tagged("Agent").Length);
        Assert.Empty(Tagged("Nurse"));
    }

    [Fact]
    public void PlaySpawnsOnTheGroundFillsHousesAndResumes()
    {
        Run("nurses 2", "patients 10", "infected 1", "press Z");
        int redHouses = Tagged("House").Count(h => h.GetComponent<MeshRenderer>().material == Game.redHouse);
        Assert.Equal(2, Tagged("Nurse").Length);
        Assert.Single(Tagged("Infected"));
        Assert.InRange(redHouses, 1, 6);
        Assert.Equal(10, Tagged("Patient").Length + redHouses);
        Assert.All(Tagged("Patient").Concat(Tagged("Nurse")), g => Assert.InRange(g.transform.position.z, -690, 690));
        Assert.Equal(1, Time.timeScale);

        Run("press X", "press Z");
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(2, Tagged("Nurse").Length);

        // More patients than houses: those left over spawn on the field.
        Run("press C", "patients 40", "infected 1", "press Z");
        Assert.Equal(32, Tagged("Patient").Length);
        Assert.Single(Tagged("Infected"));
    }

    [Fact]
    public void PauseStopsTimeAndEverything()
    {
        Run("nurses 2", "patients 4", "infected 1", "press Z", "wait 2", "press X");
        var people = Tagged("Nurse").Concat(Tagged("Patient")).Concat(Tagged("Infected")).ToList();
        var places = people.Select(p => p.transform.position).ToList();
        float time = Time.time;
        Run("wait 3");
        Assert.Equal(places, people.Select(p => p.transform.position));
        Assert.Equal(time, Time.time);
    }

    [Fact]
    public void ResetBuildsTheSceneAnewWithCOrReturn()
    {
        foreach (var key in new[] { "C", "Return" })
        {
            Run("nurses 2", "patients 3", "press Z", "wait 1", "press " + key, "wait 0.1");
            Assert.Equal("0", Game.nurseCurrentCount.text);
            Assert.Empty(Tagged("Nurse"));
            Assert.Equal(0, Time.timeScale);
        }
    }

    [Fact]
    public void SwitchViewShowsInfectedPatientsAsTheInfectedModel()
    {
        Run("patients 3", "press Z", "wait 0.1");
        var patient = Tagged("Patient").First();
        patient.GetComponent<PatientController>().isInfected = true;
        Run("press V");
        var model = Tagged("Untagged").Single(g => g.name == "SwitchInfected(Clone)");
        Assert.False(patient.activeSelf);
        Assert.Equal(patient.transform.position, model.transform.position);
        Assert.Equal(0, Time.timeScale);

        Run("press V");
        Assert.True(patient.activeSelf);
        Assert.DoesNotContain(Tagged("Untagged"), g => g.name == "SwitchInfected(Clone)");
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void SpaceHidesAndShowsTheInputMenu()
    {
        Run("press Space");
        Assert.False(Game.inputMenu.activeSelf);
        Assert.Equal("SHOW", Game.visibilityOption.text);
        Run("press Space");
        Assert.True(Game.inputMenu.activeSelf);
        Assert.Equal("HIDE", Game.visibilityOption.text);
    }

    [Fact]
    public void ControlMenuShowsAndPauses()
    {
        Run("press Z", "press M");
        Assert.True(Game.controlMenu.activeSelf);
        Assert.Equal(0, Time.timeScale);
        Run("press M");
        Assert.False(Game.controlMenu.activeSelf);
    }

    [Fact]
    public void GameEndsWhenEveryoneWearsAMask()
    {
        Run("nurses 4", "patients 2", "infected 1", "infection 1", "state on", "press Z");
        for (int i = 0; i < 30000 && !Game.gameOver.activeSelf; i++)
        {
            Engine.Frame();
            Assert.Equal(Game.maskedCount.ToString(), Game.MaskedCurrentCount.text);
        }
        Assert.True(Game.gameOver.activeSelf);
        Assert.Equal("3", Game.MaskedCurrentCount.text);
        Assert.Matches(new Regex(@"^\d+\.\d\d s$"), Game.totalTime.text);
        Assert.Equal(Game.numberOfInfectedPatients.ToString(), Game.totalInfected.text);
        Assert.Equal(0, Time.timeScale);
    }

    [Fact]
    public void EverySixSecondsAPatientStepsOutOfARedHouse()
    {
        Run("patients 12", "press Z");
        var red = Tagged("House").Where(h => h.GetComponent<MeshRenderer>().material == Game.redHouse).ToList();
        var outside = Tagged("Patient");
        Run("wait 6");
        var house = red.Single(h => h.GetComponent<MeshRenderer>().material == Game.normalHouse);
        var stepped = Tagged("Patient").Except(outside).Single();
        Assert.Equal(10, Vector3.Distance(house.transform.position, stepped.transform.position), 3);
        Run("wait 6");
        Assert.Equal(red.Count - 2, red.Count(h => h.GetComponent<MeshRenderer>().material == Game.redHouse));
    }
}
