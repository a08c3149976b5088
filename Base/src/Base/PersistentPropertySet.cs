/*
 * Gives a string-keyed, string-valued SerializableDictionary its own type, adding no members.
 */
namespace Base
{
    public class PersistentPropertySet : SerializableDictionary<string, string>
    {

        public PersistentPropertySet()
        {
        }
    }
}
