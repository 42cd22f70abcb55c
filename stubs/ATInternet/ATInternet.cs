// Stand-in for the AT Internet analytics plug-in: the game sends page tags and click tags through
// ATInternet.Instance. This stand-in accepts every call and sends, keeps and prints nothing.

public class ATInternet
{
    private static ATInternet _instance;

    public static ATInternet Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ATInternet();
            }
            return _instance;
        }
    }

    private ATInternet()
    {
    }

    /// <summary>
    /// Page tag, e.g. "jouer::competition::selection-round".
    /// </summary>
    public void HitTag(string tag)
    {
    }

    /// <summary>
    /// Page tag with a level-2 site id and one detail value.
    /// </summary>
    public void HitTag(string tag, string level2, string detail)
    {
    }

    /// <summary>
    /// Page tag with a level-2 site id and three detail values (the purchase tags pass the
    /// product id twice and the price).
    /// </summary>
    public void HitTag(string tag, string level2, string detail1, string detail2, string detail3)
    {
    }

    /// <summary>
    /// Click tag, e.g. "jouer::classique::partage-fb".
    /// </summary>
    public void HitClick(string tag)
    {
    }
}
