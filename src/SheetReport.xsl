<?xml version="1.0" encoding="utf-8"?>
<!-- The sheet report's default style sheet. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="html" />
	<xsl:template match="/SheetReport">
		<html>
			<body>
				<h1>Sheet Report</h1>
				<p>
					Project: <xsl:value-of select="@Project" /><br />
					Job: <xsl:value-of select="@Job" /><br />
					Sheet: <xsl:value-of select="@Sheet" /><br />
					Side: <xsl:value-of select="@Side" /><br />
					Values: <xsl:value-of select="@Mode" />
				</p>
				<table border="1">
					<xsl:for-each select="Measurements/Measurement">
						<tr>
							<td><xsl:value-of select="@Type" /></td>
							<td><xsl:value-of select="@Value" /></td>
						</tr>
					</xsl:for-each>
				</table>
			</body>
		</html>
	</xsl:template>
</xsl:stylesheet>
