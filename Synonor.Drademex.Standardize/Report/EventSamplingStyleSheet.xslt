<?xml version="1.0" encoding="utf-8"?>
<!-- Event sampling: the Events that GenerateEventSamplingData writes, by severity and event, with
     the input and output lines of each sampled transaction. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes" />
  <xsl:template match="/Events">
    <html>
      <h1>Event Sampling Report</h1>
      <xsl:for-each select="*">
        <h2><xsl:value-of select="name()" /></h2>
        <xsl:for-each select="Event">
          <h3><xsl:value-of select="@Type" />: <xsl:value-of select="@Name" /></h3>
          <table border="1">
            <tr><td>Input</td><td>Output</td></tr>
            <xsl:for-each select="Transactions/Transaction">
              <tr>
                <td>
                  <xsl:for-each select="Input/Line">
                    <xsl:value-of select="@Classification" /> (<xsl:value-of select="@InfluenceType" />): <xsl:value-of select="@Value" /><br />
                  </xsl:for-each>
                </td>
                <td>
                  <xsl:for-each select="Output/Line">
                    <xsl:value-of select="@Classification" />: <xsl:value-of select="@Value" /><br />
                  </xsl:for-each>
                </td>
              </tr>
            </xsl:for-each>
          </table>
        </xsl:for-each>
      </xsl:for-each>
    </html>
  </xsl:template>
</xsl:stylesheet>
