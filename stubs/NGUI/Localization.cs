// Stand-in for NGUI's Localization: the current language; there are no string tables, so a key stands for itself.
public class Localization
{
    static Localization mInstance;

    public static Localization instance
    {
        get
        {
            if (mInstance == null) mInstance = new Localization();
            return mInstance;
        }
    }

    public string currentLanguage = "English";

    public static string Localize(string key)
    {
        return key;
    }
}
