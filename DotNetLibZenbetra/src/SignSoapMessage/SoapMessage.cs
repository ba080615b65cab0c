/*
 * Builds a SOAP 1.1 envelope around the element in Body and, when asked, signs it after
 * WS-Security's X.509 token profile. GetXml copies Body into a new document under a soap:Body with
 * a random wsu:Id. A signed message also gets the certificate as a BinarySecurityToken in the
 * Security header, and an XML signature whose one reference names that Id and whose KeyInfo points
 * at the token. Body must be set for every call, Certificate only for signing.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace SignSoapMessage
{
    /// <summary>
    /// SOAP 1.1 obalka s hlavickou WS-Security: BinarySecurityToken s certifikatem a XML podpis
    /// tela (Body), na ktere odkazuje pres wsu:Id.
    /// </summary>
    class SoapMessage
    {
        public const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        public const string WsseNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        public const string WsuNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        private const string TokenValueType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
        private const string TokenEncodingType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";

        /// <summary>Certifikat s privatnim klicem, kterym se podepisuje.</summary>
        public X509Certificate2 Certificate { get; set; }

        /// <summary>Element, ktery se vlozi do tela obalky.</summary>
        public XmlElement Body { get; set; }

        /// <summary>
        /// Sestavi obalku; se signed=true ji podepise zvolenym algoritmem (RSA-SHA256 se SHA-256
        /// otisky, nebo RSA-SHA1 se SHA-1) a exkluzivni kanonizaci.
        /// </summary>
        public XmlElement GetXml(bool signed, SignAlgorithm algorithm)
        {
            // Whitespace nodes are kept because the signature digests them in canonical form, so a
            // receiver has to load the message with whitespace preserved as well.
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            XmlElement envelope = doc.CreateElement("soap", "Envelope", SoapNamespace);
            doc.AppendChild(envelope);
            XmlElement header = doc.CreateElement("soap", "Header", SoapNamespace);
            envelope.AppendChild(header);

            // The Id only has to be unique in the message: "id-" plus the 32 hex digits of a new
            // GUID, with format N dropping the hyphens. The prefix keeps the Id from starting with
            // a digit, which an XML Id value may not do.
            string bodyId = "id-" + Guid.NewGuid().ToString("N");
            XmlElement body = doc.CreateElement("soap", "Body", SoapNamespace);
            SetAttribute(body, "wsu", "Id", WsuNamespace, bodyId);
            body.AppendChild(doc.ImportNode(Body, true));
            envelope.AppendChild(body);

            // An unsigned envelope keeps an empty Header and never reads Certificate, so
            // Certificate may be null in that case.
            if (!signed)
                return envelope;

            XmlElement security = doc.CreateElement("wsse", "Security", WsseNamespace);
            security.SetAttribute("xmlns:wsu", WsuNamespace);
            SetAttribute(security, "soap", "mustUnderstand", SoapNamespace, "1");
            header.AppendChild(security);

            string tokenId = "X509-" + Guid.NewGuid().ToString("N");
            XmlElement token = doc.CreateElement("wsse", "BinarySecurityToken", WsseNamespace);
            token.SetAttribute("EncodingType", TokenEncodingType);
            token.SetAttribute("ValueType", TokenValueType);
            SetAttribute(token, "wsu", "Id", WsuNamespace, tokenId);
            token.InnerText = Convert.ToBase64String(Certificate.RawData);
            security.AppendChild(token);

            bool sha256 = algorithm == SignAlgorithm.SHA256;
            SignedXmlWithId signedXml = new SignedXmlWithId(doc);
            // GetRSAPrivateKey gives null for a certificate without an RSA private key, and
            // ComputeSignature then throws.
            signedXml.SigningKey = Certificate.GetRSAPrivateKey();
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            signedXml.SignedInfo.SignatureMethod = sha256 ? SignedXml.XmlDsigRSASHA256Url : SignedXml.XmlDsigRSASHA1Url;

            // ComputeSignature resolves "#"+bodyId through SignedXmlWithId.GetIdElement, because
            // base SignedXml only matches Id attributes with no namespace, not wsu:Id.
            Reference reference = new Reference("#" + bodyId);
            reference.DigestMethod = sha256 ? SignedXml.XmlDsigSHA256Url : SignedXml.XmlDsigSHA1Url;
            // Exclusive canonicalization leaves out namespace declarations that the Body does not
            // use, so the digest does not change with the Envelope around it.
            reference.AddTransform(new XmlDsigExcC14NTransform());
            signedXml.AddReference(reference);

            // KeyInfo odkazuje na BinarySecurityToken (SecurityTokenReference).
            XmlElement tokenReference = doc.CreateElement("wsse", "SecurityTokenReference", WsseNamespace);
            XmlElement tokenLink = doc.CreateElement("wsse", "Reference", WsseNamespace);
            tokenLink.SetAttribute("URI", "#" + tokenId);
            tokenLink.SetAttribute("ValueType", TokenValueType);
            tokenReference.AppendChild(tokenLink);
            signedXml.KeyInfo = new KeyInfo();
            signedXml.KeyInfo.AddClause(new KeyInfoNode(tokenReference));

            // The Signature element is built apart from doc and is imported only afterwards, so
            // adding it to Security does not alter the Body that was digested.
            signedXml.ComputeSignature();
            security.AppendChild(doc.ImportNode(signedXml.GetXml(), true));

            return envelope;
        }

        /// <summary>
        /// The attribute made here carries a prefix and a namespace, giving a real wsu:Id or
        /// soap:mustUnderstand; XmlElement.SetAttribute(name, value) would give one with no
        /// namespace.
        /// </summary>
        private static void SetAttribute(XmlElement element, string prefix, string localName, string namespaceUri, string value)
        {
            XmlAttribute attribute = element.OwnerDocument.CreateAttribute(prefix, localName, namespaceUri);
            attribute.Value = value;
            element.Attributes.Append(attribute);
        }
    }
}
