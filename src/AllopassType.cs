/// <summary>
/// Allopass payment methods. SMS comes first: it is the default everywhere and what an unknown
/// method name maps to (GameGlobals.StringToAllopassType).
/// </summary>
public enum AllopassType
{
    SMS,
    Audiotel,
    CreditCard,
    Hipay,
    InternetBox,
    InternetPlus,
    Neosurf,
    Paysafecard
}
