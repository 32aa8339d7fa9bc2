/*
 * Declares the element kinds, node or link, and a three-state visibility whose values are 1, 0 and
 * -1.
 */
namespace ElbeZa.Entities
{
    public enum ElementType
    {
        NODE,
        LINK
    }

    public enum Visibility
    {
        VISIBLE = 1,
        GREY = 0,
        HIDDEN = -1
    }
}
