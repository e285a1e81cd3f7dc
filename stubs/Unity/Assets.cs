// Stand-in for UnityEngine assets: Material, Shader, Sprite, Texture, Texture2D, RenderTexture, Font, Graphics. No pixels, no GPU: only the values the code sets and reads.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

        /// <summary>The same name always gives the same id.</summary>
        public static int PropertyToID(string name)
        {
            lock (Ids)
            {
                if (!Ids.TryGetValue(name, out int id))
                {
                    id = Ids.Count + 1;
                    Ids[name] = id;
                }
                return id;
            }
        }
    }

    /// <summary>A property store keyed by Shader.PropertyToID ids; floats and colours are kept as Vector4.</summary>
    public class Material : Object
    {
        // A list of value entries, so Instantiate (which copies lists item by item) gives the copy its own store.
        private List<KeyValuePair<int, Vector4>> properties = new List<KeyValuePair<int, Vector4>>();

        public Shader shader { get; }

        public void SetFloat(int nameID, float value) => Set(nameID, new Vector4(value, 0f, 0f, 0f));
        public float GetFloat(int nameID) => Get(nameID).x;
        public void SetVector(int nameID, Vector4 value) => Set(nameID, value);
        public Vector4 GetVector(int nameID) => Get(nameID);
        public void SetColor(int nameID, Color value) => Set(nameID, value);
        public Color GetColor(int nameID) => Get(nameID);

        private void Set(int id, Vector4 value)
        {
            int index = properties.FindIndex(p => p.Key == id);
            if (index >= 0) properties[index] = new KeyValuePair<int, Vector4>(id, value);
            else properties.Add(new KeyValuePair<int, Vector4>(id, value));
        }

        private Vector4 Get(int id)
        {
            int index = properties.FindIndex(p => p.Key == id);
            return index >= 0 ? properties[index].Value : default;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D() { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>No pixels are kept: reading from the active render texture changes nothing.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture() { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
            => new RenderTexture(width, height, depthBuffer, format);

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (active == temp) active = null;
        }
    }

    public class Sprite : Object { }

    public class Font : Object { }

    public static class Graphics
    {
        /// <summary>Nothing is rendered: a copy between textures changes nothing.</summary>
        public static void Blit(Texture source, RenderTexture dest) { }
    }
}
