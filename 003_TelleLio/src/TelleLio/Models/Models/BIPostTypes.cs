namespace TelleLio.Models.Models
{
    /// <summary>
    /// Post kinds by their PostTypes codes; Image is another name for Photo.
    /// </summary>
    public enum BIPostTypes : long
    {
        Photo = 1,
        Image = Photo,
        Video = 2,
        Blog = 3,
        Promo = 4,
        Push = 5
    }
}
