/*
 * Discovers print plugins in a directory and wraps them, together with installed printers, as
 * selectable print targets. LoadFromDirectory loads each DLL, keeps every concrete type assignable
 * to FastPrintPrintClass and instantiates it. It returns the descriptors sorted by name along with
 * a list of error messages, so a broken assembly or type does not stop the others from loading.
 * PrintTarget puts a printer name or a plugin descriptor behind one interface for matching a saved
 * selection, printing a bitmap and opening plugin settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PluginBaseDLL;

namespace FastPrint
{
    internal sealed class PluginManager
    {
        /// <summary>
        /// A missing directory is not an error: it yields an empty plugin list and no errors. Only
        /// *.dll files directly in the directory are scanned, not subfolders.
        /// </summary>
        public PluginLoadResult LoadFromDirectory(string pluginDirectory)
        {
            var plugins = new List<PluginDescriptor>();
            var errors = new List<string>();
            if (!Directory.Exists(pluginDirectory))
            {
                return new PluginLoadResult(plugins, errors);
            }

            var assemblyPaths = Directory.GetFiles(pluginDirectory, "*.dll");
            foreach (var assemblyPath in assemblyPaths)
            {
                LoadAssemblyPlugins(assemblyPath, plugins, errors);
            }

            // Sorting is by display name, ignoring case under the current culture, so the order
            // does not depend on file enumeration order.
            return new PluginLoadResult(
                plugins.OrderBy(plugin => plugin.Name, StringComparer.CurrentCultureIgnoreCase).ToList(),
                errors);
        }

        private static void LoadAssemblyPlugins(
            string assemblyPath,
            ICollection<PluginDescriptor> plugins,
            ICollection<string> errors)
        {
            // A failure loading the assembly itself becomes one error line prefixed by the file
            // name, and scanning moves on to the next file.
            try
            {
                var assembly = Assembly.LoadFrom(assemblyPath);
                var pluginTypes = GetLoadableTypes(assembly, errors, assemblyPath)
                    .Where(type => type != null
                                   && !type.IsAbstract
                                   && typeof(FastPrintPrintClass).IsAssignableFrom(type));

                foreach (var pluginType in pluginTypes)
                {
                    TryCreatePlugin(assemblyPath, pluginType, plugins, errors);
                }
            }
            catch (Exception ex)
            {
                errors.Add(FormatError(assemblyPath, ex));
            }
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly, ICollection<string> errors, string assemblyPath)
        {
            try
            {
                // When some types cannot load, GetTypes throws ReflectionTypeLoadException; the
                // types that did load are still returned so their plugins stay usable, and each
                // loader exception is recorded.
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                foreach (var loaderException in ex.LoaderExceptions.Where(item => item != null))
                {
                    errors.Add(FormatError(assemblyPath, loaderException));
                }
                return ex.Types.Where(type => type != null);
            }
        }

        private static void TryCreatePlugin(
            string assemblyPath,
            Type pluginType,
            ICollection<PluginDescriptor> plugins,
            ICollection<string> errors)
        {
            try
            {
                // Activator.CreateInstance needs a public parameterless constructor; a type
                // without one, or whose constructor throws, is reported and skipped.
                var instance = (FastPrintPrintClass)Activator.CreateInstance(pluginType);
                // A blank Name falls back to the type's full name; otherwise surrounding
                // whitespace is trimmed.
                var name = string.IsNullOrWhiteSpace(instance.Name)
                    ? pluginType.FullName
                    : instance.Name.Trim();
                plugins.Add(new PluginDescriptor(name, assemblyPath, pluginType.FullName, instance));
            }
            catch (Exception ex)
            {
                errors.Add(Path.GetFileName(assemblyPath) + " / " + pluginType.FullName + ": " + ex.Message);
            }
        }

        private static string FormatError(string assemblyPath, Exception exception)
        {
            return Path.GetFileName(assemblyPath) + ": " + exception.Message;
        }
    }

    internal sealed class PluginLoadResult
    {
        public PluginLoadResult(
            IReadOnlyList<PluginDescriptor> plugins,
            IReadOnlyList<string> errors)
        {
            Plugins = plugins;
            Errors = errors;
        }

        public IReadOnlyList<PluginDescriptor> Plugins { get; }

        public IReadOnlyList<string> Errors { get; }
    }

    internal sealed class PluginDescriptor
    {
        public PluginDescriptor(
            string name,
            string assemblyPath,
            string typeName,
            FastPrintPrintClass instance)
        {
            Name = name;
            AssemblyPath = assemblyPath;
            TypeName = typeName;
            Instance = instance;
        }

        public string Name { get; }

        public string AssemblyPath { get; }

        public string TypeName { get; }

        public FastPrintPrintClass Instance { get; }

        /// <summary>
        /// Identifier for saving a selection, e.g. plugin:Foo.dll:Ns.Bar for type Ns.Bar in
        /// Foo.dll.
        /// </summary>
        public string Id => "plugin:" + Path.GetFileName(AssemblyPath) + ":" + TypeName;

        /// <summary>
        /// File name alone, still accepted by MatchesSavedValue; it is the same for every plugin
        /// type in one DLL.
        /// </summary>
        public string LegacyId => Path.GetFileName(AssemblyPath);
    }

    internal enum PrintTargetKind
    {
        Printer,
        Plugin
    }

    internal sealed class PrintTarget
    {
        /// <summary>
        /// Private, so targets are built only through ForPrinter or ForPlugin: printer targets
        /// carry a printer name and no plugin, plugin targets the reverse.
        /// </summary>
        private PrintTarget(PrintTargetKind kind, string displayName,
                            string id, string printerName,
                            PluginDescriptor plugin)
        {
            Kind = kind;
            DisplayName = displayName;
            Id = id;
            PrinterName = printerName;
            Plugin = plugin;
        }

        public PrintTargetKind Kind { get; }

        public string DisplayName { get; }

        public string Id { get; }

        public string PrinterName { get; }

        public PluginDescriptor Plugin { get; }

        public bool HasSettings => Kind == PrintTargetKind.Plugin;

        public static PrintTarget ForPrinter(string printerName)
        {
            // For a printer, the display text, Id and printer name are all the printer name.
            return new PrintTarget(
                PrintTargetKind.Printer,
                printerName,
                printerName,
                printerName,
                null);
        }

        public static PrintTarget ForPlugin(PluginDescriptor plugin)
        {
            if (plugin == null)
            {
                throw new ArgumentNullException(nameof(plugin));
            }

            return new PrintTarget(
                PrintTargetKind.Plugin,
                "[プラグイン] " + plugin.Name,
                plugin.Id,
                null,
                plugin);
        }

        /// <summary>
        /// Comparison ignores case, a blank saved value never matches, and plugin targets also
        /// match their LegacyId.
        /// </summary>
        public bool MatchesSavedValue(string savedValue)
        {
            if (string.IsNullOrWhiteSpace(savedValue))
            {
                return false;
            }
            return string.Equals(Id, savedValue, StringComparison.OrdinalIgnoreCase)
                   || (Plugin != null && string.Equals(Plugin.LegacyId, savedValue, StringComparison.OrdinalIgnoreCase));
        }

        public bool Print(System.Drawing.Bitmap bitmap)
        {
            if (bitmap == null)
            {
                throw new ArgumentNullException(nameof(bitmap));
            }

            if (Kind == PrintTargetKind.Printer)
            {
                return new BmpPrint().StartPrint(bitmap, PrinterName);
            }

            // The plugin gets a clone that is disposed as soon as Print returns, so the caller's
            // bitmap is untouched and any reference the plugin keeps points at a disposed bitmap.
            // Plugin targets return true unless Print throws.
            using (var printingCopy = (System.Drawing.Bitmap)bitmap.Clone())
            {
                Plugin.Instance.Bitmap = printingCopy;
                Plugin.Instance.Print();
            }
            return true;
        }

        public void OpenSettings()
        {
            // Printer targets have no settings, so the call does nothing for them.
            if (HasSettings)
            {
                Plugin.Instance.SettingWindow();
            }
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
