// Stand-in for Unity ML-Agents (not its code). No trainer or trained model can be had here, so every fixed
// step the agent's actions come from its Heuristic; its reward is kept as a trainer would read it.
using UnityEngine;
using Unity.MLAgents.Sensors;

namespace Unity.MLAgents
{
    public class Agent : MonoBehaviour
    {
        public int[] actionBranches = new int[0];
        float reward;

        public virtual void Initialize() { }
        public virtual void OnEpisodeBegin() { }
        public virtual void CollectObservations(VectorSensor sensor) { }
        public virtual void OnActionReceived(float[] vectorAction) { }
        public virtual void Heuristic(float[] actionsOut) { }

        public void AddReward(float increment) => reward += increment;
        public float GetCumulativeReward() => reward;

        internal void Begin()
        {
            Initialize();
            OnEpisodeBegin();
        }

        internal void Step()
        {
            CollectObservations(new VectorSensor());
            var actions = new float[actionBranches.Length];
            Heuristic(actions);
            OnActionReceived(actions);
        }
    }
}

namespace Unity.MLAgents.Sensors
{
    public class VectorSensor { }
}
