<?xml version="1.0" encoding="utf-8"?>
<!--
  Turns an SVG document into the node XML that Node.Deserialize reads: the svg element becomes a
  CanvasNode, g a plain Node, rect a RectangleNode, circle and ellipse an EllipseNode, line a
  LineNode, path, polygon and polyline a PathNode. Presentation attributes fill, stroke,
  stroke-width, fill-opacity and transform are carried over; a fill of url(#id) puts a copy of the
  referenced linearGradient or radialGradient under the shape, where the fill looks for it.
  Lengths are read as plain user units; gradient coordinates may also be percentages.
-->
<xsl:stylesheet version="1.0"
    xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance">

  <xsl:output method="xml" indent="no" encoding="utf-8"/>

  <xsl:template match="/">
    <xsl:apply-templates select="*[local-name()='svg']"/>
  </xsl:template>

  <xsl:template match="*[local-name()='svg']">
    <node xsi:type="CanvasNode" visible="true">
      <xsl:call-template name="common"/>
      <dimensions>
        <Width><xsl:value-of select="translate(@width, 'px', '')"/></Width>
        <Height><xsl:value-of select="translate(@height, 'px', '')"/></Height>
      </dimensions>
    </node>
  </xsl:template>

  <xsl:template match="*[local-name()='g']">
    <node xsi:type="Node" visible="true">
      <xsl:call-template name="common"/>
    </node>
  </xsl:template>

  <xsl:template match="*[local-name()='rect']">
    <node xsi:type="RectangleNode" visible="true">
      <xsl:if test="@rx"><xsl:attribute name="xradius"><xsl:value-of select="@rx"/></xsl:attribute></xsl:if>
      <xsl:if test="@ry or @rx"><xsl:attribute name="yradius"><xsl:value-of select="(@ry | @rx)[last()]"/></xsl:attribute></xsl:if>
      <xsl:call-template name="shape">
        <xsl:with-param name="x" select="number(concat('0', @x))"/>
        <xsl:with-param name="y" select="number(concat('0', @y))"/>
        <xsl:with-param name="w" select="@width"/>
        <xsl:with-param name="h" select="@height"/>
      </xsl:call-template>
    </node>
  </xsl:template>

  <xsl:template match="*[local-name()='circle']">
    <node xsi:type="EllipseNode" visible="true">
      <xsl:call-template name="shape">
        <xsl:with-param name="x" select="number(concat('0', @cx)) - @r"/>
        <xsl:with-param name="y" select="number(concat('0', @cy)) - @r"/>
        <xsl:with-param name="w" select="2 * @r"/>
        <xsl:with-param name="h" select="2 * @r"/>
      </xsl:call-template>
    </node>
  </xsl:template>

  <xsl:template match="*[local-name()='ellipse']">
    <node xsi:type="EllipseNode" visible="true">
      <xsl:call-template name="shape">
        <xsl:with-param name="x" select="number(concat('0', @cx)) - @rx"/>
        <xsl:with-param name="y" select="number(concat('0', @cy)) - @ry"/>
        <xsl:with-param name="w" select="2 * @rx"/>
        <xsl:with-param name="h" select="2 * @ry"/>
      </xsl:call-template>
    </node>
  </xsl:template>

  <xsl:template match="*[local-name()='line']">
    <node xsi:type="LineNode" visible="true"
          x1="{number(concat('0', @x1))}" y1="{number(concat('0', @y1))}"
          x2="{number(concat('0', @x2))}" y2="{number(concat('0', @y2))}">
      <xsl:call-template name="common"/>
      <xsl:call-template name="style"/>
    </node>
  </xsl:template>

  <xsl:template match="*[local-name()='path']">
    <node xsi:type="PathNode" visible="true">
      <xsl:call-template name="common"/>
      <xsl:call-template name="style"/>
      <path><xsl:value-of select="@d"/></path>
    </node>
  </xsl:template>

  <xsl:template match="*[local-name()='polygon' or local-name()='polyline']">
    <node xsi:type="PathNode" visible="true">
      <xsl:call-template name="common"/>
      <xsl:call-template name="style"/>
      <path>
        <xsl:value-of select="concat('M ', normalize-space(@points))"/>
        <xsl:if test="local-name()='polygon'"> Z</xsl:if>
      </path>
    </node>
  </xsl:template>

  <!-- anything else (defs, text, title...) is left out -->
  <xsl:template match="*"/>

  <!-- id, transform and the child elements -->
  <xsl:template name="common">
    <xsl:if test="@id"><xsl:attribute name="id"><xsl:value-of select="@id"/></xsl:attribute></xsl:if>
    <xsl:if test="@transform"><transform><xsl:value-of select="@transform"/></transform></xsl:if>
    <xsl:apply-templates select="*"/>
  </xsl:template>

  <xsl:template name="shape">
    <xsl:param name="x"/>
    <xsl:param name="y"/>
    <xsl:param name="w"/>
    <xsl:param name="h"/>
    <xsl:call-template name="common"/>
    <xsl:call-template name="style"/>
    <rect>
      <X><xsl:value-of select="$x"/></X>
      <Y><xsl:value-of select="$y"/></Y>
      <Width><xsl:value-of select="$w"/></Width>
      <Height><xsl:value-of select="$h"/></Height>
    </rect>
  </xsl:template>

  <!-- the fill defaults to black and the stroke to none, as in SVG -->
  <xsl:template name="style">
    <xsl:variable name="fill">
      <xsl:choose>
        <xsl:when test="@fill"><xsl:value-of select="normalize-space(@fill)"/></xsl:when>
        <xsl:otherwise>#000000</xsl:otherwise>
      </xsl:choose>
    </xsl:variable>
    <xsl:variable name="stroke">
      <xsl:choose>
        <xsl:when test="@stroke"><xsl:value-of select="normalize-space(@stroke)"/></xsl:when>
        <xsl:otherwise>none</xsl:otherwise>
      </xsl:choose>
    </xsl:variable>
    <xsl:if test="starts-with($fill, 'url(#')">
      <xsl:variable name="ref" select="substring-before(substring-after($fill, 'url(#'), ')')"/>
      <xsl:apply-templates select="//*[(local-name()='linearGradient' or local-name()='radialGradient') and @id=$ref]" mode="gradient"/>
    </xsl:if>
    <style enabled="true">
      <xsl:attribute name="fill">
        <xsl:value-of select="$fill"/>
        <xsl:if test="@fill-opacity and $fill != 'none'">@<xsl:value-of select="@fill-opacity"/></xsl:if>
      </xsl:attribute>
      <xsl:attribute name="stroke">
        <xsl:value-of select="$stroke"/>
        <xsl:if test="@stroke-opacity and $stroke != 'none'">@<xsl:value-of select="@stroke-opacity"/></xsl:if>
      </xsl:attribute>
      <xsl:attribute name="stroke-thickness">
        <xsl:choose>
          <xsl:when test="@stroke-width"><xsl:value-of select="translate(@stroke-width, 'px', '')"/></xsl:when>
          <xsl:otherwise>1</xsl:otherwise>
        </xsl:choose>
      </xsl:attribute>
    </style>
  </xsl:template>

  <xsl:template match="*[local-name()='linearGradient']" mode="gradient">
    <node xsi:type="LinearGradientNode" id="{@id}">
      <xsl:call-template name="gradient-space"/>
      <xsl:attribute name="x1"><xsl:call-template name="fraction"><xsl:with-param name="v" select="@x1"/><xsl:with-param name="default" select="0"/></xsl:call-template></xsl:attribute>
      <xsl:attribute name="y1"><xsl:call-template name="fraction"><xsl:with-param name="v" select="@y1"/><xsl:with-param name="default" select="0"/></xsl:call-template></xsl:attribute>
      <xsl:attribute name="x2"><xsl:call-template name="fraction"><xsl:with-param name="v" select="@x2"/><xsl:with-param name="default" select="1"/></xsl:call-template></xsl:attribute>
      <xsl:attribute name="y2"><xsl:call-template name="fraction"><xsl:with-param name="v" select="@y2"/><xsl:with-param name="default" select="0"/></xsl:call-template></xsl:attribute>
      <xsl:call-template name="gradient-body"/>
    </node>
  </xsl:template>

  <xsl:template match="*[local-name()='radialGradient']" mode="gradient">
    <node xsi:type="RadialGradientNode" id="{@id}">
      <xsl:call-template name="gradient-space"/>
      <xsl:variable name="cx"><xsl:call-template name="fraction"><xsl:with-param name="v" select="@cx"/><xsl:with-param name="default" select="0.5"/></xsl:call-template></xsl:variable>
      <xsl:variable name="cy"><xsl:call-template name="fraction"><xsl:with-param name="v" select="@cy"/><xsl:with-param name="default" select="0.5"/></xsl:call-template></xsl:variable>
      <xsl:attribute name="cx"><xsl:value-of select="$cx"/></xsl:attribute>
      <xsl:attribute name="cy"><xsl:value-of select="$cy"/></xsl:attribute>
      <xsl:attribute name="radius"><xsl:call-template name="fraction"><xsl:with-param name="v" select="@r"/><xsl:with-param name="default" select="0.5"/></xsl:call-template></xsl:attribute>
      <xsl:attribute name="fx"><xsl:call-template name="fraction"><xsl:with-param name="v" select="@fx"/><xsl:with-param name="default" select="$cx"/></xsl:call-template></xsl:attribute>
      <xsl:attribute name="fy"><xsl:call-template name="fraction"><xsl:with-param name="v" select="@fy"/><xsl:with-param name="default" select="$cy"/></xsl:call-template></xsl:attribute>
      <xsl:call-template name="gradient-body"/>
    </node>
  </xsl:template>

  <xsl:template name="gradient-space">
    <xsl:attribute name="coordinateSpace">
      <xsl:choose>
        <xsl:when test="@gradientUnits='userSpaceOnUse'">Current</xsl:when>
        <xsl:otherwise>NormalizedBoundingBox</xsl:otherwise>
      </xsl:choose>
    </xsl:attribute>
    <xsl:attribute name="tileMethod">
      <xsl:choose>
        <xsl:when test="@spreadMethod='repeat'">Repeat</xsl:when>
        <xsl:when test="@spreadMethod='reflect'">Reflect</xsl:when>
        <xsl:otherwise>Hold</xsl:otherwise>
      </xsl:choose>
    </xsl:attribute>
  </xsl:template>

  <xsl:template name="gradient-body">
    <xsl:if test="@gradientTransform"><gradientTransform><xsl:value-of select="@gradientTransform"/></gradientTransform></xsl:if>
    <xsl:for-each select="*[local-name()='stop']">
      <gradientStop>
        <xsl:attribute name="offset"><xsl:call-template name="fraction"><xsl:with-param name="v" select="@offset"/><xsl:with-param name="default" select="0"/></xsl:call-template></xsl:attribute>
        <xsl:attribute name="color">
          <xsl:choose>
            <xsl:when test="@stop-color"><xsl:value-of select="normalize-space(@stop-color)"/></xsl:when>
            <xsl:otherwise>#000000</xsl:otherwise>
          </xsl:choose>
          <xsl:if test="@stop-opacity">@<xsl:value-of select="@stop-opacity"/></xsl:if>
        </xsl:attribute>
      </gradientStop>
    </xsl:for-each>
  </xsl:template>

  <!-- "50%" gives 0.5; a plain number stays as it is; a missing value gives the default -->
  <xsl:template name="fraction">
    <xsl:param name="v"/>
    <xsl:param name="default"/>
    <xsl:choose>
      <xsl:when test="not($v)"><xsl:value-of select="$default"/></xsl:when>
      <xsl:when test="contains($v, '%')"><xsl:value-of select="number(substring-before($v, '%')) div 100"/></xsl:when>
      <xsl:otherwise><xsl:value-of select="number($v)"/></xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
