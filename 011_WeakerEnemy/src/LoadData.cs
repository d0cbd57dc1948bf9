/*
 * Reads one float setting from Data.txt beside the executing assembly, returning the caller's
 * default when no usable value exists.
 */
using System.IO;
using System.Reflection;

namespace WeakerEnemy;

public class LoadData
{
    public static float LoadDataFromFile(float defaultValue)
    {
        var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        if (dir != null)
        {
            var path = Path.Combine(dir, "Data.txt");

            if (File.Exists(path))
            {
                using (var reader = new StreamReader(path))
                {
                    // Blank lines are skipped, and the first non-empty line decides the result, so
                    // a non-numeric line like "abc" returns the default.
                    while (!reader.EndOfStream)
                    {
                        var line = reader.ReadLine();
                        if (!string.IsNullOrEmpty(line))
                        {
                            if (float.TryParse(line, out var strength))
                            {
                                return strength;
                            }

                            return defaultValue;
                        }
                    }
                }
            }
            else
            {
                // Creates an empty Data.txt for later editing, and the default is returned.
                File.Create(path).Close();
            }
        }

        return defaultValue;
    }
}
