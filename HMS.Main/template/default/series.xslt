<?xml version="1.0" encoding="utf-8"?>
<!-- The series page of the plain template: the list of /series as a table. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes" />
  <xsl:template match="/serieslist">
    <html>
      <head>
        <title>HomeMedia - Series</title>
      </head>
      <body>
        <h1>Series</h1>
        <p><a href="/web/movie">Movies</a> | <a href="/web/music">Music</a></p>
        <table>
          <tr><th>Title</th><th>Seasons</th></tr>
          <xsl:for-each select="series">
            <tr>
              <td><xsl:value-of select="@title" /></td>
              <td><xsl:value-of select="@seasons" /></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
