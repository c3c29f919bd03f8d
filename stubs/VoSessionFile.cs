// Stand-in for the suite's session file export and import (IFileExportImport): keeps the pictures
// of the module's sessions in one XML file, each picture as PNG with its side, type, label,
// creation time and print mark.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace Common.Data.Vo
{
    public class VoSessionFile : IFileExportImport
    {
        private const string RootName = "VoSession";

        public string DefaultExtension
        {
            get { return ".vosession"; }
        }

        public string DefaultFilter
        {
            get { return "Video otoscopy sessions (*.vosession)|*.vosession"; }
        }

        public void Save(string fileName, IEnumerable<ISession> sessions, IEnumerable<TestId> tests)
        {
            var root = new XElement(RootName);
            var dataSets = sessions.SelectMany(s => s.OfType<VoDataSet>()).Where(d => tests == null || tests.Contains(d.TestId));
            foreach (var image in dataSets.SelectMany(d => d))
            {
                using (var stream = new MemoryStream())
                {
                    image.Image.Save(stream, ImageFormat.Png);
                    root.Add(new XElement("Image",
                                          new XAttribute("Earside", image.Earside),
                                          new XAttribute("Type", image.VOType),
                                          image.Label == null ? null : new XAttribute("Label", image.Label),
                                          new XAttribute("Created", image.Created),
                                          new XAttribute("Selected", image.IsSelected),
                                          Convert.ToBase64String(stream.ToArray())));
                }
            }
            new XDocument(root).Save(fileName);
        }

        /// <summary>
        /// Empties each session's picture set and fills it with that side's pictures from the
        /// file. The whole file is read first, so a file that is not a session file changes nothing.
        /// </summary>
        public void Load(string fileName, IEnumerable<ISession> sessions)
        {
            var root = XDocument.Load(fileName).Root;
            if (root.Name != RootName)
                throw new InvalidDataException($"{Path.GetFileName(fileName)} is not a video otoscopy session file.");
            var images = root.Elements("Image").Select(ReadImage).ToList();
            foreach (var session in sessions)
            {
                var dataSet = session.OfType<VoDataSet>().FirstOrDefault();
                if (dataSet == null)
                {
                    dataSet = new VoDataSet();
                    session.Add(dataSet);
                }
                dataSet.Clear();
                foreach (var image in images.Where(i => i.Earside == session.Earside))
                    dataSet.Add(image);
            }
        }

        private static VoDataImage ReadImage(XElement element)
        {
            using (var stream = new MemoryStream(Convert.FromBase64String(element.Value)))
            using (var bitmap = new Bitmap(stream))
            {
                return new VoDataImage
                {
                    // Copied, since a Bitmap read from a stream needs the stream for its whole life.
                    Image = new Bitmap(bitmap),
                    Earside = (Earside)Enum.Parse(typeof(Earside), (string)element.Attribute("Earside")),
                    VOType = (VoDataType)Enum.Parse(typeof(VoDataType), (string)element.Attribute("Type")),
                    Label = (string)element.Attribute("Label"),
                    Created = (DateTime)element.Attribute("Created"),
                    IsSelected = (bool)element.Attribute("Selected")
                };
            }
        }
    }
}
