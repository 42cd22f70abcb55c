namespace Assets.Scripts.GamePlay.Globals
{
    /// <summary>
    /// The string-extension form of Helpers.LocalizePattern: "KEY".LocalizePattern(args).
    /// </summary>
    public static class LocalizeExtensions
    {
        public static string LocalizePattern(this string key, params object[] args)
        {
            return Helpers.LocalizePattern(key, args);
        }
    }
}
