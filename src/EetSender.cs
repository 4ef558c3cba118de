/*
 * Turns one receipt record into a signed SOAP message, sends it, and reports the outcome through
 * files and process exit codes. SendEet drives a fixed order of steps. NactiSoubor fills the
 * shared static Receipt from the XML input. LoadP12File puts the certificate and RSA key into it.
 * CreatePkpAndBkp signs the receipt fields. GenerateSoapRequest fills and signs the embedded
 * templates, and SendRequest posts the result. Each step reports failure by a return value or
 * null, which SendEet turns into its own exit code, so later steps can assume earlier ones filled
 * Receipt. Results are written beside the input file as .pkp and .res files.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security;
using System.Text;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using System.Text.RegularExpressions;

namespace eetw
{
    /// <summary>
    /// Every method reads or writes the static Receipt, so each process run handles one receipt.
    /// SendEet ends the process with Environment.Exit on every path instead of returning.
    /// </summary>
    internal class EetSender
    {
        public static Funkce Helpers = new Funkce();
        /// <summary>
        /// Static, so the static reader NactiSoubor and the instance methods share this single
        /// record. Its PkpSignature and BkpHash are cleared on each load.
        /// </summary>
        public static Udaje Receipt = new Udaje();

        /// <summary>
        /// Never returns normally. Each failure exits with its own code from 1003 up. The
        /// simplified mode exits with 1013 after writing .res, a verification answer exits with
        /// 1012, and full success exits with 0. Failures are logged to eet.log, and most are also
        /// shown in a message box.
        /// </summary>
        public void SendEet()
        {
            // Načtení souboru
            NactiSoubor();

            // Načtení P12 souboru
            if (!File.Exists(Receipt.p12_file))
            {
                // p12_file is null when NactiSoubor failed or the attribute is missing.
                // File.Exists returns false for null, so that case also ends here with 1003.
                Helpers.Log("Certifikát '" + Receipt.p12_file + "' neexistuje"); // make sure the file exists
                MessageBox.Show("Certifikát '" + Receipt.p12_file + "' neexistuje", "Modul EET");
                Environment.Exit(1003);
            }

            // The certificate password comes from a dialog on the first run, or from eetw.config
            // beside the executable on later runs.
            String password = "";
            // zkontrolujeme jestli již bylo zadáno heslo

            var path = AppDomain.CurrentDomain.BaseDirectory + "eetw.config";

            // The user is asked only when no config file exists. The entered password is then
            // passed through Crypt.Encrypt and saved, and every later run reads it back without
            // asking. The file is not rewritten if LoadP12File later rejects the password.
            if (!File.Exists(path))
            {
                Helpers.ShowInputDialog(ref password);
                // ShowInputDialog returns an empty string on Cancel, so cancelling and submitting
                // an empty field both exit with 1004 before anything is written.
                if (password == "")
                {
                    Helpers.Log("Heslo k certifikátu pro EET nebylo zadáno.");
                    MessageBox.Show("Heslo k certifikátu pro EET nebylo zadáno. Akce nebude dokončena.", "Modul EET");
                    Environment.Exit(1004);
                }

                string encrypted = Crypt.Encrypt(password, "PLACEHOLDER_SECRET");

                using (FileStream fs = File.Create(path))
                {
                    // GetBytes does not emit the byte order mark even with UTF8Encoding(true), so
                    // the file holds just the encoded text that the UTF-8 StreamReader below reads
                    // back.
                    Byte[] info = new UTF8Encoding(true).GetBytes(encrypted);
                    fs.Write(info, 0, info.Length);
                }
            }
            else {
                using (StreamReader sr = new StreamReader(path, Encoding.UTF8))
                {
                    password = sr.ReadToEnd();
                }

                // Reverses the Crypt.Encrypt step above with the same key argument, giving the
                // password used to open the P12 file.
                password = Crypt.Decrypt(password, "PLACEHOLDER_SECRET");
            }

            // Order matters: CreatePkpAndBkp and GenerateSoapRequest both sign with
            // Receipt.SigningKey, which only LoadP12File sets.
            if (LoadP12File(Receipt.p12_file, password) > 0)
                Environment.Exit(1005);

            if (CreatePkpAndBkp() > 0)
                Environment.Exit(1006);

            // Null means template processing threw; the details are in eet.log.
            String requestString = GenerateSoapRequest();
            if (requestString == null)
                Environment.Exit(1007);

            // The PKP is written in every mode except overeni == "true". It is written before the
            // simplified-mode exit below, so a receipt processed without sending still gets its
            // .pkp file.
            if (Receipt.overeni != "true") {


            //record PKP
            StreamWriter pkp = new StreamWriter(Program.srcFile + ".pkp");
            pkp.WriteLine(formatPkp(Receipt.PkpSignature));
            pkp.Close();
                
            }

            // record result
            if (Receipt.rezim == "2") {
                //record RES
                StreamWriter res2 = new StreamWriter(Program.srcFile + ".res");
                // rezim "2" stops here. The signed request is built but never posted, and the .res
                // file carries only this fixed note.
                res2.WriteLine("Data zpracována ve zjednodušeném režimu bez odeslání na server");
                res2.Close();
                Environment.Exit(1013); // Data zpracována ve zjednodušeném režimu bez odeslání na server
            }


            // Odeslání SOAP zprávy
            String responseString = SendRequest(requestString, Receipt.url);
            // SendRequest returns null on any network error, timeout or HTTP error status, after
            // logging the exception message.
            if (responseString == null)
            {
                Helpers.Log("Nebyla obdržena odpověď");
                MessageBox.Show("Nebyla obdržena odpověď", "Modul EET");
                Environment.Exit(1008);
            }

            // Zpracování odpovědi
            Helpers.Log(responseString);
            // The checks run in this order. An error element with code 0 counts as a
            // verification-mode success, is saved as .res, and exits with 1012. Any other error
            // element exits with 1011. Then the response must contain the request's uuid (1009)
            // and the dashed BKP (1010). Only a response passing all of them reaches the .res
            // write below and exit 0.
            if (responseString.IndexOf("<eet:Chyba kod=\"0\"") > 0)
            {
                Helpers.Log("Datovou zprávu evidované tržby v ověřovacím módu se podařilo zpracovat");

                //record RES
                StreamWriter resovereni = new StreamWriter(Program.srcFile + ".res");
                resovereni.WriteLine(responseString);
                resovereni.Close();

                Environment.Exit(1012); // v ověřovacím módu (vypisovat hlášku)
            }
            else if (responseString.IndexOf("<eet:Chyba") > 0)
            {
                Helpers.Log("Odpověď obsahuje chybovou zprávu");
                MessageBox.Show("Odpověď obsahuje chybovou zprávu. Detaily najdete v souboru eet.log.", "Modul EET");
                Environment.Exit(1011);
            }
            else if (responseString.IndexOf(Receipt.uuid_zpravy) < 0)
            {
                Helpers.Log("Odpověď neobsahuje správné uuid zprávy");
                MessageBox.Show("Odpověď neobsahuje správné uuid zprávy", "Modul EET");
                Environment.Exit(1009);
                
            }
            else if (responseString.IndexOf(formatBkp(Receipt.BkpHash)) < 0)
            {
                Helpers.Log("Odpověď neobsahuje správné BKP");
                MessageBox.Show("Odpověď neobsahuje správné BKP", "Modul EET");
                Environment.Exit(1010);
            }

            //record RES
            StreamWriter res = new StreamWriter(Program.srcFile + ".res");
            // Overwrites any earlier .res for the same input file.
            res.WriteLine(responseString);
            res.Close();

            Environment.Exit(0);
        }

        // This function gets a path to a file with a record, loads it and
        // saves all fields to class Udaje
        private static void NactiSoubor()
        {
            // Reads only the first element named Data that carries attributes, then stops. An
            // attribute absent from it becomes null through GetAttribute. ReplacePlaceholders
            // treats that null as "leave the placeholder", and CreatePkpAndBkp treats it as a
            // failure.
            try
            {
                XmlReader reader = XmlReader.Create(Program.srcFile);

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Data" && reader.HasAttributes)
                    {
                        Receipt.p12_file = reader.GetAttribute("p12_file");
                        Receipt.uuid_zpravy = reader.GetAttribute("uuid_zpravy");
                        Receipt.dat_odesl = reader.GetAttribute("dat_odesl");
                        Receipt.prvni_zaslani = reader.GetAttribute("prvni_zaslani");
                        Receipt.dic_popl = reader.GetAttribute("dic_popl");
                        Receipt.dic_poverujiciho = reader.GetAttribute("dic_poverujiciho");
                        Receipt.id_provoz = reader.GetAttribute("id_provoz");
                        Receipt.id_pokl = reader.GetAttribute("id_pokl");
                        Receipt.porad_cis = reader.GetAttribute("porad_cis");
                        Receipt.dat_trzby = reader.GetAttribute("dat_trzby");
                        Receipt.celk_trzba = reader.GetAttribute("celk_trzba");
                        Receipt.zakl_nepodl_dph = reader.GetAttribute("zakl_nepodl_dph");
                        Receipt.zakl_dan1 = reader.GetAttribute("zakl_dan1");
                        Receipt.dan1 = reader.GetAttribute("dan1");
                        Receipt.zakl_dan2 = reader.GetAttribute("zakl_dan2");
                        Receipt.dan2 = reader.GetAttribute("dan2");
                        Receipt.zakl_dan3 = reader.GetAttribute("zakl_dan3");
                        Receipt.dan3 = reader.GetAttribute("dan3");
                        Receipt.cest_sluz = reader.GetAttribute("cest_sluz");
                        Receipt.pouzit_zboz1 = reader.GetAttribute("pouzit_zboz1");
                        Receipt.pouzit_zboz2 = reader.GetAttribute("pouzit_zboz2");
                        Receipt.pouzit_zboz3 = reader.GetAttribute("pouzit_zboz3");
                        Receipt.urceno_cerp_zuct = reader.GetAttribute("urceno_cerp_zuct");
                        Receipt.cerp_zuct = reader.GetAttribute("cerp_zuct");
                        Receipt.rezim = reader.GetAttribute("rezim");
                        Receipt.overeni = reader.GetAttribute("overeni");
                        Receipt.url = reader.GetAttribute("url");

                        // clean up these two, so that in case the parsing fails
                        // the value is not filled in from previous executions
                        Receipt.PkpSignature = null;
                        Receipt.BkpHash = null;

                        break;
                    }
                }
                reader.Close();
            }
            catch(Exception ex)
            {
                // The exception is only logged. SendEet goes on with whatever Receipt holds, and a
                // null p12_file then stops it at the certificate check.
                Helpers.Log("Chyba při čtení dat ze vstupního souboru");
                Helpers.Log(ex.ToString());
                
            }
        }

        // This function loads P12 file and saves certifcate and key
        // to the Udaje class
        public int LoadP12File(string p12src, string password)
        {
            // Returns 0 on success. Returns 2 when the file cannot be opened with the password or
            // its key cannot be exported as RSA, and 1 when the key or certificate ends up null.
            // SendEet exits with 1005 on any non-zero value.
            try
            {
                // Exportable is needed for ExportParameters(true) below, which copies the private
                // key parameters out of the certificate's key.
                X509Certificate2 cert = new X509Certificate2(p12src, password, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                Receipt.certificate = cert;

                // The cast expects an RSA key held by RSACryptoServiceProvider. Any other key type
                // throws, and the catch logs it as a wrong password.
                RSAParameters rsa_params = ((RSACryptoServiceProvider)cert.PrivateKey).ExportParameters(true);
                CspParameters cspParams = new CspParameters();
                // The key is re-imported into this named provider, which supports the SHA-256
                // signatures that both formatters below request.
                cspParams.ProviderName = "Microsoft Enhanced RSA and AES Cryptographic Provider";
                Receipt.SigningKey = new RSACryptoServiceProvider(cspParams);
                Receipt.SigningKey.ImportParameters(rsa_params);


                if (Receipt.SigningKey == null || Receipt.certificate == null)
                {
                    Helpers.Log("Klíč a/nebo certifikát(" + p12src + ") nejsou k dispozici");
                    return 1;
                }

                return 0;
            }
            catch (Exception ex)
            {
                Helpers.Log("Heslo certifikátu není správné");
                Helpers.Log(ex.ToString());
                return 2;
            }



        }

        // This function creates PKP and BKP messages
        public int CreatePkpAndBkp()
        {
            // Returns 0 with Receipt.PkpSignature and Receipt.BkpHash set, or 1 with both null. A
            // null among the six fields makes Trim throw, which ends in the catch.
            try
            {
                // The signed text is six trimmed fields joined by "|". For example, dic_popl " A1
                // ", id_provoz "11", id_pokl "P1", porad_cis "7", dat_trzby "T" and celk_trzba
                // "100.00" give "A1|11|P1|7|T|100.00".
                String toHash = Receipt.dic_popl.Trim() + "|";
                toHash += Receipt.id_provoz.Trim() + "|";
                toHash += Receipt.id_pokl.Trim() + "|";
                toHash += Receipt.porad_cis.Trim() + "|";
                toHash += Receipt.dat_trzby.Trim() + "|";
                toHash += Receipt.celk_trzba.Trim();

                SHA256 mySHA256 = System.Security.Cryptography.SHA256.Create();
                byte[] toHashBytes = Encoding.UTF8.GetBytes(toHash);
                // The UTF-8 bytes are hashed with SHA-256 and the hash is signed with RSA PKCS#1
                // v1.5. SetHashAlgorithm tells the formatter which hash it is given.
                byte[] hashValue = mySHA256.ComputeHash(toHashBytes);

                RSAPKCS1SignatureFormatter RSAFormatter = new RSAPKCS1SignatureFormatter(Receipt.SigningKey);
                RSAFormatter.SetHashAlgorithm("SHA256");
                Receipt.PkpSignature = RSAFormatter.CreateSignature(hashValue);

                HashAlgorithm sha1forBKP = new SHA1Managed();
                // The BKP is the SHA-1 of the signature bytes, so it is always 20 bytes; formatBkp
                // turns it into five dashed groups.
                Receipt.BkpHash = sha1forBKP.ComputeHash(Receipt.PkpSignature);

                if (Receipt.PkpSignature == null || Receipt.BkpHash == null)
                {
                    Helpers.Log("PKP nebo BKP nebyly vytvořeny");
                    return 1;
                }

                return 0;
            }
            catch (Exception ex)
            {
                Helpers.Log("Chyba při generování PKP a BKP");
                Helpers.Log(ex.ToString());
                Receipt.PkpSignature = null;
                Receipt.BkpHash = null;
                return 1;
            }

        }

        // This function creates the whole SOAP request. It loads template files, replaces 
        // placeholders with real values and returns it.
        public String GenerateSoapRequest()
        {
            // The three templates come from the embedded templates resource. They are filled in a
            // fixed order, because each stage consumes the previous one's output, and all three
            // stages read the current Receipt.
            try
            {
                // Load template files
                string templateString = Encoding.UTF8.GetString(templates.template);
                string digestTemplateString = Encoding.UTF8.GetString(templates.digest_template);
                string signatureTemplateString = Encoding.UTF8.GetString(templates.signature_template);

                // Generate digest
                digestTemplateString = ReplacePlaceholders(digestTemplateString, null, null);
                // The digest is the Base64 of SHA-256 over the filled digest template. Digest and
                // signature are passed as null here, so any ${digest} or ${signature} in that
                // template is stripped.
                digestTemplateString = RemoveUnusedPlaceholders(digestTemplateString);
                SHA256Managed hashstring = new SHA256Managed();
                byte[] hashValue = hashstring.ComputeHash(Encoding.UTF8.GetBytes(digestTemplateString));
                string digest = Convert.ToBase64String(hashValue);

                // Generate SignedInfo and signature
                signatureTemplateString = ReplacePlaceholders(signatureTemplateString, digest, null);
                // The filled signature template contains the digest, so the digest step must run
                // first. Its SHA-256 is signed with the same key used for the PKP.
                signatureTemplateString = RemoveUnusedPlaceholders(signatureTemplateString);
                SHA256 mySHA256_toSign = System.Security.Cryptography.SHA256.Create();
                byte[] toSignBytes = Encoding.UTF8.GetBytes(signatureTemplateString);
                byte[] signToSign = mySHA256_toSign.ComputeHash(toSignBytes);
                RSAPKCS1SignatureFormatter RSAFormatter = new RSAPKCS1SignatureFormatter(Receipt.SigningKey);
                RSAFormatter.SetHashAlgorithm("SHA256");
                String signature = Convert.ToBase64String(RSAFormatter.CreateSignature(signToSign));

                // Generate whole SOAP message
                templateString = ReplacePlaceholders(templateString, digest, signature);
                templateString = RemoveUnusedPlaceholders(templateString);

                return templateString;
            }
            catch (Exception ex)
            {
                // Also reached when ReplacePlaceholders returned null, because Regex.Replace then
                // throws on the null input.
                Helpers.Log("Chyba při generování SOAP zprávy");
                Helpers.Log(ex.ToString());
                return null;
            }
        }

        // This function replaces all placeholders in the SOAP message with real values
        private string ReplacePlaceholders(string src, string digest, string signature)
        {
            // Each ${name} is replaced only when its value is non-null; a null value leaves the
            // placeholder for RemoveUnusedPlaceholders to strip. Replace swaps every occurrence,
            // so a name used twice in a template is filled in both places.
            try
            {
                // s certifikátem z P12 souboru
                if (Receipt.certificate != null)
                    src = src.Replace("${certb64}", Convert.ToBase64String(Receipt.certificate.GetRawCertData()));

                if (Receipt.prvni_zaslani != null)
                    src = src.Replace("${prvni_zaslani}", Receipt.prvni_zaslani);

                if (Receipt.dat_odesl != null)
                    src = src.Replace("${dat_odesl}", Receipt.dat_odesl);

                if (Receipt.uuid_zpravy != null)
                    src = src.Replace("${uuid_zpravy}", Receipt.uuid_zpravy);

                if (Receipt.dic_popl != null)
                    src = src.Replace("${dic_popl}", Receipt.dic_popl);

                if (Receipt.dic_poverujiciho != null)
                    src = src.Replace("${dic_poverujiciho}", Receipt.dic_poverujiciho);

                if (Receipt.id_provoz != null)
                    src = src.Replace("${id_provoz}", Receipt.id_provoz);

                if (Receipt.id_pokl != null)
                    src = src.Replace("${id_pokl}", Receipt.id_pokl);

                if (Receipt.porad_cis != null)
                    src = src.Replace("${porad_cis}", Receipt.porad_cis);

                if (Receipt.dat_trzby != null)
                    src = src.Replace("${dat_trzby}", Receipt.dat_trzby);

                if (Receipt.celk_trzba != null)
                    src = src.Replace("${celk_trzba}", Receipt.celk_trzba);

                if (Receipt.zakl_nepodl_dph != null)
                    src = src.Replace("${zakl_nepodl_dph}", Receipt.zakl_nepodl_dph);

                if (Receipt.zakl_dan1 != null)
                    src = src.Replace("${zakl_dan1}", Receipt.zakl_dan1);

                if (Receipt.dan1 != null)
                    src = src.Replace("${dan1}", Receipt.dan1);

                if (Receipt.zakl_dan2 != null)
                    src = src.Replace("${zakl_dan2}", Receipt.zakl_dan2);

                if (Receipt.dan2 != null)
                    src = src.Replace("${dan2}", Receipt.dan2);

                if (Receipt.zakl_dan3 != null)
                    src = src.Replace("${zakl_dan3}", Receipt.zakl_dan3);

                if (Receipt.dan3 != null)
                    src = src.Replace("${dan3}", Receipt.dan3);

                if (Receipt.cest_sluz != null)
                    src = src.Replace("${cest_sluz}", Receipt.cest_sluz);

                if (Receipt.pouzit_zboz1 != null)
                    src = src.Replace("${pouzit_zboz1}", Receipt.pouzit_zboz1);

                if (Receipt.pouzit_zboz2 != null)
                    src = src.Replace("${pouzit_zboz2}", Receipt.pouzit_zboz2);

                if (Receipt.pouzit_zboz3 != null)
                    src = src.Replace("${pouzit_zboz3}", Receipt.pouzit_zboz3);

                if (Receipt.urceno_cerp_zuct != null)
                    src = src.Replace("${urceno_cerp_zuct}", Receipt.urceno_cerp_zuct);

                if (Receipt.cerp_zuct != null)
                    src = src.Replace("${cerp_zuct}", Receipt.cerp_zuct);

                if (Receipt.rezim != null)
                    src = src.Replace("${rezim}", Receipt.rezim);

                if (Receipt.overeni != null)
                    src = src.Replace("${overeni}", Receipt.overeni);

                // BKP goes in as dashed upper-case hex and PKP as Base64. These are the same forms
                // SendEet writes to .pkp and looks for in the response.
                if (Receipt.BkpHash != null)
                    src = src.Replace("${bkp}", formatBkp(Receipt.BkpHash));

                if (Receipt.PkpSignature != null)
                    src = src.Replace("${pkp}", formatPkp(Receipt.PkpSignature));

                if (digest != null)
                    src = src.Replace("${digest}", digest);

                if (signature != null)
                    src = src.Replace("${signature}", signature);

                
                
                return src;
            }
            catch (Exception ex) {
                // Returns null on failure; GenerateSoapRequest's catch then handles it.
                Helpers.Log("Chyba při převádění skutečných dat");
                Helpers.Log(ex.ToString());
                return null;
            }
        }

        // This function removes any unused placeholders in the SOAP messages. Placeholders 
        // were meant to be used as is without the need to edit the template XML
        private string RemoveUnusedPlaceholders(string src)
        {
            // Removal runs in two passes. The first drops a whole attribute whose value is only a
            // placeholder, together with its leading space, so '
            // dic_poverujiciho="${dic_poverujiciho}"' vanishes rather than becoming an empty
            // attribute. The second drops any placeholder left in text; running them the other way
            // round would leave name="". Both patterns match only lowercase letters, digits and
            // underscores.
            src = Regex.Replace(src, " [a-z_0-9]+=\"\\$\\{[0-9_a-z]+\\}\"", "");
            src = Regex.Replace(src, "\\$\\{[a-z_0-9]+\\}", "");
            return src;
        }

        // This function sends the whole request to FU. It returns the server's response.
        public String SendRequest(string requestBody, string serviceUrl)
        {
            // Sets TLS 1.1 and 1.2 for the whole process, then posts the UTF-8 body with a 5000 ms
            // timeout and the SOAPAction header. GetResponse throws on HTTP error statuses as well
            // as network failures, so every failure ends as null with only ex.Message logged.
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                Byte[] requestData = Encoding.UTF8.GetBytes(requestBody);
                WebRequest request = WebRequest.Create(serviceUrl);
                request.Timeout = 5000;
                request.ContentType = "text/xml;charset=UTF-8";
                // ContentLength must equal the byte count written to the request stream below, so
                // it comes from the UTF-8 bytes rather than the string length.
                request.ContentLength = requestData.Length;
                request.Headers.Add("SOAPAction", "http://fs.mfcr.cz/eet/OdeslaniTrzby");
                request.Method = "POST";
                Stream reqStream = request.GetRequestStream();
                reqStream.Write(requestData, 0, requestData.Length);
                reqStream.Close();

                WebResponse response = request.GetResponse();

                StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                //Read the response into a String.
                return sr.ReadToEnd();
            }
            catch (Exception ex)
            {
                Helpers.Log("Chyba při odesílání dat");
                Helpers.Log(ex.Message);
                return null;
            }
        }

        // Convert BKP to dash-representation
        public string formatBkp(byte[] _bkp)
        {
            // Each byte becomes two upper-case hex digits, so the 20-byte BKP gives 40 characters.
            var the_bkp = new StringBuilder();

            for (var i = 0; i < _bkp.Length; i++)
            {
                the_bkp.Append(String.Format("{0:X2}", _bkp[i]));
            }

            // The 40 characters split into five groups of eight:
            // 00112233445566778899AABBCCDDEEFF00112233 becomes
            // 00112233-44556677-8899AABB-CCDDEEFF-00112233. Input of any other length does not
            // match, and the hex is returned without dashes.
            var r = new Regex("^([0-9A-F]{8})([0-9A-F]{8})([0-9A-F]{8})([0-9A-F]{8})([0-9A-F]{8})$");
            return r.Replace(the_bkp.ToString().ToUpper(), "$1-$2-$3-$4-$5");

        }

        // Convert PKP to Base64
        public string formatPkp(byte[] _pkp) {
            // Standard Base64 of the raw signature bytes, used both for the .pkp file and the
            // ${pkp} placeholder.
            return Convert.ToBase64String(_pkp);
        }
    }
}
