using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System;
using System.Xml.Schema;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Runtime.Serialization;

namespace Base
{
    [Serializable]
    public class PerSensorSettingsDictionary : Dictionary<string, object>
    {
        public PerSensorSettingsDictionary()
        {}

        /// <summary>
        /// The deserialization constructor that binary serialization of a Dictionary subclass
        /// requires.
        /// </summary>
        public PerSensorSettingsDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {}
    }

    /// <summary>
    /// Class for saving text, images and other persistent values in a dictionary that can be serialized
    /// and saved to an XML file
    /// </summary>
    [Serializable]
    public class SensorSettingsDictionary : Dictionary<string, PerSensorSettingsDictionary>
    {
        public SensorSettingsDictionary() {}

        public SensorSettingsDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {}
    }

    [XmlRoot("SerializableDictionary")]
    [Editor(typeof(DictionaryEditor), typeof(UITypeEditor))]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public XmlSchema GetSchema() { return null; }

        /// <summary>
        /// Reads the layout that WriteXml produces. The wrapper element is consumed first, and an
        /// empty one means no items.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            // Without this return, an empty element would make the loop read past it into the
            // parent.
            if (wasEmpty) return;

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("SerializableDictionaryItem");

                reader.ReadStartElement("SerializableDictionaryKey");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("SerializableDictionaryValue");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // Add throws on a duplicate key in the XML.
                this.Add(key, value);

