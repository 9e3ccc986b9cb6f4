<?xml version="1.0" encoding="utf-8"?>
<!-- Pattern analysis: the Patterns that GeneratePatternAnalysisData writes, one row each. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes" />
  <xsl:template match="/Patterns">
    <html>
      <h1>Pattern Analysis Report</h1>
      <table border="1">
        <tr><td>Segment</td><td>Event</td><td>Severity</td><td>Pattern</td><td>Matched String</td></tr>
        <xsl:for-each select="Pattern">
          <tr>
            <td><xsl:value-of select="@Segment" /></td>
            <td><xsl:value-of select="@Event" /></td>
            <td><xsl:value-of select="@Severity" /></td>
            <td><xsl:value-of select="@Pattern" /></td>
            <td><xsl:value-of select="@MatchedString" /></td>
          </tr>
        </xsl:for-each>
      </table>
    </html>
  </xsl:template>
</xsl:stylesheet>
