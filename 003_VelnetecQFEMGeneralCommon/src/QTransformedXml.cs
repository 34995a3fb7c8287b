/*
 * Applies an XSLT file to an XML string and exposes the output as TransformedString. Setting
 * XmlString or XsltFilePath to a new value calls Transform again. Transform reloads the stylesheet
 * from disk, writes the result into a string and sets Transformed to report success. Any exception
 * during loading or transforming is swallowed: the result becomes empty and Transformed becomes
 * false. Every property raises PropertyChanged on a real change, so bindings follow each
 * recalculation.
 */
using System.Xml;
using System.Xml.Xsl;
using System.ComponentModel;
using System.IO;

namespace Velnetec.QFEM.General.Common
{
    #region QTransformedXml

    /// <summary>
    /// Transforma uma string XML de acordo com um XSLT
    /// </summary>
    public class QTransformedXml : INotifyPropertyChanged
    {
        private string sXmlString;
        private string sTransformedString;
        private string sXsltFilePath;
        private bool bTransformed;
        private XslCompiledTransform transformer;

        /// <summary>
        /// Codigo-fonte XML
        /// </summary>
        public string XmlString
        {
            get
            {
                return sXmlString;
            }
            set
            {
                if (sXmlString != value)
                {
                    sXmlString = value;
                    RaisePropertyChanged("XmlString");
                    Transform();
                }
            }
        }
        /// <summary>
        /// Resultado da transformacao do XML de acordo com o XSLT
        /// </summary>
        public string TransformedString
        {
            get
            {
                return sTransformedString;
            }
            private set
            {
                if(sTransformedString != value)
                {
                    sTransformedString = value;
                    RaisePropertyChanged("TransformedString");
                }
            }
        }
        /// <summary>
        /// Caminho para o arquivo XSLT
        /// </summary>
        public string XsltFilePath
        {
            get
            {
                return sXsltFilePath;
            }
            set
            {
                if (sXsltFilePath != value)
                {
                    sXsltFilePath = value;
                    RaisePropertyChanged("XsltFilePath");
                    Transform();
                }
            }
        }
        /// <summary>
        /// A transformacao foi realizada com sucesso
        /// </summary>
        public bool Transformed
        {
            get
            {
                return bTransformed;
            }
            set
            {
                if (bTransformed != value)
                {
                    bTransformed = value;
                    RaisePropertyChanged("Transformed");
                }
            }
        }

        public QTransformedXml()
        {
            // These setters call Transform before the transformer exists; that only works because
            // empty strings never reach the branch that uses it, so the transformer must stay
            // created last.
            XmlString = "";
            TransformedString = "";
            XsltFilePath = "";
            Transformed = false;
            transformer = new XslCompiledTransform();
        }

        private void Transform()
        {
            // Reset first, so listeners see false while a new attempt is in progress and whenever
            // it ends without success.
            Transformed = false;
            string sFinalString = "";
            // Both inputs are required: with XML set but an empty XsltFilePath, the result becomes
            // "" and Transformed stays false.
            if (!string.IsNullOrWhiteSpace(XmlString) && !string.IsNullOrWhiteSpace(XsltFilePath))
            {
                try
                {
                    // The stylesheet is reloaded on every call, so changes made to the file on
                    // disk show up at the next transformation.
                    transformer.Load(XsltFilePath);

                    StringWriter sw = new StringWriter();
                    // The stylesheet's own output settings drive the writer, so the output method
                    // and format follow the XSLT.
                    using (XmlWriter w = XmlWriter.Create(sw, transformer.OutputSettings))
                    {
                        using (XmlReader r = XmlReader.Create(new StringReader(XmlString)))
                        {
                            transformer.Transform(r, w);
                        }
                    }
                    // Read after both using blocks, so the XmlWriter has been flushed and disposed
                    // and the text is complete.
                    sFinalString = sw.ToString();
                    Transformed = true;
                }
                catch
                {
                    // A failure in loading, parsing or transforming ends here, and nothing is
                    // raised to the caller.
                    sFinalString = "";
                    Transformed = false;
                }
            }
            // Assigned once at the end, so each call raises at most one TransformedString
            // notification, and only if the text changed.
            TransformedString = sFinalString;
        }

        #region INotifyPropertyChanged membres
        /// <summary>
        /// Happens when any properties from this class has been changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raise the PropertyChanged event
        /// </summary>
        /// <param name="name">The property name</param>
        protected void RaisePropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion INotifyPropertyChanged membres
    }

    #endregion QTransformedXml
}
