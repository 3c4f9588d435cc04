<?xml version="1.0" encoding="utf-8"?>
<!-- Stand-in for the phone SDK's XAML build step: turns a page's XAML into its generated partial
     class, with one field per x:Name and an InitializeComponent() that loads the XAML. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml"
    xmlns:p="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
  <xsl:output method="text"/>
  <xsl:param name="assembly"/>
  <xsl:param name="path"/>

  <xsl:template match="/*">
    <xsl:variable name="namespace">
      <xsl:call-template name="namespace-of">
        <xsl:with-param name="name" select="@x:Class"/>
      </xsl:call-template>
    </xsl:variable>
    <xsl:variable name="named" select="//*[@x:Name][not(ancestor::p:DataTemplate)]"/>
    <xsl:text>// Generated from </xsl:text><xsl:value-of select="$path"/><xsl:text> by the XAML build step.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace </xsl:text><xsl:value-of select="$namespace"/><xsl:text> {
    public partial class </xsl:text><xsl:value-of select="substring-after(@x:Class, concat($namespace, '.'))"/><xsl:text> {
</xsl:text>
    <xsl:for-each select="$named">
      <xsl:text>        internal </xsl:text><xsl:call-template name="type"/><xsl:value-of select="concat(' ', @x:Name)"/><xsl:text>;
</xsl:text>
    </xsl:for-each>
    <xsl:text>
        public void InitializeComponent() {
            System.Windows.Application.LoadComponent(this, new System.Uri("/</xsl:text><xsl:value-of select="concat($assembly, ';component/', $path)"/><xsl:text>", System.UriKind.Relative));
</xsl:text>
    <xsl:for-each select="$named">
      <xsl:text>            this.</xsl:text><xsl:value-of select="@x:Name"/><xsl:text> = (</xsl:text><xsl:call-template name="type"/><xsl:text>)this.FindName("</xsl:text><xsl:value-of select="@x:Name"/><xsl:text>");
</xsl:text>
    </xsl:for-each>
    <xsl:text>        }
    }
}
</xsl:text>
  </xsl:template>

  <!-- An element's type: by its bare name in the presentation namespace, else from its clr-namespace. -->
  <xsl:template name="type">
    <xsl:choose>
      <xsl:when test="namespace-uri() = 'http://schemas.microsoft.com/winfx/2006/xaml/presentation'">
        <xsl:value-of select="local-name()"/>
      </xsl:when>
      <xsl:otherwise>
        <xsl:value-of select="concat('global::', substring-before(concat(substring-after(namespace-uri(), 'clr-namespace:'), ';'), ';'), '.', local-name())"/>
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <!-- Everything before the last dot of a class name. -->
  <xsl:template name="namespace-of">
    <xsl:param name="name"/>
    <xsl:param name="prefix"/>
    <xsl:choose>
      <xsl:when test="contains($name, '.')">
        <xsl:call-template name="namespace-of">
          <xsl:with-param name="name" select="substring-after($name, '.')"/>
          <xsl:with-param name="prefix" select="concat($prefix, substring-before($name, '.'), '.')"/>
        </xsl:call-template>
      </xsl:when>
      <xsl:otherwise>
        <xsl:value-of select="substring($prefix, 1, string-length($prefix) - 1)"/>
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
