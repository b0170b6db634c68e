using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace MiviDor
{
    /// <summary>
    /// Entry point: opens args[0] in a running or new instance, in the mode read from the
    /// configuration file beside the executable.
    /// </summary>
    static class AppLoad
    {
        #region read configuration file parameters

        //configuration file: the first line that is not a comment (#) selects the open mode,
        //a line starting with N = OpenMode lecture/écriture

        const string AppName = "AutoCAD.Application";

        const string ConfName = "MiviDorReadOnly.txt";

        const string ConfNameTemplate = "MiviDorReadOnly_TEMPLATE.txt";

        //open a DWG in read only mode by default
        const DWGOpenMode OpenModeDefault = DWGOpenMode.Read_Only;

        enum DWGOpenMode
        {
            Read_Only, Read_Write
        }

        /// <summary>
        /// Open DWG file
        /// </summary>
        /// <param name="args">ARGS[0] = DWG FILE</param>
        [STAThread]
        public static void Main(string[] args)
        {

            //are the arguments valid ?
            bool arg_valid = true;

            //check Autocad running
            object AcadApp = null;
            try
            {
                AcadApp = Interaction.GetObject(Class: AppName);
            }
            catch (Exception)
            {
                //object not found, it will be started
                try
                {
                    // Reached when no running instance is found; a new one starts hidden, so it is
                    // made visible before use.
                    AcadApp = Interaction.CreateObject(AppName);
                    NewLateBinding.LateSet(AcadApp, null, "visible", new object[] { true }, null, null);
                    // WindowState 3 is the value this code uses to maximise the window.
                    NewLateBinding.LateSet(AcadApp, null, "WindowState", new object[] { 3 }, null, null);
                }
                catch (Exception Ex1)
                {
                    Interaction.MsgBox("Application " + AppName + " could not be opened " +
                      "\r\n" + Ex1.Message);
                    // Blocks argument checking and opening, since there is no application object
                    // to use.
                    arg_valid = false;
                }
            }

            if (arg_valid)
            {
                //check arguments : file args[0]
                if (args != null && ((args.GetUpperBound(0) >= 0)))
                {
                    // A missing, empty or whitespace-only path ends the program silently, without
                    // a message.
                    arg_valid = (!string.IsNullOrWhiteSpace(args[0]));
                }
                else
                {
                    arg_valid = false;
                }
            }

            if (arg_valid)
            {
                //get configuration parameters
                //read readonly mode

                DWGOpenMode _crtReadOnly = getParamFromFile(ConfName, OpenModeDefault);

                if (_crtReadOnly == DWGOpenMode.Read_Only)
                {
                    object _documents = NewLateBinding.LateGet(AcadApp, null, "Documents", new object[0], null, null, null);
                    // The second argument to open is the read-only flag: true here, false in the
                    // read/write branch.
                    NewLateBinding.LateCall(_documents, null, "open", new object[] { args[0], true }, null, null, null, true);
                }
                else
                {
                    object _documents = NewLateBinding.LateGet(AcadApp, null, "Documents", new object[0], null, null, null);
                    NewLateBinding.LateCall(_documents, null, "open", new object[] { args[0], false }, null, null, null, true);
                }
            }
        }


        /// <summary>
        /// READONLY mode > read/write if the first value line of the parameter file starts with N
        /// A new configuration file is created by copying the template file if it is missing
        /// Lines starting with # are comments
        /// </summary>
        /// <param name="ConfFileName">configuration file name</param>
        /// <param name="OpenModeDefault">mode used when no value is found</param>
        /// <returns></returns>
        private static DWGOpenMode getParamFromFile(string ConfFileName, DWGOpenMode OpenModeDefault)
        {
            //default
            DWGOpenMode _crtIsReadOnly = OpenModeDefault;

            var _fileSystem = new Microsoft.VisualBasic.Devices.Computer().FileSystem;

            //path exec
            string _execDir = new Microsoft.VisualBasic.ApplicationServices.AssemblyInfo(Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).DirectoryPath;
            string _confFile = _fileSystem.CombinePath(_execDir, ConfFileName);

            // The template is copied only when the configuration file is missing, so an existing
            // file is never overwritten.
            if (!_fileSystem.FileExists(_confFile))
            {
                //try to generate from the template file
                string _confFileTemplate = _fileSystem.CombinePath(_execDir, ConfNameTemplate);
                if (_fileSystem.FileExists(_confFileTemplate))
                {
                    try
                    {
                        // A failed copy is ignored; the code below then finds no file and returns
                        // the default mode.
                        _fileSystem.CopyFile(_confFileTemplate, _confFile);
                    }
                    catch (Exception)
                    {
                        //file creation impossible
                    }

                }

            }

            if (_fileSystem.FileExists(_confFile))
            {
                //read parameters
                string _strConfTxt = System.IO.File.ReadAllText(_confFile);
                // CR and LF are both line breaks, so CRLF, CR and LF files split alike; the empty
                // lines a CRLF pair leaves are skipped below.
                string[] _strConfList = _strConfTxt.Split('\r', '\n');
                foreach (string _confLine in _strConfList)
                {
                    if (_confLine.Trim().StartsWith("#"))
                    {
                        //the value is a comment
                    }
                    else if (!string.IsNullOrWhiteSpace(_confLine))
                    {
                        // Case-insensitive: any value line whose first non-blank character is N or
                        // n gives read/write; every other first value line gives read-only.
                        if (Strings.Left(_confLine.Trim().ToUpper(), 1) == "N")
                            _crtIsReadOnly = DWGOpenMode.Read_Write;
                        else
                        {
                            _crtIsReadOnly = DWGOpenMode.Read_Only;
                        }
                        // Only the first non-comment, non-blank line decides; later lines are
                        // ignored. A file with only comments or blanks keeps the default.
                        break;
                    }
                }
            }

            return _crtIsReadOnly;

        }
    }
    #endregion

}
