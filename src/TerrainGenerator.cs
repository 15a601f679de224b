/*
 * Turns height grids into terrain. smoothenTerrain doubles a float grid's resolution by
 * interpolation, and addTerrainPadding centres a grid on a larger square of random low heights.
 * generateTerrainObject builds a Unity Terrain with grass and texture layers from a height grid,
 * then calls assignTerrainSplatMap to blend the layers by height. generateTerrainMesh instead
 * builds a stepped mesh from an integer grid for this object's MeshFilter and MeshCollider.
 */
using UnityEngine;
using System;
using System.Linq;

public class TerrainGenerator : MonoBehaviour {

    public Texture2D grassTexture;
    public Texture2D[] splatTextures;

	void Start () {
    }

    float[,] smoothenTerrain(float[,] terrain)
    {
        var mapSizeX = terrain.GetLength(0);
        var mapSizeY = terrain.Length / terrain.GetLength(0);

        // Smoothens out the terrain by adding subdivisions
        var subDivisionTerrain = new float[mapSizeX * 2 - 1, mapSizeY * 2 -1];

        // A 3×3 input gives 5×5: even cells copy originals, cells between two originals take their
        // mean, and centre cells take the mean of four.
        for (int x = 0; x < mapSizeX; x++)
        {
            for (int y = 0; y < mapSizeY; y++)
            {
                // Base level - take in points from original terrain
                subDivisionTerrain[x * 2, y * 2] = terrain[x, y];
                // The last row and column have no neighbour beyond them, which is why the output
                // is 2n-1 wide rather than 2n.
                if (x != mapSizeX - 1)
                {
                    subDivisionTerrain[x * 2 + 1, y * 2] = (terrain[x, y] + terrain[x + 1, y]) / 2f;
                }
                if (y != mapSizeY - 1)
                {
                    subDivisionTerrain[x * 2, y * 2 + 1] = (terrain[x, y] + terrain[x, y + 1]) / 2f;
                }
                if (x != mapSizeX - 1 && y != mapSizeY - 1)
                {
                    subDivisionTerrain[x * 2 + 1, y * 2 + 1] = (terrain[x, y] + terrain[x + 1, y] + terrain[x, y + 1] + terrain[x + 1, y + 1]) / 4f;
                }
            }
        }
        return subDivisionTerrain;
    }

    float[,] addTerrainPadding(float[,] terrain)
    {
        // Possible padded square sizes; the first one strictly larger than both map sides is
        // chosen.
        int[] terrainTypes = { 128, 256, 512, 1024 };

        var mapSizeX = terrain.GetLength(0);
        var mapSizeY = terrain.Length / terrain.GetLength(0);

        // Stays -1 when a side is 1024 or more, and allocating the padded array with that size
        // then throws.
        var paddedTerrainSize = -1;

        for(int i = 0; i < terrainTypes.Length; i++)
        {
            // Smallest fit terrain map
            if(mapSizeX < terrainTypes[i] && mapSizeY < terrainTypes[i])
            {
                paddedTerrainSize = terrainTypes[i];
                break;
            }
        }

        // Halving with integer division rounds down on odd sizes, so the end is measured from the
        // start by the full map size and every row and column is copied.
        var startPositionX = paddedTerrainSize / 2 - mapSizeX / 2;
        // A 65×65 map goes into 128: start is 64 - 32 = 32 and end is 97, leaving 32 padding cells
        // before it and 31 after.
        var startPositionY = paddedTerrainSize / 2 - mapSizeY / 2;

        var endPositionX = startPositionX + mapSizeX;
        var endPositionY = startPositionY + mapSizeY;

        var paddedTerrainMap = new float[paddedTerrainSize, paddedTerrainSize];

        // Every cell outside the copied block gets a random height from 0 to 0.5, the lower half
        // of the 0 to 1 range that Unity heightmaps use.
        for (int x = 0; x < paddedTerrainSize; x++)
        {
            for (int y = 0; y < paddedTerrainSize; y++)
            {
                // Position inside - original terrain
                if (x >= startPositionX && x < endPositionX && y >= startPositionY && y < endPositionY)
                {
                    paddedTerrainMap[x, y] = terrain[x - startPositionX, y - startPositionY];
                }
                // Padding area
                else
                {
                    // Add random elevation to padding
                    paddedTerrainMap[x, y] = UnityEngine.Random.value * 0.5f;
                }
            }
        }
        return paddedTerrainMap;
    }
	void Update () {
		
	}

