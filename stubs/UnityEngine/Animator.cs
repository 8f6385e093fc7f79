// Stand-in for the Unity engine: Animator without clips or state graphs; every state reports finished.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
    }

    /// <summary>A state that has played to its end: normalizedTime 1, length 0.</summary>
    public struct AnimatorStateInfo
    {
        readonly Animator _owner;
        readonly string _name;
        readonly int _hash;

        internal AnimatorStateInfo(Animator owner, string name, int hash)
        {
            _owner = owner;
            _name = name;
            _hash = hash;
        }

        public int fullPathHash { get { return _hash; } }
        public int tagHash { get { return _hash; } }
        public float normalizedTime { get { return 1f; } }
        public float length { get { return 0f; } }

        /// <summary>
        /// True for the state last played by name. Right after a trigger or bool was set (this frame or
        /// the next two), the stand-in cannot know which state the graph moves to, so every name asked
        /// is answered true; once that has passed, no name counts until a state is played by name.
        /// </summary>
        public bool IsName(string name)
        {
            if (_owner != null && name != null && _owner.IsTransitionPending()) return true;
            return _name != null && name != null && (name == _name || name.EndsWith("." + _name));
        }
    }

    public class Animator : Behaviour
    {
        const int PendingFrames = 2;

        readonly Dictionary<string, AnimatorControllerParameter> _parameters = new Dictionary<string, AnimatorControllerParameter>();
        readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        readonly HashSet<string> _triggers = new HashSet<string>();
        readonly Dictionary<int, string> _stateNames = new Dictionary<int, string>();
        string _stateName;
        int _stateHash;
        int _pendingFrame = int.MinValue;

        public float speed { get; set; } = 1f;

        /// <summary>Every parameter this animator was given a value for.</summary>
        public AnimatorControllerParameter[] parameters { get { return new List<AnimatorControllerParameter>(_parameters.Values).ToArray(); } }

        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name ?? string.Empty) { hash ^= c; hash *= 16777619; }
                return (int)hash;
            }
        }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) { EnterState(stateName, StringToHash(stateName)); }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            string name;
            EnterState(_stateNames.TryGetValue(stateNameHash, out name) ? name : null, stateNameHash);
        }

        public void StopPlayback() { }

        public void SetTrigger(string name)
        {
            Parameter(name, AnimatorControllerParameterType.Trigger);
            _triggers.Add(name);
            MarkPending();
        }

        public void ResetTrigger(string name) { _triggers.Remove(name); }

        public void SetBool(string name, bool value)
        {
            Parameter(name, AnimatorControllerParameterType.Bool);
            _bools[name] = value;
            MarkPending();
        }

        public bool GetBool(string name) { bool v; return _bools.TryGetValue(name, out v) && v; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(this, _stateName, _stateHash); }

        /// <summary>
        /// A transition is under way only right after a trigger or bool was set (see IsName); otherwise
        /// there is no next state, as in Unity.
        /// </summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            return IsTransitionPending() ? GetCurrentAnimatorStateInfo(layerIndex) : default(AnimatorStateInfo);
        }

        void Parameter(string name, AnimatorControllerParameterType type)
        {
            if (!_parameters.ContainsKey(name)) _parameters[name] = new AnimatorControllerParameter { name = name, type = type };
        }

        void MarkPending()
        {
            EnterState(null, 0);
            _pendingFrame = Time.frameCount;
        }

        void EnterState(string name, int hash)
        {
            _pendingFrame = int.MinValue;
            _stateName = name;
            _stateHash = hash;
            if (name != null) _stateNames[hash] = name;
        }

        internal bool IsTransitionPending()
        {
            return _pendingFrame != int.MinValue && Time.frameCount - _pendingFrame <= PendingFrames;
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}
