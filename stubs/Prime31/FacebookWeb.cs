// Stand-in for the Prime31 Facebook plug-in's web-player component. The game only declares a field
// of this type and never uses it.

namespace Prime31
{
    public class FacebookWeb
    {
    }
}
