namespace AltaBex.Models
{
    /// <summary>
    /// An entry of a drop-down list: the value it stands for and the text shown.
    /// </summary>
    public class ItemData
    {
        public object value { get; set; }
        public string description { get; set; }
    }
}
