/*
 * Loads assemblies stored as compressed byte-array resources of the application's Resources class,
 * and can write satellite resource assemblies out to a "ru" folder beside the executable.
 * Initialize must run first: it indexes every byte[] resource property whose name ends in _dll,
 * keyed by the lowercased name. Load looks a key up in that index, removes the entry, inflates the
 * Deflate-compressed bytes and loads the result. Each embedded assembly is therefore loaded at
 * most once through a given loader.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Resources;
using QUANOVAN.Soldario.Util;

namespace TallaNix {
    public class EmbeddedAssemblyLoader {
        private Dictionary<string, PropertyInfo> _propertyDict;
        private ResourceManager _resourceManager;

        /// <summary>
        /// An underscore in an assembly name comes back as a dot through ResourceNameToFileName, so
        /// the two conversions invert each other only for names without underscores.
        /// </summary>
        public static string AssemblyNameToInternalKey(string assemblyName) {
            // "Sample.ControlDll" --> "Sample_ControlDll_dll"
            var arr = assemblyName.Split('.');
            return String.Join("_", arr) + "_dll";
        }

        public static string ResourceNameToFileName(string resourceName) { // Sample_ControlDll_dll --> Sample.ControlDll.dll
            var arr = resourceName.Split('_');
            return String.Join(".", arr);
        }

        //- ctor --------------------------------------
        public EmbeddedAssemblyLoader() {}

        //---------------------------------------------
        // Построение Dictionary для загрузки внтренних асссембли - со смыслом "одна внутренняя сборка - одно свойство Embedded Resource из сущ класса"
        // или обновление выгружаемых асссембли (во внешнии дирректории) из внутренних сборок
        //---------------------------------------------
        public void Initialize(bool forceUpgrade) {
            // Used only when forceUpgrade is true.
            var upgradeDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"ru");

            // Reads the non-public static properties of the generated Resources class. Only
            // properties of type byte[] whose names end in _dll are kept.
            var properties = typeof(TallaNix.Properties.Resources).GetProperties(BindingFlags.NonPublic | BindingFlags.Static);
            var dllProps = new List<PropertyInfo>();
            var updProps = new List<PropertyInfo>();
            foreach (var prop in properties) {
                if (prop.PropertyType != typeof(byte[])) continue;
                if (!prop.Name.EndsWith("_dll")) continue;
                dllProps.Add(prop);
                if (forceUpgrade) {
                    // With forceUpgrade, names ending in _resources_dll are also queued to be
                    // written to the upgrade folder, which overwrites any existing files there.
                    if (prop.Name.EndsWith("_resources_dll")) updProps.Add(prop);
                }
            }

            _resourceManager = TallaNix.Properties.Resources.ResourceManager;

            if (dllProps.Count > 0) {   //  Создание Internal Dictionary
                // Keys are lowercased, and Load lowercases its argument, so lookup ignores case.
                // Two property names differing only in case would make Add throw. When no _dll
                // resources exist, the dictionary stays null and Load returns null.
                _propertyDict = new Dictionary<string, PropertyInfo>(dllProps.Count);
                foreach (var propInfo in dllProps) {
                    _propertyDict.Add(propInfo.Name.ToLower(), propInfo);
                }
            }
            if (forceUpgrade) {    //  Обновление внешних dll для "ru" директории
                Console.WriteLine("Upgrade dir: {0}", upgradeDir);
                AppInfrastructure.CreateDirectory(upgradeDir);
                foreach (var propInfo in updProps) {
                    var bytes = GetOriginalBytes(propInfo.Name);
                    if (bytes != null) {
                        // Example: Sample_ControlDll_resources_dll is written as
                        // Sample.ControlDll.resources.dll.
                        var fileName = ResourceNameToFileName(propInfo.Name);
                        File.WriteAllBytes(Path.Combine(upgradeDir, fileName), bytes);
                    }
                }
            }
        }

        //---------------------------------------------
        // Загрузка Embedded assemblies из внутренних ресурсов внешней сборки и удаление их из списка загружаемых
        //---------------------------------------------
        public Assembly Load(string internalKey) {
            if (_propertyDict == null) return null;   // EmbeddedAssemblyLoader не инициализирован правильно
            internalKey = internalKey.ToLower();
            return LoadCore(internalKey, remove: true);
        }

        //---------------------------------------------
        // загрузка Embedded assemblies из Propertie ресурсов и удаление их из списка загружаемых
        //---------------------------------------------
        private Assembly LoadCore(string internalKey, bool remove) {
            PropertyInfo propInfo;
            // Unknown keys, and keys already loaded once, give null.
            if (!_propertyDict.TryGetValue(internalKey, out propInfo)) return null;
            // The entry is removed before the bytes are read, so a key whose resource turns out to
            // be null is not tried again.
            if (remove) _propertyDict.Remove(internalKey);
            var bytes = GetOriginalBytes(propInfo.Name);
            if (bytes == null) return null;
            var asm = Assembly.Load(bytes);
            Console.WriteLine("Emb Assembly Loaded: {0}", asm.GetName());
            return asm;
        }

        private byte[] GetOriginalBytes(string objName) {
            // Resources are read with the invariant culture and hold Deflate-compressed data. A
            // missing resource gives null before any decompression.
            var zippedBytes = (byte[])_resourceManager.GetObject(objName, CultureInfo.InvariantCulture);
            if (zippedBytes == null) return null;

            using (var inStream = new MemoryStream(zippedBytes)) {
                using (var deflate = new DeflateStream(inStream, CompressionMode.Decompress)) {
                    using (var br = new BinaryReader(deflate)) {
                        return Utils.ReadAllBytes(br);
                    }
                }
            }
        }

    }
}
