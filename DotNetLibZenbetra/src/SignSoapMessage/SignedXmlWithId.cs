using System.Security.Cryptography.Xml;
using System.Xml;

namespace SignSoapMessage
{
    /// <summary>
    /// SignedXml, ktery najde odkazovany element i podle atributu wsu:Id (WS-Security), nejen
    /// podle Id bez jmenneho prostoru.
    /// </summary>
    class SignedXmlWithId : SignedXml
    {
        public SignedXmlWithId(XmlDocument document) : base(document)
        {
        }

        public override XmlElement GetIdElement(XmlDocument document, string idValue)
        {
            XmlElement element = base.GetIdElement(document, idValue);
            if (element != null)
                return element;

            XmlNamespaceManager ns = new XmlNamespaceManager(document.NameTable);
            ns.AddNamespace("wsu", SoapMessage.WsuNamespace);
            return document.SelectSingleNode("//*[@wsu:Id='" + idValue + "']", ns) as XmlElement;
        }
    }
}
