/*
 * Supplies the folder and file paths the program uses, all built from the application base
 * directory. Input and Template throw when missing, while Log, Not_merged, Output and
 * Processed_files are created when needed. One shared instance is created on first access.
 */
using System;
using System.IO;

namespace AlreZo
{
    sealed class clsSettings
    {
        #region Singleton
        static clsSettings instance = null;

        clsSettings() { }

        public static clsSettings Instance
        {
            get
            {
                // The instance is stored before its properties are read, so if a check throws,
                // later calls get the instance without repeating the checks. The log write that
                // reports the failure is one such call.
                if (instance == null)
                {
                    instance = new clsSettings();
                    // Reading each property here makes the first access create the folders, but it
                    // stops at the first missing Input or template, leaving any later folders
                    // uncreated.
                    _Input = instance.Input;
                    _Template = instance.Template;
                    _Log = instance.Log;
                    _NotMerged = instance.NotMerged;
                    _Output = instance.Output;
                    _ProcessedFiles = instance.ProcessedFiles;
                }

                return instance;
            }
        }
        #endregion

        #region Properties
        string AppPath { get { return AppDomain.CurrentDomain.BaseDirectory; } }

        static string _Input = null;
        internal string Input
        {
            get
            {
                // Paths are joined straight onto the base directory with no separator added, and
                // each getter rebuilds its path and repeats its check on every access.
                _Input = AppPath + "Input";
                if (!Directory.Exists(_Input)) throw new Exception("Input folder is not available.");

                return _Input;
            }
        }

        static string _Template = null;
        internal string Template
        {
            get
            {
                _Template = AppPath + "BatchHeader_Template.csv";
                if (!File.Exists(_Template)) throw new Exception("Template file (\"BatchHeader_Template.csv\") is not available.");

                return _Template;
            }
        }

        static string _Log = null;
        internal string Log
        {
            get
            {
                _Log = AppPath + "Log";
                if (!Directory.Exists(_Log)) Directory.CreateDirectory(_Log);

                return _Log;
            }
        }

        static string _NotMerged = null;
        internal string NotMerged
        {
            get
            {
                _NotMerged = AppPath + "Not_merged";
                if (!Directory.Exists(_NotMerged)) Directory.CreateDirectory(_NotMerged);

                return _NotMerged;
            }
        }

        static string _Output = null;
        internal string Output
        {
            get
            {
                _Output = AppPath + "Output";
                if (!Directory.Exists(_Output)) Directory.CreateDirectory(_Output);

                return _Output;
            }
        }

        static string _ProcessedFiles = null;
        internal string ProcessedFiles
        {
            get
            {
                _ProcessedFiles = AppPath + "Processed_files";
                if (!Directory.Exists(_ProcessedFiles)) Directory.CreateDirectory(_ProcessedFiles);

                return _ProcessedFiles;
            }
        }
        #endregion
    }
}
