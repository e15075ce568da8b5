// Stand-in for AvalonDock's XmlLayoutSerializer (AvalonDock.Layout.Serialization): saves, for every
// content with a ContentId, whether it is hidden and whether it is its pane's selected tab, and
// puts those back on the contents with the same ContentId. The panes' arrangement itself is the
// one the window declares. LayoutSerializationCallback is raised for each content restored; a
// handler may give it other Content or cancel restoring it.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace AvalonDock.Layout.Serialization
{
    public class LayoutSerializationCallbackEventArgs : CancelEventArgs
    {
        public LayoutSerializationCallbackEventArgs(LayoutContent model, object previousContent)
        {
            Model = model;
            Content = previousContent;
        }

        public LayoutContent Model { get; }
        public object Content { get; set; }
    }

    public class XmlLayoutSerializer
    {
        public XmlLayoutSerializer(DockingManager manager)
        {
            Manager = manager;
        }

        public DockingManager Manager { get; }

        public event EventHandler<LayoutSerializationCallbackEventArgs> LayoutSerializationCallback;

        public void Serialize(string filepath)
        {
            using (var stream = File.Create(filepath))
                Serialize(stream);
        }

        public void Serialize(Stream stream)
        {
            var root = new XElement("LayoutRoot");
            if (Manager.Layout != null)
            {
                foreach (LayoutContent content in Manager.Layout.Descendents().OfType<LayoutContent>())
                {
                    if (string.IsNullOrEmpty(content.ContentId))
                        continue;
                    root.Add(new XElement("Content",
                        new XAttribute("ContentId", content.ContentId),
                        new XAttribute("Hidden", content is LayoutAnchorable anchorable && anchorable.IsHidden),
                        new XAttribute("Selected", content.IsSelected)));
                }
            }
            new XDocument(root).Save(stream);
        }

        public void Deserialize(string filepath)
        {
            using (var stream = File.OpenRead(filepath))
                Deserialize(stream);
        }

        public void Deserialize(Stream stream)
        {
            if (Manager.Layout == null)
                return;
            XDocument document = XDocument.Load(stream);
            var contents = Manager.Layout.Descendents().OfType<LayoutContent>().ToList();
            foreach (XElement saved in document.Root.Elements("Content"))
            {
                string id = (string)saved.Attribute("ContentId");
                LayoutContent content = contents.FirstOrDefault(c => c.ContentId == id);
                if (content == null)
                    continue;

                var args = new LayoutSerializationCallbackEventArgs(content, content.Content);
                LayoutSerializationCallback?.Invoke(this, args);
                // In this stub a cancelled content just keeps its place and its current state,
                // unlike AvalonDock's serializer, which closes a content whose callback is
                // cancelled so it is dropped from the restored layout.
                if (args.Cancel)
                    continue;
                if (!ReferenceEquals(args.Content, content.Content))
                    content.Content = args.Content;

                if (content is LayoutAnchorable anchorable)
                {
                    if ((bool?)saved.Attribute("Hidden") == true)
                        anchorable.Hide();
                    else
                        anchorable.Show();
                }
                if ((bool?)saved.Attribute("Selected") == true)
                    content.IsSelected = true;
            }
        }
    }
}
