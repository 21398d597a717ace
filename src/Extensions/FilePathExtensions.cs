/*
 * Loads a Level from a file whose text is either the older XML layout or JSON. The XML parse is
 * tried first, and any exception from it falls through to JSON. The method returns false with a
 * null level only when both parses throw.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Assets.Scripts.Core.Serialization;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Deprecated;

namespace Assets.Scripts.Extensions
{
    public static class FilePathExtensions
    {
        public static bool TryLoadLevelFromFile(this string filePath, out Level level)
        {
            // The read is outside the try, so a missing or unreadable file throws instead of
            // returning false.
            var contents = File.ReadAllText(filePath);

            try {
                try {
                    level = ParseLevelOldXml(contents);
                    return true;
                }
                catch {}

                level = Serializer.JsonDeserialize<Level>(contents);
                return true;
            }
            catch {
                level = null;
                return false;
            }
        }

        private static Level ParseLevelOldXml(string fileContents)
        {
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(fileContents)))
            {
                // Invalid XML makes Deserialize throw, which sends the caller on to the JSON
                // attempt.
                return new Level(
                    new XmlSerializer(typeof(OldLevel))
                        .Deserialize(ms) as OldLevel,
                    null);
            }
        }
    }
}
