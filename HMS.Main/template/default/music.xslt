<?xml version="1.0" encoding="utf-8"?>
<!-- The music page of the plain template: the artists of /music as a table. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes" />
  <xsl:template match="/music">
    <html>
      <head>
        <title>HomeMedia - Music</title>
      </head>
      <body>
        <h1>Music</h1>
        <p><a href="/web/movie">Movies</a> | <a href="/web/series">Series</a></p>
        <table>
          <tr><th>Artist</th><th>Albums</th></tr>
          <xsl:for-each select="artist">
            <tr>
              <td><xsl:value-of select="@name" /></td>
              <td><xsl:value-of select="@albums" /></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
