// Stand-in for the Unity engine's UI, navigation and scene modules (not Unity's code).
using System;

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }

    public class InputField : Component { }

    public class Slider : Component { }
}

namespace UnityEngine.AI
{
    // Walks to its destination at speed, facing where it goes; the ground that the scene lays is all it walks on.
    public class NavMeshAgent : Component
    {
        public float speed;
        Vector3? destination;

        public bool SetDestination(Vector3 target)
        {
            destination = Engine.OnGround(target);
            return true;
        }

        internal void Move(float deltaTime)
        {
            if (destination is not Vector3 target) return;
            var way = target - transform.position;
            float step = speed * deltaTime;
            if (step <= 0) return;
            if (way.magnitude <= step)
            {
                transform.position = target;
                destination = null;
                return;
            }
            transform.position += way.normalized * step;
            transform.eulerAngles.y = MathF.Atan2(way.x, way.z) * Mathf.Rad2Deg;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Engine.sceneName };

        // At the end of the frame the running scene is destroyed and built again.
        public static void LoadScene(string sceneName) => Engine.sceneToLoad = sceneName;
    }
}
