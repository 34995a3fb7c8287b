/*
 * Tests XMLHelper from the program assembly, which is reached through the extern alias program. A
 * static constructor moves the working folder to the test output folder once, before the first
 * test. One test checks that the FPR12 stylesheet is picked and renders the header name and total,
 * and that bad XML or an unknown version gives an empty string. The other reads single fields,
 * including a name built from Cognome and Nome.
 */
extern alias program;
using System;
using System.IO;
using program::QuantoFatturaElettronica.Tools;
using Xunit;

namespace QFEM.Tests
{
    public class XMLHelperTests
    {
        static XMLHelperTests()
        {
            // XMLHelper looks for XSLPA beside the working folder, where the build puts it beside the program
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// Invoice number 7 with total 172.00, built once and shared by both tests.
        /// </summary>
        static readonly string Xml = TestXml.Invoice("0000000", TestXml.Body("TD01", "7", "172.00"));

        [Fact]
        public void GetFileVersionXSL_FindsTheStylesheetByVersionAndAppliesIt()
        {
            string xsl = XMLHelper.GetFileVersionXSL(Xml, "IT01234567890_00001.xml");
            // Backslashes are turned into slashes so the file-name check works with either
            // separator.
            Assert.Equal("FPR12.xsl", Path.GetFileName(xsl.Replace('\\', '/')));
            string html = XMLHelper.ApplyXSLTPAtoXML(xsl, Xml);
            Assert.Contains("Alfa SRL", html);
            Assert.Contains("172.00", html);
            Assert.Equal("", XMLHelper.ApplyXSLTPAtoXML(xsl, "<rotto"));
            Assert.Equal("", XMLHelper.GetFileVersionXSL(Xml.Replace("FPR12", "FPX99"), "x.xml"));
            Assert.Equal("", XMLHelper.GetFileVersionXSL("non xml", "x.xml"));
        }

        [Fact]
        public void Readers_TakeTheFieldsFromTheInvoice()
        {
            // When PECDestinatario is present, it is returned instead of the all-zero
            // CodiceDestinatario.
            Assert.Equal("a@pec.it", XMLHelper.GetCodiceIPADestFromXML(Xml.Replace("</CodiceDestinatario>", "</CodiceDestinatario><PECDestinatario>a@pec.it</PECDestinatario>")));
            Assert.Equal("UFABCD", XMLHelper.GetCodiceIPADestFromXML(Xml.Replace("0000000", "UFABCD")));
            Assert.Equal("172.00", XMLHelper.GetTotaleDocFromXML(Xml));
            Assert.Equal("2024-01-15", XMLHelper.GetDataFromXML(Xml));
            Assert.Equal("7", XMLHelper.GetNumeroDocumentoXML(Xml));
            Assert.Equal("RSSMRA80A01H501U", XMLHelper.GetIDFiscaleFromXML(Xml));
            Assert.Equal("Alfa SRL", XMLHelper.GetRagSocialeFromXML(Xml));
            // With Nome and Cognome instead of Denominazione, the name comes back as Cognome
            // followed by Nome.
            Assert.Equal("Verdi Luigi", XMLHelper.GetRagSocialeFromXML(Xml.Replace("<Denominazione>Alfa SRL</Denominazione>", "<Nome>Luigi</Nome><Cognome>Verdi</Cognome>")));
        }
    }
}
