namespace IXTADOR.Shared.Services.General
{
    /// <summary>
    /// Specifies that a class can be selected from a list. 
    /// </summary>
    public interface ISelectableListItem
    {
        /// <summary>
        /// Indicates if a class representing an item in a list is selected.
        /// </summary>
        bool IsSelected { get; set; }
    }
}
