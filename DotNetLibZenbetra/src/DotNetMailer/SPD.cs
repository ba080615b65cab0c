namespace DotNetMailer
{
    using System;

    /// <summary>
    /// Holds the payment fields. Each setter throws ArgumentException on a value that is too long
    /// and keeps the previous value; getters return null until set.
    /// </summary>
    class SPD
    {
        private string ACC_;
        private string AM_;
        private string CC_;
        private string MSG_;
        private string XVS_;
        private string XSS_;
        private string XCS_;
        // Account identification, max 46 signs
        // Identifikace uctu, max 46 znaku
        public string ACC
        {
            get { return ACC_; }
            set
            {
                // Length is counted in characters; content such as digits is not checked here or
                // in the other setters.
                if (value.Length > 46) { throw new ArgumentException("ACC size 46 exceeded."); }
                ACC_ = value;
            }
        }
        // Amount, max 10 signs
        // Castka platby, max 10 znaku
        public string AM
        {
            get { return AM_; }
            set
            {
                if (value.Length > 10) { throw new ArgumentException("AM size 10 exceeded."); }
                AM_ = value;
            }
        }
        // currency code by ISO 4217, 3 signs
        // Kod meny dle ISO 4217, 3 znaky
        public string CC
        {
            get { return CC_; }
            set
            {
                // Unlike the other fields, which allow an empty string, this one needs exactly 3
                // characters.
                if (value.Length != 3) { throw new ArgumentException("CC wrong length."); }
                CC_ = value;
            }
        }
        // Message about transaction, max 60 znaku
        public string MSG
        {
            get { return MSG_; }
            set
            {
                if (value.Length > 60) { throw new ArgumentException("MSG size 60 exceeded."); }
                MSG_ = value;
            }
        }
        // Variable symbol, max 10 signs
        // Variabilni symbol, max 10 znaku
        public string XVS
        {
            get { return XVS_; }
            set
            {
                if (value.Length > 10) { throw new ArgumentException("XVS size 10 exceeded."); }
                XVS_ = value;
            }
        }
        // Specific symbol, max 10 znaku
        // Specificky symbol, max 10 znaku
        public string XSS
        {
            get { return XSS_; }
            set
            {
                if (value.Length > 10) { throw new ArgumentException("xSS size 10 exceeded."); }
                XSS_ = value;
            }
        }
        // Constant symbol, max 10 znaku
        public string XCS
        {
            get { return XCS_; }
            set
            {
                if (value.Length > 10) { throw new ArgumentException("XCS size 10 exceeded."); }
                XCS_ = value;
            }
        }
    }
}
