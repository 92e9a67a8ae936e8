/*
 * Reads and writes objects as XML files with XmlSerializer and swallows every exception, so
 * callers get a default value or an untouched file instead of an error.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace RTorneLor.helper
{
    internal class XMLUtil
    {

        /// <summary>
        /// Returns default(T) for a null or empty name, a missing file, or XML that does not match
        /// T; the reader is closed on both paths.
        /// </summary>
        public static T DeserializeXMLFileToObject<T>(string XmlFilename)
        {
            StreamReader streamReader = null;
            T returnObject = default(T);

            if (string.IsNullOrEmpty(XmlFilename)) return default(T);

            try
            {
                streamReader = new System.IO.StreamReader(XmlFilename);
                XmlSerializer xs = new XmlSerializer(typeof(T));
                returnObject = (T)xs.Deserialize(streamReader);
                streamReader.Close();
            }

            catch (Exception)
            {
                if (streamReader != null) streamReader.Close();
            }
            return returnObject;
            
        }

        /// <summary>
        /// Serializes into memory first, so a serializer failure happens before the file is
        /// touched; null input writes nothing.
        /// </summary>
        public static void SerializeObject<T>(T serializableObject, string fileName)
        {
            if (serializableObject == null) { return; }

            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                XmlSerializer serializer = new XmlSerializer(serializableObject.GetType());
                using (MemoryStream stream = new MemoryStream())
                {
                    serializer.Serialize(stream, serializableObject);
                    // Serialize leaves the position at the end; without rewinding, Load would read
                    // nothing.
                    stream.Position = 0;
                    xmlDocument.Load(stream);
                    xmlDocument.Save(fileName);
                    stream.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the whole Config, replacing the file's previous content.
        /// </summary>
        public static void saveConfig(Config config)
        {
            string pathToConfig = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + Constant.APP_NAME, "config.xml");
            SerializeObject<Config>(config, pathToConfig);
        }
    }
}
