/*
 * Static lookups on Terrain.activeTerrain read the texture weights of a single alphamap cell and
 * pick the dominant layer. The world-position overloads convert a point through the terrain's
 * position and size, while the Vector2 overloads take alphamap indices directly. GetMainTexture
 * returns the index of the largest weight.
 */
using UnityEngine;

public class TerrainSurface : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public static float[] GetTextureMix(Vector3 worldPos)
    {
        Terrain terrain = Terrain.activeTerrain;
        TerrainData terrainData = terrain.terrainData;

        Vector3 terrainPosition = terrain.transform.position;
        // Converts a world point to an alphamap index. For example, a terrain at x 0 with size
        // 1000 and alphamap width 512 maps world x 250 to 128; the cast truncates toward zero.
        int mapX = (int)(((worldPos.x - terrainPosition.x) / terrainData.size.x) * terrainData.alphamapWidth);
        int mapZ = (int)(((worldPos.z - terrainPosition.z) / terrainData.size.z) * terrainData.alphamapHeight);

        // Reads a 1×1 block, so the array is [1, 1, layerCount].
        float[,,] splatMapData = terrainData.GetAlphamaps(mapX, mapZ, 1, 1);

        // GetUpperBound(2) + 1 is the number of layers.
        float[] cellMix = new float[splatMapData.GetUpperBound(2) + 1];

        for (int i = 0; i < cellMix.Length; i++){
            cellMix[i] = splatMapData[0, 0, i];
        }
        return cellMix;
    }
    public static float[] GetTextureMix(Vector2 index)
    {
        Terrain terrain = Terrain.activeTerrain;
        TerrainData terrainData = terrain.terrainData;

        // Fractional indices are truncated.
        int mapX =(int) index.x;
        int mapZ = (int)index.y;


        float[,,] splatMapData = terrainData.GetAlphamaps(mapX, mapZ, 1, 1);

        float[] cellMix = new float[splatMapData.GetUpperBound(2) + 1];

        for (int i = 0; i < cellMix.Length; i++){
            cellMix[i] = splatMapData[0, 0, i];
        }
        return cellMix;
    }
    public static int GetMainTexture(Vector3 worldPos)
    {

        var mix = GetTextureMix(worldPos);

        // Starting at 0 with a strict comparison means ties keep the lowest index, and a cell
        // whose weights are all zero returns 0.
        float maxMix = 0;
        int maxIndex = 0;

        for(int n = 0; n < mix.Length; n++)
        {

            if(mix[n] > maxMix)
            {
                maxIndex = n;
                maxMix = mix[n];
            }

        }


        return maxIndex;
    }
    public static int GetMainTexture(Vector2 index)
    {

        var mix = GetTextureMix(index);

        float maxMix = 0;
        int maxIndex = 0;

        for(int n = 0; n < mix.Length; n++)
        {

            if(mix[n] > maxMix)
            {
                maxIndex = n;
                maxMix = mix[n];
            }

        }


        return maxIndex;
    }
}
