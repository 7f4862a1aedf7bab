// Stand-in for Unity's rendering types (Camera, Light, Renderer, Material, textures, Mesh, ParticleSystem, Gizmos, RenderSettings): they hold their values, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public int cullingMask = -1;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float fieldOfView = 60f;
        public float aspect = 16f / 9f;
        public RenderTexture targetTexture;

        // The first enabled camera on an active object.
        public static Camera main
        {
            // Takes the first enabled camera in creation order on an active object and ignores
            // tags; Unity's Camera.main returns an enabled camera tagged MainCamera.
            get { return FindAll<Camera>().Find(c => c.enabled && c.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Draws nothing and leaves targetTexture unchanged; Unity renders the camera's view into
        /// its target.
        /// </summary>
        public void Render()
        {
        }

        // Pixels from the screen's bottom left; z: the distance ahead of the camera (negative behind it).
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            // Always projects as a perspective camera and never reads orthographic; Unity maps
            // orthographic cameras without the perspective divide.
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tanHalf = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = (p.x / (p.z * tanHalf * aspect) + 1f) * 0.5f * Screen.width;
            float y = (p.y / (p.z * tanHalf) + 1f) * 0.5f * Screen.height;
            return new Vector3(x, y, p.z);
        }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;

        // A placeholder has no mesh: its bounds are a 1-unit box on its object.
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Material : Object
    {
        public Texture mainTexture;
        public Color color = Color.white;

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
            color = source.color;
        }
    }

    public class Texture : Object
    {
        public int anisoLevel = 1;
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode;
    }

    public class RenderTexture : Texture
    {
        public int width, height, depth;
        public bool isPowerOfTwo, generateMips = true;
        public int antiAliasing = 1;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }
    }

    public class Mesh : Object
    {
    }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position, velocity;
            public float size, lifetime;
            public Color32 color;
        }

        [System.NonSerialized]
        List<Particle> particles = new List<Particle>();

        public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color)
        {
            particles.Add(new Particle { position = position, velocity = velocity, size = size, lifetime = lifetime, color = color });
        }

        public int GetParticles(Particle[] buffer)
        {
            int n = Mathf.Min(buffer.Length, particles.Count);
            particles.CopyTo(0, buffer, 0, n);
            return n;
        }

        public void SetParticles(Particle[] buffer, int size)
        {
            particles = new List<Particle>(buffer);
            particles.RemoveRange(size, buffer.Length - size);
        }
    }

    public static class RenderSettings
    {
        public static bool fog;
        public static float fogDensity;
    }

    public static class Gizmos
    {
        public static Color color;

        public static void DrawSphere(Vector3 center, float radius)
        {
        }
    }
}
