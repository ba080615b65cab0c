/*
 * Builds a sales record from string arguments, sends it to a web service through EETHelper and
 * reports the outcome as one string of key="value" pairs. OdesliTrzbu configures the helper with
 * the URL, timeout and certificate, fills its header and data, computes PKP and BKP, and then
 * sends. It appends either the FIK, warnings and validation messages or the error text, and can
 * save the request and response XML to a folder. Exceptions end up in the returned text and are
 * not thrown. A second method lists the current user's personal certificates in the same
 * key="value" style.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using DotNetLibZenbetra.EETService;
using System.Net.Security;
using System.Globalization;

namespace EETRoutines
{
    public class EET
    {
        /// <summary>
        /// The result grows in stages: PKP="…";BKP="…"; first, then FIK="…";INFO= with warnings on
        /// success or INFO= with error text on failure. Exceptions from the try block are appended
        /// after an INFO= marker.
        /// </summary>
        public static string OdesliTrzbu(string eetUrl, string timeout, string saveXMLsTo, string certThumbprint, string overeni, string prvnizaslani,
            string dic_popl, string id_provoz, string id_pokl, string rezim, string porad_cis, string dat_trzby, string celk_trzba,
            string zakl_nepodl_dph, string zakl_dan1, string dan1, string zakl_dan2, string dan2, string zakl_dan3, string dan3, string cest_sluz,
            string pouzit_zboz1, string pouzit_zboz2, string pouzit_zboz3, string urceno_cerp_zuct, string cerp_zuct)
        {
            string retVal = string.Empty;
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // Amounts turn every ',' and '.' into this culture's decimal separator before
                // decimal.Parse, which also uses the current culture. With ',' as separator,
                // "12.50" becomes "12,50" and parses to 12.5.
                string separator = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;

                EETHelper eh = new EETHelper();
                eh.UrlAddress = eetUrl;
                // A null or unparsable timeout falls back to 4000.
                int tout = 4000;
                if (!int.TryParse(timeout, out tout))
                    tout = 4000;
                eh.RequestTimeout = tout;
                // The certificate loads before any data is set. If this step fails, the catch runs
                // with an empty retVal, so the whole result is INFO=, a newline and the exception
                // text.
                eh.LoadCertificateFromStore(certThumbprint);

                eh.Hlavicka.uuid_zpravy = EETHelper.GenerateUUID();
                eh.Hlavicka.dat_odesl = eh.FormatDate(DateTime.Now);
                // Any non-empty string sets these flags to true, including "0" or "false". Only
                // null or "" gives false.
                eh.Hlavicka.prvni_zaslani = !string.IsNullOrEmpty(prvnizaslani);
                eh.Hlavicka.overeniSpecified = true;
                eh.Hlavicka.overeni = !string.IsNullOrEmpty(overeni);
                eh.Data.dic_popl = dic_popl;
                int tmpInt = 0;
                // On failure int.TryParse sets the out value to 0, so an unparsable id_provoz is
                // sent as 0. The same happens to rezim below.
                int.TryParse(id_provoz, out tmpInt);
                eh.Data.id_provoz = tmpInt;
                eh.Data.id_pokl = id_pokl;
                tmpInt = 0;
                int.TryParse(rezim, out tmpInt);
                eh.Data.rezim = tmpInt;
                eh.Data.porad_cis = porad_cis;
                // DateTime.Parse reads the date in the current culture. An unparsable date throws
                // before PKP and BKP exist, so the result has only the INFO= error.
                eh.Data.dat_trzby = eh.FormatDate(DateTime.Parse(dat_trzby));
                eh.Data.celk_trzba = eh.FormatMoney(decimal.Parse(celk_trzba.Replace(",", separator).Replace(".", separator)));
                // Each optional amount, together with its Specified flag, is set only when its
                // string is non-empty. A null or empty input leaves both untouched.
                if (!string.IsNullOrEmpty(zakl_nepodl_dph))
                {
                    eh.Data.zakl_nepodl_dphSpecified = true;
                    eh.Data.zakl_nepodl_dph = eh.FormatMoney(decimal.Parse(zakl_nepodl_dph.Replace(",", separator).Replace(".", separator)));
                }
                if (!string.IsNullOrEmpty(zakl_dan1))
                {
                    eh.Data.zakl_dan1Specified = true;
                    eh.Data.zakl_dan1 = eh.FormatMoney(decimal.Parse(zakl_dan1.Replace(",", separator).Replace(".", separator)));
                }
                if (!string.IsNullOrEmpty(dan1))
                {
                    eh.Data.dan1Specified = true;
                    eh.Data.dan1 = eh.FormatMoney(decimal.Parse(dan1.Replace(",", separator).Replace(".", separator)));
                }
                if (!string.IsNullOrEmpty(zakl_dan2))
                {
                    eh.Data.zakl_dan2Specified = true;
                    eh.Data.zakl_dan2 = eh.FormatMoney(decimal.Parse(zakl_dan2.Replace(",", separator).Replace(".", separator)));
                }
                if (!string.IsNullOrEmpty(dan2))
                {
                    eh.Data.dan2Specified = true;
                    eh.Data.dan2 = eh.FormatMoney(decimal.Parse(dan2.Replace(",", separator).Replace(".", separator)));
                }
                if (!string.IsNullOrEmpty(zakl_dan3))
                {
                    eh.Data.zakl_dan3Specified = true;
                    eh.Data.zakl_dan3 = eh.FormatMoney(decimal.Parse(zakl_dan3.Replace(",", separator).Replace(".", separator)));
                }
                if (!string.IsNullOrEmpty(dan3))
                {
                    eh.Data.dan3Specified = true;
                    eh.Data.dan3 = eh.FormatMoney(decimal.Parse(dan3.Replace(",", separator).Replace(".", separator)));
                }
                if (!string.IsNullOrEmpty(cest_sluz))
                {
                    eh.Data.cest_sluzSpecified = true;
                    eh.Data.cest_sluz = eh.FormatMoney(decimal.Parse(cest_sluz.Replace(",", separator).Replace(".", separator)));
                }
                if (!string.IsNullOrEmpty(pouzit_zboz1))
                {
                    eh.Data.pouzit_zboz1Specified = true;
                    eh.Data.pouzit_zboz1 = eh.FormatMoney(decimal.Parse(pouzit_zboz1.Replace(",", separator).Replace(".", separator)));
                }
                if (!string.IsNullOrEmpty(pouzit_zboz2))
                {
                    eh.Data.pouzit_zboz2Specified = true;
                    eh.Data.pouzit_zboz2 = eh.FormatMoney(decimal.Parse(pouzit_zboz2.Replace(",", separator).Replace(".", separator)));
                }
                if (!string.IsNullOrEmpty(pouzit_zboz3))
                {
                    eh.Data.pouzit_zboz3Specified = true;
                    eh.Data.pouzit_zboz3 = eh.FormatMoney(decimal.Parse(pouzit_zboz3.Replace(",", separator).Replace(".", separator)));
                }
                if (!string.IsNullOrEmpty(urceno_cerp_zuct))
                {
                    eh.Data.urceno_cerp_zuctSpecified = true;
                    eh.Data.urceno_cerp_zuct = eh.FormatMoney(decimal.Parse(urceno_cerp_zuct.Replace(",", separator).Replace(".", separator)));
                }
                if (!string.IsNullOrEmpty(cerp_zuct))
                {
                    eh.Data.cerp_zuctSpecified = true;
                    eh.Data.cerp_zuct = eh.FormatMoney(decimal.Parse(cerp_zuct.Replace(",", separator).Replace(".", separator)));
                }

                // Runs after Data is complete and before sending. Its PKP and BKP are written into
                // the result whether or not sending then succeeds.
                eh.VypoctiPKPaBKP();

                retVal += string.Format("PKP=\"{0}\";BKP=\"{1}\";", eh.PKP, eh.BKP);

                if (eh.OdeslaniTrzby())
                {
                    retVal += $"FIK=\"{eh.Potvrzeni.fik}\";INFO=";
                    List<OdpovedVarovaniType> varovani = eh.Varovani;
                    // Each warning goes on its own line after INFO=.
                    if (varovani.Count > 0)
                    {
                        foreach (var vr in varovani)
                        {
                            retVal += eh.ConcatText(vr.Text, "") + System.Environment.NewLine;
                        }
                    }
                    // When validation of the response fails, a heading and one line per message
                    // follow any warnings.
                    if (!eh.ValidujOdpoved(out List<string> messages))
                    {
                        retVal += System.Environment.NewLine + "Chyby při validaci odpovědi:" + System.Environment.NewLine;
                        foreach (string message in messages)
                        {
                            retVal += message + System.Environment.NewLine;
                        }
                    }
                }
                else
                {
                    // On a failed send the helper's Chyba text replaces FIK, so the result has no
                    // FIK key.
                    retVal += "INFO=" + eh.ConcatText(eh.Chyba.Text, "") + System.Environment.NewLine;
                }

                if (!string.IsNullOrEmpty(saveXMLsTo))
                {
                    // One timestamp, down to seven fractional digits, names both files so a
                    // request pairs with its response. The folder path is joined with a backslash.
                    // An exception while writing reaches the catch after INFO= is already present,
                    // so its message is appended without a second marker.
                    string time = System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fffffff");
                    System.IO.File.WriteAllText(string.Format(@"{0}\{1}.Request.xml", saveXMLsTo, time), eh.XMLRequest);
                    System.IO.File.WriteAllText(string.Format(@"{0}\{1}.Response.xml", saveXMLsTo, time), eh.XMLResponse);
                }
            }
            catch (Exception ex)
            {
                // The calling thread gets its UI culture back in the finally block. A result that
                // already has its INFO= gets the error text after it.
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                // Example: if sending succeeded but a write failed, the result is PKP, BKP, FIK,
                // INFO=, any warnings, then a newline, the message, " || " and the inner
                // exception, if any.
                retVal += (retVal.Contains("INFO=") ? "" : "INFO=") + System.Environment.NewLine + ex.Message + " || " + (ex.InnerException != null ? ex.InnerException.ToString() : "");
            }
            finally
            {
                // Runs on every path, so the UI culture the caller had before the call is always
                // put back.
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
            return retVal;
        }

        /// <summary>
        /// Returns one line per certificate with Subject, ValidTo and Thumbprint. ValidTo is
        /// NotAfter formatted by the current culture. An empty store gives an empty string.
        /// </summary>
        public static string GetListOfCertificatesFromUserPersonalStore()
        {
            string retVal = string.Empty;
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            // The store is opened read-only and closed once the loop has read every certificate.
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Enumerator enumerator = store.Certificates.GetEnumerator();
            while (enumerator.MoveNext())
            {
                X509Certificate2 cert = enumerator.Current;
                retVal += $"Subject=\"{cert.Subject}\";ValidTo=\"{cert.NotAfter}\";Thumbprint=\"{cert.Thumbprint}\"{System.Environment.NewLine}";
            }
            store.Close();
            return retVal;
        }
    }
}
