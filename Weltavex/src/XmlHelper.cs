using System;
using System.Xml;

namespace Weltavex
{
  /// <summary>
  /// Вспомогательный класс для работы с XML.
  /// </summary>
  public static class XmlHelper
  {
    /// <summary>
    /// Вернуть значение элемента с заданным именем.
    /// Если элемент отсутствует - вернуть пустую строку.
    /// </summary>
    /// <param name="rootElement">Корневой элемент.</param>
    /// <param name="name">Имя элемента.</param>
    /// <returns>Значение элемента.</returns>
    public static string GetValueOrEmpty(this XmlElement rootElement, string name)
    {
      if (rootElement == null)
        throw new ArgumentNullException("rootElement");
      
      // Searches all descendants, not only direct children, so a deeper element with the same name
      // can match; the first in document order wins.
      var items = rootElement.GetElementsByTagName(name);
      // A missing element yields an empty string rather than null.
      if (items.Count < 1 || items[0].NodeType != XmlNodeType.Element)
        return string.Empty;
      else
        return items[0].InnerText ?? string.Empty;
    }
  }
}
