/*
 * Maps an XML document whose root element is Config onto six string properties for XmlSerializer:
 * a current port plus five numbered port entries, each bound to the child element of the same
 * name.
 */
using System.Xml;

namespace RTorneLor.helper
{
    [System.Xml.Serialization.XmlRoot("Config")]
    public class Config
    {
        [System.Xml.Serialization.XmlElement("currentPort")]
        public string currentPort { get; set; }
        [System.Xml.Serialization.XmlElement("port1")]
        public string port1 { get; set; }
        [System.Xml.Serialization.XmlElement("port2")]
        public string port2 { get; set; }
        [System.Xml.Serialization.XmlElement("port3")]
        public string port3 { get; set; }
        [System.Xml.Serialization.XmlElement("port4")]
        public string port4 { get; set; }
        [System.Xml.Serialization.XmlElement("port5")]
        public string port5 { get; set; }
    }

}
