using UnityEngine;

// A patrol point: its transform marks where nurses and infected walk to.
public class Waypoint : MonoBehaviour
{
}
