/*
 * Groups a header, data and control codes into one object whose three properties serialize as XML
 * elements; code in the same assembly builds it through the internal constructor.
 */
using DotNetLibZenbetra.EETService;
using System;
using System.Xml.Serialization;

namespace EETRoutines
{
    [Serializable]
    public class Trzba
    {
        private Trzba() { /* constructor required for Serializator */ }

        /// <summary>
        /// Stores the arguments unchecked, so a null part is simply left out of the serialized XML.
        /// </summary>
        internal Trzba(TrzbaHlavickaType hlavicka, TrzbaDataType data, TrzbaKontrolniKodyType kontrolniKody)
        {
            this.Hlavicka = hlavicka;
            this.Data = data;
            this.KontrolniKody = kontrolniKody;
        }

        [XmlElement]
        public TrzbaHlavickaType Hlavicka { get; set; }

        [XmlElement]
        public TrzbaDataType Data { get; set; }

        [XmlElement]
        public TrzbaKontrolniKodyType KontrolniKody { get; set; }
    }
}
