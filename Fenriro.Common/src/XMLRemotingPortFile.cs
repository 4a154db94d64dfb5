/*
 * Persists a pair of remoting port numbers as XML and picks free loopback TCP ports. SetDocument
 * and GetDocument use RemotingPort.xml under the master path's DATA_DIR and create that folder
 * when it is missing. The service variants use RemotingPortSrv.xml under
 * CommonApplicationData\SERVICE_DIR and do not create the folder. FreeTcpPort and SinglePort ask
 * the OS for unused ports and release them before returning, so each value only records a port
 * that was free at call time.
 */
using System;
using System.Net;
using System.Net.Sockets;

using System.IO;
using System.Xml.Serialization;

namespace Fenriro.Common
{
    public static class XMLRemotingPortFile
    {
        public static Definitions.ReturnResult SetDocument(ref XMLRemotingPort RemotingPort)
        {
            TextWriter textWriter = null;
            try
            {
                // The folder is created inside the try, so a failure here also returns FAILURE.
                string destinationPath1 = XMLMasterFile.GetMasterPath() + @"\" + Properties.FileNames.Default.DATA_DIR;
                if (!Directory.Exists(destinationPath1))
                    Directory.CreateDirectory(destinationPath1);
                string destinationPath2 = WhCopyUtilities.AddFinalSlashToPath(destinationPath1) + @"RemotingPort.xml";
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(XMLRemotingPort));
                textWriter = new StreamWriter(destinationPath2);
                xmlSerializer.Serialize(textWriter, RemotingPort);
                textWriter.Close();
                return Definitions.ReturnResult.SUCCESS;
            }
            catch
            {
                if (textWriter != null)
                    textWriter.Close();
                return Definitions.ReturnResult.FAILURE;
            }
        }

        public static Definitions.ReturnResult GetDocument(ref XMLRemotingPort RemotingPort)
        {
            // The caller's object is replaced before reading, so on failure the caller gets a
            // default XMLRemotingPort rather than its previous value.
            RemotingPort = new XMLRemotingPort();
            string destinationPath1 = XMLMasterFile.GetMasterPath() + @"\" + Properties.FileNames.Default.DATA_DIR;
            if (!Directory.Exists(destinationPath1))
                Directory.CreateDirectory(destinationPath1);
            string destinationPath2 = WhCopyUtilities.AddFinalSlashToPath(destinationPath1) + @"RemotingPort.xml";
            TextReader textReader = null;
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(XMLRemotingPort));
                textReader = new StreamReader(destinationPath2);
                RemotingPort = (XMLRemotingPort)xmlSerializer.Deserialize(textReader);
                textReader.Close();
                return Definitions.ReturnResult.SUCCESS;
            }
            catch
            {
                if (textReader != null)
                    textReader.Close();
                return Definitions.ReturnResult.FAILURE;
            }
        }

        public static Definitions.ReturnResult SetDocumentForService(ref XMLRemotingPort RemotingPort)
        {
            TextWriter textWriter = null;
            try
            {
                // The SERVICE_DIR folder is not created here; if it is absent, StreamWriter throws
                // DirectoryNotFoundException, which is caught and returned as FAILURE.
                string destinationPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + ProductBrandManager.SERVICE_DIR + @"\" + @"RemotingPortSrv.xml";


                XmlSerializer xmlSerializer = new XmlSerializer(typeof(XMLRemotingPort));
                textWriter = new StreamWriter(destinationPath);
                xmlSerializer.Serialize(textWriter, RemotingPort);
                textWriter.Close();
                return Definitions.ReturnResult.SUCCESS;
            }
            catch
            {
                if (textWriter != null)
                    textWriter.Close();
                return Definitions.ReturnResult.FAILURE;
            }
        }

        public static Definitions.ReturnResult GetDocumentForService(ref XMLRemotingPort RemotingPort)
        {
            // Like GetDocument, this resets RemotingPort first, so a missing or unreadable service
            // file leaves a default instance.
            RemotingPort = new XMLRemotingPort();
            string destinationPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + ProductBrandManager.SERVICE_DIR + @"\" + @"RemotingPortSrv.xml";

            TextReader textReader = null;
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(XMLRemotingPort));
                textReader = new StreamReader(destinationPath);
                RemotingPort = (XMLRemotingPort)xmlSerializer.Deserialize(textReader);
                textReader.Close();
                return Definitions.ReturnResult.SUCCESS;
            }
            catch
            {
                if (textReader != null)
                    textReader.Close();
                return Definitions.ReturnResult.FAILURE;
            }
        }


        public static void FreeTcpPort(out XMLRemotingPort RemotingPort)
        {
            RemotingPort = new XMLRemotingPort();

            // Port 0 asks the OS to assign an unused port, and LocalEndpoint reports the actual
            // number once Start has bound it.
            TcpListener tcpListener1 = new TcpListener(IPAddress.Loopback, 0);
            tcpListener1.Start();
            RemotingPort.Port1 = ((IPEndPoint)tcpListener1.LocalEndpoint).Port;
            // The first listener is still bound while the second starts, which guarantees Port2
            // differs from Port1.
            TcpListener tcpListener2 = new TcpListener(IPAddress.Loopback, 0);
            tcpListener2.Start();
            RemotingPort.Port2 = ((IPEndPoint)tcpListener2.LocalEndpoint).Port;
            // Both ports are released here; exceptions from Start are not caught and propagate to
            // the caller.
            tcpListener1.Stop();
            tcpListener2.Stop();
        }

        /// <summary>
        /// Single-port version of FreeTcpPort: it binds loopback port 0, reads the assigned port
        /// and releases it.
        /// </summary>
        public static int SinglePort()
        {

            int p1 = 0;
            TcpListener tcpListener1 = new TcpListener(IPAddress.Loopback, 0);
            tcpListener1.Start();
            p1 = ((IPEndPoint)tcpListener1.LocalEndpoint).Port;

            tcpListener1.Stop();
            return p1;
        }

        /// <summary>
        /// Reports whether the port can be bound on IPv4 loopback. A SocketException, such as a
        /// port already in use, gives false. A number outside 0 to 65535 makes the TcpListener
        /// constructor throw ArgumentOutOfRangeException, which is not caught, and 0 always binds,
        /// so it returns true.
        /// </summary>
        public static bool IsPortFree(int portNo)
        {
            try
            {
            TcpListener tcpListener1 = new TcpListener(IPAddress.Loopback, portNo);
            tcpListener1.Start();
            tcpListener1.Stop();
            return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

    }
}
