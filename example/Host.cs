// Stand-in for the CAD host program: it loads the subassembly library and calls its methods, nothing more.
using System;
using System.Reflection;

namespace Host
{
    class Host
    {
        static void Main(string[] args)
        {
            Assembly library = Assembly.LoadFrom(args[0]);
            Type subassemblyClass = library.GetType("Subassembly.Multicarril_derecho", true);
            object subassembly = Activator.CreateInstance(subassemblyClass, true);
            for (int index = 1; index < args.Length; index++)
            {
                subassemblyClass.GetMethod(args[index]).Invoke(subassembly, null);
            }
        }
    }
}
