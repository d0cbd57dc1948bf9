using System.Collections.Generic;
using System.IO;

namespace BetterFishing;

public class DictionaryFileHandler(string filePath)
{
    private readonly string _filePath = filePath;

    public void SaveDictionary<TKey, TValue>(Dictionary<TKey, TValue> dictionary)
    {
        using StreamWriter writer = new StreamWriter(_filePath);
        // Keys and values are written in the invariant culture, as LoadDictionary reads them, and
        // the file is overwritten, not appended.
        foreach (KeyValuePair<TKey, TValue> kvp in dictionary)
        {
            writer.WriteLine(System.FormattableString.Invariant($"{kvp.Key}={kvp.Value}"));
        }
    }

    public Dictionary<TKey, TValue> LoadDictionary<TKey, TValue>()
    {
        Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>();
        if (!File.Exists(_filePath))
        {
            return dictionary;
        }

        foreach (string line in File.ReadLines(_filePath))
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }
                
            // Split at the first '=' only, so a value that itself contains '=' stays whole; lines
            // without '=' are skipped.
            string[] parts = line.Split(new[] { '=' }, 2);
            if (parts.Length == 2)
            {
                // ChangeType uses the invariant culture, so "1.5" parses as float whatever the
                // system's decimal separator; a failed conversion throws.
                TKey key = (TKey)System.Convert.ChangeType(parts[0], typeof(TKey), System.Globalization.CultureInfo.InvariantCulture);
                TValue value = (TValue)System.Convert.ChangeType(parts[1], typeof(TValue), System.Globalization.CultureInfo.InvariantCulture);
                // Indexer assignment means a repeated key keeps its last value instead of
                // throwing.
                dictionary[key] = value;
            }
        }

        return dictionary;
    }
}
