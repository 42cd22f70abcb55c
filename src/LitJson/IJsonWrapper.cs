/*
 * Parameterless factory delegate producing an IJsonWrapper instance on each call.
 */
namespace LitJson
{
    public delegate IJsonWrapper WrapperFactory();
}
