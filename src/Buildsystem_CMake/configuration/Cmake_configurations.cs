/*
 * XmlSerializer root for cmake_configurations; each repeated config child element becomes one
 * entry in the Config list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Buildsystem_CMake.configuration
{
    [XmlRoot(ElementName="cmake_configurations")]
    public class Cmake_configurations
    {
        [XmlElement(ElementName="config")]
        public List<Config> Config { get; set; }
    }
}
