/*
 * Reads Data.txt beside the executing assembly into a string-to-float map through
 * DictionaryFileHandler; without that file it creates an empty one and returns null.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace BetterFishing;

public class LoadData
{
    public static Dictionary<string, float>? LoadDataFromFile() 
    {
        string? directoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        if (directoryName != null)
        {
            string path = Path.Combine(directoryName, "Data.txt");
            if (File.Exists(path))
            {
                DictionaryFileHandler dictionaryFileHandler = new DictionaryFileHandler(path);
                return dictionaryFileHandler.LoadDictionary<string, float>();
            }
            // Only the first run gets null; later the empty file loads as an empty dictionary.
            File.Create(path).Close();
        }

        return null;
    }
}
