namespace FamilyManager2014v2
{
    /// <summary>
    /// a family tile in Page1's list
    /// </summary>
    public class Item
    {
        public string Name { get; set; }
        public string Tip { get; set; }
        public string PictureID { get; set; }
        /// <summary>
        /// This is the image drawn over the tile: info.png, or blank.png when there is no document.
        /// </summary>
        public string PictureIDover { get; set; }
    }
}
