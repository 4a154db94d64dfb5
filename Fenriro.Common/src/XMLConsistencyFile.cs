/*
 * Saves and loads an XMLConsistencyTrace as an XML file with XmlSerializer, and reports the
 * outcome as a Definitions.ReturnResult instead of throwing. SetDocument creates a missing parent
 * directory, then writes the trace. GetDocument reads it back.
 */
using System;
using System.IO;
using System.Xml.Serialization;


namespace Fenriro.Common
{
	public static class XMLConsistencyFile
    {
			/// <summary>
			/// Exception is empty on success. On failure it holds the message and stack trace.
			/// </summary>
			public static Definitions.ReturnResult SetDocument(ref XMLConsistencyTrace xTrace, string FileName, out string Exception)
				{
            TextWriter textWriter = null;
            Exception = "";

					try
						{
						// make directory if it doesnt exist
						if (!string.IsNullOrEmpty(Path.GetDirectoryName(FileName)) && !Directory.Exists(Path.GetDirectoryName(FileName)))
							{
							Directory.CreateDirectory(Path.GetDirectoryName(FileName));

							if (!Directory.Exists(Path.GetDirectoryName(FileName)))
								{
								Exception = "Cannot create directory: " + Path.GetDirectoryName(FileName);
								return Definitions.ReturnResult.FAILURE;
								}
							}

						// remove directory
						if (Directory.Exists(FileName)) Directory.Delete(FileName);

						// file 
						var xSerialiser = new XmlSerializer(typeof(XMLConsistencyTrace));
						// StreamWriter replaces any existing file at FileName.
						textWriter = new StreamWriter(FileName);

						xSerialiser.Serialize(textWriter, xTrace);
						textWriter.Close();

						return Definitions.ReturnResult.SUCCESS;
						}
					catch(System.Exception Ex)
						{
						Exception = Ex.Message + ", " + Ex.StackTrace;
            if(textWriter != null) textWriter.Close();
						return Definitions.ReturnResult.FAILURE;
						}
				}


			public static Definitions.ReturnResult GetDocument(out XMLConsistencyTrace xTrace, string FileName)
				{
				// xTrace is preset to an empty trace, so callers still get a non-null object when
				// FAILURE is returned.
				xTrace = new XMLConsistencyTrace();
            TextReader textReader = null;

					try
						{
						var xSerialiser = new XmlSerializer(typeof(XMLConsistencyTrace));
						textReader = new StreamReader(FileName);
						xTrace = (XMLConsistencyTrace)xSerialiser.Deserialize(textReader);
						textReader.Close();

						return Definitions.ReturnResult.SUCCESS;
						}
					catch
						{
            if (textReader != null) textReader.Close();
						return Definitions.ReturnResult.FAILURE;
						}
				}

    }
}
