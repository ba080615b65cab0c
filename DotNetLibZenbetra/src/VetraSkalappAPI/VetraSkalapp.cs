/*
 * Fetches recent weighing records from a signed HTTP API and turns them into semicolon-separated
 * text with a header line and one line per record. GetVetraSkalappRequestCSV blocks on the async
 * GetVetraSkalappRequest, deserializes the JSON body into the nested Record, Client, Device and
 * Transaction classes, and then writes each field as a double-quoted cell. GetVetraSkalappRequest
 * builds the query from the current UTC time and signs it with GetHMAC, sending the key, signature
 * and Unix timestamp in headers. The text-valued fields are read through the *String properties,
 * which pass through VetraReplaceChars.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace VetraSkalappAPI
{
    public static class VetraSkalapp
    {
        /// <summary>
        /// Returns an empty string when the body deserializes to null; otherwise returns the header
        /// plus one CRLF-terminated line per record. getLastRecordsFromMinutes sets how far back
        /// from now the records are requested.
        /// </summary>
        public static string GetVetraSkalappRequestCSV(string uri, string key, string secret, int getLastRecordsFromMinutes = 1)
        {
            string outStr = "";

            // Task.Run(...).Result blocks the caller until the request finishes.
            // NullValueHandling.Ignore means JSON nulls are skipped, so value-type properties such
            // as weight or created_at keep their defaults (0 or DateTime.MinValue) rather than
            // failing.
            VetraSkalappData responseData = JsonConvert.DeserializeObject<VetraSkalappData>(Task.Run(async () =>
            {
                return await GetVetraSkalappRequest(uri, key, secret, getLastRecordsFromMinutes);
            }).Result
             , new JsonSerializerSettings
             {
                 NullValueHandling = NullValueHandling.Ignore
             });
            // Null results when the body is the JSON literal null; in that case no header is
            // written either.
            if (responseData != null)
            {

                // The header lists 42 column names separated by ";". The last name has no trailing
                // separator, and a CRLF follows it.
                outStr += "uid;";
                outStr += "id;";
                outStr += "client-id;";
                outStr += "client-name;";
                outStr += "device_serial_number;";
                outStr += "device_name;";
                outStr += "material;";
                outStr += "iid_material;";
                outStr += "customer;";
                outStr += "iid_customer;";
                outStr += "driver;";
                outStr += "iid_driver;";
                outStr += "order;";
                outStr += "iid_order;";
                outStr += "vehicle;";
                outStr += "iid_vehicle;";
                outStr += "delivery_method;";
                outStr += "iid_delivery_method;";
                outStr += "currency;";
                outStr += "belt_number;";
                outStr += "weight;";
                outStr += "lat;";
                outStr += "lon;";
                outStr += "weighing_count;";
                outStr += "time_still;";
                outStr += "time_empty;";
                outStr += "time_weighing;";
                outStr += "vat_in_percent;";
                outStr += "price_material_unit;";
                outStr += "price_delivery;";
                outStr += "price_total_net;";
                outStr += "vat_value;";
                outStr += "price_total_gross;";
                outStr += "is_cancelled;";
                outStr += "created_at;";
                outStr += "range_start_at;";

                // The six transactions-* columns hold every transaction of a record packed into
                // one cell each, as built below.
                outStr += "transactions-created_at;";
                outStr += "transactions-weight;";
                outStr += "transactions-bank;";
                outStr += "transactions-is_cancelled;";
                outStr += "transactions-lat;";
                outStr += "transactions-lon";

                outStr += "\r\n";

                // Each cell is written as "value"; so a row without transactions ends with a ";"
                // after range_start_at.
                foreach (Record record in responseData.records)
                {

                    outStr += $"\"{record.uid}\";";
                    outStr += $"\"{record.id}\";";
                    // The ?. operator writes an empty cell ("") when client or device is missing
                    // from the JSON.
                    outStr += $"\"{record.client?.id}\";";
                    outStr += $"\"{record.client?.nameString}\";";
                    outStr += $"\"{record.device?.serial_numberString}\";";
                    outStr += $"\"{record.device?.nameString}\";";
                    outStr += $"\"{record.materialString}\";";
                    outStr += $"\"{record.iid_materialString}\";";
                    outStr += $"\"{record.customerString}\";";
                    outStr += $"\"{record.iid_customerString}\";";
                    outStr += $"\"{record.driverString}\";";
                    outStr += $"\"{record.iid_driverString}\";";
                    outStr += $"\"{record.orderString}\";";
                    outStr += $"\"{record.iid_orderString}\";";
                    outStr += $"\"{record.vehicleString}\";";
                    outStr += $"\"{record.iid_vehicleString}\";";
                    outStr += $"\"{record.delivery_methodString}\";";
                    outStr += $"\"{record.iid_delivery_methodString}\";";
                    outStr += $"\"{record.currencyString}\";";
                    // Numbers and dates go through default ToString formatting, so decimal
                    // separators and the date layout follow the current culture.
                    outStr += $"\"{record.belt_number}\";";
                    outStr += $"\"{record.weight}\";";
                    outStr += $"\"{record.lat}\";";
                    outStr += $"\"{record.lon}\";";
                    outStr += $"\"{record.weighing_count}\";";
                    outStr += $"\"{record.time_still}\";";
                    outStr += $"\"{record.time_empty}\";";
                    outStr += $"\"{record.time_weighing}\";";
                    outStr += $"\"{record.vat_in_percent}\";";
                    outStr += $"\"{record.price_material_unit}\";";
                    outStr += $"\"{record.price_delivery}\";";
                    outStr += $"\"{record.price_total_net}\";";
                    outStr += $"\"{record.vat_value}\";";
                    outStr += $"\"{record.price_total_gross}\";";
                    outStr += $"\"{record.is_cancelled}\";";
                    outStr += $"\"{record.created_at}\";";
                    outStr += $"\"{record.range_start_at}\";";

                    // Without transactions, none or an empty list, the six transaction columns are
                    // omitted from this row entirely.
                    if (record.transactions != null && record.transactions.Length > 0)
                    {

                        // Each transaction column starts with an opening quote. Every value except
                        // the last is followed by ";" and the last by the closing quote. For
                        // example, weights 1.5 and 2 give "1.5;2".
                        string transactions_created_at = "\"";
                        string transactions_weight = "\"";
                        string transactions_bank = "\"";
                        string transactions_is_cancelled = "\"";
                        string transactions_lat = "\"";
                        string transactions_lon = "\"";
                        foreach (Transaction transaction in record.transactions)
                        {
                            // Last() returns the final array element, and the comparison is by
                            // reference on Transaction objects. Only that final object receives
                            // the closing quote.
                            string end = (record.transactions.Last() == transaction) ? "\"" : ";";

                            transactions_created_at += $"{transaction.created_at}{end}";
                            transactions_weight += $"{transaction.weight}{end}";
                            transactions_bank += $"{transaction.bank}{end}";
                            transactions_is_cancelled += $"{transaction.is_cancelled}{end}";
                            transactions_lat += $"{transaction.lat}{end}";
                            transactions_lon += $"{transaction.lon}{end}";
                        }
                        // The first five packed cells get a trailing ";" separator. The lon cell
                        // gets none, matching the header, which ends at transactions-lon.
                        transactions_created_at += ";";
                        transactions_weight += ";";
                        transactions_bank += ";";
                        transactions_is_cancelled += ";";
                        transactions_lat += ";";
                        
                        if (transactions_lon == null) transactions_lon = "";
                        outStr +=
                        transactions_created_at +
                        transactions_weight +
                        transactions_bank +
                        transactions_is_cancelled +
                        transactions_lat +
                        transactions_lon;
                    }

                    outStr += "\r\n";

                }
            }

            return outStr;
        }

        /// <summary>
        /// Requests records created from getLastRecordsFromMinutes minutes before now up to the
        /// present. Returns the raw response body without checking the status code, so an error
        /// body also reaches the deserializer.
        /// </summary>
        private static async Task<string> GetVetraSkalappRequest(string uri, string key, string secret, int getLastRecordsFromMinutes = 1)
        {
            // Multiplying by -1 moves the start back in time: with 5 at 12:00:00 UTC the filter
            // reads 11:55:00 in this format. This same string is both appended to uri and signed,
            // so the two must stay identical.
            string pathAndQuery = $"/api/record/?created_at_from={DateTime.UtcNow.AddMinutes(getLastRecordsFromMinutes * (-1)):yyyy-MM-ddTHH:mm:ss}";

            string uriRequest = uri + pathAndQuery;
            // Seconds since 1970-01-01 as an int, truncated. The same string goes into the
            // signature and into the X-AUTHORIZATION-TIMESTAMP header.
            string timestamp = Convert.ToString((int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
            // Only the path and query are signed, not the host taken from uri.
            string signatureRequest = GetHMAC(secret, "GET", pathAndQuery, timestamp);

            using (HttpClient client = new HttpClient())
            {
                // ServicePointManager is static, so this sets TLS 1.2 for the whole process, not
                // just this client.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                // The headers carry the key, the Base64 HMAC and the timestamp used to compute it.
                client.DefaultRequestHeaders.Add("X-ID", key);
                client.DefaultRequestHeaders.Add("X-AUTHORIZATION", signatureRequest);
                client.DefaultRequestHeaders.Add("X-AUTHORIZATION-TIMESTAMP", timestamp);

                using (HttpResponseMessage response = await client.GetAsync(uriRequest))
                {
                    return await response.Content.ReadAsStringAsync();
                }
            }
        }

        /// <summary>
        /// Replaces ";" with "-" and removes apostrophes, so "a;b'c" becomes "a-bc". The ?.
        /// operator turns null input into a null result, which prints as an empty cell.
        /// </summary>
        private static string VetraReplaceChars(string inData)
        {
            return inData?.Replace(";", "-").Replace("'", "");
        }

        /// <summary>
        /// Computes the request signature: an HMAC-SHA256 over method, path and timestamp, keyed
        /// with the secret.
        /// </summary>
        private static string GetHMAC(string apiSecret, string method, string uri, string timestamp)
        {
            // The three parts are joined with "\n", for example
            // "GET\n/api/record/?created_at_from=...\n" followed by the timestamp.
            string message = method + "\n" + uri + "\n" + timestamp;

            // ASCIIEncoding turns any non-ASCII character into "?", both in the secret and in the
            // message.
            byte[] secretBytes = new ASCIIEncoding().GetBytes(apiSecret);
            byte[] messageBytes = new ASCIIEncoding().GetBytes(message);

            byte[] hash = new HMACSHA256(secretBytes).ComputeHash(messageBytes);

            // The 32-byte HMAC becomes a 44-character Base64 string.
            return Convert.ToBase64String(hash);

        }
        /// <summary>
        /// Top-level shape of the JSON response. Only records is read when the rows are built.
        /// </summary>
        class VetraSkalappData
        {
            public int pages { get; set; }
            public Record[] records { get; set; }
        }

        /// <summary>
        /// One weighing record. Each raw text field is paired with a *String property that applies
        /// VetraReplaceChars, and the rows use those cleaned values.
        /// </summary>
        class Record
        {
            public int uid { get; set; }
            public int id { get; set; }
            public Client client { get; set; }
            public Device device { get; set; }
            public string material { get; set; }
            public string materialString { get { return VetraReplaceChars(material); } }

            public string iid_material { get; set; }
            public string iid_materialString { get { return VetraReplaceChars(iid_material); } }
            public string customer { get; set; }
            public string customerString { get { return VetraReplaceChars(customer); } }
            public string iid_customer { get; set; }
            public string iid_customerString { get { return VetraReplaceChars(iid_customer); } }
            public string driver { get; set; }
            public string driverString { get { return VetraReplaceChars(driver); } }
            public string iid_driver { get; set; }
            public string iid_driverString { get { return VetraReplaceChars(iid_driver); } }
            public string order { get; set; }
            public string orderString { get { return VetraReplaceChars(order); } }
            public string iid_order { get; set; }
            public string iid_orderString { get { return VetraReplaceChars(iid_order); } }
            public string vehicle { get; set; }
            public string vehicleString { get { return VetraReplaceChars(vehicle); } }
            public string iid_vehicle { get; set; }
            public string iid_vehicleString { get { return VetraReplaceChars(iid_vehicle); } }
            public string delivery_method { get; set; }
            public string delivery_methodString { get { return VetraReplaceChars(delivery_method); } }
            public string iid_delivery_method { get; set; }
            public string iid_delivery_methodString { get { return VetraReplaceChars(iid_delivery_method); } }
            public string currency { get; set; }
            public string currencyString { get { return VetraReplaceChars(currency); } }

            public string belt_number { get; set; }
            public float weight { get; set; }
            public float lat { get; set; }
            public float lon { get; set; }
            public int weighing_count { get; set; }
            public int time_still { get; set; }
            public int time_empty { get; set; }
            public int time_weighing { get; set; }
            public int vat_in_percent { get; set; }
            public int price_material_unit { get; set; }
            /// <summary>
            /// Declared as object, so any JSON type is accepted here and written with its ToString
            /// form.
            /// </summary>
            public object price_delivery { get; set; }
            public float price_total_net { get; set; }
            public float vat_value { get; set; }
            public int price_total_gross { get; set; }
            public int is_cancelled { get; set; }
            /// <summary>
            /// Non-nullable DateTime, so a missing or null created_at is written as
            /// DateTime.MinValue.
            /// </summary>
            public DateTime created_at { get; set; }
            public DateTime range_start_at { get; set; }
            /// <summary>
            /// Null when the JSON has no transactions, in which case the row gets no transaction
            /// columns.
            /// </summary>
            public Transaction[] transactions { get; set; }



        }

        /// <summary>
        /// Client nested in a record; nameString gives the cleaned name.
        /// </summary>
        class Client
        {
            public int id { get; set; }
            public string name { get; set; }
            public string nameString { get { return VetraReplaceChars(name); } }
        }

        /// <summary>
        /// Device nested in a record; both of its text fields have cleaned *String counterparts.
        /// </summary>
        class Device
        {
            public string serial_number { get; set; }
            public string serial_numberString { get { return VetraReplaceChars(serial_number); } }
            public string name { get; set; }
            public string nameString { get { return VetraReplaceChars(name); } }
        }

        /// <summary>
        /// One transaction within a record. Its fields feed the six packed transaction cells.
        /// </summary>
        class Transaction
        {
            public DateTime created_at { get; set; }
            public float weight { get; set; }
            public int bank { get; set; }
            public int is_cancelled { get; set; }
            public float lat { get; set; }
            public float lon { get; set; }
        }

    }
}
