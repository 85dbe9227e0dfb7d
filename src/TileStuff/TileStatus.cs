/*
 * Four tile states, numbered by position: empty 0, farm 1, furniture 2, invalid 3.
 */
namespace TileStuff
{
    public enum TileStatus
    {
        empty, farm, furniture, invalid
    }
}
