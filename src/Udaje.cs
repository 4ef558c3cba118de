/*
 * Holds one receipt for a single run. The string properties, including p12_file, are copied
 * verbatim from the input's Data attributes by EetSender.NactiSoubor and are null when an
 * attribute is absent. Most of them fill the matching ${name} placeholders in the templates. The
 * signature, hash, certificate and key are set by code during processing.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace eetw
{
    public  class Udaje
    {
        public string uuid_zpravy { get; set; }
        public string dat_odesl { get; set; }
        public string prvni_zaslani { get; set; }
        public string dic_popl { get; set; }
        public string dic_poverujiciho { get; set; }
        public string id_provoz { get; set; }
        public string id_pokl { get; set; }
        public string porad_cis { get; set; }
        public string dat_trzby { get; set; }
        public string celk_trzba { get; set; }
        public string zakl_nepodl_dph { get; set; }
        public string zakl_dan1 { get; set; }
        public string dan1 { get; set; }
        public string zakl_dan2 { get; set; }
        public string dan2 { get; set; }
        public string zakl_dan3 { get; set; }
        public string dan3 { get; set; }
        public string cest_sluz { get; set; }
        public string pouzit_zboz1 { get; set; }
        public string pouzit_zboz2 { get; set; }
        public string pouzit_zboz3 { get; set; }
        public string urceno_cerp_zuct { get; set; }
        public string cerp_zuct { get; set; }
        public string rezim { get; set; }
        public string overeni { get; set; }
        public string url { get; set; }
        /// <summary>
        /// PkpSignature and BkpHash are cleared on each load and set only by CreatePkpAndBkp; both
        /// are null after it fails.
        /// </summary>
        public byte[] PkpSignature { get; set; }
        public byte[] BkpHash { get; set; }
        public X509Certificate2 certificate { get; set; }
        /// <summary>
        /// Set by LoadP12File from the P12 private key and used both for the PKP and for the SOAP
        /// signature.
        /// </summary>
        public RSACryptoServiceProvider SigningKey { get; set; }
        public string p12_file { get; set; }
    }
}
