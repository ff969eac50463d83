namespace SharedCore.Helper
{
    /// <summary>
    /// One entry of the side menu: title, page or link id, optional drawable name and badge count.
    /// </summary>
    public class MenuItem
    {
        public string Name { get; set; }
        public int Id { get; set; }
        public string IconDrawableName { get; set; }
        public long BadgeCount { get; set; }

        public MenuItem(string pName, int pId, string pIconDrawableName = null)
        {
            Name = pName;
            Id = pId;
            IconDrawableName = pIconDrawableName;
        }
    }
}
