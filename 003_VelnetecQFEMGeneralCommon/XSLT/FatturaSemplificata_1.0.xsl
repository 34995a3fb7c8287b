<?xml version="1.0" encoding="utf-8"?>
<!-- Fattura semplificata 1.0 (FSM10): parti, dati del documento e beni o servizi -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <xsl:template match="/*">
    <html>
      <head><title>Fattura semplificata</title></head>
      <body>
        <xsl:variable name="c" select="FatturaElettronicaHeader/CedentePrestatore"/>
        <xsl:variable name="cc" select="FatturaElettronicaHeader/CessionarioCommittente"/>
        <h2>Cedente / prestatore</h2>
        <p><xsl:value-of select="$c/Denominazione"/><xsl:value-of select="$c/Cognome"/><xsl:text> </xsl:text><xsl:value-of select="$c/Nome"/><br/>
          Partita IVA: <xsl:value-of select="$c/IdFiscaleIVA/IdPaese"/><xsl:value-of select="$c/IdFiscaleIVA/IdCodice"/>
          Codice fiscale: <xsl:value-of select="$c/CodiceFiscale"/></p>
        <h2>Cessionario / committente</h2>
        <p><xsl:value-of select="$cc/AltriDatiIdentificativi/Denominazione"/><xsl:value-of select="$cc/AltriDatiIdentificativi/Cognome"/>
          <xsl:text> </xsl:text><xsl:value-of select="$cc/AltriDatiIdentificativi/Nome"/><br/>
          Partita IVA: <xsl:value-of select="$cc/IdentificativiFiscali/IdFiscaleIVA/IdPaese"/><xsl:value-of select="$cc/IdentificativiFiscali/IdFiscaleIVA/IdCodice"/>
          Codice fiscale: <xsl:value-of select="$cc/IdentificativiFiscali/CodiceFiscale"/></p>
        <xsl:for-each select="FatturaElettronicaBody">
          <xsl:variable name="d" select="DatiGenerali/DatiGeneraliDocumento"/>
          <h2>Documento <xsl:value-of select="$d/TipoDocumento"/> n. <xsl:value-of select="$d/Numero"/> del <xsl:value-of select="$d/Data"/></h2>
          <table border="1">
            <tr><th>Descrizione</th><th>Importo</th><th>IVA</th></tr>
            <xsl:for-each select="DatiBeniServizi">
              <tr><td><xsl:value-of select="Descrizione"/></td><td><xsl:value-of select="Importo"/></td>
                <td><xsl:value-of select="DatiIVA/Imposta"/><xsl:value-of select="DatiIVA/Aliquota"/></td></tr>
            </xsl:for-each>
          </table>
          <xsl:for-each select="Allegati"><p>Allegato: <xsl:value-of select="NomeAttachment"/></p></xsl:for-each>
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
