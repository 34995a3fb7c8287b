<?xml version="1.0" encoding="utf-8"?>
<!-- Fattura ordinaria 1.2 (FPA12 e FPR12): parti, dati del documento, linee, riepilogo e pagamento -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <xsl:template match="/*">
    <html>
      <head><title>Fattura elettronica</title></head>
      <body>
        <xsl:variable name="h" select="FatturaElettronicaHeader"/>
        <h2>Cedente / prestatore</h2>
        <xsl:apply-templates select="$h/CedentePrestatore"/>
        <h2>Cessionario / committente</h2>
        <xsl:apply-templates select="$h/CessionarioCommittente"/>
        <p>Codice destinatario: <xsl:value-of select="$h/DatiTrasmissione/CodiceDestinatario"/>
          <xsl:text> </xsl:text><xsl:value-of select="$h/DatiTrasmissione/PECDestinatario"/></p>
        <xsl:for-each select="FatturaElettronicaBody">
          <xsl:variable name="d" select="DatiGenerali/DatiGeneraliDocumento"/>
          <h2>Documento <xsl:value-of select="$d/TipoDocumento"/> n. <xsl:value-of select="$d/Numero"/> del <xsl:value-of select="$d/Data"/></h2>
          <p>Divisa: <xsl:value-of select="$d/Divisa"/> - Totale documento: <xsl:value-of select="$d/ImportoTotaleDocumento"/></p>
          <table border="1">
            <tr><th>Nr.</th><th>Descrizione</th><th>Quantità</th><th>Prezzo unitario</th><th>Prezzo totale</th><th>IVA %</th></tr>
            <xsl:for-each select="DatiBeniServizi/DettaglioLinee">
              <tr><td><xsl:value-of select="NumeroLinea"/></td><td><xsl:value-of select="Descrizione"/></td><td><xsl:value-of select="Quantita"/></td>
                <td><xsl:value-of select="PrezzoUnitario"/></td><td><xsl:value-of select="PrezzoTotale"/></td><td><xsl:value-of select="AliquotaIVA"/></td></tr>
            </xsl:for-each>
          </table>
          <h3>Riepilogo</h3>
          <table border="1">
            <tr><th>IVA %</th><th>Natura</th><th>Imponibile</th><th>Imposta</th><th>Esigibilità</th></tr>
            <xsl:for-each select="DatiBeniServizi/DatiRiepilogo">
              <tr><td><xsl:value-of select="AliquotaIVA"/></td><td><xsl:value-of select="Natura"/></td><td><xsl:value-of select="ImponibileImporto"/></td>
                <td><xsl:value-of select="Imposta"/></td><td><xsl:value-of select="EsigibilitaIVA"/></td></tr>
            </xsl:for-each>
          </table>
          <h3>Pagamento</h3>
          <table border="1">
            <tr><th>Modalità</th><th>Scadenza</th><th>Importo</th><th>Istituto</th><th>IBAN</th></tr>
            <xsl:for-each select="DatiPagamento/DettaglioPagamento">
              <tr><td><xsl:value-of select="ModalitaPagamento"/></td><td><xsl:value-of select="DataScadenzaPagamento"/></td><td><xsl:value-of select="ImportoPagamento"/></td>
                <td><xsl:value-of select="IstitutoFinanziario"/></td><td><xsl:value-of select="IBAN"/></td></tr>
            </xsl:for-each>
          </table>
          <xsl:for-each select="Allegati"><p>Allegato: <xsl:value-of select="NomeAttachment"/></p></xsl:for-each>
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>
  <xsl:template match="CedentePrestatore|CessionarioCommittente">
    <p>
      <xsl:value-of select="DatiAnagrafici/Anagrafica/Denominazione"/>
      <xsl:value-of select="DatiAnagrafici/Anagrafica/Cognome"/><xsl:text> </xsl:text><xsl:value-of select="DatiAnagrafici/Anagrafica/Nome"/><br/>
      Partita IVA: <xsl:value-of select="DatiAnagrafici/IdFiscaleIVA/IdPaese"/><xsl:value-of select="DatiAnagrafici/IdFiscaleIVA/IdCodice"/>
      Codice fiscale: <xsl:value-of select="DatiAnagrafici/CodiceFiscale"/><br/>
      <xsl:value-of select="Sede/Indirizzo"/><xsl:text> </xsl:text><xsl:value-of select="Sede/NumeroCivico"/> - <xsl:value-of select="Sede/CAP"/>
      <xsl:text> </xsl:text><xsl:value-of select="Sede/Comune"/> (<xsl:value-of select="Sede/Provincia"/>) <xsl:value-of select="Sede/Nazione"/>
    </p>
  </xsl:template>
</xsl:stylesheet>
