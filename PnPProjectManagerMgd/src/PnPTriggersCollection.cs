using System;
using System.Xml.Serialization;
using System.IO;
using Autodesk.ZenlaTro.Common;

namespace Autodesk.ZenlaTro.ProjectManager
{

    /// <summary>
    /// The XML element name ProjectTriggers is part of the saved format; renaming it breaks reading
    /// existing files.
    /// </summary>
    [XmlType("ProjectTriggers")]
    public class PnPTriggersCollection : PnPGenericNamedCollection<PnPTrigger>
    {
        #region constructor

        public PnPTriggersCollection()
            : base()
        {
        }
        #endregion constructor


        #region public methods


        /// <summary>
        /// Save the collection into a XML formatted
        /// data in the given file.
        /// </summary>
        /// <param name="filename">The XML file name</param>
        public void ToXmlFile(string filename)
        {
            // The writer is not closed if serialization throws, so the file stays open until the
            // writer is finalized.
            StreamWriter writer = new StreamWriter(filename);
            this.ToXmlStreamWriter(writer);
            writer.Close();
        }

        /// <summary>
        /// Save the collection into a XML formatted
        /// data using the given stream object.
        /// </summary>
        /// <param name="stream">A stream object</param>
        public void ToXmlStream(Stream stream)
        {
            // The writer is neither flushed nor closed, so the caller's stream stays open.
            // Buffered output may not reach the stream until the caller flushes it.
            StreamWriter writer = new StreamWriter(stream);
            this.ToXmlStreamWriter(writer);
            //No close operation here!
        }

        /// <summary>
        /// Save the collection into a XML formatted
        /// data into a text writer object.
        /// </summary>
        /// <param name="writer">A StreamWriter object</param>
        public void ToXmlStreamWriter(StreamWriter writer)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(PnPTriggersCollection));
            serializer.Serialize(writer, this);
        }



        /// <summary>
        /// Read a collection object from an XML file.
        /// </summary>
        /// <param name="filename">An XML file</param>
        /// <returns>A PnPTriggersCollection object</returns>
        public static PnPTriggersCollection FromXmlFile(string filename)
        {
            StreamReader reader = new StreamReader(filename);

            PnPTriggersCollection collection = null;

            try
            {
                collection = PnPTriggersCollection.FromXmlStreamReader(reader);
            }
            catch (Exception ex)
            {
                reader.Close();
                // Rethrowing with throw ex resets the exception's stack trace to this line.
                throw ex;
            }

            reader.Close();

            return collection;
        }

        /// <summary>
        /// Read a collection object from an XML stream object.
        /// </summary>
        /// <param name="stream">A stream object</param>
        /// <returns>A PnPTriggersCollection object</returns>
        public static PnPTriggersCollection FromXmlStream(Stream stream)
        {
            // Closing the reader also closes the caller's stream, on both the success and the
            // failure path.
            StreamReader reader = new StreamReader(stream);

            PnPTriggersCollection collection = null;

            try
            {
                collection = PnPTriggersCollection.FromXmlStreamReader(reader);
            }
            catch (Exception ex)
            {
                reader.Close();
                throw ex;
            }

            reader.Close();

            return collection;
        }

        public static PnPTriggersCollection FromXmlStreamReader(StreamReader reader)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(PnPTriggersCollection));
            PnPTriggersCollection item = (PnPTriggersCollection)serializer.Deserialize(reader);
            return item;
        }
        #endregion public methods

    }
}
