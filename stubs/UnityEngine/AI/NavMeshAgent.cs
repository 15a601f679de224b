// Stand-in for the Unity engine's navigation module (UnityEngine.AI): the game names the namespace but calls none of its members.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public NavMeshAgent() { }
    }
}
