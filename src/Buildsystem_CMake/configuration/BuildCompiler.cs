/*
 * XML mapping for one compiler entry, named by its name attribute.
 */
using System.Xml.Serialization;

namespace Buildsystem_CMake.configuration
{
    [XmlRoot(ElementName="BuildCompiler")]
    public class BuildCompiler
    {
        [XmlAttribute(AttributeName="name")]
        public string Name { get; set; }
    }
}
