namespace GALDALOR.Sesam.Manager.ScriptConverter.Core
{
    using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

    /// <summary>
    /// This class can management the different conversion modules
    /// </summary>
    public static class ConverterManager
    {

        static ConverterManager()
        {
            ExtensionDict = new Dictionary<string, IEnumerable<string>>();
            ConverterDict = new Dictionary<string, IConvert>();
        }

        /// <summary>
        /// Gets the extensions.
        /// </summary>
        /// <value>The extensions.</value>
        public static IDictionary<string, IEnumerable<string>> ExtensionDict { get; private set; }

        /// <summary>
        /// Gets the converters.
        /// </summary>
        /// <value>The converters.</value>
        public static IDictionary<string, IConvert> ConverterDict { get; private set; }


        /// <summary>
        /// The method is used for register the specify file type conversion.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="extension">The extension.</param>
        /// <param name="converter">The converter.</param>
        public static void Register(string name, IEnumerable<string> extension, IConvert converter)
        {
            // Names are lower-cased so registration and lookup ignore case; a null name throws
            // here.
            name = name.ToLower();
            // Existing entries are removed first so registering a name again replaces it, since
            // Add would throw on a duplicate key.
            if(ExtensionDict.ContainsKey(name))
            {
                ExtensionDict.Remove(name);
            }
            if(ConverterDict.ContainsKey(name))
            {
                ConverterDict.Remove(name);
            }
            ExtensionDict.Add(name, extension);
            ConverterDict.Add(name, converter);
        }


        /// <summary>
        /// Finds the conversion.
        /// </summary>
        /// <param name="fileExtension"> name of the file extension</param>
        /// <returns>return the converter entity</returns>
        public static IConvert FindConversion(string fileExtension)
        {
            // Only the argument is lower-cased and Contains compares exactly, so extensions must
            // be registered in lower case to be found.
            fileExtension=fileExtension.ToLower();
            // With no match the default pair comes back with a null Key; if several names list the
            // extension, the first in dictionary order wins.
            var match = ExtensionDict.FirstOrDefault(x => x.Value.Contains(fileExtension));
            if (string.IsNullOrEmpty(match.Key))
                return null;

            string key = match.Key;
            if(!ConverterDict.ContainsKey(key))
            {
                throw new System.EntryPointNotFoundException("The converter instance does not match.");
            }
            
            return ConverterDict[key];
        }

        /// <summary>
        /// Unloads this instance.
        /// </summary>
        public static void Unload()
        {
            // Remove all dictionary elements so the GC may do its work
            ExtensionDict = new Dictionary<string, IEnumerable<string>>();
            ConverterDict = new Dictionary<string, IConvert>();
        }
    }
}
