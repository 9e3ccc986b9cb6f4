<?xml version="1.0" encoding="utf-8"?>
<!-- Format country sampling: the Countries that FormatSession.GenerateCountrySamplingData writes,
     with the applied layout, the input elements and formatted lines of each transaction. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes" />
  <xsl:template match="/Countries">
    <html>
      <h1>Format Country Sampling Report</h1>
      <xsl:for-each select="Country">
        <h2><xsl:value-of select="@Name" /> (layout <xsl:value-of select="@AppliedLayout" />)</h2>
        <xsl:apply-templates select="Transactions" />
      </xsl:for-each>
    </html>
  </xsl:template>
  <xsl:template match="Transactions">
    <table border="1">
      <tr><td>Layout country</td><td>Elements</td><td>Formatted lines</td></tr>
      <xsl:for-each select="Transaction">
        <tr>
          <td><xsl:value-of select="Input/LayoutCountry/@Value" /></td>
          <td><xsl:apply-templates select="Input/Elements/Element" /></td>
          <td>
            <xsl:for-each select="Output/Line">
              <xsl:value-of select="@Line" />: <xsl:value-of select="@Value" /><br />
            </xsl:for-each>
          </td>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>
  <xsl:template match="Element">
    <xsl:value-of select="@Name" /> = <xsl:value-of select="@Value" /><br />
    <xsl:if test="SubElements">
      <blockquote><xsl:apply-templates select="SubElements/Element" /></blockquote>
    </xsl:if>
  </xsl:template>
</xsl:stylesheet>
