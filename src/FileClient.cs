/*
 * Runs a file client from the command line. It copies 17 positional arguments into a call state
 * and writes most of them to a log, then passes that state to PwbClient.Execute and returns
 * Execute's result as the process exit code. The log file path is settled from arguments 1 and 7
 * before the log writer opens, so every later message can go through that one writer. Bad argument
 * counts or a malformed argument 9 end the run with 1, and any exception from the client ends it
 * with -20.
 */
using PwbArasClientsCommon;
using PwbArasClientsCommon.PwbArasFileClient;
using PwbArasCommon;
using System;
using System.IO;

namespace PwbArasFileClient
{
    class FileClient
    {
        /// <summary>
        /// Because the constructor is protected, no instance is made with new outside this class or
        /// a derived one. All the work is done by the static Main.
        /// </summary>
        protected FileClient()
        {
        }

        /// <summary>
        /// Main entry point for the FileClient application
        /// </summary>
        /// <param name="Args">Command line arguments</param>
        /// <returns>Exit code</returns>
        static int Main(string[] Args)
        {
            // The path stays empty unless logging is switched on. In that case the writer below is
            // opened with an empty path.
            string logFilePath = string.Empty;
            // Argument 7 is checked for length before indexing, so a short argument list still
            // reaches the count check below. Only "true" in any letter case turns the log on.
            bool writeLogFileAllowed = Args.Length > 7 && bool.TryParse(Args[7], out bool FLogSwitch) && FLogSwitch;
            if (writeLogFileAllowed)
                logFilePath = Path.Combine(Args[1], "FileClientExe.log");

            int FRet;
            using (TempFileWriter LogFile = new TempFileWriter(logFilePath, FileMode.Append, false))
            {
                // This one object gathers every argument and is later handed whole to
                // PwbClient.Execute.
                PwbArasClientsCommon.PwbArasFileClient.FileClient.FileClientCallState FMethodCallState = new PwbArasClientsCommon.PwbArasFileClient.FileClient.FileClientCallState();

                // Arguments 0 to 16 are all required, which gives 17. The argument count is
                // checked before the loop so that no case indexes past the end.
                int FMinNumberOfParams = 17;
                if (Args.Length < FMinNumberOfParams)
                {
                    LogFile.WriteLine("Error: Number of passed arguments is " + Args.Length +
                        ", expected " + FMinNumberOfParams + " !", true);
                    // Returning here skips the client call entirely. The using block still
                    // disposes the log writer.
                    return 1;
                }

                // Each index is matched to a fixed field by position. Any index above 16 matches
                // no case and is ignored.
                for (int LoopIndex = 0; LoopIndex < Args.Length; ++LoopIndex)
                {
                    switch (LoopIndex)
                    {
                        case 0:
                            FMethodCallState.Action = Args[LoopIndex];
                            LogFile.WriteLine("Action: '" + FMethodCallState.Action + "'", true);
                            break;
                        case 1:
                            FMethodCallState.ExMapDir = Args[LoopIndex];
                            LogFile.WriteLine("ExMapDir: '" + FMethodCallState.ExMapDir + "'", true);
                            break;
                        case 2:
                            FMethodCallState.FileListFile = Args[LoopIndex];
                            LogFile.WriteLine("FileListFile: '" + FMethodCallState.FileListFile + "'", true);
                            break;
                        case 3:
                            FMethodCallState.User = Args[LoopIndex];
                            LogFile.WriteLine("User: '" + FMethodCallState.User + "'", true);
                            break;
                        // Arguments 4 and 5 are stored but not written to the log, unlike the
                        // arguments around them.
                        case 4: FMethodCallState.Password = Args[LoopIndex]; break;
                        case 5: FMethodCallState.AdditionalLoginArgumentsXml = Args[LoopIndex]; break;
                        case 6:
                            FMethodCallState.SoapTargetUrl = Args[LoopIndex];
                            LogFile.WriteLine("ConnectionString: '" + FMethodCallState.SoapTargetUrl + "'", true);
                            break;
                        case 7:
                            FMethodCallState.Debug = Args[LoopIndex];
                            LogFile.WriteLine("Debug: '" + FMethodCallState.Debug + "'", true);
                            break;
                        case 8:
                            FMethodCallState.CadFileClass = Args[LoopIndex];
                            LogFile.WriteLine("CadFileClass: '" + FMethodCallState.CadFileClass + "'", true);
                            break;
                        case 9:
                            if (Args[LoopIndex] == "-")
                            {
                                // "-" is copied into both fields instead of being parsed, so the
                                // log lines below show "-" for each.
                                FMethodCallState.CadDesignTableMainClass = "-";
                                FMethodCallState.CadDesignTableFileRelation = "-";
                            }
                            else
                            {
                                string TableAndFileRelation = Args[LoopIndex];
                                // Argument 9 is either "-" or "table/mainclass|relation". For
                                // "A/B|C", the '|' split gives ["A/B", "C"] and the '/' split of
                                // "A/B" gives "A" as the main class. Without a non-empty part
                                // after '|', the call ends with an argument error.
                                String[] CadDesignTableAndFileRelation = TableAndFileRelation.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                // With RemoveEmptyEntries, "A/B|" and "|C" each split into a
                                // single entry, so both land here and return 1.
                                if (CadDesignTableAndFileRelation.Length < 2)
                                {
                                    LogFile.WriteLine("Error: Argument 9 '" + TableAndFileRelation + "' has no relation after '|' !", true);
                                    return 1;
                                }

                                if (false == String.IsNullOrEmpty(CadDesignTableAndFileRelation[0]))
                                {
                                    String[] CadDesignTableAndMainClass = CadDesignTableAndFileRelation[0].Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                                    // Only the text before the first '/' is kept. For "T/M/X",
                                    // that is "T", and "M" and "X" are dropped.
                                    FMethodCallState.CadDesignTableMainClass = CadDesignTableAndMainClass[0];
                                }
                                FMethodCallState.CadDesignTableFileRelation = CadDesignTableAndFileRelation[1];
                            }
                            LogFile.WriteLine("CadDesignTableMainClass: '" + FMethodCallState.CadDesignTableMainClass + "'", true);
                            LogFile.WriteLine("CadDesignTableFileRelation: '" + FMethodCallState.CadDesignTableFileRelation + "'", true);
                            break;
                        case 10:
                            FMethodCallState.CreateThumbnailsTypes = Args[LoopIndex];
                            LogFile.WriteLine("CreateThumbnailsTypes: '" + FMethodCallState.CreateThumbnailsTypes + "'", true);
                            break;
                        case 11:
                            FMethodCallState.CadVersion = Args[LoopIndex];
                            LogFile.WriteLine("CadVersion: '" + FMethodCallState.CadVersion + "'", true);
                            break;
                        case 12:
                            FMethodCallState.AuthoringTool = Args[LoopIndex];
                            LogFile.WriteLine("AuthoringTool: '" + FMethodCallState.AuthoringTool + "'", true);
                            break;
                        case 13:
                            FMethodCallState.AsyncCall = Args[LoopIndex];
                            LogFile.WriteLine("AsyncCall: '" + FMethodCallState.AsyncCall + "'", true);
                            break;
                        case 14:
                            // When parsing fails, TryParse sets the value to 0. So "abc" or an
                            // empty argument gives MaxNumberOfNodes 0 instead of an error.
                            int numberOfNodes;
                            int.TryParse(Args[LoopIndex], out numberOfNodes);
                            FMethodCallState.MaxNumberOfNodes = numberOfNodes;
                            LogFile.WriteLine("MaxNumberOfNodes: '" + FMethodCallState.MaxNumberOfNodes.ToString() + "'", true);
                            break;
                        case 15:
                            FMethodCallState.CreateThumbnailWithWindows = Args[LoopIndex];
                            LogFile.WriteLine("CreateThumbnailWithWindows: '" + FMethodCallState.CreateThumbnailWithWindows + "'", true);
                            break;
                        case 16:
                            FMethodCallState.ParamsStr = Args[LoopIndex];
                            LogFile.WriteLine("AdditionalInfoStr: '" + FMethodCallState.ParamsStr + "'", true);
                            break;
                    }
                }

                // Debug must be exactly "true" here (case-sensitive), unlike the bool.TryParse used
                // for the log switch. Setting PWB_FILECLIENT_DEBUG to "ON" forces debug logging
                // into the work folder whatever argument 7 says.
                FMethodCallState.LogDirectory = FMethodCallState.Debug == "true" ||
                    "ON" == System.Environment.GetEnvironmentVariable("PWB_FILECLIENT_DEBUG") ?
                    FMethodCallState.ExMapDir : string.Empty;
                // The full method name is built from two literals and stored in the call state
                // with all the other arguments.
                FMethodCallState.MethodName = "PwbArasClientsCommon." +
                                              "PwbArasFileClient.FileClient.Execute";
                // Result is preset to -1 before the call. It is separate from the value that
                // Execute returns as the exit code.
                FMethodCallState.Result = -1;

                // The client is disposed at the end of this block on both the success path and the
                // exception path.
                using (PwbClient FPwbClient = new PwbClient())
                {
                    try
                    {
                        // The call state is the only input passed in; the second parameter is
                        // null. Whatever Execute returns becomes the exit code.
                        FRet = FPwbClient.Execute(FMethodCallState, null);
                    }
                    catch (Exception Ex)
                    {
                        // Any exception from the client is logged and becomes exit code -20,
                        // which keeps it apart from the argument errors (1).
                        LogFile.WriteLine("Error: " + Ex.Message, true);
                        FRet = -20;
                    }
                }

                // Buffered log text is flushed before the writer is disposed. This runs on both
                // the success and the exception path, but not after the early argument errors.
                LogFile.Flush();
            }

            // FRet is always assigned at this point, because both the try and the catch set it and
            // the early returns leave before it is read.
            return FRet;
        }
    }
}
