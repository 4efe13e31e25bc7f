#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
#endregion

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    /// <summary>
    /// IconProvider is used to get the icon for project or part nodes
    /// For now we assume the icon is stored as assembly resource and its name is schemaname
    /// </summary>
    public static class IconProvider
    {
        private static readonly Assembly DefaultIconAssembly;
        /// <summary>
        /// Keys are icon names only, without the assembly. The first lookup of a name decides the
        /// result for every assembly, and a failed lookup stores null, so it is never retried.
        /// </summary>
        private static readonly Dictionary<object, ImageSource> IconCache;

        /// <summary>
        /// Initializes the <see cref="IconProvider" /> class.
        /// </summary>
        static IconProvider()
        {
            IconCache = new Dictionary<object, ImageSource>();
            DefaultIconAssembly = typeof(IconProvider).Assembly;
        }

        private static ImageSource fallbackImage;

        /// <summary>
        /// Loaded lazily from this assembly under the name "Folder". While that lookup yields null,
        /// every access repeats it, but the cache answers with the stored null.
        /// </summary>
        private static ImageSource FallbackImage
        {
            get
            {
                if (fallbackImage == null)
                {
                    var asm = typeof(IconProvider).Assembly;
                    fallbackImage = GetIcon(asm.GetName().Name,"Folder");
                }

                return fallbackImage;
            }
        }



        /// <summary>
        /// Gets the concept icon.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static ImageSource GetConceptIcon(Type type)
        {
            if (type == null)
            {
                return null;
            }

            var asm = type.Assembly;
            // The resource name is the type's short name, e.g. a type Project maps to
            // Images/Project.png in the type's own assembly.
            var icon = GetIcon(asm.GetName().Name, type.Name);

            return icon ?? FallbackImage;
        }

        /// <summary>
        /// Gets the file icon.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        public static ImageSource GetFileIcon(string filePath)
        {
            try
            {
                // File.Exists is false for null, empty or inaccessible paths, so those return null
                // without throwing.
                if (!File.Exists(filePath))
                {
                    return null;
                }

                using (Icon ico = Icon.ExtractAssociatedIcon(filePath))
                {
                    if (ico == null)
                    {
                        return null;
                    }

                    // Int32Rect.Empty takes the whole icon, which is then scaled to 16 by 16
                    // pixels.
                    return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                        ico.Handle,
                         Int32Rect.Empty,
                        BitmapSizeOptions.FromWidthAndHeight(16, 16));
                }
            }
            catch
            {
                // Something went lousy while get the icon from the file
                // Go use a default icon instead.
                return null;
            }
        }
       

        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <param name="iconName">Name of the icon.</param>
        /// <returns></returns>
        public static ImageSource GetIcon(string iconName)
        {
            if (string.IsNullOrWhiteSpace(iconName))
            {
                return null;
            }

            // Any backslash marks a file path, e.g. "C:\icons\a.png", loaded directly and never
            // cached. Plain names are resources in this assembly.
            if (iconName.Contains("\\"))
            {
                return GetIconFromFile(iconName);
            }
            
            return GetIcon(DefaultIconAssembly, iconName);
        }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <param name="iconName">Name of the icon.</param>
        /// <returns></returns>
        public static ImageSource GetIcon(Assembly assembly, string iconName)
        {
            return GetIcon(assembly.GetName().Name, iconName);
        }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <param name="iconName">Name of the icon should equals to schema name</param>
        /// <param name="instance">The instance.</param>
        /// <returns></returns>
        public static ImageSource GetIcon(string iconName, object instance)
        {
            if (instance == null)
            {
                return GetIcon(iconName);
            }

            return GetIcon(instance.GetType().Assembly, iconName);
        }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <param name="assemblyName">Name of the assembly.</param>
        /// <param name="iconName">Name of the icon.</param>
        /// <returns></returns>
        public static ImageSource GetIcon(string assemblyName, string iconName)
        {
            // iconName must not be null; the dictionary throws on a null key.
            if (IconCache.ContainsKey(iconName))
            {
                return IconCache[iconName];
            }

            var icon = GetIconFromResource(assemblyName, iconName);
            IconCache.Add(iconName, icon);

            return icon;
        }

        /// <summary>
        /// Gets the icon from file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        private static ImageSource GetIconFromFile(string fileName)
        {
            var bitmap = new BitmapImage();
            try
            {
                bitmap.BeginInit();
                // OnLoad decodes the image during EndInit. A missing file or resource throws here,
                // is caught, and the stream is not kept open.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.UriSource = new Uri(fileName);
                bitmap.EndInit();
            }
            catch (Exception)
            {
                bitmap = null;
            }

            return bitmap;
        }

        /// <summary>
        /// Gets the icon from resource.
        /// </summary>
        /// <param name="assemblyName">Name of the assembly.</param>
        /// <param name="typeName">Name of the type.</param>
        /// <returns></returns>
        private static BitmapImage GetIconFromResource(string assemblyName, string typeName)
        {
            var packUri = string.Format(
                "pack://application:,,,/{0};component/Images/{1}.png",
                assemblyName,
                typeName);
            var bitmap = new BitmapImage();
            try
            {
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.UriSource = new Uri(packUri);
                bitmap.EndInit();
            }
            catch (Exception)
            {
                bitmap = null;
            }

            return bitmap;
        }
    }
}
