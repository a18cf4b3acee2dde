/*
 * Base for set point profiles that save themselves to XML and can be read back as their concrete
 * subtype. The constructor writes the runtime type's assembly-qualified name into ProfileType, so
 * each file names the class that wrote it. Deserialize reads that name from the first child of the
 * root, resolves and checks the type, then builds an XmlSerializer for it. GetCollection has to be
 * overridden by subclasses.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.Profiler
{
    [Serializable]
    public class MSetPointsBase : ObservableClass
    {
        #region members

        private string _profileType;

        #endregion
        #region profile properties

        [XmlElement("ProfileType")]
        public string ProfileType
        {
            get => _profileType;
            set
            {
                _profileType = value;
                RaisePropertyChanged("ProfileType");
            }
        }
        #endregion
        #region constructors

        public MSetPointsBase()
        {
            // GetType() returns the derived runtime type, so a subclass records its own name here,
            // not MSetPointsBase.
            _profileType = GetType().AssemblyQualifiedName;
        }
        #endregion
        #region public methods

        public virtual System.ComponentModel.ICollectionView GetCollection()
        {
            // Throws on every call unless a subclass overrides it.
            throw new System.Exception("MSetPointsBase: Call this method only from derived classes!");
        }
        #endregion

        #region serialization

        /// <summary>
        /// Seriliazing member fields of current class
        /// </summary>
        /// <param name="path"> path of destination, if null: default</param>
        /// <returns></returns>
        public virtual bool Serialize(string path)
        {
            // Built for the runtime type so the derived class's members are written too.
            XmlSerializer ser = new XmlSerializer(GetType());
            // StreamWriter creates or overwrites the file at path.
            using (var writer = new StreamWriter(path))
            {
                ser.Serialize(writer, this);
            }

            // Returns true on every path that finishes; I/O or serialization errors surface as
            // exceptions.
            return true;
        }
        /// <summary>
        /// Deserializing MTime-Object
        /// </summary>
        /// <param name="path"> path of xml-file describing the time-object, if null: default</param>
        /// <returns></returns>
        public virtual MSetPointsBase Deserialize(string path)
        {
            MSetPointsBase time;
            XDocument doc = XDocument.Load(path);
            // Relies on the first child node of the root being the ProfileType element; any other
            // node type makes this cast throw.
            XElement type = (XElement)doc.Root.FirstNode;

            // Type.GetType needs the assembly-qualified name stored by the constructor to find
            // types outside the calling assembly.
            Type profileType = Type.GetType(type.Value);
            // A resolved type that does not derive from MSetPointsBase is rejected before any
            // instance is created.
            if (profileType != null && !typeof(MSetPointsBase).IsAssignableFrom(profileType))
            {
                throw new InvalidOperationException("MSetPointsBase: Profile type is not a set point profile: " + type.Value);
            }

            // The instance only supplies the type for the serializer; it is replaced below and
            // needs a public parameterless constructor.
            time = Activator.CreateInstance(profileType) as MSetPointsBase;
            XmlSerializer ser = new XmlSerializer(time.GetType());
            using (var reader = new StreamReader(path))
            {
                // Returns a new object and leaves the current instance unchanged; "as" gives null
                // if the file does not deserialize to an MSetPointsBase.
                time = ser.Deserialize(reader) as MSetPointsBase;
            }

            return time;
        }
        #endregion
    }
}
