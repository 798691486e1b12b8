// Stand-in for the engine's particle systems and animators: they keep their values and play nothing.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public float time { get; set; }

        public void Play() => Play(true);
        public void Play(bool withChildren) { }
        public void Emit(int count) { }
        public void Stop() { }
        public void Pause() { }
        public void Clear() { }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> m_Parameters = new Dictionary<int, object>();

        public float speed { get; set; } = 1f;

        // A stable hash (FNV-1a), so that the same name gives the same id in every run.
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
                h = (h ^ b) * 16777619;
            return (int)h;
        }

        public bool GetBool(int id) => m_Parameters.TryGetValue(id, out object v) && v is bool b && b;
        public void SetBool(int id, bool value) => m_Parameters[id] = value;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetInteger(int id, int value) => m_Parameters[id] = value;
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetTrigger(int id) => m_Parameters[id] = true;
        public void Play(int stateNameHash, int layer, float normalizedTime) { }
    }
}
