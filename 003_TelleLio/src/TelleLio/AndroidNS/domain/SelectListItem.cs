/*
 * Model for a selectable row: an id and title, plus an optional description, drawable and image
 * file name. The constructor defaults the description and image to null, the file name to empty
 * and Selected to false.
 */
using Android.Graphics.Drawables;
namespace TelleLio.AndroidNS.domain
{
    public class SelectListItem
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public Drawable Image { get; set; }
        public string ImageFileName { get; set; }
        public bool Selected { get; set; }
        public SelectListItem(long pId, string pTitle, string pDesc = null, Drawable pImage = null, string pImageFileName = "")
        {
            Id = pId;
            Title = pTitle;
            Description = pDesc;
            Image = pImage;
            ImageFileName = pImageFileName;
            Selected = false;
        }
    }
}
