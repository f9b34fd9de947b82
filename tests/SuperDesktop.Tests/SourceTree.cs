using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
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

        /// <summary>A XAML file of SuperDesktop, by its path under src/.</summary>
        public static XDocument Xaml(string path) => XDocument.Load(Path.Combine(Root, "SuperDesktop", "src", path));

        /// <summary>The element named <paramref name="name"/> with x:Name.</summary>
        public static XElement Named(this XDocument xaml, string name) =>
            xaml.Descendants().Single(e => (string)e.Attribute(X + "Name") == name);

        /// <summary>The path a "{Binding Path, ...}" attribute reads; empty when it is no binding.</summary>
        public static string BoundPath(this XElement element, string attribute) =>
            Regex.Match((string)element.Attribute(attribute) ?? "", @"^\{Binding\s+(?:Path=)?([\w.]+)").Groups[1].Value;

        /// <summary>Names of the fields, properties, methods and events a type of SuperDesktop declares.</summary>
        public static ISet<string> MembersOf(string fullName) => ReadType(fullName, (pe, reader, type) =>
        {
            var names = new HashSet<string>();
            names.UnionWith(type.GetFields().Select(h => reader.GetString(reader.GetFieldDefinition(h).Name)));
            names.UnionWith(type.GetProperties().Select(h => reader.GetString(reader.GetPropertyDefinition(h).Name)));
            names.UnionWith(type.GetMethods().Select(h => reader.GetString(reader.GetMethodDefinition(h).Name)));
            names.UnionWith(type.GetEvents().Select(h => reader.GetString(reader.GetEventDefinition(h).Name)));
            return names;
        });

        /// <summary>Names of the methods a method of SuperDesktop calls or constructs with, read from its IL.</summary>
        public static ISet<string> CalledBy(string typeName, string methodName) => ReadType(typeName, (pe, reader, type) =>
        {
            var method = type.GetMethods().Select(reader.GetMethodDefinition).Single(m => reader.GetString(m.Name) == methodName);
            var il = pe.GetMethodBody(method.RelativeVirtualAddress).GetILBytes();
            var names = new HashSet<string>();
            for (int i = 0; i + 4 < il.Length; i++)
            {
                if (il[i] != 0x28 && il[i] != 0x6F && il[i] != 0x73) // call, callvirt, newobj
                    continue;
                int token = BitConverter.ToInt32(il, i + 1), row = token & 0xFFFFFF;
                if (token >> 24 == 0x06 && row >= 1 && row <= reader.GetTableRowCount(TableIndex.MethodDef))
                    names.Add(reader.GetString(reader.GetMethodDefinition(MetadataTokens.MethodDefinitionHandle(row)).Name));
                else if (token >> 24 == 0x0A && row >= 1 && row <= reader.GetTableRowCount(TableIndex.MemberRef))
                    names.Add(reader.GetString(reader.GetMemberReference(MetadataTokens.MemberReferenceHandle(row)).Name));
            }
            return names;
        });

        /// <summary>Reads a type of the built SuperDesktop assembly, found by its full name, without loading it.</summary>
        private static T ReadType<T>(string fullName, Func<PEReader, MetadataReader, TypeDefinition, T> read)
        {
            using var stream = File.OpenRead(typeof(SuperDesktop.Models.TodoItem).Assembly.Location);
            using var pe = new PEReader(stream);
            var reader = pe.GetMetadataReader();
            var type = reader.TypeDefinitions.Select(reader.GetTypeDefinition)
                .Single(t => reader.GetString(t.Namespace) + "." + reader.GetString(t.Name) == fullName);
            return read(pe, reader, type);
        }
    }
}
