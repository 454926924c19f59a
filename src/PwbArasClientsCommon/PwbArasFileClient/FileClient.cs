using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PwbArasClientsCommon.PwbArasFileClient
{
    /// <summary>
    /// Moves the files listed in a file list between the work folder and the PLM server.
    /// </summary>
    public class FileClient
    {
        /// <summary>
        /// The values of one file-client call, as the console entry maps them from its arguments.
        /// </summary>
        public class FileClientCallState : MethodCallState
        {
            public string Action { get; set; }
            public string ExMapDir { get; set; }
            public string FileListFile { get; set; }
            public string User { get; set; }
            public string Password { get; set; }
            public string AdditionalLoginArgumentsXml { get; set; }
            public string SoapTargetUrl { get; set; }
            public string Debug { get; set; }
            public string CadFileClass { get; set; }
            public string CadDesignTableMainClass { get; set; }
            public string CadDesignTableFileRelation { get; set; }
            public string CreateThumbnailsTypes { get; set; }
            public string CadVersion { get; set; }
            public string AuthoringTool { get; set; }
            public string AsyncCall { get; set; }
            public int MaxNumberOfNodes { get; set; }
            public string CreateThumbnailWithWindows { get; set; }
            public string ParamsStr { get; set; }
        }

        /// <summary>
        /// Uploads or downloads the files named in State.FileListFile, at most
        /// State.MaxNumberOfNodes Items a request (0: all in one), and sets State.Result to 0 when
        /// all went through. Any other Action leaves State.Result as it is.
        /// </summary>
        public static void Execute(FileClientCallState State, PwbClient Client)
        {
            bool FUpload = State.Action == "Upload";
            if (false == FUpload && State.Action != "Download")
                return;

            string[] FNames = File.ReadAllLines(State.FileListFile).Where(Name => false == String.IsNullOrWhiteSpace(Name)).ToArray();
            int FNodesPerRequest = State.MaxNumberOfNodes > 0 ? State.MaxNumberOfNodes : Math.Max(FNames.Length, 1);
            foreach (string[] FRequestNames in FNames.Chunk(FNodesPerRequest))
            {
                XElement[] FItems = FRequestNames.Select(Name => new XElement("Item",
                    new XAttribute("type", State.CadFileClass), new XAttribute("action", FUpload ? "add" : "get"),
                    new XElement("filename", Name),
                    FUpload ? new object[]
                    {
                        new XElement("cad_version", State.CadVersion),
                        new XElement("authoring_tool", State.AuthoringTool),
                        new XElement("content", Convert.ToBase64String(File.ReadAllBytes(Path.Combine(State.ExMapDir, Name))))
                    } : null)).ToArray();

                foreach (XElement FAnswer in Client.ApplyAml(State.SoapTargetUrl, State.User, State.Password, State.AdditionalLoginArgumentsXml, FItems))
                {
                    if (false == FUpload)
                        File.WriteAllBytes(Path.Combine(State.ExMapDir, (string)FAnswer.Element("filename")), Convert.FromBase64String((string)FAnswer.Element("content")));
                }
            }
            State.Result = 0;
        }
    }
}
