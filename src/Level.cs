/*
 * Holds the data for one level prefab: its display name, an optional info popup that shows while
 * the level is enabled, the required ButtonListener, the hand, element and button tilemaps, and
 * the two hands. Its static Match helpers compare tiles by asset name rather than by reference.
 */
using PetPumpkin.Reusables;
using UnityEngine;
using UnityEngine.Tilemaps;

[RequireComponent(typeof(ButtonListener))]
public class Level : MonoBehaviour
{
    public string levelName;
    [Tooltip("Optional: Will animate in a text the provided text popup when the level is enabled")]
    [SerializeField]
    private HideShowRectTransform infoTextPopup;

    public ButtonListener buttonListener;

    [Header("Tile Maps")]
    [SerializeField]
    public Tilemap handTilemap;
    [SerializeField]
    public Tilemap elementTilemap;
    [SerializeField]
    public Tilemap buttonTilemap;

    [Header("Hands")]
    [SerializeField]
    public HandMovement handLeft;
    [SerializeField]
    public HandMovement handRight;

    void Awake()
    {
        // RequireComponent on the class guarantees a ButtonListener on this object, so this lookup
        // finds one.
        buttonListener = GetComponent<ButtonListener>();
    }

    void OnEnable()
    {
        // The popup is optional. When it is unassigned, enabling or disabling the level changes no
        // UI.
        if(infoTextPopup != null)
            infoTextPopup.Show();
    }

    void OnDisable()
    {
        if(infoTextPopup != null)
            infoTextPopup.Hide();
    }

    /// <summary>
    /// Two different tile objects that share a name count as equal here.
    /// </summary>
    public static bool Match(TileBase tileA, TileBase tileB)
    {
        return tileA.name.Equals(tileB.name);
    }

    /// <summary>
    /// Returns at the first tile whose name matches and returns false for an empty list. For
    /// example, when match is named "wall" and the tiles are named "floor" and "wall", the second
    /// iteration returns true.
    /// </summary>
    public static bool Match(TileBase match, params TileBase[] tiles)
    {
        foreach(TileBase tile in tiles)
        {
            if(tile.name == match.name)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same name scan as the params overload, but against a plain string. An empty array gives
    /// false.
    /// </summary>
    public static bool Match(string match, TileBase[] tiles)
    {
        foreach(TileBase tile in tiles)
        {
            if(tile.name == match)
            {
                return true;
            }
        }
        return false;
    }

    public static bool Match(string match, TileBase tile)
    {
        return tile.name.Equals(match);
    }

    /// <summary>
    /// Utility to check if the position in the tilemap matches the desired tile
    /// </summary>
    /// <param name="tilemap">The tilemap to check in</param>
    /// <param name="pos">The position to check</param>
    /// <param name="tile">The tile to check (will match on name)</param>
    public static bool Match(Tilemap tilemap, Vector3Int pos, TileBase tile)
    {
        var existingTile = tilemap.GetTile(pos);
        // An empty cell or a null tile counts as no match, so names are compared only when both
        // tiles exist.
        if(tile == null || existingTile == null)
        {
            return false;
        }
        return existingTile.name == tile.name;
    }
}
