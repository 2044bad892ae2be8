/// <summary>
/// Named options a level object can switch between by index.
/// </summary>
public interface ILevelLayerOptions
{
    string[] GetOptions();
    int GetCurrentOption();
    void ApplyOption(int option);
}
