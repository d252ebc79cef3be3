/*
 * Global holder of inspector-set tile assets, reached through TilePool.i; a duplicate instance
 * destroys its own GameObject in Awake.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class TilePool : MonoBehaviour
{
    [SerializeField]
    public Tile hand, handBase, handBaseR, handshake, handPressButton, armLine, armBend, pushable, pushableHand, wall, doorClosed, doorOpen,
                    buttonPressed, button, buttonToggle, buttonTogglePressed;

    public bool ButtonMatch(string toMatch)
    {

        // Compares the names of the four button tiles with toMatch and returns true on the first
        // equal name, false if none match.
        TileBase[] buttons = new TileBase[] { buttonPressed, button, buttonToggle, buttonTogglePressed };

        foreach (var b in buttons)
        {
            if(b.name == toMatch)
            {
                return true; 
            }
        }

        return false;
    }

    #region Singleton

    private static TilePool _instance;
    public static TilePool i
    {
        get
        {
            return _instance;
        }
    }

    private void Awake()
    {
        // Keeps the first instance; later ones remove their whole GameObject and leave _instance
        // unchanged.
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
            return;
        }

        _instance = this;
    }
    #endregion
}
