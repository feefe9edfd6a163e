/*
 * Turns a string into a repeatable Guid by hashing its UTF-8 bytes with MD5, so equal strings
 * always give the same Guid.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Diagnostics;

namespace Weltavex
{
  /// <summary>
  /// Вспомогательный класс для работы с GUID.
  /// </summary>
  public static class StringHelper
  {
    public static Guid GetGuidByString(this string value)
    {
      // Null and empty input both give Guid.Empty, so the two cannot be told apart.
      if (string.IsNullOrEmpty(value))
        return Guid.Empty;
      
      byte[] bytes = Encoding.UTF8.GetBytes(value);
      MD5 hash = MD5.Create();
      Debug.Assert(hash != null, "Алгоритм хеширования должен быть создан.");

      byte[] bytesGuid = hash.ComputeHash(bytes);
      Debug.Assert(bytesGuid.Length == 16, "Хеш должен быть 16 байт.");

      // The Guid constructor needs exactly 16 bytes, which is the size of an MD5 digest.
      return new Guid(bytesGuid);
    }
  }
}
