// Stand-in for the PLM server that SoapTargetUrl names, not the real server: it answers ApplyAML
// over HTTP for one database, user and password, and keeps added Items in memory only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace PlmServerStub
{
    /// <summary>
    /// Answers ApplyAML requests on an HttpListener prefix, from start until Dispose.
    /// </summary>
    public class PlmServer : IDisposable
    {
        private static readonly XNamespace FSoapEnv = "http://schemas.xmlsoap.org/soap/envelope/";
        private readonly HttpListener FListener = new HttpListener();
        private readonly Dictionary<string, XElement> FItems = new Dictionary<string, XElement>();
        private readonly string FDatabase, FUser, FPasswordMd5;

        /// <summary>
        /// Starts listening on Prefix, e.g. "http://127.0.0.1:8080/".
        /// </summary>
        public PlmServer(string Prefix, string Database, string User, string Password)
        {
            FDatabase = Database;
            FUser = User;
            FPasswordMd5 = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(Password)));
            FListener.Prefixes.Add(Prefix);
            FListener.Start();
            Task.Run(Serve);
        }

        /// <summary>
        /// Starts the stand-in: listen prefix, database, user, password.
        /// </summary>
        public static void Main(string[] Args)
        {
            using (new PlmServer(Args[0], Args[1], Args[2], Args[3]))
            {
                Console.WriteLine("PLM server stand-in listening on " + Args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private void Serve()
        {
            while (FListener.IsListening)
            {
                HttpListenerContext FContext;
                try
                {
                    FContext = FListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(FContext);
            }
        }

        private void Answer(HttpListenerContext Context)
        {
            XElement FBody;
            try
            {
                HttpListenerRequest FRequest = Context.Request;
                if (FRequest.Headers["AUTHUSER"] != FUser || FRequest.Headers["AUTHPASSWORD"] != FPasswordMd5 || FRequest.Headers["DATABASE"] != FDatabase)
                    throw new InvalidOperationException("Login failed");
                XElement FAml = XElement.Load(FRequest.InputStream).Descendants("AML").Single();
                FBody = new XElement("Result", FAml.Elements("Item").Select(Apply).ToArray());
            }
            catch (Exception Ex)
            {
                FBody = new XElement(FSoapEnv + "Fault", new XElement("faultcode", "SOAP-ENV:Server"), new XElement("faultstring", Ex.Message));
                Context.Response.StatusCode = 500;
            }
            XElement FEnvelope = new XElement(FSoapEnv + "Envelope", new XAttribute(XNamespace.Xmlns + "SOAP-ENV", FSoapEnv), new XElement(FSoapEnv + "Body", FBody));
            Context.Response.Close(Encoding.UTF8.GetBytes(FEnvelope.ToString(SaveOptions.DisableFormatting)), false);
        }

        private XElement Apply(XElement Item)
        {
            string FKey = (string)Item.Attribute("type") + "/" + (string)Item.Element("filename");
            // Only "add" and "get" are answered, both keyed by type and filename. Any other
            // action, or a get for a key not stored since start, turns the whole request into a
            // fault. A real PLM server carries out its other actions instead.
            switch ((string)Item.Attribute("action"))
            {
                case "add":
                    FItems[FKey] = Item;
                    return Item;
                case "get":
                    if (FItems.TryGetValue(FKey, out XElement FStored))
                        return FStored;
                    throw new InvalidOperationException("No Item " + FKey);
                default:
                    throw new InvalidOperationException("Unsupported action");
            }
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Dispose()
        {
            FListener.Close();
        }
    }
}
