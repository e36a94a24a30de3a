// Part of the online-services stand-in (see Program.cs).
using System;
using System.IO;
using System.Xml;

namespace WebServices
{
    /// <summary>
    /// The stand-in's data files, in the data folder beside the program unless another is given.
    /// </summary>
    public sealed class Data
    {
        public string Folder { get; private set; }

        public Data() : this(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"))
        {
        }

        public Data(string folder)
        {
            Folder = folder;
        }

        public string Text(string name)
        {
            return File.ReadAllText(Path.Combine(Folder, name));
        }

        public XmlDocument Xml(string name)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.Load(Path.Combine(Folder, name));
            return doc;
        }
    }
}
