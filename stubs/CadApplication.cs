// Stand-in for the CAD application, for running the program on machines that lack it.
// Put beside the exe, it is created by its ProgId; each call prints what was done.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace CadStandIn
{
    [ProgId("AutoCAD.Application")]
    public class CadApplication
    {
        public bool Visible { set { Console.WriteLine("shown: " + value); } }

        public int WindowState { set { Console.WriteLine("window state: " + value); } }

        public CadDocuments Documents { get; } = new CadDocuments();
    }

    public class CadDocuments
    {
        public void Open(string path, bool readOnly)
        {
            Console.WriteLine("opened " + Path.GetFullPath(path) + (readOnly ? " read-only" : " read/write"));
        }
    }
}
