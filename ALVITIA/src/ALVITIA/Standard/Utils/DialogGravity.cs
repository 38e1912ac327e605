/*
 * Names three vertical placements: center, top and bottom.
 */
namespace ALVITIA.Standard.Utils
{
    public enum DialogGravity
    {
        Center,
        Top,
        Bottom,
    }
}
