// Stand-in for the Prime31 Facebook plug-in: who may see what the app posts, asked for with the
// publish permissions.

namespace Prime31
{
    public enum FacebookSessionDefaultAudience
    {
        Everyone
    }
}