                reader.ReadEndElement();
                // Skips whitespace so that the loop test sees the next item or the closing
                // element.
                reader.MoveToContent();
            }
            // Consumes the wrapper's end tag so the caller's reader is left after this element.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes only the items. XmlSerializer writes the wrapper element itself.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("SerializableDictionaryItem");

                writer.WriteStartElement("SerializableDictionaryKey");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("SerializableDictionaryValue");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
    }

    [Serializable]
    [XmlRoot("SerializableList")]
    public class SerializableList<TItem> : List<TItem>, IXmlSerializable
    {
        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema() { return null; }

        /// <summary>
        /// Same reading pattern as the dictionary, but each item has a single nested element.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(TItem));

            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty) return;

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("SerializableListItem");

                TItem item = (TItem)serializer.Deserialize(reader);
                reader.ReadEndElement();
                this.Add(item);

                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(TItem));

            foreach (TItem item in this)
            {
                writer.WriteStartElement("SerializableListItem");
                serializer.Serialize(writer, item);
                writer.WriteEndElement();
            }
        }

        #endregion
    }

    /// <summary>
    /// A small flat button that draws its own checked, disabled and hover states.
    /// </summary>
    public class SmallButton : Button
    {
        private bool mChecked;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Constructors
        public SmallButton()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// Indicates that button has been operated
        /// </summary>
        public bool Checked
        {
            get
            {
                return mChecked;
            }
            set
            {
                // Invalidate repaints right away so that the checked look updates.
                mChecked = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Redefine paint function.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The pen and brushes made here are never disposed.
            Graphics g = e.Graphics;
            Rectangle unused = e.ClipRectangle;

            Pen clickPen = new Pen(Color.FromArgb(150, Color.Cyan));
            Brush mouseOverBrush = new SolidBrush(Color.FromArgb(50, Color.Cyan));
            
            Rectangle rect = new Rectangle(new Point(0, 0), Size);
            ButtonState bs = ButtonState.Flat;
            Rectangle screenRect = RectangleToScreen(ClientRectangle);
            MouseButtons mb = System.Windows.Forms.Control.MouseButtons;
            // The hover state is worked out from the cursor position at paint time, not from mouse
            // events.
            bool onMouseOver = screenRect.Contains(Cursor.Position);

            if (this.Enabled)
            {
                if (Checked)
                    bs = ButtonState.Checked;
                else
                    bs = ButtonState.Normal;
            }
            else
            {
                bs = ButtonState.Inactive;
            }

            ControlPaint.DrawButton(g, rect, bs);
            // The image is drawn only when one has been assigned.
            if (Image != null)
                g.DrawImage(Image, 1, 1);

            if (!this.Enabled)
            {
                g.FillRectangle(new SolidBrush(Color.FromArgb(80, Color.DarkGray)), rect);
            }

            if (onMouseOver && this.Enabled)
            {
                g.FillRectangle(mouseOverBrush, rect);
            }
        }

        #region Form Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SmallButton
            // 
            this.Name = "SmallButton";
            this.Size = new System.Drawing.Size(17, 17);
            this.ResumeLayout(false);

        }
        #endregion
    }

    /// <summary>
    /// Generic Snap-in description that will make us able to load a any ISnapIn
    /// derived class regardless of its real constructor arguments. Because we cannot
    /// know those before loading and instancing the DLL. Hence this class which must
    /// be used to provide "extra" information for the host application to know what
    /// actions are available and such.
    /// </summary>
    [Serializable]
    public class SnapInDescription
    {
        /// <summary>
        /// Intialize the class
        /// </summary>
        /// <param name="inSnapinName">The name of the snap-in</param>
        /// <param name="inLongName">A long name of the snap-in</param>
        public SnapInDescription(string inSnapinName, string inLongName)
        {
            mSnapinName = inSnapinName;
            mLongName = inLongName;
            mVersion = 1;
        }

        public SnapInDescription(string inSnapinName, string inLongName, int inVersion)
        {
            mSnapinName = inSnapinName;
            mLongName = inLongName;
            mVersion = inVersion;
        }

        public SnapInDescription(string inSnapinName, string inLongName, DisplayLocation inLocation)
            : this(inSnapinName, inLongName)
        {
        }

        public SnapInDescription(string inSnapinName, string inLongName, SensorSnapInType inType)
            : this(inSnapinName, inLongName)
        {
        }

        /// <summary>
        /// The name of the snap-in
        /// </summary>
        public string SnapinName
        {
            get { return mSnapinName; }
        }

        /// <summary>
        /// Long name
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Throws NullReferenceException if DisplayName was set to null.
                if (string.IsNullOrEmpty(mDisplayName.Trim()))
                {
                    // Version 1 shows the bare name. For example, version 2 of "Scope" shows
                    // "Scope (V2)".
                    if (this.Version == 1)
                        return this.SnapinName;
                    else
                        return this.SnapinName + " (V" + this.Version.ToString() + ")";
                }
                else
                    return mDisplayName;
            }
            set { mDisplayName = value; }
        }

        public int Version
        {
            get { return mVersion; }
            set { mVersion = value; }
        }
        
        public string LongName
        {
            get { return mLongName; }
        }

        /// <summary>
        /// Icon
        /// </summary>
        public Bitmap Icon
        {
            get { return mIcon; }
            set { mIcon = value; }
        }

        public Bitmap SmallIcon
        {
            // Without an explicit small icon, a new 32x32 bitmap is made on every read, and Icon
            // must then be non-null.
            get { if (mSmallIcon == null) return new Bitmap(Icon, new Size(32, 32));
                  else return mSmallIcon; }
            set { mSmallIcon = value; }
        }

        private int mVersion;
        private string mSnapinName = "";
        private string mLongName;
        private string mDisplayName = "";
        private Bitmap mIcon;
        private Bitmap mSmallIcon;
    };

    public class IEMGSnapInList : List<IEMGSnapIn>
    {
        public IEMGSnapInList()
        {

        }
    };

    /// <summary>
    /// Company info must be an attribute that can be parsed for the information about a snap-in.
    /// It must be unique. No exceptions thrown.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CompanyInfoAttribute : Attribute
    {
        string companyName;
        string companyUrl = "";

        /// <summary>
        /// Initialize the class
        /// </summary>
        public CompanyInfoAttribute()
        {
        }

        /// <summary>
        /// The company name
        /// </summary>
        public string Name
        {
            get { return companyName; }
            set { companyName = value; }
        }

        /// <summary>
        /// Web page
        /// </summary>
        public string Url
        {
            get { return companyUrl; }
            set { companyUrl = value; }
        }
    }
}
