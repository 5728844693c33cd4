/*
 * Builds a proxy library beside this assembly from a text template beside the running executable,
 * fills in three placeholders and compiles it with the C# code provider. The static constructor
 * recompiles only when the library is missing or older than the template, then loads the library
 * in every case. Loading looks up four methods by name on one fixed type and creates a single
 * shared instance of it. The four public methods forward to that instance through reflection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.CodeDom.Compiler;
using Microsoft.CSharp;

namespace Subassembly
{
    internal class Multicarril_derecho
    {
        /// <summary>
        /// Created once and shared by every instance of this class; all four forwarding methods
        /// invoke on this one object.
        /// </summary>
        static object _subassemblyProxy;
        static MethodInfo _DrawMethod;
        static MethodInfo _GetLogicalNamesMethod;
        static MethodInfo _GetInputParametersMethod;
        static MethodInfo _GetOutputParametersMethod;
        /// <summary>
        /// Runs once, before the class is first used; an exception thrown here comes back as a
        /// type-initialization failure on every later use of the class.
        /// </summary>
        static Multicarril_derecho()
        {
            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;
            string thisFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string ProxyCodesAsmPath = Path.Combine(thisFolder, "8a1b044e8fe343549b223a1f6bc7b0dc_Proxy.dll");
            string ExecutableFolder = Path.GetDirectoryName(Application.ExecutablePath);
            string TemplateFilePath = Path.Combine(ExecutableFolder, "ProxyDllTemplate.tpl");
            bool recompile = false;
            if (!System.IO.File.Exists(ProxyCodesAsmPath))
            {
                recompile = true;
            }
            else
            {
                if (System.IO.File.Exists(TemplateFilePath))
                {
                    DateTime LibTime = System.IO.File.GetLastWriteTime(ProxyCodesAsmPath);
                    DateTime TemplateTime = System.IO.File.GetLastWriteTime(TemplateFilePath);
                    // For example, a library written at 10:00 and a template written at 10:05
                    // gives LibTime < TemplateTime, so the library is rebuilt; equal times keep
                    // the library.
                    if (LibTime < TemplateTime)
                        recompile = true;
                }
                else
                {
                    // Without a template the existing library is kept and bound.
                }
            }
            if (recompile)
            {
                string PreassemblySourceCodes = System.IO.File.ReadAllText(TemplateFilePath);
                // Each placeholder is replaced literally, and a placeholder the template lacks
                // leaves the text unchanged.
                string assemblySourceCodes = PreassemblySourceCodes.Replace("%SubassemblyClassName_Proxy%", "Multicarril_derecho");
                assemblySourceCodes = assemblySourceCodes.Replace("%XamlFileName_Proxy%", "8a1b044e8fe343549b223a1f6bc7b0dc");
                assemblySourceCodes = assemblySourceCodes.Replace("%Version_Proxy%", "13.5.131.0");
                string[] assemblyReferencedList = new string[3]
                {
                    "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll"
                };
                // Removes the earlier library so that it is no longer at the path when compiling
                // starts.
                if (System.IO.File.Exists(ProxyCodesAsmPath))
                    System.IO.File.Delete(ProxyCodesAsmPath);
                CompileCodes(assemblySourceCodes, assemblyReferencedList, ProxyCodesAsmPath);
            }
            // Runs whether or not compiling happened, so a kept library is bound the same way as a
            // fresh one.
            InitializeMethods(ProxyCodesAsmPath);
        }
        static void InitializeMethods(string dllFile)
        {
            Assembly DLL = Assembly.LoadFrom(dllFile);
            // Passing true makes a missing type throw instead of returning null.
            Type proxyClass = DLL.GetType("Autodesk.SubassemblyComposer.CivilRuntime.Multicarril_derecho", true);
            _DrawMethod = proxyClass.GetMethod("Draw");
            _GetLogicalNamesMethod = proxyClass.GetMethod("GetLogicalNames");
            _GetInputParametersMethod = proxyClass.GetMethod("GetInputParameters");
            _GetOutputParametersMethod = proxyClass.GetMethod("GetOutputParameters");
            // Needs a public parameterless constructor on the proxy type.
            _subassemblyProxy = Activator.CreateInstance(proxyClass);
        }
        static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument asks for debug information; the output path still
            // writes the file that later runs compare by time.
            CompilerParameters parameters = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
            parameters.GenerateExecutable = false;
            using (CSharpCodeProvider provider = new CSharpCodeProvider())
            {
                CompilerResults results = provider.CompileAssemblyFromSource(parameters, sourceCodes);
                // Gathers every error, each on its own line, into the exception message.
                if (results.Errors.HasErrors)
                {
                    string errors = "";
                    foreach (CompilerError error in results.Errors)
                        errors += Environment.NewLine + error.ToString();
                    throw new ApplicationException("Failed to compile assembly from source!" + errors);
                }
            }
        }
        /// <summary>
        /// Each forwarding method passes no arguments and discards any return value; an exception
        /// inside the proxy arrives wrapped in a TargetInvocationException.
        /// </summary>
        public void Draw()
        {
            _DrawMethod.Invoke(_subassemblyProxy,null);
        }
        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy,null);
        }
        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy,null);
        }
        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy,null);
        }
    }
}
