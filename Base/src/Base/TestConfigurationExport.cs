/*
 * Holds a test description config, a pipeline config and calibrations as public fields, so
 * XmlSerializer can write them as one document.
 */
using System.Xml.Serialization; 

namespace Base
{
    public class TestConfigurationExport 
    { 
        public DBTestDescriptionConfig TestDescriptionConfig;
        public DBPipelineConfiguration PipelineConfig;

        // default constructor for XML serialization
        public TestConfigurationExport()
        { 
        }

        public SerializableList<DBCalibrationItem> Calibrations;
    } 
}
