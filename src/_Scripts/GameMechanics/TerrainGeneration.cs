/*
 * Paints the attached terrain's texture layers from height and slope, fills a grass detail layer
 * where the land layer dominates, and culls trees that stand too low or too steep. Start runs up
 * to three passes in a fixed order, each switched by an inspector flag: splat map, then detail
 * map, then tree removal. The detail pass reads texture weights back through TerrainSurface, which
 * queries Terrain.activeTerrain, so it sees the weights the splat pass has just written when both
 * run. Layer 0 is used below the beach, layer 1 above it and layer 2 on cliffs.
 */
using System.Collections;
using UnityEngine;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;

public class TerrainGeneration : MonoBehaviour{

    /// <summary>
    /// World-unit height at the middle of the sand-to-land blend, which spans beachHeight ±
    /// beachSize.
    /// </summary>
    public float beachHeight;//set beach start height
    public float beachSize;
    /// <summary>
    /// Slope limit in degrees, matching what GetSteepness returns; the splat pass and the tree pass
    /// both use it.
    /// </summary>
    public float cliffSteepness;
    public int detailGrassDensity;
    public float treeHeight;
    public bool GenerateSplatMap, GenerateDetailMap, UpdateTrees;

    // Start is called before the first frame update
    void Start()
    {
        if (GenerateSplatMap)
            this.SplatMap();
        if (GenerateDetailMap)
            this.DetailMap();
        if (UpdateTrees)
            this.RemoveTrees();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Classifies every alphamap cell by slope first, then by height. For example, with beachHeight
    /// 10 and beachSize 2, height 7 gives full layer 0, and height 9 gives t = (9-8)/4 = 0.25, so
    /// layer 0 gets 0.75 and layer 1 gets 0.25. Height 13 gives full layer 1. A height of exactly 8
    /// or 12 fails both strict tests and also gets full layer 1.
    /// </summary>
    void SplatMap()
    {
        TerrainData terrainData = this.GetComponent<Terrain>().terrainData;//gets data from the terrain atteched to the script or this gameobject

        float[,,] splatMapData = new float[terrainData.alphamapWidth, terrainData.alphamapHeight, terrainData.alphamapLayers];

        for (int y = 0; y < terrainData.alphamapHeight; y++)
        {
            for (int x = 0; x < terrainData.alphamapWidth; x++)
            {
                // Cell coordinates normalised to 0..1 (never reaching 1), so they can be scaled to
                // heightmap indices and passed to GetSteepness.
                float y_01 = (float)y / terrainData.alphamapHeight;
                float x_01 = (float)x / terrainData.alphamapWidth;

                float height = terrainData.GetHeight(Mathf.RoundToInt(y_01 * terrainData.heightmapHeight), Mathf.RoundToInt(x_01 * terrainData.heightmapWidth));

                float steepness = terrainData.GetSteepness(y_01, x_01);

                // Only indices 0 to 2 are written, so the terrain needs at least three layers; any
                // further layers stay at 0.
                float[] splat = new float[terrainData.alphamapLayers];

                if (steepness > cliffSteepness)
                {
                    splat[0] = 0;
                    splat[1] = 0;
                    splat[2] = 1;
                }
                else if (height < beachHeight - beachSize)
                {
                    splat[0] = 1;
                    splat[1] = 0;
                    splat[2] = 0;
                }
                else if (height > beachHeight - beachSize && height < beachHeight + beachSize)
                {
                    splat[0] = Mathf.Lerp(1, 0, (height - (beachHeight - beachSize)) / (beachHeight + beachSize - (beachHeight - beachSize)));
                    splat[1] = Mathf.Lerp(0, 1, (height - (beachHeight - beachSize)) / (beachHeight + beachSize - (beachHeight - beachSize)));
                    splat[2] = 0;
                }
                else
                {
                    splat[0] = 0;
                    splat[1] = 1;
                    splat[2] = 0;
                }


                // Divides by the total so the cell's weights add up to 1. Every branch above
                // already sums to 1, so this keeps that true if the branches change.
                float total = splat.Sum();

                for (int i = 0; i < terrainData.alphamapLayers; i++)
                {
                    splat[i] /= total;
                    splatMapData[x, y, i] = splat[i];
                }

            }

        }
        

        // Writes the whole map in one call, starting at alphamap origin (0, 0).
        terrainData.SetAlphamaps(0, 0, splatMapData);
    }

    void DetailMap()
    {
        TerrainData terrainData = this.GetComponent<Terrain>().terrainData;//gets data from the terrain atteched to the script or this gameobject
        // Keeps the current detail resolution and sets 8 as the resolution per patch.
        terrainData.SetDetailResolution(terrainData.detailResolution, 8);
        var detailMap = new int[terrainData.detailResolution, terrainData.detailResolution];


        for (int y = 0; y < terrainData.detailResolution; y++)
        {
            for (int x = 0; x < terrainData.detailResolution; x++)
            {
                // Maps a detail cell to an alphamap cell with integer division. For example,
                // detail resolution 1024 and alphamap 512 turn index 10 into 10*512/1024 = 5.
                // Passing a Vector2 selects the index overload rather than the world-position one.
                var mainTexture = TerrainSurface.GetMainTexture(new Vector2(y * terrainData.alphamapHeight / terrainData.detailResolution, x * terrainData.alphamapWidth / terrainData.detailResolution));

                // Layer 1 is the land layer painted by SplatMap, so grass only goes where land
                // outweighs sand and cliff.
                if (mainTexture == 1)
                {
                    detailMap[x, y] = detailGrassDensity;
                }
                else
                {
                    detailMap[x, y] = 0;
                }



            }

        }

        // Writes into detail prototype 0, so the terrain needs at least one detail prototype.
        terrainData.SetDetailLayer(0, 0, 0, detailMap);
    }

    void RemoveTrees()
    {
        var terrainData = this.GetComponent<Terrain>().terrainData;
        var terrain = this.GetComponent<Terrain>();

        var treeList = new ArrayList(); 
        // Builds a list of the trees to keep; the rejected trees are simply not copied.
        for (int i = 0; i < terrainData.treeInstances.Length; i++)//loop through
        {
            TreeInstance tree = terrainData.treeInstances[i];
            Vector3 treePosition = tree.position;
            // Tree positions are stored normalised to 0..1 per axis, so they are scaled by the
            // terrain size and offset by its position to get world space.
            treePosition = terrain.transform.position + new Vector3(treePosition.x * terrainData.size.x, treePosition.y * terrainData.size.y, treePosition.z * terrainData.size.z);

            Vector3 normalisedLocation = GetNormalizedTerrainPosition(terrain, treePosition);
            // GetSteepness takes normalised x and z, which is why the world position is mapped
            // back through GetNormalizedTerrainPosition.
            float steepness = terrainData.GetSteepness(normalisedLocation.x, normalisedLocation.z);
            // Removes trees below treeHeight, or at or above cliffSteepness. SplatMap paints cliff
            // only above the limit, so a tree at exactly the limit is removed from ground not
            // painted as cliff.
            if (terrain.SampleHeight(treePosition) < treeHeight || steepness >= cliffSteepness)
            {
                //do nothing

            }
            else//add the rest to the list
            {
                treeList.Add(tree);

            }
               

        }
        // Replaces every tree instance with the kept set.
        terrainData.treeInstances = (TreeInstance[])treeList.ToArray(typeof(TreeInstance));
        terrain.Flush();
    }

    /// <summary>
    /// Reverses the mapping used for trees: InverseLerp clamps each axis to 0..1, and y is always
    /// returned as 0.
    /// </summary>
    Vector3 GetNormalizedTerrainPosition(Terrain terrain,Vector3 worldPos)
    {
        worldPos -= terrain.transform.position;
        return new Vector3(Mathf.InverseLerp(0f, terrain.terrainData.size.x, worldPos.x), 0f, Mathf.InverseLerp(0f, terrain.terrainData.size.z, worldPos.z));

    }
}
