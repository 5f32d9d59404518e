using System;
using System.IO;
using System.Xml.Serialization;

namespace MD_CD_PST_Rename.Services
{
    public static class SerializationService
    {
        /// <summary>
        /// Reads fileName as a T; null when it cannot be read as one.
        /// </summary>
        public static T DeserializeObject<T>(string fileName) where T : class
        {
            try
            {
                using (var stream = File.OpenRead(fileName))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
