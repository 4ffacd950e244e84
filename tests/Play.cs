// What every test shares: a freshly built scene, repeatable randomness, and the player's typed commands.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Play
{
    protected Play()
    {
        Console.SetError(TextWriter.Null);
        UnityEngine.Random.InitState(7);
        Player.Start();
    }

    protected static GameController Game => Player.Game;

    protected static void Run(params string[] lines)
    {
        foreach (var line in lines) Assert.True(Player.Run(line), line);
    }

    protected static GameObject[] Tagged(string tag) => GameObject.FindGameObjectsWithTag(tag);

    protected static Vector3[] Waypoints => Resources.FindObjectsOfTypeAll(typeof(GameObject)).Cast<GameObject>()
        .Where(g => g.GetComponent<Waypoint>() != null).Select(g => g.transform.position).ToArray();

    // A prefab placed as the game places it; standing still unless it may walk.
    protected static GameObject Spawn(GameObject prefab, float x, float z, float facing = 0, bool walks = false)
    {
        var spawned = UnityEngine.Object.Instantiate(prefab, new Vector3(x, 45, z), new Quaternion(new Vector3(0, facing, 0)));
        spawned.SetActive(true);
        var agent = spawned.GetComponent<NavMeshAgent>();
        if (agent != null && !walks) agent.speed = 0;
        return spawned;
    }
}
