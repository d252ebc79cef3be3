/*
 * Spawns the configured prefab, unrotated, at any position passed to the static SpawnAtPos event;
 * each enabled spawner adds one listener.
 */
using System;
using UnityEngine;

public class GlobalParticleSpawner : MonoBehaviour
{
    [SerializeField] private GameObject toSpawn;

    public static Action<Vector3> SpawnAtPos;
    
    private void OnEnable()
    {
        SpawnAtPos += OnSpawnAtPos;
    }

    private void OnDisable(){
        SpawnAtPos -= OnSpawnAtPos;
    }    

    private void OnSpawnAtPos(Vector3 pos){
        Instantiate(toSpawn, pos, Quaternion.identity);
    }
}
