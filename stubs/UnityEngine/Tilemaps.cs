// Stand-in for UnityEngine.Tilemaps: tiles and a tilemap of one-unit cells holding a tile and its
// transform matrix each.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Tilemaps
{
    public class TileBase : ScriptableObject
    {
    }

    public class Tile : TileBase
    {
    }

    public class Tilemap : Behaviour
    {
        [SerializeField] private Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();
        [SerializeField] private Dictionary<Vector3Int, Matrix4x4> matrices = new Dictionary<Vector3Int, Matrix4x4>();

        /// <summary>
        /// Spans the set cells, max exclusive; empty when no cell is set.
        /// </summary>
        public BoundsInt cellBounds
        {
            get
            {
                if (tiles.Count == 0)
                {
                    return new BoundsInt();
                }
                var min = new Vector3Int(tiles.Keys.Min(c => c.x), tiles.Keys.Min(c => c.y), tiles.Keys.Min(c => c.z));
                var max = new Vector3Int(tiles.Keys.Max(c => c.x) + 1, tiles.Keys.Max(c => c.y) + 1, tiles.Keys.Max(c => c.z) + 1);
                return new BoundsInt(min, max);
            }
        }

        public TileBase GetTile(Vector3Int position) => tiles.TryGetValue(position, out TileBase tile) ? tile : null;

        /// <summary>
        /// Resets the cell's matrix; a null tile clears the cell.
        /// </summary>
        public void SetTile(Vector3Int position, TileBase tile)
        {
            matrices.Remove(position);
            if (tile == null)
            {
                tiles.Remove(position);
            }
            else
            {
                tiles[position] = tile;
            }
        }

        public void ClearAllTiles()
        {
            tiles.Clear();
            matrices.Clear();
        }

        public Matrix4x4 GetTransformMatrix(Vector3Int position)
            => matrices.TryGetValue(position, out Matrix4x4 matrix) ? matrix : Matrix4x4.identity;

        /// <summary>
        /// An empty cell keeps no matrix.
        /// </summary>
        public void SetTransformMatrix(Vector3Int position, Matrix4x4 transform)
        {
            if (tiles.ContainsKey(position))
            {
                matrices[position] = transform;
            }
        }

        public Vector3Int WorldToCell(Vector3 worldPosition)
        {
            Vector3 local = worldPosition - transform.position;
            return new Vector3Int((int)Math.Floor(local.x), (int)Math.Floor(local.y), (int)Math.Floor(local.z));
        }

        public Vector3 CellToWorld(Vector3Int cellPosition) => transform.position + cellPosition;
    }
}
