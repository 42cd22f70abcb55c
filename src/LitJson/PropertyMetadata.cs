/*
 * Pairs a reflected member with its type and an IsField flag.
 */
namespace LitJson
{
    internal struct PropertyMetadata
    {
        public System.Reflection.MemberInfo Info;
        public bool IsField;
        public System.Type Type;
    }
}
