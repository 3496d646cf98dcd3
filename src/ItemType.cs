public enum ItemType
{
    /// <summary>
    /// Total counts the real types and is not itself an item.
    /// </summary>
    Red, Blue, Purple, Total
}
