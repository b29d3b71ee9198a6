/// <summary>
/// Receives the name string of the dropdown button that was clicked.
/// </summary>
public interface IUIDropdownMenu
{
    void DropdownClicked(string buttonClicked);
}
