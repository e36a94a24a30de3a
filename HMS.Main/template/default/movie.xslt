<?xml version="1.0" encoding="utf-8"?>
<!-- The movie page of the plain template: the list of /movie as a table. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes" />
  <xsl:template match="/movies">
    <html>
      <head>
        <title>HomeMedia - Movies</title>
      </head>
      <body>
        <h1>Movies</h1>
        <p><a href="/web/series">Series</a> | <a href="/web/music">Music</a></p>
        <table>
          <tr><th>Title</th><th>Year</th><th>Genre</th><th>Rating</th></tr>
          <xsl:for-each select="movie">
            <tr>
              <td><a href="/file/movie/{@id}"><xsl:value-of select="@title" /></a></td>
              <td><xsl:value-of select="@year" /></td>
              <td><xsl:value-of select="@genre" /></td>
              <td><xsl:value-of select="@rating" /></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