    void generateTerrainObject(float[,] heightMap)
    {
        var mapSizeX = heightMap.GetLength(0);
        var mapSizeY = heightMap.Length / heightMap.GetLength(0);

        // A non-square grid only logs a warning and continues.
        if (mapSizeX != mapSizeY)
        {
            Debug.LogWarning("Heightmap must be a power of two + 1!, x == y");
        }
        

        var terrainData = new TerrainData();

        // Each grid sample spans 0.75 world units and a height of 1 is 8 units, so a 128 grid
        // gives a 96 by 96 terrain.
        terrainData.heightmapResolution = mapSizeX + 1;
        // Scaling
        terrainData.size = new Vector3(mapSizeX * 0.75f, 8, mapSizeY * 0.75f);
        terrainData.SetHeights(0,0,heightMap);

        // Decals
        var detailPrototypes = new DetailPrototype();
        detailPrototypes.prototypeTexture = grassTexture;
        detailPrototypes.renderMode = DetailRenderMode.GrassBillboard;
        terrainData.detailPrototypes = new DetailPrototype[] { detailPrototypes };
        terrainData.RefreshPrototypes();

        // Set splatmap texture colors
        var splatPrototypes = new SplatPrototype[splatTextures.Length];
        // One texture layer per splatTextures entry; assignTerrainSplatMap writes layers 0 to 3,
        // so at least four textures are needed.
        for(int i = 0; i < splatTextures.Length; i++)
        {
            splatPrototypes[i] = new SplatPrototype();
            splatPrototypes[i].texture = splatTextures[i];
        }
        terrainData.splatPrototypes = splatPrototypes;

        // Create terraing object and add terrain script
        var terrainObj = Terrain.CreateTerrainGameObject(terrainData);
        assignTerrainSplatMap(terrainObj.GetComponent<Terrain>());
    }

    void assignTerrainSplatMap(Terrain terrain)
    {
        var terrainData = terrain.terrainData;
        var splatMapData = new float[terrainData.alphamapWidth, terrainData.alphamapHeight, terrainData.alphamapLayers];

        for(int z = 0; z < terrainData.alphamapHeight; z++)
        {
            for(int x = 0; x < terrainData.alphamapWidth; x++)
            {
                // Normalize coordinates to terrain
                float normalizedZ = (float)z / (float)terrainData.alphamapHeight;
                float normalizedX = (float)x / (float)terrainData.alphamapWidth;

                // Sample height at current coordinates
                float bottomHeight = terrainData.GetHeight(Mathf.RoundToInt(normalizedZ * terrainData.heightmapHeight), Mathf.RoundToInt(normalizedX * terrainData.heightmapWidth));

                // Set splat values
                var splat = new float[terrainData.alphamapLayers];
                // GetHeight returns world units, from 0 to size.y. The constant 0.5 base weight
                // keeps the sum at least 0.5, so the normalization never divides by zero.
                splat[0] = 0.5f;
                // Layer 1 fades in only where the height is within one unit of the terrain's top,
                // and layer 2 falls as the height rises.
                splat[1] = Mathf.Clamp01(terrainData.size.y - bottomHeight);
                splat[2] = Mathf.Clamp01(1f - bottomHeight);
                splat[3] = 0f;
                            
                // Normalize all values to sum to 1
                float sum = splat.Sum();
                // At height 0.25 with size.y 8, raw weights 0.5, 1, 0.75 and 0 sum to 2.25 and
                // become about 0.22, 0.44, 0.33 and 0.
                for(int i = 0; i < terrainData.alphamapLayers; i++)
                {
                    splat[i] /= sum;

                    splatMapData[x, z, i] = splat[i];
                }
            }
        }

        terrainData.SetAlphamaps(0, 0, splatMapData);
    }
    
    void generateTerrainMesh (int[,] map)
    {
        Vector3[] newVertices = new Vector3[map.Length];
        Vector3[] newNormals = new Vector3[map.Length];
        Vector2[] newUV = new Vector2[map.Length];

        int sizeX = map.GetLength(0);
        int sizeY = map.Length / map.GetLength(0);
        int[] newTriangles = new int[(sizeX - 1) * (sizeY - 1) * 6];

        for ( int x = 0; x < sizeX; x ++)
        {
            for (int z = 0; z < sizeY; z ++)
            {
                var index = x * sizeY + z;
                // Cells are 10 units apart; any nonzero cell rises to 5 and a zero cell stays at
                // 0, so the mesh is stepped rather than graded.
                var vertex = new Vector3(x * 10, map[x,z] != 0 ? 5 : 0, z * 10);

                newVertices[index] = vertex;
                newNormals[index] = Vector3.up;
                newUV[index] = new Vector2(x * sizeX * 0.1f, z * sizeY * 0.1f);
            }
        }

        int tri = 0;
        // Each cell between rows x and x+1 and columns z-1 and z becomes two triangles; with sizeY
        // 3, x 0 and z 1 they are 1, 3, 0 and 1, 4, 3.
        for (int x = 0; x < sizeX - 1; x++){
            for (int z = 1; z < sizeY; z ++)
            {
                newTriangles[tri++] = x * sizeY + z;
                newTriangles[tri++] = x * sizeY + sizeY + z - 1;
                newTriangles[tri++] = x * sizeY + z - 1;

                newTriangles[tri++] = x * sizeY + z;
                newTriangles[tri++] = x * sizeY + sizeY + z;
                newTriangles[tri++] = x * sizeY + sizeY + z - 1;
            }
        }

        Mesh mesh = new Mesh();
        // Needs a MeshFilter and MeshCollider on this object; triangles are assigned after
        // vertices because Unity checks indices against the current vertex count.
        GetComponent<MeshFilter>().mesh = mesh;
        mesh.vertices = newVertices;
        mesh.uv = newUV;
        mesh.normals = newNormals;
        mesh.triangles = newTriangles;

        GetComponent<MeshCollider>().sharedMesh = mesh;
    }
}
