// Stand-in for the Unity engine's rendering and audio components: materials, renderers, meshes,
// lights, cameras, particle systems, textures, sprites and audio sources. They hold state only.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here, unlike Unity, which returns null when no shader has
        /// that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader == null ? "Material" : shader.name;
            _colors["_Color"] = Color.white;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            foreach (var pair in source._colors)
            {
                _colors[pair.Key] = pair.Value;
            }
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public void SetColor(string name, Color value) => _colors[name] = value;

        public Color GetColor(string name) => _colors.TryGetValue(name, out Color c) ? c : Color.clear;
    }

    public class Mesh : Object
    {
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        [SerializeField] Material m_Material;
        // The renderer's own copy made by the first read of material; a clone makes its own again.
        Material _own;

        public Material sharedMaterial
        {
            get => m_Material;
            set
            {
                m_Material = value;
                _own = null;
            }
        }

        /// <summary>
        /// The renderer's own copy of the shared material, made on first access.
        /// </summary>
        public Material material
        {
            get
            {
                if (_own == null || !ReferenceEquals(_own, m_Material))
                {
                    _own = m_Material == null ? new Material((Shader)null) : new Material(m_Material) { name = m_Material.name + " (Instance)" };
                    m_Material = _own;
                }
                return _own;
            }
            set
            {
                m_Material = value;
                _own = value;
            }
        }

        public Material[] materials
        {
            get => new[] { material };
            set => material = value.FirstOrDefault();
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;

        /// <summary>
        /// The first active and enabled camera whose object is tagged "MainCamera".
        /// </summary>
        public static Camera main =>
            Engine.Objects.Where(g => g.activeInHierarchy && g.CompareTag("MainCamera"))
                .SelectMany(g => g.GetComponents<Camera>())
                .FirstOrDefault(c => c.enabled);
    }

    public class ParticleSystem : Component
    {
        [SerializeField] MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);

        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public MinMaxGradient startColor
            {
                get => _system.m_StartColor;
                set => _system.m_StartColor = value;
            }
        }

        public struct MinMaxGradient
        {
            public Color color;

            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    public class Sprite : Object
    {
    }

    public class Texture : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public bool playOnAwake = true;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Playback never ends here; isPlaying stays true until Pause or Stop, while Unity clears
        /// it when a non-looping clip finishes.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Pause() => isPlaying = false;
        public void Stop() => isPlaying = false;
    }
}
