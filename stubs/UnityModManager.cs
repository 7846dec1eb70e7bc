// Stand-in for Unity Mod Manager (UnityModManagerNet): the mod's entry, its logger and its settings file.
using System;
using System.IO;
using System.Xml.Serialization;

namespace UnityModManagerNet
{
    public class UnityModManager
    {
        public class ModInfo
        {
            public string Id;
        }

        public class ModEntry
        {
            public ModInfo Info;
            public string Path;
            public ModLogger Logger;
            public Func<ModEntry, bool, bool> OnToggle;
            public Action<ModEntry> OnGUI;
            public Action<ModEntry> OnSaveGUI;

            public ModEntry(ModInfo info, string path)
            {
                Info = info;
                Path = path;
                Logger = new ModLogger(info.Id);
            }

            public class ModLogger
            {
                private readonly string id;

                public ModLogger(string id)
                {
                    this.id = id;
                }

                public void Log(string str)
                {
                    Console.WriteLine("[" + id + "] " + str);
                }
            }
        }

        public class ModSettings
        {
            public virtual void Save(ModEntry modEntry)
            {
            }

            public static void Save<T>(T data, ModEntry modEntry) where T : ModSettings, new()
            {
                using (var writer = new StreamWriter(FileName(modEntry)))
                {
                    new XmlSerializer(typeof(T)).Serialize(writer, data);
                }
            }

            public static T Load<T>(ModEntry modEntry) where T : ModSettings, new()
            {
                if (!File.Exists(FileName(modEntry))) return new T();
                using (var reader = new StreamReader(FileName(modEntry)))
                {
                    // Throws on a malformed file, whereas Unity Mod Manager's Load logs the error
                    // and returns a new T.
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }

            private static string FileName(ModEntry modEntry)
            {
                return System.IO.Path.Combine(modEntry.Path, "Settings.xml");
            }
        }
    }
}
