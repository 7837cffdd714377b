// Stand-in for Unity's ParticleSystem, its renderer, and the network id type, so SevenUI builds and runs without the engine.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public float minParticleSize { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
    }

    public class ParticleSystem : Component
    {
        bool size3D;
        float sizeX = 1, sizeY = 1;

        /// <summary>
        /// The module holds only start-size settings; unlike Unity, nothing here emits, simulates
        /// or draws particles.
        /// </summary>
        public MainModule main => new(this);

        // A handle: writes through a copy change the system.
        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) => this.system = system;
            public bool startSize3D { get => system.size3D; set => system.size3D = value; }
            public float startSizeXMultiplier { get => system.sizeX; set => system.sizeX = value; }
            public float startSizeYMultiplier { get => system.sizeY; set => system.sizeY = value; }
        }
    }
}

namespace UnityEngine.Networking
{
    public struct NetworkInstanceId : System.IEquatable<NetworkInstanceId>
    {
        readonly uint m_Value;
        public NetworkInstanceId(uint value) => m_Value = value;
        public bool Equals(NetworkInstanceId o) => m_Value == o.m_Value;
        public override bool Equals(object o) => o is NetworkInstanceId n && Equals(n);
        public override int GetHashCode() => (int)m_Value;
        public override string ToString() => m_Value.ToString();
    }
}
