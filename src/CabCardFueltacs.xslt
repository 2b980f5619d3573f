<?xml version="1.0" encoding="utf-8"?>
<!-- The stored FT_CAB_CARD row as the client application reads it. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="yes" />
  <xsl:template match="/">
    <xsl:copy-of select="BarcodeEncodedDataSet/FT_CAB_CARD" />
  </xsl:template>
</xsl:stylesheet>
