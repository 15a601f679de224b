// Stand-in for the Unity engine's Terrain and TerrainData: real height and alphamap arrays, heights read back in world units.
using System;

namespace UnityEngine
{
    public enum DetailRenderMode { GrassBillboard = 0, Grass = 2 }

    public sealed class DetailPrototype
    {
        public DetailPrototype() { }
        public Texture2D prototypeTexture { get; set; }
        public DetailRenderMode renderMode { get; set; } = DetailRenderMode.Grass;
    }

    public sealed class SplatPrototype
    {
        public SplatPrototype() { }
        public Texture2D texture { get; set; }
    }

    public sealed class TerrainData : Object
    {
        int res = 33;
        const int AlphaRes = 512; // the engine's alphamap resolution for new terrain data
        float[,] heights = new float[33, 33];
        float[,,] alphamaps;
        SplatPrototype[] splats = new SplatPrototype[0];

        public TerrainData() { }
        public Vector3 size { get; set; } = new Vector3(1000, 600, 1000);
        // Setting the resolution makes a fresh (flat) height array of that size.
        public int heightmapResolution { get => res; set { res = Math.Max(1, value); heights = new float[res, res]; } }
        public int heightmapWidth => res;
        public int heightmapHeight => res;
        public int alphamapWidth => AlphaRes;
        public int alphamapHeight => AlphaRes;
        // One alphamap layer per splat texture.
        public int alphamapLayers => splats.Length;
        public DetailPrototype[] detailPrototypes { get; set; } = new DetailPrototype[0];
        public SplatPrototype[] splatPrototypes { get => splats; set { splats = value ?? new SplatPrototype[0]; alphamaps = null; } }
        public void RefreshPrototypes() { }

        // h[y, x] in 0..1, written from (xBase, yBase); the block must fit inside the heightmap.
        public void SetHeights(int xBase, int yBase, float[,] h)
        {
            int rows = h.GetLength(0), cols = h.GetLength(1);
            if (xBase < 0 || yBase < 0 || xBase + cols > res || yBase + rows > res)
                throw new ArgumentException("X or Y base out of bounds. Setting up to " + (xBase + cols) + "x" + (yBase + rows) + " while map size is " + res + "x" + res);
            for (int y = 0; y < rows; y++) for (int x = 0; x < cols; x++) heights[yBase + y, xBase + x] = Mathf.Clamp01(h[y, x]);
        }
        // Height in world units at a heightmap sample (clamped to the map).
        public float GetHeight(int x, int y) => heights[Math.Clamp(y, 0, res - 1), Math.Clamp(x, 0, res - 1)] * size.y;

        // map[y, x, layer], written from (x, y); the layer count must match the splat textures.
        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            int rows = map.GetLength(0), cols = map.GetLength(1), layers = map.GetLength(2);
            if (layers != alphamapLayers) throw new ArgumentException("Splatmap layer count mismatch");
            if (x < 0 || y < 0 || x + cols > AlphaRes || y + rows > AlphaRes) throw new ArgumentException("X or Y base out of bounds.");
            alphamaps ??= new float[AlphaRes, AlphaRes, layers];
            for (int j = 0; j < rows; j++) for (int i = 0; i < cols; i++) for (int l = 0; l < layers; l++) alphamaps[y + j, x + i, l] = map[j, i, l];
        }
    }

    public sealed class Terrain : Behaviour
    {
        public Terrain() { }
        public TerrainData terrainData { get; set; }

        public static GameObject CreateTerrainGameObject(TerrainData assignTerrain)
        {
            var go = new GameObject("Terrain");
            go.AddComponent<Terrain>().terrainData = assignTerrain;
            return go;
        }
    }
}
