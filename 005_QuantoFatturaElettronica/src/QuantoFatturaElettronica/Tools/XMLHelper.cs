/*
 * Reads fields from an electronic invoice held as an XML string and renders that invoice through
 * an XSLT stylesheet. The field getters each parse the text and resolve the root element's
 * namespace with GetNamespaceFromXML. They then walk a fixed element path below the root and
 * return the value found, or an empty string. GetFileVersionXSL picks a stylesheet in the XSLPA
 * folder whose name equals the root's versione attribute. ApplyXSLTPAtoXML applies a stylesheet
 * path and keeps the compiled transform in static state, so repeated calls with the same path skip
 * reloading.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml;
using System.Xml.Xsl;
using System.Collections.Generic;

namespace QuantoFatturaElettronica.Tools
{
    public static class XMLHelper
    {
        #region "VARIABILI STATICHE CHE CONTENGONO PATH XSLT, TRASFORMAZIONI XSLT E PARSING XML"
        /// <summary>
        /// Shared by every caller; it holds the last stylesheet loaded by ApplyXSLTPAtoXML and is
        /// reused until a different path arrives.
        /// </summary>
        static XslCompiledTransform trans = new XslCompiledTransform();//XSLTRASFORMER
        /// <summary>
        /// Path of the stylesheet currently loaded into trans; empty means nothing has been loaded
        /// yet.
        /// </summary>
        static string sFileNameXSLTOld = ""; //OGGETTO STRINGA PER TERRERE IN MEMORIA FATTURE XSLT
        /// <summary>
        /// Computed once, when the class is first initialized, from the working directory at that
        /// moment; later directory changes don't move it.
        /// </summary>
        static string sPathXSLTFolders = Directory.GetCurrentDirectory() + @"\XSLPA\";  //FOLDER CARTELLE
        /// <summary>
        /// Version read from the last invoice passed to GetFileVersionXSL; reset to empty when no
        /// stylesheet folder or version is found.
        /// </summary>
        static string versioneFattura = "";
        static string versioneXSL = "";
        #endregion

        /// <summary>
        /// Loads the stylesheet only when sXSLPath differs from the cached path, then streams sXML
        /// through it into a string. Load runs outside the try, so a missing or invalid stylesheet
        /// throws to the caller, while a failure reading or transforming the invoice returns an
        /// empty string.
        /// </summary>
        public static string ApplyXSLTPAtoXML(string sXSLPath, string sXML)
        {

            string sReturn = "";

            if (sFileNameXSLTOld == "")
            {
                sFileNameXSLTOld = sXSLPath;
                trans.Load(sXSLPath);
            }
            else
            {
                //applico la trans.LOAD se per caso ho cambiato tipo di XSLT
                if (sFileNameXSLTOld != sXSLPath)
                {
                    trans.Load(sXSLPath);
                    sFileNameXSLTOld = sXSLPath;
                }
            }
            try
            {
                StringWriter strWriter = new StringWriter();
                // The writer takes the stylesheet's own output settings, so its xsl:output choices
                // such as method and indentation apply to the result.
                using (var outputWriter = XmlWriter.Create(strWriter, trans.OutputSettings))
                {
                    using (var xmlReader = XmlReader.Create(new StringReader(sXML)))
                    {
                        trans.Transform(xmlReader, outputWriter);
                    }
                }
                // Read only after both using blocks have closed, which flushes the XmlWriter;
                // reading inside them could miss buffered output.
                sReturn = strWriter.ToString();
            }
            catch (Exception)
            {
                //la fattura XML è danneggiata non posso restituire l'XSLT
            }

            return sReturn;
        }

        /// <summary>
        /// XDocument.Parse runs outside the try, so malformed XML throws to the caller instead of
        /// returning empty.
        /// </summary>
        public static string GetCodiceIPADestFromXML(string sXML)
        {

            string sReturn = "";
            XDocument xDoc = XDocument.Parse(sXML);
            XNamespace ns = GetNamespaceFromXML(xDoc);
            // Only the root name is namespace-qualified; the child elements are matched by
            // unqualified names.
            XElement ie = xDoc.Element(ns + "FatturaElettronica").Element("FatturaElettronicaHeader").Element("DatiTrasmissione");
            try
            {
                sReturn = ie.Elements("CodiceDestinatario").First().Value;
                // When the code is seven zeros, the PECDestinatario text is returned instead; e.g.
                // "0000000" yields the PEC value, while "ABC1234" is returned as is. If
                // PECDestinatario is absent, First throws and the result is empty.
                if (sReturn == "0000000")
                {
                    sReturn = ie.Elements("PECDestinatario").First().Value;
                }
            }
            catch
            {
                sReturn = "";
            }

            return sReturn;
        }

        /// <summary>
        /// Returns the total as the raw element text, unparsed, so its number format is whatever
        /// the XML holds.
        /// </summary>
        public static string GetTotaleDocFromXML(string sXML)
        {

            string sReturn = "";
            XDocument xDoc = XDocument.Parse(sXML);
            XNamespace ns = GetNamespaceFromXML(xDoc);
            XElement ie = xDoc.Element(ns + "FatturaElettronica").Element("FatturaElettronicaBody").Element("DatiGenerali").Element("DatiGeneraliDocumento");
            try
            {
                sReturn = ie.Elements("ImportoTotaleDocumento").First().Value;
            }
            catch
            {
                sReturn = "";
            }

            return sReturn;
        }
        /// <summary>
        /// Returns the document date as raw text, with no parsing or reformatting.
        /// </summary>
        public static string GetDataFromXML(string sXML)
        {

            string sReturn = "";
            XDocument xDoc = XDocument.Parse(sXML);
            XNamespace ns = GetNamespaceFromXML(xDoc);
            XElement ie = xDoc.Element(ns + "FatturaElettronica").Element("FatturaElettronicaBody").Element("DatiGenerali").Element("DatiGeneraliDocumento");
            try
            {
                sReturn = ie.Elements("Data").First().Value;
            }
            catch
            {
                sReturn = "";
            }

            return sReturn;
        }

        /// <summary>
        /// Takes IdCodice under IdFiscaleIVA in CessionarioCommittente's DatiAnagrafici and falls
        /// back to CodiceFiscale; the result is empty if neither exists.
        /// </summary>
        public static string GetIDFiscaleFromXML(string sXML)
        {

            string sReturn = "";
            XDocument xDoc = XDocument.Parse(sXML);
            XNamespace ns = GetNamespaceFromXML(xDoc);
            XElement ie = xDoc.Element(ns + "FatturaElettronica").Element("FatturaElettronicaHeader").Element("CessionarioCommittente").Element("DatiAnagrafici");
            try
            {
                sReturn = ie.Elements("IdFiscaleIVA").Elements("IdCodice").First().Value;
            }
            catch
            {
                sReturn = "";
            }
            // The fallback also runs when IdCodice exists but holds empty text.
            if (sReturn == "")
            {
                try
                {
                    sReturn = ie.Elements("CodiceFiscale").First().Value;
                }
                catch
                {
                    sReturn = "";
                }
            }

            return sReturn;
        }

        public static string GetNumeroDocumentoXML(string sXML)
        {

            string sReturn = "";
            XDocument xDoc = XDocument.Parse(sXML);
            XNamespace ns = GetNamespaceFromXML(xDoc);
            XElement ie = xDoc.Element(ns + "FatturaElettronica").Element("FatturaElettronicaBody").Element("DatiGenerali").Element("DatiGeneraliDocumento");
            try
            {
                sReturn = ie.Elements("Numero").First().Value;
            }
            catch
            {
                sReturn = "";
            }

            return sReturn;
        }

        /// <summary>
        /// Returns Denominazione from the CedentePrestatore Anagrafica, or else Cognome and Nome
        /// joined by one space; e.g. Cognome "A" and Nome "B" give "A B".
        /// </summary>
        public static string GetRagSocialeFromXML(string sXML)
        {

            string sReturn = "";
            XDocument xDoc = XDocument.Parse(sXML);
            XNamespace ns = GetNamespaceFromXML(xDoc);
            XElement ie = xDoc.Element(ns + "FatturaElettronica").Element("FatturaElettronicaHeader").Element("CedentePrestatore").Element("DatiAnagrafici").Element("Anagrafica");
            try
            {
                sReturn = ie.Elements("Denominazione").First().Value;
            }
            catch
            {
                sReturn = "";
            }
            if (sReturn == "")
            {
                try
                {
                    // If either part is missing, First throws and the whole result becomes empty
                    // rather than a partial name.
                    sReturn = ie.Elements("Cognome").First().Value + " " + ie.Elements("Nome").First().Value;
                }
                catch
                {
                    sReturn = "";
                }
            }
            return sReturn;
        }

        #region "trovo prefix NameSpace"
        /// <summary>
        /// Places a navigator on the first element, the root, and returns the URI of the in-scope
        /// declaration whose prefix equals the root's prefix. A root without a prefix is matched
        /// against the declaration with the empty prefix. With no match, the empty string converts
        /// to the empty namespace, so the root is looked up by its bare name.
        /// </summary>
        private static XNamespace GetNamespaceFromXML(XDocument xDoc)
        {

            XPathNavigator nav = xDoc.CreateNavigator();
            nav.MoveToFollowing(XPathNodeType.Element);
            IDictionary<string, string> namespaces = nav.GetNamespacesInScope(XmlNamespaceScope.All);

            string sReturn = string.Empty;
            foreach (KeyValuePair<string, string> kv in namespaces)
            {
                if (kv.Key == nav.Prefix)
                {
                    sReturn = kv.Value;
                }
            }
            return sReturn;
        }
        #endregion

        #region "Versione fattura e Verifica dati fattura"
        /// <summary>
        /// Funzione che mi restituisce il FileName(path) dello XSL della Fattura
        /// </summary>
        /// <param name="sXML">file XML</param>
        /// <returns>fileName(path) dello XSL della Fattura o stringa vuota</returns>
        public static string GetFileVersionXSL(string sXML, string FileName)
        {
            string sReturn = "";
            XNamespace ns = "";
            string[] arrFiles;
            try
            {
                XDocument xDoc = XDocument.Parse(sXML);
                ns = GetNamespaceFromXML(xDoc);
                versioneFattura = xDoc.Element(ns + "FatturaElettronica").Attribute("versione").Value;
                if (versioneFattura != "")
                {
                    //verifico se ho già file in memoria --> se è lo stesso della prima fattura non faccio caricamento del file
                    if ((versioneFattura == versioneXSL) && (sReturn != ""))
                    {
                        return sReturn;
                    }
                }
            }
            catch
            {
                versioneFattura = "";
                sReturn = "";
            }


            //apertura cartella xslt
            if (Directory.Exists(sPathXSLTFolders) && versioneFattura != "")
            {
                // GetFiles returns full paths, so a match can be passed straight to
                // ApplyXSLTPAtoXML; the first match in enumeration order wins.
                arrFiles = Directory.GetFiles(sPathXSLTFolders, "*.*");
                if (arrFiles.Length > 0)
                {
                    foreach (var item in arrFiles)
                    {
                        // Compares the file name without folder and extension to the version,
                        // case-insensitively; e.g. "FPR12.xsl" matches version "FPR12".
                        if (Path.GetFileNameWithoutExtension(item).ToUpper() == versioneFattura.ToUpper())
                        {
                            sReturn = item;
                            break;
                        }

                    }

                }
            }
            else
            {
                // Clears both stored versions, so a later call starts with no version carried
                // over.
                versioneFattura = "";
                versioneXSL = "";
                sReturn = "";
                return "";
            }
            return sReturn;
        }
        #endregion


    }
}
