// Stand-in for the EET server, which cannot be reached from here: a small HTTP server on
// 127.0.0.1 that answers the one operation eetw calls (OdeslaniTrzby) as the EET protocol v3
// lays it out. Each answer is computed from the request: it checks the schema's required
// attributes, the SOAP signature against the certificate in the message, the PKP and BKP and the
// DIČ, and answers with a new FIK or with the error code.
// Start: mono EetServer.exe <port>
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace EetServer
{
    static class Program
    {
        static readonly string[] PkpFields = { "dic_popl", "id_provoz", "id_pokl", "porad_cis", "dat_trzby", "celk_trzba" };

        static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Náhrada serveru EET naslouchá na http://127.0.0.1:" + args[0] + "/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string request = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                byte[] reply = Encoding.UTF8.GetBytes(Answer(request));
                context.Response.ContentType = "text/xml;charset=UTF-8";
                context.Response.ContentLength64 = reply.Length;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        // This function checks one request in the server's order and builds the reply
        static string Answer(string request)
        {
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
            ns.AddNamespace("wsse", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
            ns.AddNamespace("wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
            ns.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
            ns.AddNamespace("eet", "http://fs.mfcr.cz/eet/schema/v3");

            XmlElement head = null;
            XmlElement data = null;
            string bkp = "";
            int code;
            try
            {
                doc.LoadXml(request);
                head = (XmlElement)doc.SelectSingleNode("/soap:Envelope/soap:Body/eet:Trzba/eet:Hlavicka", ns);
                data = (XmlElement)doc.SelectSingleNode("/soap:Envelope/soap:Body/eet:Trzba/eet:Data", ns);
                bkp = doc.SelectSingleNode("//eet:KontrolniKody/eet:bkp", ns).InnerText;
                string pkp = doc.SelectSingleNode("//eet:KontrolniKody/eet:pkp", ns).InnerText;
                bool complete = new[] { "uuid_zpravy", "dat_odesl", "prvni_zaslani" }.All(head.HasAttribute)
                    && PkpFields.Concat(new[] { "rezim" }).All(data.HasAttribute);
                RSA key = null;
                if (!complete)
                    code = 3;
                else if ((key = SignatureKey(doc, ns)) == null)
                    code = 4;
                else if (!CodesValid(key, data, pkp, bkp))
                    code = 5;
                else if (!Regex.IsMatch(data.GetAttribute("dic_popl"), "^CZ[0-9]{8,10}$"))
                    code = 6;
                else if (head.GetAttribute("overeni") == "true")
                    code = 0;
                else
                    code = -2;
            }
            catch (Exception ex) when (ex is XmlException || ex is NullReferenceException)
            {
                code = 3;
            }

            string uuid = head == null ? "" : head.GetAttribute("uuid_zpravy");
            string date = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
            string result;
            if (code == -2)
            {
                string fik = Guid.NewGuid() + "-" + new Random().Next(256).ToString("x2");
                result = "dat_prij=\"" + date + "\"></eet:Hlavicka><eet:Potvrzeni fik=\"" + fik + "\" test=\"true\"></eet:Potvrzeni>";
            }
            else
            {
                result = "dat_odmit=\"" + date + "\"></eet:Hlavicka><eet:Chyba kod=\"" + code + "\" test=\"true\">" + Message(code) + "</eet:Chyba>";
            }
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + "<eet:Odpoved xmlns:eet=\"http://fs.mfcr.cz/eet/schema/v3\"><eet:Hlavicka uuid_zpravy=\"" + SecurityElement.Escape(uuid)
                + "\" bkp=\"" + SecurityElement.Escape(bkp) + "\" " + result + "</eet:Odpoved></soap:Body></soap:Envelope>";
        }

        // This function returns the key of the certificate in BinarySecurityToken when the Body's
        // digest and the signature over SignedInfo hold, else null
        static RSA SignatureKey(XmlDocument doc, XmlNamespaceManager ns)
        {
            try
            {
                string id = doc.SelectSingleNode("//ds:SignedInfo/ds:Reference/@URI", ns).Value.TrimStart('#');
                XmlElement body = (XmlElement)doc.SelectSingleNode("/soap:Envelope/soap:Body[@wsu:Id='" + id + "']", ns);
                string digest = Convert.ToBase64String(SHA256.Create().ComputeHash(Canonical(body)));
                byte[] signature = Convert.FromBase64String(doc.SelectSingleNode("//ds:Signature/ds:SignatureValue", ns).InnerText);
                X509Certificate2 certificate = new X509Certificate2(Convert.FromBase64String(doc.SelectSingleNode("//wsse:BinarySecurityToken", ns).InnerText));
                RSA key = certificate.GetRSAPublicKey();
                bool valid = digest == doc.SelectSingleNode("//ds:SignedInfo/ds:Reference/ds:DigestValue", ns).InnerText
                    && key.VerifyData(Canonical((XmlElement)doc.SelectSingleNode("//ds:Signature/ds:SignedInfo", ns)), signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                return valid ? key : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        // This function verifies the PKP over the sale's fields and that the BKP is its SHA-1
        static bool CodesValid(RSA key, XmlElement data, string pkp, string bkp)
        {
            try
            {
                byte[] signature = Convert.FromBase64String(pkp);
                string text = string.Join("|", PkpFields.Select(data.GetAttribute));
                string hex = BitConverter.ToString(SHA1.Create().ComputeHash(signature)).Replace("-", "");
                string expected = string.Join("-", Enumerable.Range(0, 5).Select(i => hex.Substring(i * 8, 8)));
                return key.VerifyData(Encoding.UTF8.GetBytes(text), signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1) && bkp == expected;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // This function writes the element out as exclusive canonical XML
        static byte[] Canonical(XmlElement element)
        {
            XmlDocument alone = new XmlDocument();
            alone.PreserveWhitespace = true;
            alone.LoadXml(element.OuterXml);
            XmlDsigExcC14NTransform transform = new XmlDsigExcC14NTransform();
            transform.LoadInput(alone);
            return ((MemoryStream)transform.GetOutput(typeof(Stream))).ToArray();
        }

        static string Message(int code)
        {
            switch (code)
            {
                case 0: return "Datovou zprávu evidované tržby v ověřovacím módu se podařilo zpracovat";
                case 3: return "XML zpráva nevyhověla kontrole XML schématu";
                case 4: return "Neplatný podpis SOAP zprávy";
                case 5: return "Neplatný kontrolní bezpečnostní kód poplatníka (BKP)";
                default: return "DIČ poplatníka má chybnou strukturu";
            }
        }
    }
}
