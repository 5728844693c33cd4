// Stand-in for the CAD host's proxy template: each method prints its name and the three replaced placeholders.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        void Write(string method)
        {
            Console.WriteLine(method + " %SubassemblyClassName_Proxy% %XamlFileName_Proxy%.xaml %Version_Proxy%");
        }
        public void Draw()
        {
            Write("Draw");
        }
        public void GetLogicalNames()
        {
            Write("GetLogicalNames");
        }
        public void GetInputParameters()
        {
            Write("GetInputParameters");
        }
        public void GetOutputParameters()
        {
            Write("GetOutputParameters");
        }
    }
}
