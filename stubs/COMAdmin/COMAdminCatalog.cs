// Stand-in for the Windows COM+ catalog (COMAdmin.COMAdminCatalog), which Mono lacks. It keeps each
// collection in the registry under HKLM\SOFTWARE\COMAdmin, one subkey an object, its values as registry values.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace COMAdmin
{
    public class COMAdminCatalog
    {
        public CatalogCollection GetCollection(string name)
        {
            return new CatalogCollection(@"SOFTWARE\COMAdmin\" + name);
        }

        /// <summary>
        /// Takes only an application name and a ProgID, while the COM+ catalog's ImportComponent
        /// also accepts an application ID and a CLSID in these places.
        /// </summary>
        public void ImportComponent(string appName, string progId)
        {
            using (var clsid = Registry.ClassesRoot.OpenSubKey(progId + @"\CLSID"))
            {
                if (clsid == null)
                    throw new COMException(progId + " is not registered.");
            }
            var apps = GetCollection("Applications");
            apps.Populate();
            var app = apps.Objects.Find(o => appName.Equals(o.Name)) ?? throw new COMException("No application " + appName + ".");
            var components = apps.GetCollection("Components", app.Key);
            components.Populate();
            components.Add().Value["ProgID"] = progId;
            components.SaveChanges();
        }
    }

    public class CatalogCollection
    {
        private readonly string path;

        internal CatalogCollection(string path)
        {
            this.path = path;
        }

        internal List<CatalogObject> Objects { get; private set; } = new List<CatalogObject>();

        public int Count => Objects.Count;

        public CatalogObject Item(int index) => Objects[index];

        public void Remove(int index) => Objects.RemoveAt(index);

        public CatalogObject Add()
        {
            Objects.Add(new CatalogObject { Key = Guid.NewGuid().ToString("B") });
            return Objects.Last();
        }

        public CatalogCollection GetCollection(string name, object key) => new CatalogCollection(path + @"\" + key + @"\" + name);

        public void Populate()
        {
            using (var root = Registry.LocalMachine.CreateSubKey(path))
            {
                Objects = root.GetSubKeyNames().Select(name => new CatalogObject { Key = name }).ToList();
                foreach (var loaded in Objects)
                {
                    using (var key = root.OpenSubKey(loaded.Key))
                    {
                        foreach (var value in key.GetValueNames())
                            loaded.Value[value] = key.GetValue(value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns nothing in this stub, unlike the COM+ catalog, whose SaveChanges returns the
        /// number of changed objects.
        /// </summary>
        public void SaveChanges()
        {
            using (var root = Registry.LocalMachine.CreateSubKey(path))
            {
                foreach (var removed in root.GetSubKeyNames().Except(Objects.Select(o => o.Key)))
                    root.DeleteSubKeyTree(removed);
                foreach (var saved in Objects)
                {
                    using (var key = root.CreateSubKey(saved.Key))
                    {
                        foreach (var value in saved.Value)
                            key.SetValue(value.Key, value.Value);
                    }
                }
            }
        }
    }

    public class CatalogObject
    {
        public string Key { get; set; }

        public Dictionary<string, object> Value { get; } = new Dictionary<string, object>();

        public object Name => Value["Name"];
    }
}
