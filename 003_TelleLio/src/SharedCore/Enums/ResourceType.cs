/*
 * Media resource kinds, Image as 1 and Video as 2, so a value of 0 has no name.
 */
namespace SharedCore.Enums
{
    public enum ResourceType
    {
		Image = 1,
		Video = 2
    }
}
