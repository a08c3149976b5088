using System.Collections.Generic;

namespace DF
{
    /// <summary>
    /// List of definitions; positions in it are the indices EventStatus uses for its per-event
    /// arrays.
    /// </summary>
    [System.Serializable]
    public class EventDefinitionList : List<EventDefinition>
    {

        /// <summary>
        /// Returns true if an ED already exists with this name.
        /// </summary>
        /// <returns>
        /// true if an ED with the given name already exists.
        /// </returns>
        /// <param name="inName">
        /// Trimmed text name of ED you are asking about
        /// </param>
        public bool Contains(string inName)
        {
            // Exact, case-sensitive name match; the caller is expected to trim the name
            // beforehand.
            foreach (EventDefinition ed in this)
            {
                if (ed.Name == inName)
                    return true;
            }
            return false;
        }
    }
}
