/*
 * XML-serializable types of the device metadata that a WS-Transfer Get returns: the
 * WS-MetadataExchange Metadata and its sections, the Devices Profile ThisDevice, ThisModel,
 * Relationship and Hosted elements, and the WS-Addressing (August 2004) endpoint reference.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace IXVEVO.Web.Services.Standards
{
    internal static class Namespaces
    {
        internal const string MEX = "http://schemas.xmlsoap.org/ws/2004/09/mex";
        internal const string WSDP = "http://schemas.xmlsoap.org/ws/2006/02/devprof";
        internal const string WSA = "http://schemas.xmlsoap.org/ws/2004/08/addressing";
    }

    [Serializable]
    [XmlRoot("Metadata", Namespace = Namespaces.MEX)]
    public class Metadata
    {
        /// <summary>
        /// With no array wrapper, each item is written as a repeated MetadataSection child of
        /// Metadata.
        /// </summary>
        [XmlElement("MetadataSection")]
        public MetadataSection[] MetadataSection;
    }

    [Serializable]
    [XmlType(Namespace = Namespaces.MEX)]
    public class MetadataSection
    {
        /// <summary>
        /// This holds the section's content as raw XML, for example a ThisDevice element serialized
        /// on its own. Dialect tells what kind of content it is.
        /// </summary>
        [XmlAnyElement]
        public XmlElement Item;

        [XmlAttribute(DataType = "anyURI")]
        public string Dialect;
    }

    [Serializable]
    [XmlRoot("Relationship", Namespace = Namespaces.WSDP)]
    public class Relationship
    {
        /// <summary>
        /// Any child elements, such as Hosted entries, are kept here as raw XML.
        /// </summary>
        [XmlAnyElement]
        public XmlElement[] Any;

        [XmlAttribute(DataType = "anyURI")]
        public string Type;
    }

    [Serializable]
    [XmlRoot("Hosted", Namespace = Namespaces.WSDP)]
    public class HostedServiceType
    {
        /// <summary>
        /// Each array item is written as its own EndpointReference element in the addressing
        /// namespace.
        /// </summary>
        [XmlElement("EndpointReference", Namespace = Namespaces.WSA)]
        public EndpointReferenceType[] EndpointReference;

        [XmlElement(DataType = "anyURI")]
        public string ServiceId;
    }

    [Serializable]
    [XmlType(Namespace = Namespaces.WSA)]
    public class EndpointReferenceType
    {
        /// <summary>
        /// With no attribute, Address is written as an Address element in the addressing namespace,
        /// inherited from this type.
        /// </summary>
        public AttributedURI Address;
    }

    [Serializable]
    [XmlType(Namespace = Namespaces.WSA)]
    public class AttributedURI
    {
        /// <summary>
        /// XmlText writes the URI as the element's text, not as a child element.
        /// </summary>
        [XmlText(DataType = "anyURI")]
        public string Value;
    }

    [Serializable]
    [XmlRoot("ThisDevice", Namespace = Namespaces.WSDP)]
    public class ThisDeviceType
    {
        /// <summary>
        /// Plain string fields are written as child elements named after the fields.
        /// </summary>
        public string FirmwareVersion;
        public string SerialNumber;
    }

    [Serializable]
    [XmlRoot("ThisModel", Namespace = Namespaces.WSDP)]
    public class ThisModelType
    {
        [XmlElement(DataType = "anyURI")]
        public string ManufacturerUrl;
        public string ModelNumber;
        [XmlElement(DataType = "anyURI")]
        public string ModelUrl;
    }
}
