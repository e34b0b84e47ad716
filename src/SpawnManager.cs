/*
 * Fills tilemap cells with randomly chosen prefabs and registers each instance with Mirror's
 * NetworkServer so it is replicated to clients.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using Mirror;

public class SpawnManager : NetworkBehaviour
{
    [SerializeField]
    private List<Tilemap> tilemaps = new List<Tilemap>();

    [SerializeField]
    private List<GameObject> prefabsToSpawn = new List<GameObject>();

    [Range(0, 1)]
    [SyncVar][SerializeField]
    private float spawnProbability = 0.5f;

    public void SpawnObjects()
    {
        // The slider value is scaled by 0.01, so the default 0.5 gives each tiled cell a 0.005
        // chance of spawning.
        float probability = spawnProbability * 0.01F;
        if ((prefabsToSpawn != null) && (tilemaps != null))
        {
            foreach (Tilemap tilemap in tilemaps)
            {
                BoundsInt bounds = tilemap.cellBounds;
                // Walks every cell in cellBounds at z 0: with x at -2 and size 5, x runs from -2
                // to 2.
                for (int x = bounds.x; x < bounds.x + bounds.size.x; x++)
                {
                    for (int y = bounds.y; y < bounds.y + bounds.size.y; y++)
                    {
                        Vector3Int cellPosition = new Vector3Int(x, y, 0);
                        Vector3 worldPosition = tilemap.GetCellCenterWorld(cellPosition);

                        if (tilemap.GetTile(cellPosition) != null && Random.value < probability)
                        {
                            GameObject prefabToSpawn = prefabsToSpawn[Random.Range(0, prefabsToSpawn.Count)];
                            // NetworkServer.Spawn works only while the server is active; each
                            // tiled cell gets at most one instance, placed at the cell centre.
                            NetworkServer.Spawn(Instantiate(prefabToSpawn, worldPosition, Quaternion.identity));
                        }
                    }
                }
            }
        }
    }
}
