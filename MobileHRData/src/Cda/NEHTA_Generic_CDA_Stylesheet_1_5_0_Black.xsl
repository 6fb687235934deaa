<?xml version="1.0" encoding="UTF-8"?>
<!-- Renders a CDA document as HTML: its title, its patient, then each section's title and
     narrative text. The dark stylesheet differs only in its colours. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:cda="urn:hl7-org:v3" exclude-result-prefixes="cda">
  <xsl:output method="html" encoding="UTF-8" indent="no"/>
  <xsl:param name="background">#000000</xsl:param>
  <xsl:param name="foreground">#ffffff</xsl:param>

  <xsl:template match="/cda:ClinicalDocument">
    <html>
      <head>
        <meta name="viewport" content="width=device-width, initial-scale=1"/>
        <title><xsl:value-of select="cda:title"/></title>
        <style>body { background: <xsl:value-of select="$background"/>; color: <xsl:value-of select="$foreground"/>; font-family: sans-serif; }</style>
      </head>
      <body>
        <h1><xsl:value-of select="cda:title"/></h1>
        <xsl:for-each select="cda:recordTarget/cda:patientRole/cda:patient/cda:name[1]">
          <p class="patient"><xsl:value-of select="normalize-space(concat(cda:prefix, ' ', cda:given, ' ', cda:family))"/></p>
        </xsl:for-each>
        <xsl:apply-templates select="cda:component/cda:structuredBody/cda:component/cda:section"/>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="cda:section">
    <div class="section">
      <h2><xsl:value-of select="cda:title"/></h2>
      <xsl:apply-templates select="cda:text/node()"/>
      <xsl:apply-templates select="cda:component/cda:section"/>
    </div>
  </xsl:template>

  <xsl:template match="cda:paragraph"><p><xsl:apply-templates/></p></xsl:template>
  <xsl:template match="cda:list"><ul><xsl:apply-templates/></ul></xsl:template>
  <xsl:template match="cda:item"><li><xsl:apply-templates/></li></xsl:template>
  <xsl:template match="cda:content | cda:caption"><span><xsl:apply-templates/></span></xsl:template>
  <xsl:template match="cda:linkHtml"><a href="{@href}"><xsl:apply-templates/></a></xsl:template>
  <xsl:template match="cda:table | cda:thead | cda:tbody | cda:tr | cda:th | cda:td | cda:br">
    <xsl:element name="{local-name()}"><xsl:apply-templates/></xsl:element>
  </xsl:template>
</xsl:stylesheet>
