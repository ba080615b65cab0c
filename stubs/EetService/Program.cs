// STAND-IN for the EET 2.0 service (Elektronicka evidence trzeb), which can't be had here.
// A small working replacement: it listens on http://127.0.0.1:PORT/, checks the SOAP envelope's
// signature against its BinarySecurityToken, that the signing certificate belongs to eic_popl,
// and the Trzba fields, and answers with a signed Odpoved (Hlavicka, Potvrzeni or Chyba,
// Varovani) and an X-Global-Transaction-Id header.
//
// usage: EetService.exe PORT CERT.pfx PASSWORD   (the certificate that signs the answers)
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using SignSoapMessage;

namespace EetService
{
    class Program
    {
        const string EetNamespace = "http://fs.gov.cz/eet/schema/v4";

        static void Main(string[] args)
        {
            X509Certificate2 certificate = new X509Certificate2(args[1], args[2], X509KeyStorageFlags.Exportable);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("ready");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string request = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                byte[] answer = Encoding.UTF8.GetBytes(Answer(request, certificate).OuterXml);
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.Headers.Add("X-Global-Transaction-Id", Guid.NewGuid().ToString("N").Substring(0, 16));
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        static XmlElement Answer(string request, X509Certificate2 certificate)
        {
            XmlDocument answer = new XmlDocument();
            XmlElement odpoved = answer.CreateElement("eet", "Odpoved", EetNamespace);
            answer.AppendChild(odpoved);
            XmlElement hlavicka = Child(odpoved, "Hlavicka");
            bool test = false;
            try
            {
                XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
                doc.LoadXml(request);
                XmlElement header = Single(doc, "Hlavicka", 3);
                XmlElement data = Single(doc, "Data", 3);
                hlavicka.SetAttribute("uuid_zpravy", header.GetAttribute("uuid_zpravy"));
                test = header.GetAttribute("overeni") == "true";

                CheckSignature(doc, data.GetAttribute("eic_popl"));
                if (!Guid.TryParse(header.GetAttribute("uuid_zpravy"), out Guid uuid))
                    throw new EetException(3, "Neplatny uuid_zpravy.");
                DateTimeOffset sent = Date(header, "dat_odesl");
                DateTimeOffset sale = Date(data, "dat_trzby");
                Check(data, "eic_popl", @"^CZ[0-9]{8,10}$");
                Check(data, "id_jednotky", @"^[1-9][0-9]{0,8}$");
                Check(data, "id_pokl", @"^[0-9a-zA-Z\.,:;/#\-_ ]{1,20}$");
                Check(data, "porad_cis", @"^[0-9a-zA-Z\.,:;/#\-_ ]{1,25}$");
                foreach (string amount in new[] { "celk_trzba", "urceno_cerp_zuct", "cerp_zuct" })
                    if (amount == "celk_trzba" || data.HasAttribute(amount))
                        Check(data, amount, @"^((0|-?[1-9][0-9]{0,7})\.[0-9]{2})$");

                hlavicka.SetAttribute("dat_prij", DateTimeOffset.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture));
                XmlElement potvrzeni = Child(odpoved, "Potvrzeni");
                potvrzeni.SetAttribute("pok", Pok(data));
                if (test)
                    potvrzeni.SetAttribute("test", "true");
                if (sale > sent)
                    Child(odpoved, "Varovani", "4", "Datum a cas trzby je novejsi nez datum a cas odeslani zpravy.");
                else if (sent - sale > TimeSpan.FromDays(5))
                    Child(odpoved, "Varovani", "5", "Datum a cas trzby je vyrazne v minulosti.");
            }
            catch (Exception ex)
            {
                hlavicka.SetAttribute("dat_odmit", DateTimeOffset.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture));
                XmlElement chyba = Child(odpoved, "Chyba");
                chyba.SetAttribute("kod", (ex as EetException)?.Code.ToString() ?? "-1");
                if (test)
                    chyba.SetAttribute("test", "true");
                chyba.InnerText = ex.Message;
            }
            return new SoapMessage { Certificate = certificate, Body = odpoved }.GetXml(true, SignAlgorithm.SHA256);
        }

