// Stand-in for the Unity engine (UnityEngine): textures, sprites, renderers, camera, terrain and WWW.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace UnityEngine
{
    /// <summary>An image of width x height pixels.</summary>
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    /// <summary>A texture whose pixels are kept in memory, row by row from the bottom.</summary>
    public class Texture2D : Texture
    {
        readonly Color32[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if ((uint)x < width && (uint)y < height) pixels[y * width + x] = color;
        }

        /// <summary>Sets the whole texture; index y * width + x.</summary>
        public void SetPixels32(Color32[] colors) => Array.Copy(colors, pixels, pixels.Length);

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        /// <summary>Nothing to upload here.</summary>
        public void Apply(bool updateMipmaps = true)
        {
        }
    }

    /// <summary>A device stand-in: plays no frames.</summary>
    public class WebCamTexture : Texture
    {
        public WebCamTexture(int width, int height, int fps)
        {
            this.width = width;
            this.height = height;
        }

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;
    }

    /// <summary>A texture area drawn in the world.</summary>
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
    }

    /// <summary>What a surface is drawn with.</summary>
    public class Material : Object
    {
        public Texture mainTexture { get; set; }
    }

    /// <summary>A component that draws; shown while enabled.</summary>
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    /// <summary>Draws a sprite.</summary>
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    /// <summary>A polyline through numPositions points.</summary>
    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];

        public int numPositions
        {
            get => points.Length;
            set => Array.Resize(ref points, value);
        }

        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
    }

    /// <summary>An unrotated orthographic camera over the stand-in screen.</summary>
    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera of the loaded scene.</summary>
        public static Camera main => Array.Find(FindObjectsOfType<Camera>(), c => c.enabled);

        public float orthographicSize { get; set; } = 5;

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float k = 2 * orthographicSize / Engine.ScreenHeight;
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - Engine.ScreenWidth / 2f) * k, c.y + (p.y - Engine.ScreenHeight / 2f) * k, c.z + p.z);
        }
    }

    /// <summary>A landscape drawn from its heightmap.</summary>
    public class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
    }

    /// <summary>A square heightmap indexed [y, x].</summary>
    public class TerrainData : Object
    {
        float[,] heights = new float[33, 33];

        public int heightmapResolution
        {
            get => heights.GetLength(0);
            set => heights = new float[value, value];
        }

        public void SetHeights(int xBase, int yBase, float[,] h)
        {
            for (int y = 0; y < h.GetLength(0); y++)
            {
                for (int x = 0; x < h.GetLength(1); x++) heights[yBase + y, xBase + x] = h[y, x];
            }
        }

        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            var r = new float[height, width];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++) r[y, x] = heights[yBase + y, xBase + x];
            }
            return r;
        }
    }

    /// <summary>An HTTP GET run in the background.</summary>
    public class WWW
    {
        volatile bool done;
        string body = "", failure;

        public WWW(string url)
        {
            try
            {
                var request = WebRequest.Create(url);
                new Thread(() => Fetch(request)) { IsBackground = true }.Start();
            }
            catch (Exception e)
            {
                failure = e.Message;
                done = true;
            }
        }

        void Fetch(WebRequest request)
        {
            try
            {
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    body = reader.ReadToEnd();
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse r)
            {
                failure = (int)r.StatusCode + " " + r.StatusDescription;
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
            done = true;
        }

        public bool isDone => done;

        /// <summary>The body; "" until done or on failure.</summary>
        public string text => done && failure == null ? body : "";

        /// <summary>Null on success, else what went wrong.</summary>
        public string error => done ? failure : null;

        public string data => text;
    }
}
