// Stand-in for CS-Script (CSScriptLibrary), which is not served here: AsmHelper loads a compiled
// script and aligns its class to an interface, so a script need not implement the interface.
// The script is loaded into the calling domain (CS-Script can load it into a domain of its own).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace CSScriptLibrary
{
    public class AsmHelper
    {
        private readonly Assembly _assembly;

        /// <summary>
        /// Loads the assembly file; with deleteOnExit the file is deleted once loaded (the
        /// assembly is read into memory, so nothing holds the file).
        /// </summary>
        public AsmHelper(string asmFile, string domainName, bool deleteOnExit)
        {
            _assembly = Assembly.Load(File.ReadAllBytes(asmFile));
            if (deleteOnExit)
            {
                try { File.Delete(asmFile); }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }

        /// <summary>
        /// Creates an object of the named type ("*": the first public class with a parameterless
        /// constructor) and returns it as T: as it is when it implements T, else through a proxy
        /// that calls its public methods of the same names and parameters. Throws when one is
        /// missing.
        /// </summary>
        public T CreateAndAlignToInterface<T>(string typeName) where T : class
        {
            var type = _assembly.GetTypes().FirstOrDefault(t => t.IsClass && t.IsPublic && !t.IsAbstract &&
                                                                t.GetConstructor(Type.EmptyTypes) != null &&
                                                                (typeName == "*" || t.FullName == typeName || t.Name == typeName));
            if (type == null)
                throw new TypeLoadException(string.Format("The script has no public class '{0}' with a parameterless constructor.", typeName));

            var instance = Activator.CreateInstance(type);
            if (instance is T)
                return (T)instance;
            return (T)new AlignedProxy(typeof(T), instance).GetTransparentProxy();
        }

        private sealed class AlignedProxy : RealProxy
        {
            private readonly object _target;

            public AlignedProxy(Type interfaceType, object target) : base(interfaceType)
            {
                _target = target;
                foreach (var method in interfaceType.GetMethods())
                    Find(method);
            }

            private MethodInfo Find(MethodBase method)
            {
                var found = _target.GetType().GetMethod(method.Name, method.GetParameters().Select(p => p.ParameterType).ToArray());
                if (found == null || found.ReturnType != ((MethodInfo)method).ReturnType)
                    throw new MissingMethodException(_target.GetType().FullName, method.Name);
                return found;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                try
                {
                    var result = Find(call.MethodBase).Invoke(_target, call.Args);
                    return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException ex)
                {
                    return new ReturnMessage(ex.InnerException, call);
                }
            }
        }
    }
}
