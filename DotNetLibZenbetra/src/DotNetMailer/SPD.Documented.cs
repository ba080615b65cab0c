using System;

namespace DotNetMailer
{
    /// <summary>
    /// Each setter checks length before storing and throws ArgumentException on a violation,
    /// keeping the previous value; a null value fails at value.Length instead.
    /// </summary>
    class SPD
    {
		// x-iban
		private string aCC;
		// x-currrency
		private string aM;
		// x-country
		private string cC;
		// x-message
		private string mSG;
		private string xVS; // x-variable symbol
		private string xSS; // x-specific symbol
		private string xCS; // x-constant symbol

		/// <summary>
		/// Mandatory
		/// Destination account ISO IBAN, possibly followed by the '+' symbol and ISO BIC
		/// </summary>
		public string ACC {
			get { return aCC; }
			set {
				// Limit counts UTF-16 characters, including any '+' and BIC appended after the
				// IBAN.
				if (value.Length > 46)
				{
					throw new ArgumentException("ACC size 46 exceeded.");
				}
				aCC = value;
			} }
		/// <summary>
		///	Mandatory
		///	Sent amount, dot is decimal separator, maximum two digit after the decimal separator.
        /// According to a standard the amount can be specified to two decimal places (cents),
        /// for instance with an example stated below (189.50 EUR) an amount of 189 euro and 50 cents is specified.
        /// Amounts in CZK mustn't be rounded to whole crowns because it can cause account variance.
		/// </summary>
		public string AM {
			get { return aM; }
			set {
				// Length includes the dot and decimals: "1234567.50" has 10 characters and passes,
				// "12345678.50" has 11 and throws.
				if (value.Length > 10)
				{
					throw new ArgumentException("AM size 10 exceeded.");
				}
				aM = value;
			} }
		/// <summary>
		/// Mandatory
		/// Currency ISO 4217 code
		/// </summary>
		public string CC {
			get { return cC; } 
			set
			{
				// Exact length, not a maximum: "CZK" passes, while an empty or two-letter code
				// throws.
				if (value.Length != 3)
				{
					throw new ArgumentException("CC wrong length.");
				}
				cC = value;
			}
		}
		/// <summary>
		/// Optional
		/// Name of the sender, vallue will be presented as a descriptive infomration for the recipient.
		/// The mesage can also be part of a notificaton for additional informations Device can show a message (in ASCII or UTF-8 codepoint) to the sender on confirmation window.
		/// </summary>
		public string MSG {
			get { return mSG; } 
			set
			{
				// Counted in UTF-16 characters, not bytes, so 60 accented letters pass even though
				// UTF-8 needs more bytes.
				if(value.Length > 60)
				{
					throw new ArgumentException("MSG size 60 exceeded.");
				}
				mSG = value;
			} }
		/// <summary>
		/// x-variable symbol	
		/// Optional
		///	Variable symbol
		/// </summary>
		public string XVS {
			get { return xVS; }
			set
			{
				if (value.Length > 10)
				{
					throw new ArgumentException("XVS size 10 exceeded.");
				}
				xVS = value;
			}
		}

		/// <summary>
		/// x-specific-symbol 	
		/// Optional
		/// Specific symbol
		/// </summary>
		public string XSS {
			get {
				return xSS;
			}
			set
			{
				if (value.Length > 10)
				{
					throw new ArgumentException("xSS size 10 exceeded.");
				}
				xSS = value;
			}
		}
		/// <summary>
		/// x-constant-symbol	
		/// Optional
		///	Constant symbol
		/// </summary>
		public string XCS {
			get { return xCS; }
			set
			{
				if (value.Length > 10)
				{
					throw new ArgumentException("XCS size 10 exceeded.");
				}
				xCS = value;
			}
		}
    }
}
