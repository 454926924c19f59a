/*
 * Lets a named static method reach a PLM server over SOAP. Execute splits a
 * "Namespace.Type.Method" name from the call state and finds the method by reflection. It calls
 * that method with the state and this client, then returns the integer the method left in
 * State.Result. The invoked method can call ApplyAml, which wraps Items in an ApplyAML envelope,
 * puts the credentials in headers, posts it through the one shared HttpClient, and returns the
 * answered Item elements or throws on a SOAP fault. Dispose releases that HttpClient, so ApplyAml
 * cannot be used after it.
 */
using PwbArasCommon;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace PwbArasClientsCommon
{
    /// <summary>
    /// Runs the static method that a call state names and offers it the SOAP call to the server.
    /// </summary>
    public class PwbClient : IDisposable
    {
        private static readonly XNamespace FSoapEnv = "http://schemas.xmlsoap.org/soap/envelope/";
        /// <summary>
        /// One HttpClient serves every ApplyAml call for the client's lifetime and is released only
        /// in Dispose.
        /// </summary>
        private readonly HttpClient FHttpClient = new HttpClient();

        /// <summary>
        /// Invokes State.MethodName with (State, this), logging to Log or else to PwbClient.log in
        /// a non-empty State.LogDirectory, and returns State.Result.
        /// </summary>
        public int Execute(MethodCallState State, TempFileWriter Log)
        {
            // FOwnLog is set only when Execute opens the log itself, so finally disposes that log
            // and never a log the caller passed in.
            TempFileWriter FOwnLog = null;
            if (Log == null && false == String.IsNullOrEmpty(State.LogDirectory))
                Log = FOwnLog = new TempFileWriter(Path.Combine(State.LogDirectory, "PwbClient.log"), FileMode.Append, false);
            try
            {
                Log?.WriteLine("Method: " + State.MethodName, true);
                // For "Pwb.Calls.Upload", FDot is the last dot, giving type "Pwb.Calls" and method
                // "Upload"; throwOnError true makes an unknown type throw rather than give null.
                int FDot = State.MethodName.LastIndexOf('.');
                Type FType = Type.GetType(State.MethodName.Substring(0, FDot), true);
                // DoNotWrapExceptions lets the invoked method's own exception arrive instead of a
                // TargetInvocationException, so the catch logs its real message.
                FType.GetMethod(State.MethodName.Substring(FDot + 1), BindingFlags.Public | BindingFlags.Static)
                    .Invoke(null, BindingFlags.DoNotWrapExceptions, null, new object[] { State, this }, null);
                // The invoked method must have set State.Result by now, because Execute reads it
                // only after the call returns.
                Log?.WriteLine("Result: " + State.Result, true);
                return State.Result;
            }
            catch (Exception Ex)
            {
                Log?.WriteLine("Error: " + Ex.Message, true);
                throw;
            }
            finally
            {
                FOwnLog?.Dispose();
            }
        }

        /// <summary>
        /// Posts Items as ApplyAML and returns the answered Items; a SOAP fault is thrown.
        /// </summary>
        public IEnumerable<XElement> ApplyAml(string SoapTargetUrl, string User, string Password, string LoginXml, IEnumerable<XElement> Items)
        {
            HttpRequestMessage FRequest = new HttpRequestMessage(HttpMethod.Post, SoapTargetUrl);
            FRequest.Headers.Add("SOAPAction", "ApplyAML");
            FRequest.Headers.Add("AUTHUSER", User);
            // The password never travels in plain text: it is sent as the lowercase hex MD5 of its
            // UTF-8 bytes, which is the exact form the stub server compares.
            FRequest.Headers.Add("AUTHPASSWORD", Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(Password))));
            // Each child of LoginXml becomes a header named after its local name, so
            // "<Login><DATABASE>plm</DATABASE></Login>" adds the header DATABASE: plm.
            foreach (XElement FLoginArgument in XElement.Parse(LoginXml).Elements())
                FRequest.Headers.Add(FLoginArgument.Name.LocalName, FLoginArgument.Value);
            XElement FEnvelope = new XElement(FSoapEnv + "Envelope", new XAttribute(XNamespace.Xmlns + "SOAP-ENV", FSoapEnv),
                new XElement(FSoapEnv + "Body", new XElement("ApplyAML", new XElement("AML", Items))));
            FRequest.Content = new StringContent(FEnvelope.ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "text/xml");

            using (HttpResponseMessage FResponse = FHttpClient.Send(FRequest))
            {
                // Send does not throw on a 500 status, so a fault body is still parsed here and
                // its faultstring reaches the caller.
                XElement FBody = XElement.Load(FResponse.Content.ReadAsStream()).Element(FSoapEnv + "Body");
                XElement FFault = FBody.Element(FSoapEnv + "Fault");
                if (FFault != null)
                    throw new InvalidOperationException((string)FFault.Element("faultstring"));
                return FBody.Element("Result").Elements("Item");
            }
        }

        /// <summary>
        /// Releases the HttpClient.
        /// </summary>
        public void Dispose()
        {
            FHttpClient.Dispose();
        }
    }
}
