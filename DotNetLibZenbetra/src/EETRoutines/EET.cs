/*
 * Sends one sales record to the EET service and reports the outcome as a string. OdesliTrzbu
 * validates and normalizes its string inputs, builds a Trzba body with Hlavicka and Data elements,
 * and has it wrapped and signed with a certificate looked up by thumbprint. It posts the envelope
 * over HTTPS and turns the Odpoved reply into a semicolon-separated KEY="value" string. Every
 * exception inside OdesliTrzbu is caught and returned as a KOD="-2000" string rather than thrown.
 * Its finally block restores the thread's UI culture and archives whatever request and response
 * XML was produced. CallWebService switches the process-wide ServicePointManager.SecurityProtocol
 * for the duration of the call, so other threads in the same process see that setting meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using SignSoapMessage;

namespace EETRoutines
{
    /// <summary>
    /// Klient sluzby Elektronicke evidence trzeb (EET) pro zasilani trzeb online.
    /// </summary>
    public class EET
    {
        // XML namespace definition for messages
        public const string EetNamespace = "http://fs.gov.cz/eet/schema/v4";
        /// <summary>
        /// Sent as the SOAPAction HTTP header in CallWebServiceCore.
        /// </summary>
        public const string SoapActionValue = "http://fs.gov.cz/eet/OdeslaniTrzby";

        /// <summary>Maximalni velikost odesilane SOAP obalky v bajtech.</summary>
        private const int MaxMessageBytes = 12000;

        /// <summary>Kod chyby vracejici se pri selhani zpracovani nebo komunikace.</summary>
        private const string LocalErrorCode = "-2000";

        /// <summary>
        /// Matched after NormalizeEic strips spaces and upper-cases, so "cz 12345678" becomes
        /// "CZ12345678" and passes.
        /// </summary>
        private static readonly Regex RxEic = new Regex(@"^CZ[0-9]{8,10}$", RegexOptions.CultureInvariant);
        /// <summary>
        /// A leading 1-9 plus at most eight more digits limits the value to 1..999999999; "0" and
        /// "0123" fail.
        /// </summary>
        private static readonly Regex RxIdJednotky = new Regex(@"^[1-9][0-9]{0,8}$", RegexOptions.CultureInvariant);
        /// <summary>
        /// id_pokl is matched untrimmed and space is allowed, so leading or trailing spaces pass
        /// and are sent as given, up to 20 characters in total.
        /// </summary>
        private static readonly Regex RxIdPokl = new Regex(@"^[0-9a-zA-Z\.,:;/#\-_ ]{1,20}$", RegexOptions.CultureInvariant);
        /// <summary>
        /// Same character set as id_pokl but up to 25 characters; also matched untrimmed.
        /// </summary>
        private static readonly Regex RxPoradCis = new Regex(@"^[0-9a-zA-Z\.,:;/#\-_ ]{1,25}$", RegexOptions.CultureInvariant);
        /// <summary>
        /// An ISO date starts with the year, e.g. "2016-09-01 15:18:50".
        /// </summary>
        private static readonly Regex RxIsoDatum = new Regex(@"^\s*[0-9]{4}-", RegexOptions.CultureInvariant);

        ////////////////
        // Static Methods
        ////////////////

        /// <summary>
        /// Odeslani jedne trzby do EET.
        /// </summary>
        /// <param name="eetUrl">Adresa sluzby EET (test/produkce).</param>
        /// <param name="timeout">Casovy limit v ms (neplatna hodnota = 4000 ms).</param>
        /// <param name="saveXMLsTo">Adresar pro archivaci odeslane a obdrzene XML zpravy ("" = nearchivovat).</param>
        /// <param name="certThumbprint">Otisk (thumbprint) certifikatu v ulozisti Windows (CurrentUser My a LocalMachine My), kterym se podepisuje zprava.</param>
        /// <param name="overeni">1 = overovaci rezim odeslani.</param>
        /// <param name="prvnizaslani">1 = prvni zaslani trzby.</param>
        /// <param name="eic_popl">EIC poplatnika odesilajiciho trzbu (CZ + 8-10 cislic).</param>
        /// <param name="eic_poverujiciho">EIC poverujiciho poplatnika ("" = zadny).</param>
        /// <param name="povereni_vice_popl">Hodnota atributu povereni_vice_popl ("" = atribut se nepouzije).</param>
        /// <param name="id_jednotky">Oznaceni provozovny (cislo 1 az 999999999).</param>
        /// <param name="id_pokl">Oznaceni pokladniho zarizeni.</param>
        /// <param name="porad_cis">Poradove cislo uctenky.</param>
        /// <param name="dat_trzby">Datum a cas trzby; bez offsetu se predpoklada lokalni casove pasmo.</param>
        /// <param name="celk_trzba">Celkova castka trzby.</param>
        /// <param name="urceno_cerp_zuct">Castka urcena k naslednemu cerpani nebo zuctovani ("" = atribut se nepouzije).</param>
        /// <param name="cerp_zuct">Castka nasledneho cerpani nebo zuctovani ("" = atribut se nepouzije).</param>
        /// <returns>
        /// POK="&lt;kontrolni kod&gt;";TEST="&lt;1|0&gt;";DAT_PRIJ="&lt;datetime&gt;";UUID="&lt;uuid&gt;";TXID="&lt;tx id&gt;";INFO=&lt;zprava&gt;
        /// nebo
        /// KOD="&lt;kod&gt;";TEST="&lt;1|0&gt;";UUID="&lt;uuid&gt;";TXID="&lt;tx id&gt;";INFO=&lt;zprava&gt;
        /// nebo pri chybe zpracovani
        /// KOD="-2000";INFO=&lt;zprava&gt;
        /// </returns>
        public static string OdesliTrzbu(
            string eetUrl,
            string timeout,
            string saveXMLsTo,
            string certThumbprint,
            string overeni,
            string prvnizaslani,
            string eic_popl,
            string eic_poverujiciho,
            string povereni_vice_popl,
            string id_jednotky,
            string id_pokl,
            string porad_cis,
            string dat_trzby,
            string celk_trzba,
            string urceno_cerp_zuct,
            string cerp_zuct)
        {
            // Declared outside the try so the finally block can archive them after a failure;
            // requestXml stays null if preparation fails before signing.
            string requestXml = null;
            // Stays null when no response body was obtained, including HTTP error statuses whose
            // body only goes into the exception message.
            string responseXml = null;
            // Saved because the catch block switches the UI culture; the finally block puts it
            // back.
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;

            try
            {
                //////////////////
                // Priprava zpravy
                //////////////////

                if (string.IsNullOrEmpty(eetUrl))
                {
                    // Like every throw in this try, this is caught below and returned as
                    // KOD="-2000" with this message as INFO.
                    throw new ArgumentException("Neni zadana adresa sluzby EET.");
                }

                int timeoutMs;
                // Null, blank, non-numeric, zero or negative input falls back to 4000 ms; " 2500 "
                // gives 2500, "-1" gives 4000.
                if (!int.TryParse((timeout ?? "").Trim(), out timeoutMs) || timeoutMs <= 0)
                {
                    // The same value is used for both the connect/response timeout and the stream
                    // read/write timeout.
                    timeoutMs = 4000;
                }

                // EET vyzaduje unikatni UUID kazde zpravy
                string uuidZpravy = Guid.NewGuid().ToString();
                // Send time comes from the local clock and keeps its UTC offset.
                string datOdesl = FormatDateTime(DateTimeOffset.Now);

                // Required EIC; a bad value throws, naming the parameter.
                string eicPopl = NormalizeEic(eic_popl, "eic_popl");
                // Blank means the eic_poverujiciho attribute is omitted; any other value must pass
                // the same format check.
                string eicPovereni = string.IsNullOrWhiteSpace(eic_poverujiciho) ? null : NormalizeEic(eic_poverujiciho, "eic_poverujiciho");

                // Only id_jednotky is trimmed; id_pokl and porad_cis are validated and sent
                // exactly as passed.
                string idJednotky = (id_jednotky ?? "").Trim();
                if (!RxIdJednotky.IsMatch(idJednotky))
                {
                    // The message quotes the trimmed value.
                    throw new ArgumentException("id_jednotky ma neplatny tvar (cislo 1 az 999999999): \"" + idJednotky + "\"");
                }
                // Null is rejected explicitly before the regex, since IsMatch would throw on null.
                if (id_pokl == null || !RxIdPokl.IsMatch(id_pokl))
                {
                    throw new ArgumentException("id_pokl ma neplatny tvar (1-20 znaku: pismena bez diakritiky, cislice a . , : ; / # - _ mezera): \"" + id_pokl + "\"");
                }
                // Same null guard as id_pokl.
                if (porad_cis == null || !RxPoradCis.IsMatch(porad_cis))
                {
                    throw new ArgumentException("porad_cis ma neplatny tvar (1-25 znaku: pismena bez diakritiky, cislice a . , : ; / # - _ mezera): \"" + porad_cis + "\"");
                }

                // Parsing and re-formatting always yields xsd:dateTime with an offset; "2016-09-01
                // 15:18:50" in a +02:00 local zone becomes "2016-09-01T15:18:50+02:00".
                string datTrzby = FormatDateTime(ParseDateTime(dat_trzby, "dat_trzby"));
                // Required amount; the optional amounts below become null when blank and their
                // attributes are left out.
                string celkTrzba = FormatMoney(celk_trzba, "celk_trzba");
                string urcenoCerpZuct = string.IsNullOrWhiteSpace(urceno_cerp_zuct) ? null : FormatMoney(urceno_cerp_zuct, "urceno_cerp_zuct");
                string cerpZuct = string.IsNullOrWhiteSpace(cerp_zuct) ? null : FormatMoney(cerp_zuct, "cerp_zuct");

                // Elements are created in EetNamespace so both Trzba and its children carry the
                // EET schema namespace.
                XmlDocument doc = new XmlDocument { PreserveWhitespace = false };
                XmlElement trzba = doc.CreateElement("Trzba", EetNamespace);
                doc.AppendChild(trzba);

                XmlElement hlavicka = doc.CreateElement("Hlavicka", EetNamespace);
                hlavicka.SetAttribute("uuid_zpravy", uuidZpravy);
                hlavicka.SetAttribute("dat_odesl", datOdesl);
                // Always written; IsTrue treats any value except empty, "0", "false", "ne" or "n"
                // (case-insensitive, trimmed) as true.
                hlavicka.SetAttribute("prvni_zaslani", IsTrue(prvnizaslani) ? "true" : "false");
                // overeni is only written when true; otherwise the attribute is absent.
                if (IsTrue(overeni))
                {
                    hlavicka.SetAttribute("overeni", "true");
                }
                trzba.AppendChild(hlavicka);

                XmlElement data = doc.CreateElement("Data", EetNamespace);
                data.SetAttribute("eic_popl", eicPopl);
                if (eicPovereni != null)
                {
                    data.SetAttribute("eic_poverujiciho", eicPovereni);
                }
                // Written only when a value is supplied, and then normalized to "true" or "false"
                // by IsTrue.
                if (!string.IsNullOrWhiteSpace(povereni_vice_popl))
                {
                    data.SetAttribute("povereni_vice_popl", IsTrue(povereni_vice_popl) ? "true" : "false");
                }
                // Attribute order here matches the order in which they are set; values are the
                // validated or normalized forms.
                data.SetAttribute("id_jednotky", idJednotky);
                data.SetAttribute("id_pokl", id_pokl);
                data.SetAttribute("porad_cis", porad_cis);
                data.SetAttribute("dat_trzby", datTrzby);
                data.SetAttribute("celk_trzba", celkTrzba);
                if (urcenoCerpZuct != null)
                {
                    data.SetAttribute("urceno_cerp_zuct", urcenoCerpZuct);
                }
                if (cerpZuct != null)
                {
                    data.SetAttribute("cerp_zuct", cerpZuct);
                }
                trzba.AppendChild(data);

                // Certificate lookup happens after the body is built, so a missing or keyless
                // certificate is reported as KOD -2000 with no network traffic.
                X509Certificate2 certificate = LoadCertificateFromStore(certThumbprint);

                // Knihovna SignSoapMessage zabali telo (Trzba) do podepsane SOAP obalky
                SoapMessage message = new SoapMessage
                {
                    Certificate = certificate,
                    Body = doc.DocumentElement,
                };

                // Podpis algoritmem SHA-256
                XmlElement xml = message.GetXml(true, SignAlgorithm.SHA256);
                // Set here so the signed envelope is archived even when the size check or the HTTP
                // call fails afterwards.
                requestXml = xml.OuterXml;

                // Kontrola velikosti SOAP obalky
                int encodedBytes = Encoding.UTF8.GetByteCount(requestXml);
                // Counts UTF-8 bytes, not characters, so non-ASCII text counts more than once; an
                // oversized message is never sent.
                if (encodedBytes > MaxMessageBytes)
                {
                    throw new InvalidOperationException("Datova zprava ma " + encodedBytes + " bajtu a presahuje limit EET (12 kB).");
                }

                ////////////////////////
                // Odeslani zpravy do EET
                ////////////////////////

                string responseTxId;
                // Timeouts, connection errors and non-success HTTP statuses all surface as
                // exceptions from here.
                responseXml = CallWebService(eetUrl, requestXml, timeoutMs, out responseTxId);

                /////////////////////////
                // Zpracovani odpovedi EET
                /////////////////////////

                return ProcessResponse(responseXml, uuidZpravy, responseTxId);
            }
            catch (Exception ex)
            {
                // Nastaveni neutralniho jazyka
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                // INFO is not quoted and may itself contain quotes, semicolons or line breaks, so
                // callers must treat everything after INFO= as free text; an inner exception
                // message follows " || ".
                return "KOD=\"" + LocalErrorCode + "\";INFO=" + ex.Message + (ex.InnerException != null ? " || " + ex.InnerException.Message : "");
            }
            finally
            {
                // Runs on both success and failure, before archiving.
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                // Archivace odeslane i obdrzene XML zpravy
                SaveXmls(saveXMLsTo, requestXml, responseXml);
            }
        }

        /// <summary>
        /// Rozpis certifikatu v osobnim ulozisti aktualniho uzivatele.
        /// </summary>
        public static string GetListOfCertificatesFromUserPersonalStore()
        {
            // Lists only CurrentUser\My, whereas LoadCertificateFromStore also searches
            // LocalMachine\My.
            StringBuilder result = new StringBuilder();

            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                foreach (X509Certificate2 cert in store.Certificates)
                {
                    // One line per certificate; ValidTo uses the current culture's date format,
                    // and the thumbprint is the value LoadCertificateFromStore accepts.
                    result.AppendFormat("Subject=\"{0}\";ValidTo=\"{1}\";Thumbprint=\"{2}\"{3}", cert.Subject, cert.NotAfter, cert.Thumbprint, Environment.NewLine);
                }
            }
            finally
            {
                // Closes the store even when enumeration throws.
                store.Close();
            }

            return result.ToString();
        }

        ////////////////
        // Parsovani odpovedi
        ////////////////

        /// <summary>
        /// Zpracuje odpoved EET (Potvrzeni nebo Chyba) na navratovy retezec.
        /// </summary>
        /// <remarks>
        /// Odpoved obsahuje element Odpoved s hlavickou (uuid_zpravy, dat_prij)
        /// a element Potvrzeni nebo Chyba, pripadne elementy Varovani.
        /// </remarks>
        private static string ProcessResponse(string responseXml, string sentUuid, string txId)
        {
            // Whitespace nodes are kept so the signature in ValidateResponse is checked over the
            // reply text as received.
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };

            try
            {
                doc.LoadXml(responseXml);
            }
            catch (XmlException ex)
            {
                // The parse error is rethrown with at most 500 characters of the raw reply, for
                // the caller's INFO.
                throw new InvalidOperationException("Odpoved serveru neni platne XML: " + ex.Message + " || " + Shorten(responseXml));
            }

            // local-name() matches Odpoved under any prefix or namespace, taking the first one
            // anywhere in the document.
            XmlElement respE = doc.SelectSingleNode("//*[local-name()='Odpoved']") as XmlElement;
            if (respE == null)
            {
                throw new InvalidOperationException("Odpoved serveru neobsahuje element Odpoved (SOAP Fault?): " + Shorten(responseXml));
            }

            // Hlavicka, Potvrzeni, Varovani a Chyba
            string respUuid = "";
            string datPrij = "";
            XmlElement resultE = null;
            XmlElement errorE = null;
            List<string> warnings = new List<string>();

            // Only direct children of Odpoved are inspected; text and whitespace nodes are
            // skipped. If an element repeats, the last one wins.
            foreach (XmlNode childNode in respE.ChildNodes)
            {
                XmlElement node = childNode as XmlElement;
                if (node == null)
                {
                    continue;
                }
                switch (node.LocalName)
                {
                    case "Hlavicka":
                        // GetAttribute returns "" for a missing attribute, so absent values appear
                        // as empty quotes in the result.
                        respUuid = node.GetAttribute("uuid_zpravy");
                        datPrij = node.GetAttribute("dat_prij");
                        // dat_odmit se cte, ale neovlivnuje navratovou hodnotu
                        node.GetAttribute("dat_odmit");
                        break;
                    case "Potvrzeni":
                        resultE = node;
                        break;
                    case "Chyba":
                        errorE = node;
                        break;
                    case "Varovani":
                        // Each warning becomes "code: text"; e.g. kod_varov="1" with text "x"
                        // gives "1: x".
                        warnings.Add(node.GetAttribute("kod_varov") + ": " + node.InnerText.Trim());
                        break;
                }
            }

            // Shared by both result forms; UUID is the one from the reply's Hlavicka and TXID may
            // be empty when the header was missing.
            string txIdFragment = "UUID=\"" + respUuid + "\";TXID=\"" + txId + "\";";

            // A confirmation takes precedence if a reply somehow contains both Potvrzeni and
            // Chyba.
            if (resultE != null)
            {
                string pok = resultE.GetAttribute("pok");
                bool isTest = IsTrue(resultE.GetAttribute("test"));

                StringBuilder info = new StringBuilder();
                foreach (string warning in warnings)
                {
                    // Each warning line ends with a newline, so INFO may end in a line break.
                    info.Append("Varovani ").Append(warning).Append(Environment.NewLine);
                }
                // Kontrola UUID, certifikatu a podpisu odpovedi
                List<string> problems = ValidateResponse(doc, sentUuid, respUuid, isTest);
                if (problems.Count > 0)
                {
                    info.Append("Chyby pri validaci odpovedi:").Append(Environment.NewLine);
                    foreach (string problem in problems)
                    {
                        info.Append(problem).Append(Environment.NewLine);
                    }
                }

                // Validation problems never replace the POK; they are only appended to INFO, so
                // callers must inspect INFO to detect them.
                return "POK=\"" + pok + "\";TEST=\"" + (isTest ? "1" : "0") + "\";DAT_PRIJ=\"" + datPrij + "\";" + txIdFragment + "INFO=" + info;
            }

            if (errorE != null)
            {
                StringBuilder info = new StringBuilder();
                // The error text comes first, then each warning on its own line prefixed with
                // "Varovani ".
                info.Append(errorE.InnerText.Trim());
                foreach (string warning in warnings)
                {
                    info.Append(Environment.NewLine).Append("Varovani ").Append(warning);
                }
                string test = IsTrue(errorE.GetAttribute("test")) ? "1" : "0";

                // kod is passed through as the server sent it, distinguishing it from the local
                // -2000 code.
                return "KOD=\"" + errorE.GetAttribute("kod") + "\";TEST=\"" + test + "\";" + txIdFragment + "INFO=" + info;
            }

            // Neither element means an unexpected reply; this throw is reported as KOD -2000.
            throw new InvalidOperationException("Odpoved serveru neobsahuje ani Potvrzeni ani Chyba: " + Shorten(responseXml));
        }

        /// <summary>
        /// Overi UUID odpovedi, certifikat z BinarySecurityToken a podpis odpovedi.
        /// </summary>
        private static List<string> ValidateResponse(XmlDocument doc, string sentUuid, string respUuid, bool test)
        {
            List<string> problems = new List<string>();

            // UUID zpravy se musi shodovat s UUID odeslane zpravy
            if (!string.Equals(sentUuid, respUuid, StringComparison.OrdinalIgnoreCase))
            {
                problems.Add("Neshoduje se UUID zpravy v pozadavku a odpovedi.");
            }

            // Podpis se overuje certifikatem z elementu BinarySecurityToken
            try
            {
                // The first BinarySecurityToken anywhere in the reply; its text is decoded as a
                // base64 certificate.
                XmlNode tokenNode = doc.SelectSingleNode("//*[local-name()='BinarySecurityToken']");
                if (tokenNode == null)
                {
                    problems.Add("Potvrzovaci zprava neobsahuje certifikat (BinarySecurityToken).");
                    // Returns early because the signature cannot be checked without the
                    // certificate.
                    return problems;
                }

                X509Certificate2 certificate = new X509Certificate2(Convert.FromBase64String(tokenNode.InnerText.Trim()));

                // Chain verification is skipped when the reply's test flag is set, so
                // test-environment certificates are not reported.
                if (!test && !certificate.Verify())
                {
                    problems.Add("Certifikat EET sluzby neni platny.");
                }

                XmlNode signatureNode = doc.SelectSingleNode("//*[local-name()='Signature']");
                if (signatureNode == null)
                {
                    problems.Add("Potvrzovaci zprava neni podepsana.");
                    return problems;
                }
                SignedXmlWithId signedXml = new SignedXmlWithId(doc);
                signedXml.LoadXml((XmlElement) signatureNode);
                // The signature is checked with the public key of the certificate carried in the
                // same reply.
                if (!signedXml.CheckSignature(certificate.PublicKey.Key))
                {
                    problems.Add("Podpis odpovedi neni platny.");
                }
            }
            catch (Exception ex)
            {
                // Bad base64, an unreadable certificate or a malformed signature is recorded as a
                // problem instead of thrown, so the POK is still returned.
                problems.Add("Odpoved nema ocekavany format: " + ex.Message);
            }

            return problems;
        }

        ////////////////
        // Komunikace
        ////////////////

        /// <summary>
        /// Odeslani SOAP obalky do EET. Vrati telo odpovedi a pres out parametr
        /// hodnotu hlavicky X-Global-Transaction-Id.
        /// </summary>
        private static string CallWebService(string url, string soapEnvelope, int timeout, out string txId)
        {
            // HTTPS s TLS 1.2
            SecurityProtocolType savedProtocol = ServicePointManager.SecurityProtocol;
            // The protocol setting is process-wide, so it is restored in finally whether the call
            // succeeds or throws.
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                return CallWebServiceCore(url, soapEnvelope, timeout, out txId);
            }
            finally
            {
                ServicePointManager.SecurityProtocol = savedProtocol;
            }
        }

        private static string CallWebServiceCore(string url, string soapEnvelope, int timeout, out string txId)
        {
            // Assigned first because an out parameter must be set before the method can exit by
            // rethrowing.
            txId = null;

            // UTF-8 bez BOM
            UTF8Encoding utf8NoBom = new UTF8Encoding(false);
            // Without a BOM the body begins directly with the envelope; these bytes also fix
            // ContentLength.
            byte[] requestBytes = utf8NoBom.GetBytes(soapEnvelope);

            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);
            // No proxy: the request connects directly, ignoring any system proxy settings.
            request.Proxy = null;
            // Certifikat serveru se prijme jen bez chyb standardniho overeni
            request.ServerCertificateValidationCallback = delegate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslErrors)
            {
                // Accepts the server certificate only when standard validation reported no errors.
                return sslErrors == SslPolicyErrors.None;
            };
            // Timeout limits GetRequestStream and GetResponse; ReadWriteTimeout limits the stream
            // writes and reads.
            request.Timeout = timeout;
            request.ReadWriteTimeout = timeout;
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            // Must equal the number of bytes written to the request stream below.
            request.ContentLength = requestBytes.Length;
            request.Headers.Add("SOAPAction", SoapActionValue);

            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(requestBytes, 0, requestBytes.Length);
            }

            HttpWebResponse response;
            try
            {
                // HttpWebRequest throws WebException for non-success statuses as well as for
                // transport failures.
                response = (HttpWebResponse) request.GetResponse();
            }
            catch (WebException ex)
            {
                // Chybovy HTTP stav se hlasi vcetne zkraceneho tela odpovedi
                response = ex.Response as HttpWebResponse;
                if (response == null)
                {
                    // No response object means a transport failure such as a timeout or TLS error;
                    // it propagates unchanged to OdesliTrzbu's catch.
                    throw;
                }

                // The error body is read and the response disposed inside ReadBody; the body is
                // shortened to 500 characters in the message.
                string failureBody = ReadBody(response, out txId);
                throw new InvalidOperationException("HTTP " + ((int) response.StatusCode).ToString() + " " + response.StatusDescription + (string.IsNullOrEmpty(txId) ? "" : " (X-Global-Transaction-Id: " + txId + ")") + " || " + Shorten(failureBody));
            }

            return ReadBody(response, out txId);
        }

        /// <summary>
        /// Precte telo HTTP odpovedi a vytahne hlavicku X-Global-Transaction-Id.
        /// </summary>
        private static string ReadBody(HttpWebResponse resp, out string txId)
        {
            // Read before the body; null when the header is absent.
            txId = resp.Headers["X-Global-Transaction-Id"];

            // Disposing the response here means callers must not use it after ReadBody returns.
            using (resp)
            using (Stream stream = resp.GetResponseStream())
            using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }

        ////////////////
        // Certifikat
        ////////////////

        /// <summary>
        /// Nalezne certifikat uzivatele (CurrentUser\My) nebo pocitace (LocalMachine\My)
        /// podle otisku (thumbprint). Certifikat musi mit privatni klic.
        /// </summary>
        public static X509Certificate2 LoadCertificateFromStore(string certThumbprint)
        {
            // Removes whitespace and all non-word characters, then lower-cases, so "AB CD:EF"
            // becomes "abcdef" for comparison.
            string thumbprint = Regex.Replace(certThumbprint ?? "", @"\s|\W", "").ToLowerInvariant();
            if (thumbprint.Length == 0)
            {
                throw new ArgumentException("Neni zadan otisk (thumbprint) certifikatu.");
            }

            // CurrentUser is searched first; the first thumbprint match wins.
            StoreLocation[] locations = { StoreLocation.CurrentUser, StoreLocation.LocalMachine };

            foreach (StoreLocation location in locations)
            {
                X509Store store = new X509Store(StoreName.My, location);
                try
                {
                    store.Open(OpenFlags.ReadOnly);

                    foreach (X509Certificate2 cert in store.Certificates)
                    {
                        // Both sides are lower-cased, so the comparison ignores case.
                        if (cert.Thumbprint != null && cert.Thumbprint.ToLowerInvariant() == thumbprint)
                        {
                            if (!cert.HasPrivateKey)
                            {
                                // A match without a private key stops the search; LocalMachine is
                                // not tried after a keyless CurrentUser match.
                                throw new InvalidOperationException("Certifikat s otiskem \"" + thumbprint + "\" nema privatni klic.");
                            }
                            return cert;
                        }
                    }
                }
                finally
                {
                    // Each store is closed after its search, including when a match is returned or
                    // an exception thrown.
                    store.Close();
                }
            }

            // Reached only when neither store holds the thumbprint; the message shows the
            // normalized form.
            throw new InvalidOperationException("Nepodarilo se nalezt zadny pouzitelny certifikat poplatnika s otiskem \"" + thumbprint + "\".");
        }

        ////////////////
        // Pomocne funkce
        ////////////////

        private static bool IsTrue(string s)
        {
            // Null and empty count as false, so optional flags default to false.
            if (string.IsNullOrEmpty(s))
            {
                return false;
            }

            string value = s.Trim().ToLowerInvariant();
            // Whitespace-only input trims to empty and is false; "1", "true", "ano" or any other
            // text is true.
            return value.Length > 0 && value != "0" && value != "false" && value != "ne" && value != "n";
        }

        private static string NormalizeEic(string value, string name)
        {
            // Only ordinary spaces are removed; tabs or other separators make the value fail the
            // pattern.
            string result = (value ?? "").Replace(" ", "").ToUpperInvariant();
            if (!RxEic.IsMatch(result))
            {
                throw new ArgumentException(name + " ma neplatny tvar (CZ + 8 az 10 cislic): \"" + value + "\"");
            }
            return result;
        }

        /// <summary>
        /// Prevod retezce (datum a cas trzby) na DateTimeOffset. Bez uvedeneho
        /// offsetu se predpoklada lokalni casove pasmo.
        /// </summary>
        private static DateTimeOffset ParseDateTime(string value, string name)
        {
            // Both attempts use AssumeLocal, so text without an offset gets the machine's local
            // offset for that date.
            DateTimeOffset result;
            // The invariant culture takes ISO forms, so they parse the same on every machine. Other
            // forms, e.g. "1.9.2016 15:18", take the current culture, as the invariant one would
            // read them month first. An explicit offset in the input is kept.
            if (RxIsoDatum.IsMatch(value ?? "") && DateTimeOffset.TryParse(value ?? "", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out result))
            {
                return result;
            }
            // Also catches ISO-looking text that the invariant parse rejected.
            if (DateTimeOffset.TryParse(value ?? "", CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out result))
            {
                return result;
            }
            // Null, empty or unparseable text ends here.
            throw new ArgumentException(name + " nelze prevest na datum a cas: \"" + value + "\"");
        }

        /// <summary>
        /// Format xsd:dateTime s offsetem casoveho pasma (napr. 2016-09-01T15:18:50+02:00).
        /// </summary>
        private static string FormatDateTime(DateTimeOffset dto)
        {
            // zzz yields the offset as +hh:mm and HH is the 24-hour clock.
            return dto.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Format castky s desetinnou teckou a dvema desetinnymi misty (napr. -565,00 -> -565.00),
        /// zaokrouhleni na setiny smerem od nuly (511.125 -> 511.13).
        /// </summary>
        private static string FormatMoney(string value, string name)
        {
            // Spaces and non-breaking spaces are removed and comma becomes the decimal point, so
            // "1 234,50" becomes "1234.50"; "1.234,50" becomes "1.234.50" and fails to parse.
            string text = (value ?? "").Trim().Replace(" ", "").Replace("\u00A0", "").Replace(',', '.');
            decimal money;
            // Only a leading sign and a decimal point are allowed; currency symbols, exponents and
            // thousands separators are rejected.
            if (!decimal.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out money))
            {
                throw new ArgumentException(name + " nelze prevest na cislo: \"" + value + "\"");
            }

            // Rounding happens before the range check, so "99999999.995" rounds to 100000000.00
            // and is rejected.
            money = decimal.Round(money, 2, MidpointRounding.AwayFromZero);

            if (money <= -100000000M || money >= 100000000M)
            {
                throw new ArgumentException(name + " je mimo povoleny rozsah (absolutni hodnota musi byt mensi nez 100 000 000): \"" + value + "\"");
            }

            // Always two decimals with a dot; "-565" becomes "-565.00", and a "-0.00" result is
            // returned as "0.00".
            string result = money.ToString("0.00", CultureInfo.InvariantCulture);
            return result == "-0.00" ? "0.00" : result;
        }

        private static string Shorten(string text)
        {
            if (text == null)
            {
                return "";
            }
            // Texts over 500 characters are cut to 500 and followed by "..."; this keeps error
            // messages bounded.
            return text.Length <= 500 ? text : text.Substring(0, 500) + "...";
        }

        /// <summary>
        /// Archivace odeslane/prijate XML zpravy (pouze pri zadanem adresari).
        /// </summary>
        private static void SaveXmls(string folderPath, string requestXml, string responseXml)
        {
            // Null or empty skips archiving; any other value is used as a folder path.
            if (string.IsNullOrEmpty(folderPath))
            {
                return;
            }

            try
            {
                // One timestamp for both files, so each request and its response share a name
                // prefix and sort together.
                string suffix = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fffffff", CultureInfo.InvariantCulture);

                if (requestXml != null)
                {
                    // Written as UTF-8 without BOM; a missing folder or write error throws and is
                    // swallowed below.
                    File.WriteAllText(Path.Combine(folderPath, suffix + ".Request.xml"), requestXml, new UTF8Encoding(false));
                }
                if (responseXml != null)
                {
                    File.WriteAllText(Path.Combine(folderPath, suffix + ".Response.xml"), responseXml, new UTF8Encoding(false));
                }
            }
            catch (Exception)
            {
                // Vadna archivace nema ovlivnit navratovou hodnotu odesilani
            }
        }
    }
}
