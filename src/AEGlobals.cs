/// <summary>
/// Static settings shared by the offer code: service URLs, a test flag that fixes credited xu at
/// 2000, the app id used in client ids, and the reference resolution behind SCREEN_RATE.
/// </summary>
public class AEGlobals
{
    public static bool AE_TEST = false;
    public static bool SHOW_WPS = false;

    public static string AE_URL = string.Empty;
    public static string AE_INFO = string.Empty;
    public static float MONEY_RATE = 1;
    public static string appID = "line98";

    public static float SCREEN_RATE = 1f;
    public static float REF_RES_X = 800f;
    public static float REF_RES_Y = 800f;
    public static int MARGIN_LEFT = 5;
    public static int MARGIN_TOP = 1;

    public static string TEXT_HELP = "Hướng dẫn";
    public static string TEXT_AE = string.Empty;
}
