namespace TelleLio.Models.Models
{
    /// <summary>
    /// One block of a block-slot template.
    /// </summary>
    public class BIBlockSlotTemplateItem
    {
    }
}
