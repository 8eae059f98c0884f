/*
 * Device groups, parsed by exact member name from the group_type column.
 */
namespace SelfUI.Enums
{
    public enum GROUP_TYPES
    {
        FENMERIX,
        OBSANOR,
        VELVALIN,
        ATTRACTIVE,
        BELSAVIA,
        RED,
        GLOVE,
        SYLARIO,
        MELRIRIX,
        CARIBOU,
    }
}
