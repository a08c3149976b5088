/*
 * Holds the event definitions of a file together with their count.
 */
namespace DF.HPFInterface
{
    public class EventDefinitionChunk
    {
        public long NumberOfDefinitions;

        public EventDefinitionData[] EventDefinitions;
    }
}
