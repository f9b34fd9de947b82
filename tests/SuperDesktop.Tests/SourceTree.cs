using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace SuperDesktop.Tests
{
    /// <summary>
    /// Reads the program's XAML from the source tree and the member names of its types from the
    /// built assembly's metadata, so a screen is checked against its view model and code-behind
    /// without loading WPF, which this runtime lacks.
    /// </summary>
    internal static class SourceTree
    {
        public static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        public static readonly XNamespace Wpf = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        public static string Root { get; } = FindRoot();

        private static string FindRoot()
        {
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "SuperDesktop.sln")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }

        /// <summary>A XAML file of 002, by its path under src/.</summary>
        public static XDocument Xaml(string path) => XDocument.Load(Path.Combine(Root, "002_SuperDesktop", "src", path));

        /// <summary>The element named <paramref name="name"/> with x:Name.</summary>
        public static XElement Named(this XDocument xaml, string name) =>
            xaml.Descendants().Single(e => (string)e.Attribute(X + "Name") == name);

        /// <summary>The path a "{Binding Path, ...}" attribute reads; empty when it is no binding.</summary>
        public static string BoundPath(this XElement element, string attribute) =>
            Regex.Match((string)element.Attribute(attribute) ?? "", @"^\{Binding\s+(?:Path=)?([\w.]+)").Groups[1].Value;

        /// <summary>Names of the fields, properties, methods and events a type of SuperDesktop declares.</summary>
        public static ISet<string> MembersOf(string fullName)
        {
            using var stream = File.OpenRead(typeof(SuperDesktop.Models.TodoItem).Assembly.Location);
            using var pe = new PEReader(stream);
            var reader = pe.GetMetadataReader();
            var type = reader.TypeDefinitions.Select(reader.GetTypeDefinition)
                .Single(t => reader.GetString(t.Namespace) + "." + reader.GetString(t.Name) == fullName);
            var names = new HashSet<string>();
            names.UnionWith(type.GetFields().Select(h => reader.GetString(reader.GetFieldDefinition(h).Name)));
            names.UnionWith(type.GetProperties().Select(h => reader.GetString(reader.GetPropertyDefinition(h).Name)));
            names.UnionWith(type.GetMethods().Select(h => reader.GetString(reader.GetMethodDefinition(h).Name)));
            names.UnionWith(type.GetEvents().Select(h => reader.GetString(reader.GetEventDefinition(h).Name)));
            return names;
        }
    }
}
