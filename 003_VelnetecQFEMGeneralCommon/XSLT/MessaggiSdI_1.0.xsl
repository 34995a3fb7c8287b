<?xml version="1.0" encoding="utf-8"?>
<!-- Messaggi SdI 1.0: il nome del messaggio e i suoi dati, elemento per elemento -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <xsl:template match="/*">
    <html>
      <head><title><xsl:value-of select="local-name()"/></title></head>
      <body>
        <h2><xsl:value-of select="local-name()"/></h2>
        <table border="1"><xsl:apply-templates select="*"/></table>
      </body>
    </html>
  </xsl:template>
  <xsl:template match="*">
    <tr>
      <td><xsl:value-of select="local-name()"/></td>
      <td>
        <xsl:choose>
          <xsl:when test="*"><table border="1"><xsl:apply-templates select="*"/></table></xsl:when>
          <xsl:otherwise><xsl:value-of select="."/></xsl:otherwise>
        </xsl:choose>
      </td>
    </tr>
  </xsl:template>
</xsl:stylesheet>
