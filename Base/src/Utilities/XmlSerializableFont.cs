/*
 * Stores a font's name, size and style as plain read/write properties so an XML serializer can
 * save them, and converts to and from System.Drawing.Font through FromFont and ToFont.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;


namespace Utilities
{
  public class XmlSerializableFont
  {
    [SuppressMessage("Microsoft.Design", "CA1044", Justification = "FontName should be a read/write property")]
    public string FontName
    {
      get { return m_fontName; }
      set { m_fontName = value; }
    }
    private string m_fontName;

    [SuppressMessage("Microsoft.Design", "CA1044", Justification = "FontSize should be a read/write property")]
    public float FontSize
    {
      get { return m_fontSize; }
      set { m_fontSize = value; }
    }
    private float m_fontSize;

    [SuppressMessage("Microsoft.Design", "CA1044", Justification = "FontStyle should be a read/write property")]
    public FontStyle FontStyle
    {
      get { return m_fontStyle; }
      set { m_fontStyle = value; }
    }
    private FontStyle m_fontStyle;

    public static XmlSerializableFont FromFont(Font font)
    {
      // A null font gives null instead of an empty wrapper.
      if (font == null)
      {
        return null;
      }

      return new XmlSerializableFont
        {
          FontName = font.Name,
          FontSize = font.Size,
          FontStyle = font.Style
        };
    }

    public Font ToFont()
    {
      return ToFont(this);
    }

    /// <summary>
    /// Only the name, size and style are carried over to the new Font.
    /// </summary>
    public static Font ToFont(XmlSerializableFont xmlSerializableFont)
    {
      return new Font(xmlSerializableFont.FontName, xmlSerializableFont.FontSize, xmlSerializableFont.FontStyle);
    }
  }
}