        /// <summary>
        /// The signature must verify with the key of the BinarySecurityToken, cover the Body, and
        /// the certificate must be the taxpayer's (its subject names eic_popl).
        /// </summary>
        static void CheckSignature(XmlDocument doc, string eicPopl)
        {
            try
            {
                X509Certificate2 signer = new X509Certificate2(Convert.FromBase64String(Single(doc, "BinarySecurityToken", 4).InnerText.Trim()));
                SignedXmlWithId signedXml = new SignedXmlWithId(doc);
                signedXml.LoadXml(Single(doc, "Signature", 4));
                XmlElement body = Single(doc, "Body", 4);
                bool bodySigned = signedXml.SignedInfo.References.Count == 1 &&
                    ((Reference)signedXml.SignedInfo.References[0]).Uri == "#" + body.GetAttribute("Id", SoapMessage.WsuNamespace);
                if (!bodySigned || !signedXml.CheckSignature(signer.PublicKey.Key))
                    throw new EetException(4, "Neplatny podpis SOAP zpravy.");
                if (!signer.Subject.Contains(eicPopl))
                    throw new EetException(6, "EIC poplatnika se neshoduje s certifikatem.");
            }
            catch (CryptographicException ex)
            {
                throw new EetException(4, "Neplatny podpis SOAP zpravy: " + ex.Message);
            }
        }

        /// <summary>
        /// The confirmation code is derived from the sale: a SHA-256 of its identifying fields,
        /// written as 8-4-4-4-12-2 hexadecimal groups.
        /// </summary>
        static string Pok(XmlElement data)
        {
            // The real service assigns its own code to each sale it accepts. This stub instead
            // takes a SHA-256 of these six fields joined with "|", so sending the same sale again
            // gives the same code. The 8-4-4-4-12-2 groups use 34 of the hash's 64 hex digits.
            string sale = string.Join("|", data.GetAttribute("eic_popl"), data.GetAttribute("id_jednotky"), data.GetAttribute("id_pokl"),
                                      data.GetAttribute("porad_cis"), data.GetAttribute("dat_trzby"), data.GetAttribute("celk_trzba"));
            string hex = BitConverter.ToString(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(sale))).Replace("-", "").ToLowerInvariant();
            return string.Join("-", hex.Substring(0, 8), hex.Substring(8, 4), hex.Substring(12, 4), hex.Substring(16, 4), hex.Substring(20, 12), hex.Substring(32, 2));
        }

        static XmlElement Single(XmlDocument doc, string localName, int code)
        {
            XmlNodeList nodes = doc.SelectNodes("//*[local-name()='" + localName + "']");
            if (nodes.Count != 1)
                throw new EetException(code, "Zprava neobsahuje prave jeden element " + localName + ".");
            return (XmlElement)nodes[0];
        }

        static void Check(XmlElement element, string attribute, string pattern)
        {
            if (!Regex.IsMatch(element.GetAttribute(attribute), pattern))
                throw new EetException(3, "Neplatna hodnota " + attribute + ": \"" + element.GetAttribute(attribute) + "\"");
        }

        static DateTimeOffset Date(XmlElement element, string attribute)
        {
            Check(element, attribute, @"^\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2}[+-]\d{2}:\d{2}$");
            return DateTimeOffset.Parse(element.GetAttribute(attribute), CultureInfo.InvariantCulture);
        }

        static XmlElement Child(XmlElement parent, string name, string warningCode = null, string text = null)
        {
            XmlElement child = parent.OwnerDocument.CreateElement("eet", name, EetNamespace);
            if (warningCode != null)
            {
                child.SetAttribute("kod_varov", warningCode);
                child.InnerText = text;
            }
            parent.AppendChild(child);
            return child;
        }
    }

    class EetException : Exception
    {
        public readonly int Code;

        public EetException(int code, string message) : base(message)
        {
            Code = code;
        }
    }
}
