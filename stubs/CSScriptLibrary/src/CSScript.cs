// Stand-in for CS-Script (CSScriptLibrary), which is not served here: CSScript.Compile compiles a
// C# script for real with the framework's CodeDom C# compiler.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.CSharp;

namespace CSScriptLibrary
{
    public static class CSScript
    {
        /// <summary>
        /// Compiles the script file into an assembly in the temporary folder and returns its path.
        /// The script references the given assemblies and, as CS-Script shares them by default,
        /// every assembly the host has loaded. Throws CompilerException on a compile error.
        /// </summary>
        public static string Compile(string scriptFile, params string[] refAssemblies)
        {
            var parameters = new CompilerParameters
            {
                GenerateExecutable = false,
                GenerateInMemory = false,
                OutputAssembly = Path.Combine(Path.GetTempPath(), string.Format("{0}.{1}.dll", Path.GetFileNameWithoutExtension(scriptFile), Guid.NewGuid().ToString("N")))
            };

            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                string location;
                try { location = assembly.Location; }
                catch (NotSupportedException) { continue; }
                // One assembly of each name; those loaded from bytes have no file to reference
                if (!string.IsNullOrEmpty(location) && names.Add(assembly.GetName().Name))
                    parameters.ReferencedAssemblies.Add(location);
            }
            foreach (var reference in refAssemblies ?? new string[0])
            {
                if (names.Add(Path.GetFileNameWithoutExtension(reference)))
                    parameters.ReferencedAssemblies.Add(reference);
            }

            using (var provider = new CSharpCodeProvider())
            {
                var results = provider.CompileAssemblyFromFile(parameters, scriptFile);
                if (results.Errors.HasErrors)
                    throw new CompilerException(results.Errors);
            }
            return parameters.OutputAssembly;
        }
    }

    /// <summary>
    /// The script did not compile; the message lists the errors.
    /// </summary>
    [Serializable]
    public class CompilerException : ApplicationException
    {
        public CompilerException(CompilerErrorCollection errors) : base(Describe(errors))
        {
        }

        private static string Describe(CompilerErrorCollection errors)
        {
            var text = new StringBuilder();
            foreach (CompilerError error in errors)
            {
                if (!error.IsWarning)
                    text.AppendLine(error.ToString());
            }
            return text.ToString();
        }
    }
}
