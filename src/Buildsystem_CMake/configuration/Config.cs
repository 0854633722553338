/*
 * XmlSerializer mapping for one config element: BuildArch and BuildImpl attributes plus repeated
 * BuildCompiler children, the same fields ProcessType holds.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Buildsystem_CMake.configuration
{
    [XmlRoot(ElementName="config")]
    public class Config
    {
        [XmlElement(ElementName="BuildCompiler")]
        public List<BuildCompiler> BuildCompiler { get; set; }
        [XmlAttribute(AttributeName="BuildArch")]
        public string BuildArch { get; set; }
        [XmlAttribute(AttributeName="BuildImpl")]
        public string BuildImpl { get; set; }
    }
}
