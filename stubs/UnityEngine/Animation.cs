// Stand-in for Unity's engine (UnityEngine): Animator and its controller and clips (parameters and state names are kept, nothing is animated).
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    // A prefab built in code gives its animator the clips (names and lengths) and layer names here.
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
        public string[] layerNames { get; set; } = { "Base Layer" };
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
    }

    public struct AnimatorStateInfo
    {
        private readonly string _layer;
        private readonly string _state;

        internal AnimatorStateInfo(string layer, string state)
        {
            _layer = layer;
            _state = state;
        }

        public bool IsName(string name) => _state != null && (name == _state || name == _layer + "." + _state);
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> _parameters = new Dictionary<int, object>();
        private readonly Dictionary<int, string> _states = new Dictionary<int, string>();

        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;

        // A stable hash (FNV-1a), the same on every run.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name)
                    h = (h ^ c) * 16777619;
                return (int)h;
            }
        }

        public void SetBool(string name, bool value) => _parameters[StringToHash(name)] = value;
        public void SetInteger(string name, int value) => _parameters[StringToHash(name)] = value;
        public void SetFloat(string name, float value) => _parameters[StringToHash(name)] = value;
        public void SetTrigger(string name) => _parameters[StringToHash(name)] = true;
        public void SetTrigger(int id) => _parameters[id] = true;
        public void ResetTrigger(string name) => _parameters[StringToHash(name)] = false;

        public string GetLayerName(int layerIndex)
        {
            string[] names = runtimeAnimatorController != null ? runtimeAnimatorController.layerNames : null;
            return names != null && layerIndex < names.Length ? names[layerIndex] : "Base Layer";
        }

        // Layer -1 means the first layer, as in Unity; the normalized start time is not kept.
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
            _states[layer < 0 ? 0 : layer] = stateName;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo(GetLayerName(layerIndex), _states.TryGetValue(layerIndex, out string s) ? s : null);
    }
}
