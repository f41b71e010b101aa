/// <summary>
/// Lists gender values with fixed integer codes, using -1 for none.
/// </summary>
public enum VungleGender
{
    None = -1,
    Male = 0,
    Female = 1,
}
