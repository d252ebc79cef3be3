/*
 * Keeps an inspector-assigned tilemap and a position-logging flag; its enable and disable handlers
 * do nothing.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class GetGridCoordinate : MonoBehaviour
{
 [SerializeField] private Tilemap tilemap;

 void OnEnable()
    {
    }

    void OnDisable()
    {
    }

    [SerializeField] private bool enableTilemapPositionLog = true;
}
