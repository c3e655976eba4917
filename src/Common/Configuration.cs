/*
 * Loads config.xml from the program's base folder into one shared XmlDocument, which GetInstance
 * creates lazily under a lock on the type. A failed load is logged rather than thrown and leaves
 * IsParsed false. The instance is cached either way, so the load is never retried.
 */
using System;
using System.IO;
using System.Xml;

namespace Common
{
    /// <summary>
    /// Настройки программы: config.xml in the program's folder, loaded once.
    /// </summary>
    public class Configuration : XmlDocument
    {
        private static Configuration instance;
        private bool isParsed;

        private Configuration()
        {
            try
            {
                Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.xml"));
                isParsed = true;
            }
            catch (Exception exception)
            {
                NLog.LogManager.GetLogger("Common.Configuration").Error("config.xml not read: {0}", exception.Message);
            }
        }

        public static Configuration GetInstance()
        {
            lock (typeof(Configuration))
            {
                if (instance == null)
                {
                    instance = new Configuration();
                }
                return instance;
            }
        }

        public bool IsParsed
        {
            get { return isParsed; }
        }
    }
}
