// Stand-in for the Prime31 Facebook plug-in: the HTTP verb of a Graph request.

namespace Prime31
{
    public enum HTTPVerb
    {
        GET
    }
}
