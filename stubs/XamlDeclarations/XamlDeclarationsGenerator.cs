// Stand-in for the declarations the WinUI XAML compiler writes, for builds that do not run on
// Windows, where that compiler cannot run. For each .xaml with an x:Class it writes the partial
// class the XAML compiler would declare, on the root element's type: a field per x:Name outside
// templates, typed from the element and its xmlns; an InitializeComponent that does nothing
// (nothing loads XAML here); a Bindings member where the XAML uses x:Bind; and a method that is
// never called, naming every event handler and x:Bind path, so that the C# compiler checks them.
// It also declares the <RootNamespace>.<AssemblyName>_XamlTypeInfo namespace. On Windows the real
// XAML compiler runs and this generator is not used.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace XamlDeclarations
{
    /// <summary>
    /// Writes, for each XAML file with an x:Class, a C# partial class with the declarations the
    /// WinUI XAML compiler would write, so the app's code-behind compiles on machines where that
    /// compiler cannot run. Initialize gathers the .xaml additional files, the compilation and two
    /// build properties, then makes one XamlFile per parsed document. Each XamlFile walks the
    /// elements once, collecting fields and check statements, and then prints the class. Nothing it
    /// declares does any work when the app runs.
    /// </summary>
    [Generator]
    public sealed class XamlDeclarationsGenerator : IIncrementalGenerator
    {
        private const string PresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>
        /// The CLR namespaces that the default XAML namespace covers.
        /// </summary>
        private static readonly string[] s_presentationClrNamespaces =
        {
            "Microsoft.UI.Xaml.Controls", "Microsoft.UI.Xaml", "Microsoft.UI.Xaml.Controls.Primitives",
            "Microsoft.UI.Xaml.Media", "Microsoft.UI.Xaml.Media.Animation", "Microsoft.UI.Xaml.Media.Imaging",
            "Microsoft.UI.Xaml.Shapes", "Microsoft.UI.Xaml.Documents", "Microsoft.UI.Xaml.Input",
            "Microsoft.UI.Xaml.Navigation", "Microsoft.UI.Xaml.Data",
        };

        private static readonly DiagnosticDescriptor s_unknownType = new DiagnosticDescriptor(
            "XAMLDECL001", "Unknown XAML element type", "{0}: no type is found for the element '{1}' named '{2}'",
            "XamlDeclarations", DiagnosticSeverity.Warning, true);

        private static readonly DiagnosticDescriptor s_badXaml = new DiagnosticDescriptor(
            "XAMLDECL002", "XAML that does not parse", "{0}: {1}", "XamlDeclarations", DiagnosticSeverity.Error, true);

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var files = context.AdditionalTextsProvider
                .Where(file => file.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Select((file, cancel) => (file.Path, Text: file.GetText(cancel)?.ToString() ?? ""))
                .Collect();
            var names = context.AnalyzerConfigOptionsProvider.Select((options, _) =>
            {
                options.GlobalOptions.TryGetValue("build_property.RootNamespace", out var rootNamespace);
                options.GlobalOptions.TryGetValue("build_property.AssemblyName", out var assemblyName);
                return (RootNamespace: rootNamespace ?? "", AssemblyName: assemblyName ?? "");
            });

            context.RegisterSourceOutput(files.Combine(context.CompilationProvider).Combine(names), (output, input) =>
            {
                var ((xamlFiles, compilation), (rootNamespace, assemblyName)) = input;
                foreach (var (path, text) in xamlFiles)
                {
                    XDocument document;
                    try
                    {
                        document = XDocument.Parse(text);
                    }
                    catch (Exception ex)
                    {
                        output.ReportDiagnostic(Diagnostic.Create(s_badXaml, Location.None, path, ex.Message));
                        continue;
                    }
                    var source = new XamlFile(path, document, compilation, output).Declarations();
                    if (source != null)
                    {
                        output.AddSource(Path.GetFileNameWithoutExtension(path) + ".xaml.g.cs", SourceText.From(source, Encoding.UTF8));
                    }
                }

                var typeInfoNamespace = rootNamespace + "." + assemblyName.Replace('.', '_') + "_XamlTypeInfo";
                // The XamlMetaDataProvider declared here is an empty partial class; the one the
                // WinUI XAML compiler writes implements IXamlMetadataProvider and gives the XAML
                // runtime the app's type information.
                output.AddSource("XamlTypeInfo.g.cs", SourceText.From(
                    $"namespace {typeInfoNamespace}\n{{\n    internal sealed partial class XamlMetaDataProvider\n    {{\n    }}\n}}\n", Encoding.UTF8));
            });
        }

        private sealed class XamlFile
        {
            private readonly string m_path;
            private readonly XDocument m_document;
            private readonly Compilation m_compilation;
            private readonly SourceProductionContext m_output;

            public XamlFile(string path, XDocument document, Compilation compilation, SourceProductionContext output)
            {
                m_path = path;
                m_document = document;
                m_compilation = compilation;
                m_output = output;
            }

            public string Declarations()
            {
                var root = m_document.Root;
                var xClass = (string)root.Attribute(XName.Get("Class", XamlNamespace));
                if (string.IsNullOrEmpty(xClass))
                {
                    return null;
                }

                var fields = new List<string>();
                var checks = new List<string>();
                var fieldNames = new HashSet<string>();
                bool usesBind = false;

                foreach (var element in root.DescendantsAndSelf())
                {
                    if (element.Name.LocalName.Contains("."))
                    {
                        continue; // a property element, such as Grid.RowDefinitions
                    }

                    var type = ResolveType(element.Name, element);
                    var template = element.Ancestors().FirstOrDefault(IsTemplate);
                    var name = (string)element.Attribute(XName.Get("Name", XamlNamespace)) ?? (string)element.Attribute("Name");

                    if (!string.IsNullOrEmpty(name) && template == null && element != root && fieldNames.Add(name))
                    {
                        if (type == null)
                        {
                            // An element whose type is not found here gets a warning and no field,
                            // and the build goes on; the WinUI XAML compiler fails the build for
                            // an unknown type.
                            m_output.ReportDiagnostic(Diagnostic.Create(s_unknownType, Location.None, m_path, element.Name.LocalName, name));
                        }
                        else
                        {
                            // These fields are never assigned in this build, so they stay null;
                            // the WinUI XAML compiler's generated code assigns each named element
                            // to its field while the XAML loads.
                            fields.Add($"        private {Global(type)} {name};");
                        }
                    }

                    foreach (var attribute in element.Attributes())
                    {
                        var value = attribute.Value.Trim();
                        if (value.StartsWith("{x:Bind", StringComparison.Ordinal))
                        {
                            usesBind = true;
                            var check = BindCheck(value, element, template);
                            if (check != null)
                            {
                                checks.Add(check);
                            }
                        }
                        else if (type != null && attribute.Name.Namespace == XNamespace.None && !attribute.Name.LocalName.Contains(".") &&
                                 !value.StartsWith("{", StringComparison.Ordinal) && FindEvent(type, attribute.Name.LocalName))
                        {
                            checks.Add($"            (({Global(type)})null).{attribute.Name.LocalName} += this.{value};");
                        }
                    }
                }

                int lastDot = xClass.LastIndexOf('.');
                var ns = lastDot > 0 ? xClass.Substring(0, lastDot) : null;
                var className = xClass.Substring(lastDot + 1);

                var source = new StringBuilder();
                source.AppendLine("// Declarations that the WinUI XAML compiler would write for " + Path.GetFileName(m_path) + ", made by stubs/XamlDeclarations for a build that is not on Windows.");
                source.AppendLine("#pragma warning disable");
                if (ns != null)
                {
                    source.AppendLine("namespace " + ns).AppendLine("{");
                }
                var rootType = ResolveType(root.Name, root);
                source.AppendLine($"    partial class {className}" + (rootType == null ? "" : " : " + Global(rootType))).AppendLine("    {");
                foreach (var field in fields)
                {
                    source.AppendLine(field);
                }
                source.AppendLine();
                source.AppendLine("        /// <summary>Nothing loads XAML in this build.</summary>");
                // The body is empty here; the WinUI XAML compiler's InitializeComponent loads the
                // page's XAML through Application.LoadComponent, which builds the element tree.
                source.AppendLine("        public void InitializeComponent()").AppendLine("        {").AppendLine("        }");
                if (usesBind)
                {
                    source.AppendLine();
                    source.AppendLine($"        private {className}_Bindings Bindings {{ get; }} = new {className}_Bindings();");
                    source.AppendLine();
                    source.AppendLine($"        private sealed class {className}_Bindings");
                    source.AppendLine("        {");
                    // Initialize, Update and StopTracking do nothing here; the WinUI XAML
                    // compiler's Bindings object evaluates the x:Bind expressions, updates their
                    // targets and stops tracking changes when asked.
                    source.AppendLine("            public void Initialize() { }");
                    source.AppendLine("            public void Update() { }");
                    source.AppendLine("            public void StopTracking() { }");
                    source.AppendLine("        }");
                }
                source.AppendLine();
                source.AppendLine("        /// <summary>Never called: names the event handlers and x:Bind paths of the XAML for the C# compiler to check.</summary>");
                source.AppendLine("        private void CheckXamlReferences()").AppendLine("        {");
                foreach (var check in checks)
                {
                    source.AppendLine(check);
                }
                source.AppendLine("        }").AppendLine("    }");
                if (ns != null)
                {
                    source.AppendLine("}");
                }
                return source.ToString();
            }

            private static bool IsTemplate(XElement element) => element.Name.LocalName.EndsWith("Template", StringComparison.Ordinal);

            private static string Global(ITypeSymbol type) => type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);

            private INamedTypeSymbol ResolveType(XName name, XElement context)
            {
                var ns = name.NamespaceName;
                if (ns == PresentationNamespace)
                {
                    return s_presentationClrNamespaces
                        .Select(clrNamespace => m_compilation.GetTypeByMetadataName(clrNamespace + "." + name.LocalName))
                        .FirstOrDefault(type => type != null);
                }
                if (ns.StartsWith("using:", StringComparison.Ordinal))
                {
                    return m_compilation.GetTypeByMetadataName(ns.Substring("using:".Length) + "." + name.LocalName);
                }
                return null;
            }

            /// <summary>
            /// A "prefix:Name" type reference, resolved through the xmlns declarations in scope.
            /// </summary>
            private INamedTypeSymbol ResolveTypeReference(string reference, XElement context)
            {
                var colon = reference.IndexOf(':');
                var ns = colon > 0 ? context.GetNamespaceOfPrefix(reference.Substring(0, colon)) : context.GetDefaultNamespace();
                return ns == null ? null : ResolveType(ns + reference.Substring(colon + 1), context);
            }

            private static bool FindEvent(INamedTypeSymbol type, string name)
            {
                for (var t = type; t != null; t = t.BaseType)
                {
                    if (t.GetMembers(name).OfType<IEventSymbol>().Any())
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// The statement that names an x:Bind path: relative to the page outside templates, to
            /// the template's x:DataType inside one, or static where the path starts with an xmlns
            /// prefix. Paths in a template without x:DataType are not checked.
            /// </summary>
            private string BindCheck(string markup, XElement element, XElement template)
            {
                var body = markup.Substring("{x:Bind".Length, markup.Length - "{x:Bind".Length - 1).Trim();
                var path = TopLevelParts(body).FirstOrDefault()?.Trim() ?? "";
                if (path.StartsWith("Path=", StringComparison.Ordinal))
                {
                    path = path.Substring("Path=".Length).Trim();
                }
                if (path.Length == 0 || path.Contains("="))
                {
                    return null;
                }

                string expression;
                var colon = path.IndexOf(':');
                if (colon > 0 && colon < path.IndexOfAny(new[] { '.', '(' }, colon) && !path.StartsWith("(", StringComparison.Ordinal))
                {
                    var ns = element.GetNamespaceOfPrefix(path.Substring(0, colon))?.NamespaceName ?? "";
                    if (!ns.StartsWith("using:", StringComparison.Ordinal))
                    {
                        return null;
                    }
                    expression = "global::" + ns.Substring("using:".Length) + "." + path.Substring(colon + 1);
                }
                else if (template == null)
                {
                    expression = "this." + path;
                }
                else
                {
                    var dataType = (string)template.Attribute(XName.Get("DataType", XamlNamespace));
                    var type = dataType == null ? null : ResolveTypeReference(dataType, template);
                    if (type == null)
                    {
                        return null;
                    }
                    expression = $"(({Global(type)})null).{path}";
                }
                return path.EndsWith(")", StringComparison.Ordinal) ? $"            {expression};" : $"            _ = {expression};";
            }

            /// <summary>
            /// Splits markup extension arguments at the commas that are not nested in braces or
            /// parentheses.
            /// </summary>
            private static IEnumerable<string> TopLevelParts(string body)
            {
                int depth = 0, start = 0;
                for (int i = 0; i < body.Length; i++)
                {
                    switch (body[i])
                    {
                        case '{':
                        case '(':
                            depth++;
                            break;
                        case '}':
                        case ')':
                            depth--;
                            break;
                        case ',' when depth == 0:
                            yield return body.Substring(start, i - start);
                            start = i + 1;
                            break;
                    }
                }
                yield return body.Substring(start);
            }
        }
    }
}
